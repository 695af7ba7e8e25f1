/*
 * Abstract base for all reports. Subclasses supply Clear, the XML export and a JSON name, and may
 * override ExportReportToJson. ExportXml wraps the exported element in a document and saves it.
 * Both JSON exports call ExportReportToJson, which throws NotSupportedException unless a subclass
 * overrides it. Activation records usage through the tracking service.
 */
using System;
using System.IO;
using System.Xml.Linq;
using SolsaVels.Profiler.Client.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Tracking;
using SolsaVels.Profiler.BackEnd.Extensions;

namespace SolsaVels.Profiler.Client.Model.Reports
{
    [Serializable]
    public abstract class Report : PollingBase
    {
        protected readonly ITrackingService trackingService;

        public abstract void Clear();

        public abstract XElement ExportReport();

        public abstract string JsonReportName { get; }
        
        public virtual bool FilteringSupported
        {
            get { return false; }
        }

        protected Report(ITrackingService trackingService)
        {
            this.trackingService = trackingService;
        }

        public virtual void ExportXml(string file)
        {
            var report = ExportReport();
            var doc = new XDocument(report);
            doc.Save(file);
        }

        [CLSCompliant(false)]
        protected virtual JContainer ExportReportToJson()
        {
            throw new NotSupportedException("Exporting to JSON is not supported by this report");
        }

        /// <summary>
        /// The namespace includes the current profile, so reports exported under different profiles
        /// use different namespaces.
        /// </summary>
        public static XNamespace Namespace
        {
            get
            {
                return XNamespace.Get("http://reports.solsavels.com/" + Profile.CurrentProfile + ".Profiler/2009/10");
            }
        }

        protected override void OnActivate()
        {
            // The tracking label is the runtime type name turned from PascalCase into a statement.
            trackingService.Track("Reports", GetType().Name.MakeStatementFromPascalCase());
        }

        public string ExportReportToJsonString()
        {
            var rootReportElement = ExportReportToJson();
            var strWriter = new StringWriter();
            rootReportElement.WriteJson(strWriter);
            return strWriter.GetStringBuilder().ToString();
        }

        /// <summary>
        /// File.CreateText replaces any existing file, and the using block closes the writer even
        /// if writing fails.
        /// </summary>
        public virtual void ExportJson(string file)
        {
            var rootReportElement = ExportReportToJson();
            using (var fileStream = File.CreateText(file))
            {   
                rootReportElement.WriteJson(fileStream);
            }
        }
    }
}
