/*
 * Turns the command-line arguments into a single start-up command and manages a console for a
 * process that otherwise has none. Parsing fills the static CurrentArguments and then picks one of
 * four commands: exit on bad arguments, GUI, headless command line or shutdown. On the first
 * write, console output attaches to the parent process's console or allocates a new one.
 * FreeConsoleIfNeeded detaches it again, and a static flag records which state holds.
 */
using System;
using System.Runtime.InteropServices;

namespace SolsaVels.Profiler.Client.Startup
{
    public class StartupParser
    {
        /// <summary>
        /// True from the first console write until FreeConsoleIfNeeded runs. It keeps attaching to
        /// once per period and lets FreeConsole run only when a console was taken.
        /// </summary>
        private static bool wasAttachedToConsole;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(int dwProcessId);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        public static ProfArguments CurrentArguments;


        public static IStartupCommand ParseCommandLineArguments(string[] args)
        {
            try
            {
                CurrentArguments = new ProfArguments();


                if (Parser.ParseArguments(args, CurrentArguments, WriteLineToConsole) == false)
                {
                    var usage = Parser.ArgumentsUsage(typeof(ProfArguments));
                    WriteLineToConsole(usage);
                    return new ExitCommand();
                }

                // GuiMode is true only when neither flag is set. If both CmdLineMode and Shutdown
                // are set, the command-line command wins over shutdown.
                if (CurrentArguments.GuiMode)
                    return new StandardGuiCommand();

                if (CurrentArguments.CmdLineMode)
                    return new CommandLineCommand(CurrentArguments.SpecifiedPortOrDefaultPort, CurrentArguments.File,CurrentArguments.InputFile, CurrentArguments.ReportFormat);
                if (CurrentArguments.Shutdown)
                    return new ShutdownCommand(CurrentArguments.SpecifiedPortOrDefaultPort);

                return new StandardGuiCommand();
            }
            finally
            {
                // The console is released even when a command is returned, so usage text is
                // finished before the chosen command runs; later writes attach again.
                FreeConsoleIfNeeded();
            }
        }

        public static void FreeConsoleIfNeeded()
        {
            if (wasAttachedToConsole == false)
                return;
            FreeConsole();
            wasAttachedToConsole = false;
        }

        public static void WriteLineToConsole(string message)
        {
            if(wasAttachedToConsole == false)
            {
                // AttachConsole(-1) attaches to the parent process's console; if that fails, a new
                // console is allocated. The blank line written first separates this output from
                // what the console already shows.
                if(AttachConsole(-1) == false)
                {//Console has no parent process to attach to
                    AllocConsole();
                }
                wasAttachedToConsole = true;
                Console.WriteLine();
            }
            Console.WriteLine(message);
        }

        /// <summary>
        /// Uses the same attach logic as WriteLineToConsole but writes without a line break, so the
        /// caller can continue the line.
        /// </summary>
        public static void WriteToConsole(string message)
        {
            if (wasAttachedToConsole == false)
            {
                if (AttachConsole(-1) == false)
                {//Console has no parent process to attach to
                    AllocConsole();
                }
                wasAttachedToConsole = true;
                Console.WriteLine();
            }
            Console.Write(message);
        }
    }
}
