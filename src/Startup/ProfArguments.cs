/*
 * Holds the parsed start-up options. A Port of 0 falls back to the saved ListenPort setting. GUI
 * mode is whatever remains when neither the command-line flag nor the shutdown flag is set.
 */
using System.IO;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Startup
{
    public class ProfArguments
    {
        public bool CmdLineMode;

        public string File = Profile.CurrentProfile + " Report.xml";

        public ReportFormat[] ReportFormat = { default(ReportFormat) };

        public int Port;

        public int SpecifiedPortOrDefaultPort
        {
            get{return Port == 0 ? UserSettings.Default.ListenPort : Port;}
        }

        public string InputFile;

        public bool GuiMode
        {
            get { return !CmdLineMode && !Shutdown; }
        }

        public bool Shutdown;

        public string ContextFile;
    }
}
