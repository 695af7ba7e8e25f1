/*
 * Turns profiler statement data into XML elements, all in the report namespace, for export. The
 * statement overload builds its child elements by calling the duration and alert overloads, then
 * adds row counts when there are any.
 */
using System.Linq;
using System.Xml.Linq;
using SolsaVels.Profiler.BackEnd;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Reports;

namespace SolsaVels.Profiler.Client.Infrastructure
{
	public static class XmlExportExtensions
	{
		public static XElement ToXml(this QueryDuration queryDuration)
		{
			var element = new XElement(Report.Namespace + "duration");
			// Each attribute is written only when its nullable value is present, so a duration
			// with neither value becomes an empty duration element.
			if (queryDuration.InDatabase.HasValue)
				element.Add(new XAttribute("database-only", queryDuration.InDatabase));
			if (queryDuration.InNHibernate.HasValue)
				element.Add(new XAttribute("with-materialization", queryDuration.InNHibernate));
			return element;
		}

		public static XElement ToXml(this IStatementModel y)
		{
			var result = new XElement(Report.Namespace + "query",
						new XAttribute("is-cached", y.IsCached),
						new XAttribute("is-ddl", y.IsDDL),
						y.Duration.ToXml(),
						new XElement(Report.Namespace + "formatted-sql", y.Text),
						new XElement(Report.Namespace + "short-sql", y.ShortText),
						new XElement(Report.Namespace + "alerts", y.Alerts.Select(z => z.ToXml())));
			// When there are no row counts, the row-counts element is left out rather than written
			// empty.
			if (y.CountOfRows.Length > 0)
			{
				result.Add(new XElement(Report.Namespace + "row-counts",
					y.CountOfRows.Select(i => new XElement(Report.Namespace + "row-count", i))));
			}
			return result;
		}
		/// <summary>
		/// The element is created even when the value is null, so the element name still appears,
		/// just with no content.
		/// </summary>
		public static XElement ToXml(this double? y, string element)
		{
			var xElement = new XElement(Report.Namespace + element);
			if (y.HasValue)
				xElement.Add(y.ToString());
			return xElement;
		}

		public static XElement ToXml(this StatementAlert z)
		{
			return new XElement(Report.Namespace + "alert", new XAttribute("title", z.Title), new XAttribute("severity", z.Severity),
			                    new XAttribute("help-topic", z.HelpTopic));
		}
	}
}
