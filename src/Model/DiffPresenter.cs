/*
 * Side-by-side view of two profiling sessions. The constructor orders the diff's statements by
 * timestamp and adds each one to both Left and Right with the same status. The two lists therefore
 * stay the same length and line up row for row. They differ only in the flag passed as the third
 * argument: Added rows get true on the left, Removed rows get true on the right, and Matched rows
 * get false on both sides.
 */
using System;
using System.Linq;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Views;

namespace SolsaVels.Profiler.Client.Model
{
	public class DiffPresenter : DialogPresenter
	{
		private DiffStatement _selectedStatement;

		private readonly IObservableCollection<DiffStatement> _left = new BindableCollection<DiffStatement>();
		private string leftSessionName;
		private string rightSessionName;

		private readonly IObservableCollection<DiffStatement> _right = new BindableCollection<DiffStatement>();

		public IObservableCollection<DiffStatement> Left
		{
			get { return _left; }
		}

		public IObservableCollection<DiffStatement> Right
		{
			get { return _right; }
		}

		public string LeftSessionName
		{
			get { return leftSessionName; }
			set { leftSessionName = value; }
		}

		public string RightSessionName
		{
			get { return rightSessionName; }
			set { rightSessionName = value; }
		}

		public DiffStatement SelectedStatement
		{
			get { return _selectedStatement; }
			set
			{
				// Null or non-selectable values are ignored and the current selection stays.
				// Otherwise the previous row is cleared, so this setter keeps one row's IsSelected
				// set at a time.
				if (value == null || value.CanSelect == false)
					return;
				if (_selectedStatement != null)
					_selectedStatement.IsSelected = false;
				_selectedStatement = value;
				NotifyOfPropertyChange("SelectedStatement");
				_selectedStatement.IsSelected = true;
			}
		}

		public DiffPresenter(IDialogWindow view, ISessionDiff diff)
			: base(view)
		{
			LeftSessionName = diff.FirstSessionName;
			RightSessionName = diff.SecondSessionName;
            var ordered = diff.Statements.OrderBy(x => x.Timestamp);
            foreach (var statement in ordered)
			{
				switch (diff.GetStatementStatus(statement))
				{
					case DiffStatus.Matched:
						Left.Add(new DiffStatement(statement, DiffStatus.Matched, false));
						Right.Add(new DiffStatement(statement, DiffStatus.Matched, false));
						break;
					case DiffStatus.Added:
						Left.Add(new DiffStatement(statement, DiffStatus.Added, true));
						Right.Add(new DiffStatement(statement, DiffStatus.Added, false));
						break;
					case DiffStatus.Removed:
						Left.Add(new DiffStatement(statement, DiffStatus.Removed, false));
						Right.Add(new DiffStatement(statement, DiffStatus.Removed, true));
						break;
					default:
						// Any status other than the three handled aborts construction.
						throw new ArgumentOutOfRangeException();
				}
			}
		}
	}
}
