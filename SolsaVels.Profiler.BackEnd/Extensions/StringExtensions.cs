using System.Text;

namespace SolsaVels.Profiler.BackEnd.Extensions
{
	public static class StringExtensions
	{
		/// <summary>
		/// Splits the words at capitals: "QueriesByUrl" becomes "Queries by url".
		/// </summary>
		public static string MakeStatementFromPascalCase(this string pascalCase)
		{
			var statement = new StringBuilder();
			foreach (char c in pascalCase)
			{
				if (char.IsUpper(c) && statement.Length > 0)
					statement.Append(' ').Append(char.ToLowerInvariant(c));
				else
					statement.Append(c);
			}
			return statement.ToString();
		}
	}
}
