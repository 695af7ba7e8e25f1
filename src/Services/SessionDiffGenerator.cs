/*
 * Compares the statements of two sessions and builds a diff that tags each statement Matched,
 * Removed or Added and records which session it came from. Generate first walks the first session,
 * pairing each statement with the first unused match in the second session. It then adds whatever
 * is left over in the second session. Transaction entries are skipped in both passes. The
 * resulting SessionDiff also tracks one selected statement by toggling IsSelected on its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Core;
using Caliburn.PresentationFramework;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.SessionExplorer;

namespace SolsaVels.Profiler.Client.Services
{
    public class SessionDiffGenerator
    {
        private readonly ISessionPresenterItem first;
        private readonly ISessionPresenterItem second;

        public SessionDiffGenerator(ISessionPresenterItem first, ISessionPresenterItem second)
        {
            this.first = first;
            this.second = second;
        }

        public ISessionDiff Generate()
        {
            var sessionDiff = new SessionDiff
            {
                FirstSessionName = first.Name,
                SecondSessionName = second.Name
            };
            // Example: first [A, B, C] and second [A2, C2, D], where A matches A2 and C matches
            // C2, gives A2 Matched, B Removed, C2 Matched, D Added, in that order.
            foreach (var statement in first.StatementsModel.Statements)
            {
                // Every statement must implement IFilterableStatementSnapshot, because this cast
                // is unchecked.
                if (((IFilterableStatementSnapshot) statement).IsTransaction)
                    continue;
                bool added = false;
                foreach (var other in second.StatementsModel.Statements)
                {
                    // Skipping statements already in the diff lets each second-session statement
                    // pair with at most one statement from the first session.
                    if (sessionDiff.Contains(other))
                        continue;
                    if (statement.MatchWith(other))
                    {
                        // A match stores the second session's statement, so its first-session
                        // counterpart never appears in the diff.
                        sessionDiff.Add(other, second, DiffStatus.Matched);
                        added = true;
                        break;
                    }
                }
                if (added == false)
                    sessionDiff.Add(statement, first, DiffStatus.Removed);
            }

            // Only second-session statements left unpaired by the first pass get here, and they
            // are appended after everything else.
            foreach (var statement in second.StatementsModel.Statements)
            {
                if (((IFilterableStatementSnapshot) statement).IsTransaction)
                    continue;
                if (sessionDiff.Contains(statement))
                    continue;
                sessionDiff.Add(statement, second, DiffStatus.Added);
            }
            // Selecting the first entry marks it IsSelected from the start; an empty diff selects
            // null.
            sessionDiff.SelectedStatement = sessionDiff.Statements.FirstOrDefault();
            return sessionDiff;
        }

        public class SessionDiff : PropertyChangedBase, ISessionDiff, IExposeSelectableStatements
        {
            BindableCollection<IStatementModel> allStatements = new BindableCollection<IStatementModel>();
            private readonly Dictionary<IStatementModel, DiffStatus> diffStatuses = new Dictionary<IStatementModel, DiffStatus>();
            /// <summary>
            /// Maps each statement to the session it was taken from; Matched entries map to the
            /// second session.
            /// </summary>
            readonly Dictionary<IStatementModel, ISessionPresenterItem> statementSessions = new Dictionary<IStatementModel, ISessionPresenterItem>();
            
            public void Add(IStatementModel statement, ISessionPresenterItem session, DiffStatus status)
            {
                // Dictionary.Add throws on a statement already present, so callers check Contains
                // first, as Generate does.
                allStatements.Add(statement);
                diffStatuses.Add(statement, status);
                statementSessions.Add(statement,session);
            }

            IStatementModel selectedStatement;

            public bool Contains(IStatementModel statement)
            {
                return diffStatuses.ContainsKey(statement);
            }

            public BindableCollection<IStatementModel> Statements
            {
                get { return allStatements; }
                set { allStatements = value; }
            }

            public string FirstSessionName { get; set; }

            public string SecondSessionName { get; set; }

            public IStatementModel SelectedStatement 
            { 
                get { return selectedStatement; }
                set
                {
                    // Assigning the same reference again neither clears selections nor raises the
                    // notification. Any other value deselects every item before the new one is
                    // marked.
                    if (ReferenceEquals(selectedStatement, value))
                        return;
                    foreach (var statementModel in Statements)
                    {
                        statementModel.IsSelected = false;
                    }
                    selectedStatement = value;
                    if (selectedStatement != null)
                        selectedStatement.IsSelected = true;
                    NotifyOfPropertyChange("SelectedStatement");
                }
            }

            /// <summary>
            /// Starts with an empty handler so it can be invoked without a null check.
            /// </summary>
            public event Action<BindableCollection<IStatementModel>> StatementsChanged = statements => { };

            public DiffStatus GetStatementStatus(IStatementModel statementModel)
            {
                DiffStatus status;
                // A statement that was never added reports Matched.
                if (diffStatuses.TryGetValue(statementModel, out status) == false)
                    return DiffStatus.Matched;
                return status;
            }

        }

    }
}
