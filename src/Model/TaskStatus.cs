/*
 * Immutable-by-constructor record of a background task's progress: completion flag, message text,
 * error text, and counts of loaded and waiting messages.
 */
using Caliburn.PresentationFramework;
using System.Windows;
using System.Windows.Threading;

namespace SolsaVels.Profiler.Client.Model
{
	public class TaskStatus
    {
        public TaskStatus(bool complete, string messageText, int loadedMsgs, int waitingMsgs, string exceptionMessage)
        {
            Complete = complete;
            MessageText = messageText;
            LoadedMsgs = loadedMsgs;
            WaitingMsgs = waitingMsgs;
            ExceptionMessage = exceptionMessage;
        }

        public string ExceptionMessage { get; private set; }

        public bool Complete { get; private set; }

        public string MessageText { get; private set; }


	    /// <summary>
	    /// Unlike the other properties, the two counts have public setters and can change after
	    /// construction.
	    /// </summary>
	    public int LoadedMsgs { get; set; }

	    public int WaitingMsgs { get; set; }
    }
}
