/*
 * Marks a field with an ArgumentType, which it passes unchanged to ArgumentAttribute.
 */
using System;

namespace SolsaVels.Profiler.Client.Startup
{
	[AttributeUsage(AttributeTargets.Field)]
	public class DefaultArgumentAttribute : ArgumentAttribute
	{
		public DefaultArgumentAttribute(ArgumentType type) : base(type)
		{
		}
	}
}
