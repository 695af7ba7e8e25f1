/*
 * Dialog presenter that asks the user for a license file, checks it with a Rhino.Licensing
 * validator and copies it to the path given to ShowDialog. ShowDialog has to be called first
 * because it stores that destination path and the prompt. GetLicenseFile opens a file picker and
 * closes the dialog with a true result only when both validation and the copy succeed; otherwise
 * the reason is left in ValidationResult. The user can also register for a trial, which either
 * closes the dialog or adds a note and turns off the trial option. A third action opens the
 * purchase page in the browser.
 */
namespace SolsaVels.Profiler.Client.Model
{
    using System;
    using System.Diagnostics;
    using Microsoft.Win32;
    using Rhino.Licensing;
    using SolsaVels.Profiler.BackEnd.Profiles;
    using SolsaVels.Profiler.Client.Services;
    using SolsaVels.Profiler.Client.Views;

    public class LicensePromptPresenter : DialogPresenter
    {
        /// <summary>
        /// Destination path stored by ShowDialog; the chosen license is copied here.
        /// </summary>
        private string licenseFile;
        private string prompt;
        private string additionalMessage;
        private string validationResult;
        /// <summary>
        /// Set only by the bool constructor; the IDialogWindow constructor leaves it false.
        /// </summary>
        private bool isCanRequestTrial;

        public LicensePromptPresenter(bool isCanRequestTrial)
            : this(new LicensePromptView())
        {
            this.isCanRequestTrial = isCanRequestTrial;
        }

        public LicensePromptPresenter(IDialogWindow view)
            : base(view)
        {
        }

        public string Prompt
        {
            // Joins the base prompt and the optional extra message on separate lines, which is why
            // the AdditionalMessage setter raises a change for Prompt.
            get
            {
                if (additionalMessage != null)
                    return prompt + Environment.NewLine + additionalMessage;
                return prompt;
            }
            set
            {
                prompt = value;
                NotifyOfPropertyChange("Prompt");
            }
        }

        public string AdditionalMessage
        {
            get { return additionalMessage; }
            set
            {
                additionalMessage = value;
                NotifyOfPropertyChange("Prompt");
            }
        }

        public string ValidationResult
        {
            get { return validationResult; }
            private set
            {
                validationResult = value;
                NotifyOfPropertyChange("ValidationResult");
            }
        }

        public bool IsCanRequestTrial
        {
            get { return isCanRequestTrial; }
            set
            {
                isCanRequestTrial = value;
                NotifyOfPropertyChange("IsCanRequestTrial");
            }
        }

        public bool? ShowDialog(string licenseFile, string prompt)
        {
            // The path is stored before the dialog opens because AttemptToGetLicenseFile reads it
            // while the dialog is showing.
            this.licenseFile = licenseFile;
            Prompt = prompt;
            return base.ShowDialog();
        }

        public void GetLicenseFile()
        {
            try
            {
                // A false result, from a cancelled picker or a failed check, keeps the dialog open
                // so ValidationResult can be shown and the user can try again.
                if (AttemptToGetLicenseFile())
                    Close(true);
            }
            catch (UnauthorizedAccessException e)
            {
                // Reached only for an UnauthorizedAccessException that escapes
                // AttemptToGetLicenseFile's own catch blocks, and either answer leaves the dialog
                // open.
                var result = System.Windows.MessageBox.Show("Could not save license file:" + Environment.NewLine +
                                                            e.Message + Environment.NewLine +
                                                            "Would you like to see the FAQ entry for this error?",
                                                            Profile.CurrentProfileDisplayName, System.Windows.MessageBoxButton.YesNo);
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    Process.Start(Profile.Current.GetFaqTopic("UnlockInternetPermissions"));
                    return;
                }
            }
        }

        public void ShowTrialRegistrationWindows()
        {
            using (var presenter = new LicenseTrialRegistrationPresenter())
            {
                if (presenter.ShowDialog() == true)
                {
                    if (InitialTrialService.IsInInitialTrialMode())
                    {
                        Close(true);//trial is already active, no need to request license
                    }
                    else
                    {
                        // Without an active trial the license still has to be loaded by hand, so
                        // the prompt gains this note and the trial option is switched off.
                        AdditionalMessage =
                            "We have registered you for a trial license, please check your email for the provided license and attach it here.";
                        IsCanRequestTrial = false;
                    }
                }
            }
        }

        public void OpenTheUserBrowserOnTheBuyLicensePage()
        {
            Process.Start(Profile.Current.RootUrl + "/buy");

        }

        private bool AttemptToGetLicenseFile()
        {
            // Cleared first so that a message from an earlier attempt is not left showing after a
            // cancelled or successful attempt.
            ValidationResult = null;

            var openFileDialog = new OpenFileDialog
            {
                Filter = "License Files (*.xml)|*.xml|All files (*.*)|*.*",
                Title = "Locate Your License",
                RestoreDirectory = true
            };
            if (openFileDialog.ShowDialog() != true)
                return false;

            var licenseValidator = LicensingModel.CreateLicenseValidator(openFileDialog.FileName);
            // Turns off later re-checks so that this validator serves only the single assertion
            // below.
            licenseValidator.DisableFutureChecks();
            try
            {
                licenseValidator.AssertValidLicense();
            }
            catch (NotValidLicenseFileException e)
            {
                ValidationResult = e.Message;
                return false;
            }
            catch (LicenseNotFoundException)
            {
                ValidationResult = "The file you selected is not a valid license.";
                // LicenseType is read after the failure, so an expired trial gets an extra line on
                // the message.
                if (licenseValidator.LicenseType == LicenseType.Trial)
                    ValidationResult += Environment.NewLine + "The trial period has expired!";
                return false;
            }
            catch (Exception e)
            {
                ValidationResult = "The file you selected is not a valid license.";
                ValidationResult += Environment.NewLine + e.Message;
                return false;
            }

            try
            {
                // Only copy the license if it is not the same place already
                var fileSource = System.IO.Path.GetFullPath(openFileDialog.FileName);
                // Both paths are made full and compared case-insensitively, so picking the file
                // that already sits at the destination skips File.Copy, which cannot copy a file
                // onto itself.
                var fileDestination = System.IO.Path.GetFullPath(licenseFile);
                if (!fileSource.Equals(fileDestination, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Overwrite is true, so an older license already at the destination is
                    // replaced.
                    System.IO.File.Copy(openFileDialog.FileName, licenseFile, true);
                }
            }
            catch (Exception e)
            {
                // The license passed validation, but a failed copy still returns false, so the
                // dialog does not close.
                ValidationResult = "The file you selected is a valid license but the profiler could not copy it to its permentant location because: ";
                ValidationResult += Environment.NewLine + e.Message;
                return false;
            }
            return true;
        }
    }
}
