// Stand-in for gudusoft.gsqlparser (a commercial SQL parser no registry serves): a small T-SQL
// tokeniser behind the parser members the client's start-up warm-up calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser
{
	public enum TDbVendor
	{
		DbVMssql
	}

	public class TSourceText
	{
		public string Text { get; set; }
	}

	public class TGSqlParser
	{
		private readonly TDbVendor vendor;
		private readonly TSourceText sqlText = new TSourceText();
		private readonly List<string> tokens = new List<string>();
		private int statementCount;

		public TGSqlParser(TDbVendor vendor)
		{
			this.vendor = vendor;
		}

		public TSourceText SqlText
		{
			get { return sqlText; }
		}

		/// <summary>
		/// Splits the text into tokens (words, numbers, 'strings', [names], "names", comments are
		/// skipped, other characters stand alone) and counts the statements between semicolons.
		/// Returns the number of errors: literals or comments left open.
		/// </summary>
		public int Parse()
		{
			tokens.Clear();
			statementCount = 0;
			var text = sqlText.Text ?? string.Empty;
			int errors = 0;
			bool statementOpen = false;
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				int start = i;
				if (char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}
				if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
				{
					while (i < text.Length && text[i] != '\n')
						i++;
					continue;
				}
				if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
				{
					int end = text.IndexOf("*/", i + 2, System.StringComparison.Ordinal);
					if (end < 0)
						errors++;
					i = end < 0 ? text.Length : end + 2;
					continue;
				}
				if (c == '\'' || c == '"' || c == '[')
				{
					char close = c == '[' ? ']' : c;
					i++;
					while (true)
					{
						if (i >= text.Length)
						{
							errors++;
							break;
						}
						if (text[i++] != close)
							continue;
						if (i < text.Length && text[i] == close)
						{
							i++; // doubled closing character: an escaped one
							continue;
						}
						break;
					}
				}
				else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
				{
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '@' || text[i] == '#' || text[i] == '.'))
						i++;
				}
				else
				{
					i++;
				}

				if (c == ';')
				{
					if (statementOpen)
						statementCount++;
					statementOpen = false;
				}
				else
					statementOpen = true;
				tokens.Add(text.Substring(start, i - start));
			}
			if (statementOpen)
				statementCount++;
			return errors;
		}
	}
}
