/*
 * Presents one captured statement to the UI, reading almost every property through the current
 * snapshot. UpdateWith swaps that snapshot and rebuilds the alert list. A parent sets itself as
 * root on its children through the Children setter, and copying a child then copies the root's
 * text. MatchWith compares SQL, cache flag and parameters in order, ShortenUrl builds a display
 * URL within a length limit, and IgnoreAlert removes an alert and stores it in user settings.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using SolsaVels.Profiler.Appender.StackTraces;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Extensions;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Converters;
using SolsaVels.Profiler.Client.Infrastructure;
using System.Collections.ObjectModel;

#endregion

namespace SolsaVels.Profiler.Client.Model
{
    [Serializable]
    [DebuggerDisplay("{Text}")]
    public class StatementModel : SelectionBase, IStatementModel, IHaveTimestamp, IFilterableStatementSnapshot
    {
        private readonly ApplicationModel model;
        private IStatementSnapshot snapshot;
        private bool canJumpToSession;
        /// <summary>
        /// Set by a parent's Children setter and cleared by UnrootStatement; when it is set,
        /// CopyToClipboard delegates to it.
        /// </summary>
        private IStatementModel rootStatement;
        private IEnumerable<IStatementModel> children;

        public IEnumerable<IStatementModel> Children
        {
            set
            {
                // Previous children are unrooted first so that none keeps pointing at this
                // statement; a null value just clears the list.
                if (children != null)
                {
                    children.Apply(x => x.UnrootStatement());
                }
                children = value;
                if (children == null)
                    return;
                children.Apply(x => x.RootStatement(this));
            }
        }




        public StatementModel(ApplicationModel model, IStatementSnapshot snapshot)
        {
            this.model = model;
            Alerts = new ObservableCollection<StatementAlert>();
            // Passing the first snapshot through UpdateWith builds the alerts the same way later
            // updates do.
            UpdateWith(snapshot);
        }

        #region IStatementModel Members

        public Guid SessionId
        {
            get { return snapshot.SessionId; }
        }

        public bool CanJumpToSession
        {
            get { return canJumpToSession; }
            set { canJumpToSession = value; }
        }

        public Guid Id
        {
            get { return snapshot.StatementId; }
        }

        #endregion

        #region IFilterableStatementModel Members

        public bool UpdateWith(IStatementSnapshot statementSnapshot)
        {
            // An equal snapshot returns false with no notification, so callers can tell whether
            // anything changed.
            if (statementSnapshot.Equals(snapshot))
                return false;
            snapshot = statementSnapshot;
            Alerts.Clear();
            foreach (var alert in snapshot.Alerts)
            {
                Alerts.Add(new StatementAlert(alert));
            }
            // The empty name marks every property as changed, which fits because nearly all of
            // them read through the replaced snapshot.
            NotifyOfPropertyChange("");
            return true;
        }

        /// <summary>
        /// Parameters must match by name and value in the same order: [a=1, b=2] against [b=2, a=1]
        /// is not a match, even when the SQL is equal.
        /// </summary>
        public bool MatchWith(IStatementModel statement)
        {
            if (RawSql != statement.RawSql)
                return false;
            if(IsCached != statement.IsCached)
                return false;
            var x = Parameters.ToArray();
            var y = statement.Parameters.ToArray();
            if (x.Length != y.Length)
                return false;
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i].Name != y[i].Name)
                    return false;
                if (x[i].Value != y[i].Value)
                    return false;
            }
            return true;
        }


        public void UnrootStatement()
        {
            rootStatement = null;
            if (children != null)
            {
                // Each child is asked to unroot; for StatementModel children this carries on down
                // through their own children.
                children.Apply(x => x.UnrootStatement());
            }
        }

        public void RootStatement(IStatementModel statement)
        {
            rootStatement = statement;
        }

        public int[] CountOfRows
        {
            get { return snapshot.CountOfRows; }
        }

        public string CountOfRowsText
        {
            get
            {
                // Only profiles with the SQL feature show the row counts, which
                // CountOfRowsConverter formats.
                if (Profile.Current.Supports(SupportedFeatures.Sql))
                    return string.Format(
                        "See the {0} row(s) resulting from this statement.",
                        new CountOfRowsConverter().Convert(CountOfRows, typeof (string), null,
                                                           CultureInfo.CurrentCulture));
                return "See the row(s) resulting from this statement.";
            }
        }

        public IEnumerable<DisplayParameter> Parameters
        {
            get
            {
                // Null entries are dropped, and new DisplayParameter objects are built on every
                // enumeration.
                return snapshot.Parameters.Where(x => x != null).Select(x =>
                                                                        new DisplayParameter { Name = x.Name, Value = x.Value, Type = x.Type });
            }
        }

        public ObservableCollection<StatementAlert> Alerts { get; private set; }
        

        public DateTime Timestamp
        {
            get { return snapshot.Timestamp; }
        }

        public bool HasWarnings
        {
            // Error-severity alerts count as warnings here, while Warning-severity alerts count as
            // suggestions below.
            get { return Alerts.Any(x => x.Severity == Severity.Error); }
        }

        public bool HasSuggestions
        {
            get { return Alerts.Any(x => x.Severity == Severity.Warning); }
        }


        public StackTraceInfo StackTrace
        {
            get { return snapshot.StackTrace; }
        }

        public QueryDurationViewModel DurationViewModel
        {
            get { return new QueryDurationViewModel(snapshot.Duration); }
        }

        public string Text
        {
            get { return snapshot.FormattedSql; }
        }

        public string ShortText
        {
            get { return snapshot.ShortSql; }
        }

        public string Url
        {
            get { return snapshot.Url; }
        }

        string shortUrl;

        public string ShortUrl
        {
            get
            {
                // Until a non-empty short form is set, the full URL is returned.
                if (string.IsNullOrEmpty(shortUrl))
                {
                    return Url;
                }
                else
                {
                    return shortUrl;
                }
            }
            set
            {
                shortUrl = value;
                NotifyOfPropertyChange("ShortUrl");
            }
        }

        public bool CanExecuteQuery
        {
            get { return snapshot.CanExecuteQuery; }
        }

        public bool IsSelectStatement
        {
            get { return snapshot.IsSelectStatement; }
        }

        public string RawSql
        {
            get { return snapshot.RawSql; }
        }

        public QueryDuration Duration
        {
            get { return snapshot.Duration; }
        }

        public bool IsCached
        {
            get { return snapshot.IsCached; }
        }

        public bool IsDDL
        {
            get { return snapshot.IsDDL; }
        }

		bool multiSelection = false;

		public bool MultiSelection
		{
			get { return multiSelection; }
			set { multiSelection = value;
				NotifyOfPropertyChange("MultiSelection");
			}
		}

        public void CopyToClipboard()
        {
            // A child statement copies its root's text instead of its own.
            if (rootStatement != null)
                rootStatement.CopyToClipboard();
            else
                SafeClipboard.SetText(Text);
        }

        public void CopyParametersToClipboard()
        {
            // Each parameter becomes a "name: value" line and the final newline is removed, so a=1
            // and b=2 give two lines with no trailing break. With no parameters nothing is copied.
            if (Parameters == null || Parameters.Count() < 1)
                return;
            string parameters = String.Empty;
            foreach (DisplayParameter parameter in Parameters)
                parameters += parameter.Name + ": " + parameter.Value + Environment.NewLine;
            parameters = parameters.Remove(parameters.LastIndexOf(Environment.NewLine));
            SafeClipboard.SetText(parameters);
        }

        public void JumpToSession()
        {
            model.JumpTo(this);
        }

        /// <summary>
        /// The ignore record is keyed on the alert title, the raw SQL and the stack's method names,
        /// with an empty array when there is no stack trace. The alert is then removed from Alerts
        /// by title equality.
        /// </summary>
        public void IgnoreAlert(StatementAlert alert)
        {
            //Generate the generic record
            var ignoredAlertModel = new IgnoredAlertInfo
            {
                Alert = alert.Title,
                RawSql = RawSql,
                StackTraceFrames = GetStackTraceFrames() ?? new string[0]
            };

            //Remove the alert from the existing alerts
            Alerts.Remove(alert);

            //Add the alert to the list of ignored
            UserSettings.Default.Configuration.IgnoredAlertsOnStatements.Add(ignoredAlertModel);
            // Saving right away persists the ignore entry in user settings.
            UserSettings.Default.Save();
        }

        protected string[] GetStackTraceFrames()
        {
            // Returns null when either the trace or its frame list is missing.
            if (snapshot.StackTrace == null || snapshot.StackTrace.Frames == null)
                return null;
            return snapshot.StackTrace.Frames.Select(x => x.Method).ToArray();
        }

        #endregion

        public IStatementSnapshot Snapshot
        {
            get { return snapshot; }
        }

	    public bool IsTransaction
	    {
            get { return snapshot.IsTransaction; }
	    }

	    public int SessionStatementCount
	    {
            get { return snapshot.SessionStatementCount; }
	    }

        /// <summary>
        /// A URL that fits is used whole. Otherwise path segments are taken alternately from the
        /// end and the start while the running length stays within maxLength, and the result joins
        /// head, "..." and tail.
        /// </summary>
        public void ShortenUrl(int maxLength)
        {
            if (Url.Length <= maxLength)
            {
                ShortUrl = Url;
                return;
            }
            var parts = Url.Split('/');
            var measured = new StringBuilder("...");
            var head = new StringBuilder();
            var tail = new StringBuilder();
            // With an odd number of segments, the extra one goes to the tail: five segments split
            // into two for the head and three for the tail.
            var middle = parts.Length / 2;
            var headParts = parts.Take(middle).ToList();
            var tailParts = parts.Skip(middle).Reverse().ToList();
            for (int i = 0; i < Math.Max(headParts.Count, tailParts.Count); i++)
            {
                if (i < tailParts.Count && measured.Length + tailParts[i].Length <= maxLength)
                {
                    measured.Append("/").Append(tailParts[i]);
                    tail.Insert(0, tailParts[i]).Insert(0, "/");
                }
                if (i < headParts.Count && measured.Length + headParts[i].Length <= maxLength)
                {
                    measured.Append("/").Append(headParts[i]);
                    head.Append(headParts[i]).Append("/");
                }
            }
            // head already ends with "/" and tail starts with "/", so the pieces meet cleanly
            // around the ellipsis.
            ShortUrl = head.Append("...").Append(tail).ToString();
        }
	}
}
