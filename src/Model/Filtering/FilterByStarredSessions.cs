/*
 * Filters sessions by star color, and statements by the stars of their sessions. Six colored star
 * items start active, and a session passes when its star brush color equals the color of any
 * active item. Unstarred sessions fail, while objects that are not session models pass. Statements
 * and query aggregations are first mapped to sessions through the ApplicationModel's session list,
 * and then the same check runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model.Reports;
using SolsaVels.Profiler.Client.Model.Sessions;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[DisplayName("Starred [[sessions]]")]
	[Serializable]
	public class FilterByStarredSessions : AbstractFilter
	{
		private IList<StarFilterItem> stars;
		private ApplicationModel applicationModel;

		public FilterByStarredSessions(ApplicationModel model)
		{
			ApplicationModel = model;
			// Each item pairs a brush with an active flag, and the colors compared later come from
			// these brushes.
			Stars = new List<StarFilterItem>();
			Stars.Add(new StarFilterItem(new SolidColorBrush {Color = Colors.Yellow}, true));
			Stars.Add(new StarFilterItem(new SolidColorBrush { Color = Colors.Orange }, true));
			Stars.Add(new StarFilterItem(new SolidColorBrush { Color = Colors.Red }, true));
			Stars.Add(new StarFilterItem(new SolidColorBrush { Color = Colors.Green }, true));
			Stars.Add(new StarFilterItem(new SolidColorBrush { Color = Colors.Blue }, true));
			Stars.Add(new StarFilterItem(new SolidColorBrush { Color = Colors.Gray }, true));
		}
		
		public override bool IsValid
		{
			get
			{
				return true;
			}
		}

		public IList<StarFilterItem> Stars
		{
			get { return stars; }
			set { stars = value; }
		}

		public ApplicationModel ApplicationModel
		{
			get { return applicationModel; }
			private set { applicationModel = value; }
		}

		private static string ConvertToColorString(SolidColorBrush brush)
		{
			return brush.Color.ToString().ToLowerInvariant();
		}

		public override string ToolTip
		{
			get
			{
				var toolTip = new StringBuilder("Starred [[sessions]]: ");
				var activeItems = Stars.Where(starFilterItem => starFilterItem.IsActive);
				// When every item is active, the tooltip reads "all" instead of listing colors.
				if (activeItems.Count() == Stars.Count)
				{
					toolTip.Append("all");
				}
				else
				{
					foreach (var activeItem in activeItems)
					{
						// Each active color is written as its color text in lower case, followed
						// by a comma and a space.
						toolTip.Append(ConvertToColorString(activeItem.Brush)).Append(", ");
					}
					toolTip.Remove(toolTip.Length - 2, 1); // remove last ","
				}
				return toolTip.ToString();
			}
		}

		public override bool IsValidClosedSession(IFilterableSessionSnapshot snapshot)
		{
			var sessionModel = snapshot as SessionModel;
			if (sessionModel != null)
			{
				var activeItems = Stars.Where(starFilterItem => starFilterItem.IsActive);
				// A null StarBrush makes every check false, so an unstarred session fails even
				// with all stars active.
				return activeItems.Any(activeItem => sessionModel.StarBrush != null && sessionModel.StarBrush.Color.Equals(activeItem.Brush.Color));
			}
			return true;
		}

		public override bool IsValidOpenSession(IFilterableSessionSnapshot snapshot)
		{
			return IsValidClosedSession(snapshot);
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			var statementModel = snapshot as StatementModel;
			if (statementModel != null)
			{
				var sessionModel = ApplicationModel.Sessions
					.Where(x => x.Id.Equals(statementModel.SessionId))
					.FirstOrDefault();

				if (sessionModel != null)
				{
					return IsValidClosedSession(sessionModel);
				}

				// A statement whose session is not in ApplicationModel.Sessions passes.
				return true;
			}
			var queryAggregation = snapshot as QueryAggregation;
			if (queryAggregation != null)
			{
				var relatedSessions = queryAggregation.RelatedSessions
					.Select(rss => ApplicationModel.Sessions.Where(x => x.Id.Equals(rss.SessionId)).FirstOrDefault())
					.Where(sessionModel => sessionModel != null).ToList();
				// An aggregation passes when at least one of its related known sessions passes. If
				// none of its related sessions is found, the list is empty and the aggregation
				// fails.
				return relatedSessions.Select(IsValidClosedSession).Any(result => result);
			}

			return true;
		}
	}
}
