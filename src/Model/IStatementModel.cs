/*
 * Statement contract for the screens: filterable and timestamped, with identity, display text, row
 * counts, alerts and parameters. It also has calls to update from a back-end snapshot, to match or
 * root against another statement, and to copy to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model
{
	/// <summary>
	/// One captured statement as the screens show it.
	/// </summary>
	public interface IStatementModel : IFilterableStatementSnapshot, IHaveTimestamp
	{
		Guid Id { get; }
		Guid SessionId { get; }
		bool IsSelected { get; set; }
		string Text { get; }
		string ShortText { get; }
		string Url { get; }
		int[] CountOfRows { get; }
		/// <summary>
		/// An ObservableCollection, so bound views see alerts as they are added or removed.
		/// </summary>
		ObservableCollection<StatementAlert> Alerts { get; }
		bool HasWarnings { get; }
		bool HasSuggestions { get; }
		IEnumerable<DisplayParameter> Parameters { get; }

		void ShortenUrl(int maxLength);
		bool UpdateWith(IStatementSnapshot snapshot);
		bool MatchWith(IStatementModel statement);
		void RootStatement(IStatementModel statement);
		void UnrootStatement();
		void CopyToClipboard();
	}
}
