/*
 * Context menu that rebuilds its items when opened, from the related sessions of the query
 * aggregation or aggregated alert in its DataContext. Each item invokes the GoToSession command
 * with its session specification. Duplicate session ids produce one item. When every entry points
 * to one session the item reads "Jump to session"; otherwise each item is named through the
 * session-name converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Reports;
using SolsaVels.Profiler.Client.Commands;
using SolsaVels.Profiler.Client.Controls;
using SolsaVels.Profiler.Client.Converters;
using SolsaVels.Profiler.Client.Model.Reports;

namespace SolsaVels.Profiler.Client.Views
{
    /// <summary>
    /// Interaction logic for GoToSessionMenu.xaml
    /// </summary>
    public partial class GoToSessionMenu : GoToSessionContextMenu
    {
        private readonly GoToSession command;
        private readonly SessionIdToSessionNameConverter sessionNameConverter;


        public GoToSessionMenu()
        {
            InitializeComponent();
            sessionNameConverter = new SessionIdToSessionNameConverter();
            // The command is resolved once per menu from the service locator and shared by all
            // items.
            command = ServiceLocator.Current.GetInstance<GoToSession>();
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);

            // Any other DataContext leaves the previous items in place, because Items.Clear runs
            // only inside AddRelatedSessions.
            var aggregation = DataContext as QueryAggregation;
            if (aggregation != null)
            {
                AddRelatedSessions(aggregation.RelatedSessions);
            }
            else
            {
                var alert = DataContext as AggregatedAlertSnapshot;
                if (alert != null)
                {
                    AddRelatedSessions(alert.RelatedSessions);
                }
            }
        }

        private void AddRelatedSessions(IList<RelatedSessionSpecification> relatedSessionSpecifications)
        {
            Items.Clear();

            if (relatedSessionSpecifications == null) return;

            var ids = new HashSet<Guid>();
            var sessions = relatedSessionSpecifications.ToList();
            foreach (var relatedSession in sessions)
            {
                // HashSet.Add returns false for an id already seen, so ids A, A, B produce items
                // for A and B only.
                if (ids.Add(relatedSession.SessionId) == false)
                    continue;

                var newChild = new MenuItem();

                // The checks use the raw list, duplicates included: for A, A the Count is 2, but
                // RefersToTheSameSession is true, so the single item reads "Jump to session".
                if (relatedSessionSpecifications.Count == 1 || RefersToTheSameSession(relatedSessionSpecifications))
                {
                    newChild.Header = "Jump to session";
                }
                else
                {
                    newChild.Header = sessionNameConverter.Convert(relatedSession.SessionId, null, null, null);
                }

                newChild.Command = command;
                newChild.CommandParameter = relatedSession;

                // An empty name from the converter drops the item, so unnamed sessions are not
                // listed.
                if (!newChild.Header.Equals(String.Empty))
                {
                    AddChild(newChild);
                }
            }
        }

        private bool RefersToTheSameSession(IList<RelatedSessionSpecification> relatedSessions)
        {
            // An empty list counts as referring to one session.
            if (relatedSessions.Count == 0)
            {
                return true;
            }

            var sessionId = relatedSessions[0].SessionId;
            return relatedSessions.ToList().TrueForAll(x =>
            {
                return x.SessionId == sessionId;
            });
        }

    }
}
