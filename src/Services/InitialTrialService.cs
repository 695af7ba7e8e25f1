/*
 * Runs a 15-minute trial that starts when a user registers. The ticket is a file under local
 * application data whose alternate data stream holds 16 bytes read back as a Guid, with bytes 8 to
 * 15 holding the start time. A background timer checks the ticket every minute. Once the window
 * has passed, it asks on the UI thread for a license file and closes the main window if none is
 * accepted.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using log4net;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Util;

namespace SolsaVels.Profiler.Client.Services
{
	public static class InitialTrialService
	{
		private const int InitialTrialTimeInMinutes = 15;
		private static System.Threading.Timer _timer;

		public static void StartTrial(string fullNmae, string email, string company)
		{
			// When a ticket already exists, CreateTrialTicket returns false, so an existing trial
			// is neither rewritten nor given a timer here.
			if (CreateTrialTicket(fullNmae, email, company))
			{
				StartTrialBackgroundTimer();
			}
		}

		public static void StartTrialBackgroundTimer()
		{
			// Only one timer runs at a time.
			if (_timer != null)
				return;
			_timer = new System.Threading.Timer(
				state => ValidateThatUserInTriallTime());

			// The first check comes 10 seconds after start, and later checks come every minute.
			_timer.Change(TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(1));
		}
		
		private static void ValidateThatUserInTriallTime()
		{
			if (IsInInitialTrialMode() == false)
			{
				// The timer is disposed and cleared before the prompt so that no further checks
				// are scheduled.
				_timer.Dispose();
				_timer = null;
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					if (PromptUserForLicenseFile() == false)
						Application.Current.MainWindow.Close();
				}));
			}
		}

		private static bool CreateTrialTicket(string fullNmae, string email, string company)
		{
			if (GetTrialTicket() != null)
				return false;
			long ticks = DateTime.Now.ToBinary();
			byte[] signatureBytes = Guid.NewGuid().ToByteArray();
			
			// The last 8 bytes of a fresh Guid are replaced by the current time from
			// DateTime.ToBinary, and IsInInitialTrialMode reads them back at the same offset.
			Array.Copy(BitConverter.GetBytes(ticks), 0, signatureBytes, 8, 8);
			var ticketFile = GetTrialTicketFilePath();
			Directory.CreateDirectory(Path.GetDirectoryName(ticketFile));
            File.WriteAllText(ticketFile, string.Format("FullName={0}; Email={1}; Company={2};", fullNmae, email, company));
			AlternativeDataStreamFileUtil.Write(signatureBytes, ticketFile, "md5-signature");
		    return true;
		}

		public static Guid? GetTrialTicket()
		{
			string path = GetTrialTicketFilePath();
			Guid ticket;
			try
			{
				ticket = new Guid(AlternativeDataStreamFileUtil.ReadBytes(path, "md5-signature"));
			}
			catch (Exception)
			{
				// Any failure reading or converting the stream, such as a missing file or stream,
				// counts as having no ticket.
				return null;
			}
			return ticket;
		}

		private static bool PromptUserForLicenseFile()
		{
			var message = Profile.CurrentProfileDisplayName + " requires a valid license. If you requested a trial, please check your email for a trial license.";

			using (var dialog = new LicensePromptPresenter(isCanRequestTrial: true))
				return dialog.ShowDialog(LicensingDescription.LocalLicenseFile, message) == true;
		}

		public static bool IsInInitialTrialMode()
		{
			string ticketFile = GetTrialTicketFilePath();

			if (File.Exists(ticketFile) == false)
				return false;
			
			var ticket = GetTrialTicket();

			if (ticket == null)
				return false;

			long ticketTime = BitConverter.ToInt64(ticket.Value.ToByteArray(), 8);
			var ticketDateTime = DateTime.FromBinary(ticketTime);

			if (ticketDateTime == DateTime.MinValue)
				return false;

			var timeSinceAppStarted = DateTime.Now - ticketDateTime;

			// Example: a ticket written 16 minutes ago, or one dated after the current clock,
			// falls outside the trial.
			if (timeSinceAppStarted.TotalMinutes > InitialTrialTimeInMinutes ||
				timeSinceAppStarted.TotalMinutes < 0)// let's not support overflow in time
			{
				return false;
			}

			return true;
		}

		private static string GetTrialTicketFilePath()
		{
			string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			return Path.Combine(appData, Path.Combine(
				Profile.CurrentProfileDisplayName,
				"TrialTicket"));
		}
	}
}
