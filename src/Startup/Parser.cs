/*
 * Fills the public fields of an arguments object from "/Name:value" (or "-Name:value") arguments.
 * Names match field names regardless of case; a bool field given without a value is set, an array
 * field takes comma-separated values and may be repeated, and any other field may be given once.
 * Every error is reported, and the result is false when there was one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SolsaVels.Profiler.Client.Startup
{
	/// <summary>
	/// Stateless: ParseArguments fills an object from arguments, and ArgumentsUsage builds the
	/// matching help text from the same public fields.
	/// </summary>
	public static class Parser
	{
		/// <summary>
		/// Works in two passes. The loop only collects parsed values per field in given, and
		/// destination is written after it only when there was no error. So on any error
		/// destination keeps every value it had, and fields that were not given always keep theirs.
		/// </summary>
		public static bool ParseArguments(string[] args, object destination, Action<string> reporter)
		{
			var fields = destination.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
			var given = new Dictionary<FieldInfo, ArrayList>();
			var valid = true;
			foreach (var arg in args)
			{
				if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
				{
					reporter("Unrecognized command line argument '" + arg + "'");
					valid = false;
					continue;
				}
				var colon = arg.IndexOf(':');
				// The name runs up to the first colon and the value is the rest, so
				// "/Out:C:\r.xml" gives Out and "C:\r.xml". "/Verbose" gives a null value, and
				// "/:x" gives an empty name that no field matches.
				var name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1);
				var value = colon < 0 ? null : arg.Substring(colon + 1);
				var field = fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
				if (field == null)
				{
					reporter("Unrecognized command line argument '" + arg + "'");
					valid = false;
					continue;
				}
				ArrayList values;
				// Only array fields may repeat; their values pile up across occurrences in the
				// same list.
				if (given.TryGetValue(field, out values) && field.FieldType.IsArray == false)
				{
					reporter("Duplicate '" + field.Name + "' argument");
					valid = false;
					continue;
				}
				if (values == null)
					given[field] = values = new ArrayList();
				var elementType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
				// "/Tables:a,b" gives the parts a and b; a non-array value is kept whole, commas
				// included.
				var parts = field.FieldType.IsArray && value != null ? value.Split(',') : new[] { value };
				foreach (var part in parts)
				{
					object parsed;
					if (TryParse(elementType, part, out parsed) == false)
					{
						reporter("'" + part + "' is not a valid value for the '" + field.Name + "' argument");
						valid = false;
						continue;
					}
					values.Add(parsed);
				}
			}
			if (valid == false)
				return false;
			foreach (var pair in given)
			{
				var field = pair.Key;
				if (field.FieldType.IsArray)
					field.SetValue(destination, pair.Value.ToArray(field.FieldType.GetElementType()));
				else
					field.SetValue(destination, pair.Value[0]);
			}
			return true;
		}

		private static bool TryParse(Type type, string value, out object parsed)
		{
			parsed = null;
			if (type == typeof(bool))
			{
				// "+", "true" or no value give true. "-" and "false" give false and still succeed,
				// while any other text, such as "yes", fails.
				parsed = value == null || value == "+" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
				return value == null || (bool)parsed || value == "-" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
			}
			if (string.IsNullOrEmpty(value))
				return false;
			if (type == typeof(string))
			{
				parsed = value;
				return true;
			}
			if (type == typeof(int))
			{
				int number;
				var ok = int.TryParse(value, out number);
				parsed = number;
				return ok;
			}
			// Only names are compared, so a numeric string such as "1" is rejected even though
			// Enum.Parse would accept it.
			if (type.IsEnum && Enum.GetNames(type).Any(n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase)))
			{
				parsed = Enum.Parse(type, value, true);
				return true;
			}
			// A field of any other type always fails here, so it cannot be set from the command
			// line.
			return false;
		}

		public static string ArgumentsUsage(Type argumentSpecification)
		{
			var usage = new StringBuilder("Usage:");
			foreach (var field in argumentSpecification.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				var type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
				usage.AppendLine().Append("    /").Append(field.Name);
				if (type == typeof(bool))
					continue;
				// An int array field prints as "/Ids:<int32>[,...]"; an enum lists its names, as
				// "<Xml|Html>".
				usage.Append(":<").Append(type.IsEnum ? string.Join("|", Enum.GetNames(type)) : type.Name.ToLowerInvariant()).Append('>');
				if (field.FieldType.IsArray)
					usage.Append("[,...]");
			}
			return usage.ToString();
		}
	}
}
