/*
 * Marks a field as a command-line argument of the given kind. Fields without it are optional
 * arguments that may be given once, or, for arrays, many times.
 */
using System;

namespace SolsaVels.Profiler.Client.Startup
{
	public enum ArgumentType
	{
		AtMostOnce,
		Multiple
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ArgumentAttribute : Attribute
	{
		public ArgumentAttribute(ArgumentType type)
		{
			Type = type;
		}

		public ArgumentType Type { get; private set; }
	}
}
