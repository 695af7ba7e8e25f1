// Stand-in for Caliburn.PresentationFramework (Caliburn 1.x, which no registry serves): the filter
// attributes that Message.Attach reads from the action methods.
using System;

namespace Caliburn.PresentationFramework.Filters
{
	/// <summary>Names the guard method (CanX) consulted before the action runs.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class PreviewAttribute : Attribute
	{
		public PreviewAttribute(string methodName)
		{
			MethodName = methodName;
		}

		public string MethodName { get; private set; }
	}

	/// <summary>The property paths whose changes re-evaluate the guard.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class DependenciesAttribute : Attribute
	{
		public DependenciesAttribute(params string[] propertyPaths)
		{
			PropertyPaths = propertyPaths;
		}

		public string[] PropertyPaths { get; private set; }
	}
}
