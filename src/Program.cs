/*
 * Starts the profiler client. It checks that the required files sit in the application directory
 * and that the needed WPF API exists, and after a message box exits with -3 or -4 if either check
 * fails. It then warms up the SQL parser on a pool thread, routes requests for the client assembly
 * to this one, and hands the command line to the startup parser, whose command supplies the exit
 * code. The runtime check also starts a background thread that compares this assembly's public key
 * with an embedded resource and verifies its strong-name signature.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Infrastructure;
using SolsaVels.Profiler.Client.Startup;
using gudusoft.gsqlparser;

namespace SolsaVels.Profiler.Client
{
    public class Program
    {
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        static internal extern bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, ref bool pfWasVerified);

        /// <summary>
        /// Names are resolved against the application base directory; the list includes this
        /// executable and its .config file.
        /// </summary>
        private static readonly string[] RequiredFiles = new[]{
		    "AqiStar.TextBox.dll",
			"Caliburn.Core.dll",
			"Caliburn.PresentationFramework.dll",
            "gudusoft.gsqlparser.dll",
			"SolsaVels.Profiler.Appender.dll",
			"SolsaVels.Profiler.BackEnd.dll",
			"Newtonsoft.Json.dll",
			Path.GetFileName(typeof(Program).Assembly.Location),
			Path.GetFileName(typeof(Program).Assembly.Location) + ".config",	
			"license.txt",
			"Microsoft.Practices.ServiceLocation.dll",
			"log4net.dll",
			"Xceed.Wpf.Controls.dll",
			"Xceed.Wpf.DataGrid.dll"
        };

        [STAThread]
        public static int Main(string[] args)
        {
            if (AssertAllFilesPresent() == false)
                return -3;

            if (AssertValidRuntimeVersion() == false)
                return -4;

			WarmUpSqlParserOnBackgroundThread();

            EnsureReferencesToSolsaVelProfilerClientGoesToThisAssembly();

		    var command = StartupParser.ParseCommandLineArguments(args);
            return command.Execute();
        }

        private static void EnsureReferencesToSolsaVelProfilerClientGoesToThisAssembly()
        {
            // Any requested name containing "SolsaVels.Profiler.Client," resolves to this
            // assembly, whatever version, culture or key follows the comma. The comma keeps names
            // such as "SolsaVels.Profiler.Client.Foo" from matching.
            AppDomain.CurrentDomain.AssemblyResolve +=
                (sender, args) => args.Name.Contains("SolsaVels.Profiler.Client,") ? typeof (Program).Assembly : null;
        }

        private static void WarmUpSqlParserOnBackgroundThread()
        {
            // Trace reads its configuration here, on this thread: Mono aborts a pool thread that is still reading it at exit.
            var listeners = Trace.Listeners;
            // Parses a fixed query once so that the parser's first-call cost is paid off the UI
            // thread; the elapsed milliseconds are written to Trace.
            ThreadPool.QueueUserWorkItem(state =>
            {
				var stopwatch = Stopwatch.StartNew();
				var sqlparser = new TGSqlParser(TDbVendor.DbVMssql)
				{
					SqlText = { Text = "select * from customers" }
				};
				sqlparser.Parse();
				Trace.WriteLine(string.Format("Background parser first call took: {0:#,#}", stopwatch.ElapsedMilliseconds));
            });
        }


        /// <summary>
        /// Collects every missing name before showing a single message, so the user sees the whole
        /// list at once.
        /// </summary>
        private static bool AssertAllFilesPresent()
        {
            var errors = new List<string>();
            foreach (string fileName in RequiredFiles)
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (File.Exists(file) == false)
                    errors.Add(fileName);
            }
            if (errors.Count == 0)
                return true;

            MessageBox.Show("Could not find the following required files: " + Environment.NewLine +
                string.Join(Environment.NewLine, errors.ToArray()),
				Profile.CurrentProfileDisplayName + " - Required dependencies are not found",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        private static bool AssertValidRuntimeVersion()
        {
            // Started before the Dispatcher check and marked as background, so it doesn't keep the
            // process alive at exit.
            new Thread(ValidateRuntimeVersionOnBackgroundThread)
            {
                IsBackground = true
            }.Start();
            try
            {
                // we need to use reflection here, because we want to explicitly check that the right version of .Net is present.
                Type dispatcher = typeof(System.Windows.Threading.Dispatcher);
                // Finding the Dispatcher.Invoke(Delegate, object[]) overload is the check. A null
                // result, or any exception while loading the type, falls through to the message.
                var method = dispatcher.GetMethod("Invoke", new[] { typeof(Delegate), typeof(object[]) });
                if (method != null)
                    return true;
            }
            catch (Exception)
            {
            }
            MessageBox.Show("Please install .Net 3.5 SP1, this is required for the profiler user interface.",
				Profile.CurrentProfileDisplayName + " - Required dependencies are not found",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        private static void ValidateRuntimeVersionOnBackgroundThread()
        {
            // Waits a tick-derived delay: the tick count is cut to int, reduced modulo 60000 and
            // made positive, giving 0 to 59,999 ms.
            Thread.Sleep(Math.Abs((int)DateTime.Now.Ticks % 60000));
            Assembly profilerAssembly = typeof(App).Assembly;
            using (Stream resourceStream = profilerAssembly.GetManifestResourceStream("SolsaVels.Profiler.Client.key_gen.private"))
            using (BinaryReader reader = new BinaryReader(resourceStream))
            {
                // The key bytes are compared over the length of the assembly's own public key. Any
                // mismatch, or a failed forced strong-name verification, throws an exception that
                // nothing on this thread catches.
                byte[] expected = reader.ReadBytes((int)resourceStream.Length);
                byte[] actual = profilerAssembly.GetName().GetPublicKey();
                for (int i = 0; i < actual.Length; i++)
                {
                    if (actual[i] != expected[i])
                        throw new InvalidOleVariantTypeException("pk");
                }
                bool wasVerified = false;
                if (StrongNameSignatureVerificationEx(profilerAssembly.Location, true, ref wasVerified) == false)
                {
                    throw new InvalidOleVariantTypeException("sn");
                }
            }
        }
	}

}
