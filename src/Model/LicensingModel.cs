/*
 * Holds the license state shown in the client and runs license checks through a
 * ProfilerLicenseValidator. The validator is built at construction and uses a license server from
 * app settings when one is configured. ConfirmLicense validates it and prompts for a license file
 * on failure. UpdateLicenseInfo copies the license type, name and expiry into notifying
 * properties. If the user declines the prompts raised by invalidation, duplicate-license events or
 * DeactivateLicense, the process ends.
 */
using System;
using System.Configuration;
using System.Windows;
using Caliburn.Core;
using Caliburn.Core.Invocation;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Services;
using log4net;
using Rhino.Licensing;
using Rhino.Licensing.Discovery.DiscoveryHost;

namespace SolsaVels.Profiler.Client.Model
{
	public class LicensingModel : PropertyChangedBase
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(LicensingModel));
		private int? daysLeftInLicense;
		private bool isRegistered;
		private string licensedTo;
		/// <summary>
		/// Replaced by UpdateValidator after a new license file is chosen, so later reads go to the
		/// new instance.
		/// </summary>
		private ProfilerLicenseValidator licenseValidator;

		public LicensingModel()
		{
			licenseValidator = CreateLicenseValidator(LicensingDescription.LocalLicenseFile);
			licenseValidator.LicenseInvalidated += LicenseValidatorOnLicenseInvalidated;
			licenseValidator.MultipleLicensesWereDiscovered += LicenseValidatorOnMultipleLicensesWereDiscovered;
		}

		private void LicenseValidatorOnMultipleLicensesWereDiscovered(object sender, ClientDiscoveredEventArgs args)
		{
			logger.InfoFormat("Duplicate license discovered. Show an error dialog.");
			// The dialog is built and shown on the UI thread. Unless it returns true, meaning a
			// license was supplied, the process exits with code -1337.
			Execute.OnUIThread(() =>
							   {
								   var message = string.Format("A duplicate license was found at {0} for user {1}. You cannot use the same license on two machines concurrently. Each user has to have his own license!", args.MachineName, args.UserName) +
											 Environment.NewLine + "Consider buying more licenses.";

								   var presenter = new LicensePromptPresenter(false);
								   if (presenter.ShowDialog(LicensingDescription.LocalLicenseFile, message) != true)
									   Environment.Exit(-1337);
							   });
		}

		public string LicensedTo
		{
			get { return licensedTo; }
			set
			{
				licensedTo = value;
				NotifyOfPropertyChange("LicensedTo");
			}
		}

		public int? DaysLeftInLicense
		{
			get { return daysLeftInLicense; }
			set
			{
				daysLeftInLicense = value;
				NotifyOfPropertyChange("DaysLeftInLicense");
			}
		}

		public bool IsRegistered
		{
			get { return isRegistered; }
			set
			{
				isRegistered = value;
				NotifyOfPropertyChange("IsRegistered");
				// IsTrial is derived from IsRegistered, so its change is announced here as well.
				NotifyOfPropertyChange("IsTrial");
			}
		}

		public bool IsTrial
		{
			get { return !IsRegistered; }
		}

		internal static ProfilerLicenseValidator CreateLicenseValidator(string licenseFile)
		{
			// A failure reading the setting is logged and treated as no server, which gives a
			// validator that checks only the local file.
			string licenseServer = null;
			try
			{
				licenseServer = ConfigurationManager.AppSettings["licenseServer"];
			}
			catch (Exception e)
			{
				logger.Error("Error when trying to get 'licenseServer' from configuration", e);
			}
			return CreateLicenseValidator(licenseServer, licenseFile);
		}

		private static ProfilerLicenseValidator CreateLicenseValidator(string licenseServer, string licenseFile)
		{
			// With a server URL, the validator also receives the user id from user settings as its
			// client id.
			return (string.IsNullOrEmpty(licenseServer))
				? new ProfilerLicenseValidator(LicensingDescription.PublicKey, licenseFile)
				: new ProfilerLicenseValidator(LicensingDescription.PublicKey, licenseFile, licenseServer, UserSettings.Default.UserId);
		}

		private static void LicenseValidatorOnLicenseInvalidated(InvalidationType invalidationType)
		{
			logger.InfoFormat("Got invalidation notification " + invalidationType);

			Execute.OnUIThread(() =>
							   {
								   string message;
								   // CannotGetNewLicense gets a lease message; every other
								   // invalidation type is reported as expiry.
								   if (invalidationType == InvalidationType.CannotGetNewLicense)
									   message = "Could not renew license lease, it is likely that the licensing service has run out of licenses." +
											 Environment.NewLine + "Consider buying more licenses.";
								   else
									   message = "The license has expired, cannot continued working with an expired license." +
											 Environment.NewLine + "Add a valid license to continue working with the profiler.";


								   var presenter = new LicensePromptPresenter(false);
								   if (presenter.ShowDialog(LicensingDescription.LocalLicenseFile, message) != true)
									   Environment.Exit(-1337);
							   }
				);
		}

		public void UpdateLicenseInfo()
		{
			// Any non-trial license counts as registered, and only a registered license shows a
			// licensee name.
			IsRegistered = (licenseValidator.LicenseType != LicenseType.Trial);
			LicensedTo = IsRegistered
							 ? licenseValidator.Name
							 : null;

			// An expiry of MinValue or MaxValue shows no day count. Otherwise the remaining days
			// plus one are rounded with Math.Round's default to-even rule. For example, an expiry
			// 36 hours away gives 1.5 + 1 = 2.5, which rounds to 2.
			DaysLeftInLicense =
				licenseValidator.ExpirationDate == DateTime.MaxValue ||
					licenseValidator.ExpirationDate == DateTime.MinValue
					? null
					: (int?) Math.Round((licenseValidator.ExpirationDate - DateTime.Now).TotalDays + 1);
		}

		public void DeactivateLicense()
		{
			// The current license is removed before prompting, so declining the prompt leaves no
			// license and the application exits.
			licenseValidator.RemoveExistingLicense();
			var message = "To continue using " + Profile.CurrentProfileDisplayName + ", you must provide another license.";
			if (PromptUserForLicenseFile(message, false))
			{
				UpdateValidator();
				UpdateLicenseInfo();
			}
			else
			{
				MessageBox.Show("Since a new license was not provided, the application will now exit.", "No license was provided",
								MessageBoxButton.OK, MessageBoxImage.Exclamation);
				Environment.Exit(-1337);
			}
		}

		private void UpdateValidator()
		{
			// The replacement reads only the local license file, with no license server.
			// AssertValidLicense throws here if the chosen file does not validate.
			licenseValidator = new ProfilerLicenseValidator(LicensingDescription.PublicKey, LicensingDescription.LocalLicenseFile);
			licenseValidator.AssertValidLicense();
		}

		public void RegisterLicense()
		{
			// Declining the prompt leaves the current validator and the license info unchanged.
			if (PromptUserForLicenseFile("Please select a new license.", false))
			{
				UpdateValidator();
				UpdateLicenseInfo();
			}
		}

		/// <summary>
		/// Returns true when the license validates. On a known failure it prompts for a license
		/// file, then gives the license a second check below. If showDialogIfLicenseDoesNotExists
		/// is false, those known failures return false at once. A RhinoLicensingException not
		/// caught earlier always prompts, whatever the flag.
		/// </summary>
		public bool ConfirmLicense(bool showDialogIfLicenseDoesNotExists)
		{
			string message;

			try
			{
				licenseValidator.AssertValidLicense();
				return true;
			}
			catch (FloatingLicenseNotAvialableException)
			{
				message =
					"There are no free floating licenses available " + Environment.NewLine +
						"on the licensing server." + Environment.NewLine +
						"Reduce the number of concurrent users of the " + Environment.NewLine +
						"profiler or purchase more licenses.";
				if (showDialogIfLicenseDoesNotExists == false)
					return false;
				if (PromptUserForLicenseFile(message, false) == false)
					return false;
			}
			catch (LicenseNotFoundException)
			{
				message =
					"The installed license for " + Profile.CurrentProfileDisplayName + " is not valid.";

				// For a trial license, the message adds that the trial period has run out.
				if (licenseValidator.LicenseType == LicenseType.Trial)
					message += " The trial period has expired!";

				if (showDialogIfLicenseDoesNotExists == false)
					return false;
				if (PromptUserForLicenseFile(message, false) == false)
					return false;
			}
			catch (LicenseFileNotFoundException)
			{
				if (showDialogIfLicenseDoesNotExists == false)
					return false;
				// Only the missing-file case lets the prompt offer a trial.
				if (PromptUserForLicenseFile(
					Profile.CurrentProfileDisplayName + " requires a valid license.", true) == false)
					return false;
			}
			catch (RhinoLicensingException e)
			{
				if (PromptUserForLicenseFile(e.Message, false) == false)
					return false;
			}

			// Second chance, reached only after a prompt returned true. Initial trial mode accepts
			// at once and starts its timer. Otherwise the same validator is asserted again, and
			// any exception here is logged and turned into false.
			try
			{
				if (IsInInitialTrialMode())
					return true;

				licenseValidator.AssertValidLicense();
				return true;
			}
			catch (Exception e)
			{
				logger.Warn("Second chance license validation has failed, closing application", e);
				return false;
			}
		}

		private static bool IsInInitialTrialMode()
		{
			bool isInInitialTrialMode = InitialTrialService.IsInInitialTrialMode();
			if (isInInitialTrialMode)
			{
				InitialTrialService.StartTrialBackgroundTimer();
			}
			return isInInitialTrialMode;
		}

		/// <summary>
		/// The prompt is given the local license file path, the same path the constructor's
		/// validator reads. Only a true dialog result counts as success, and the presenter is
		/// disposed afterwards.
		/// </summary>
		private static bool PromptUserForLicenseFile(string reason, bool isCanRequestTrial)
		{
			using (var presenter = new LicensePromptPresenter(isCanRequestTrial))
			{
				return presenter.ShowDialog(LicensingDescription.LocalLicenseFile, reason) == true;
			}
		}
	}
}
