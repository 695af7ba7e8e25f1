/*
 * Drives the trial registration dialog. On send it starts the local trial and posts the entered
 * name, email and company to the profile's registration URL. It then closes the dialog with a true
 * result without waiting for the post, and failures are reported later from the upload's
 * completion callback.
 */
using System;
using System.Net;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Views;
using log4net;

namespace SolsaVels.Profiler.Client.Model
{
	public class LicenseTrialRegistrationPresenter : DialogPresenter
	{
		private ILog log = LogManager.GetLogger(typeof (LicenseTrialRegistrationPresenter));

		public LicenseTrialRegistrationPresenter()
			: this(new LicenseTrialRegistrationView())
		{
		}

		public LicenseTrialRegistrationViewModel Model { get; private set; }


		public LicenseTrialRegistrationPresenter(IDialogWindow view)
			: base(view)
		{
			Model = new LicenseTrialRegistrationViewModel();
		}

		public void OnSendRegistrationRequest()
		{
			// StartTrial runs first so that, for a fresh trial, the ticket read for the tracking
			// cookie below already exists.
			InitialTrialService.StartTrial(Model.FullName, Model.Email, Model.Company);
			SendRegistrationRequest();
			Close(true);
		}

		public void SendRegistrationRequest()
		{
			var httpWebClient = new WebClient();
			httpWebClient.UploadValuesCompleted += SendRegistrationRequestCompleted;
			// The cookie carries the trial ticket Guid; if no ticket can be read, the value after
			// the equals sign is empty.
			httpWebClient.Headers["Cookie"] = string.Format("tracking-id={0}", InitialTrialService.GetTrialTicket());
			httpWebClient.UploadValuesAsync(new Uri(Profile.Current.TrialRegistrationUrl), "POST", new System.Collections.Specialized.NameValueCollection
			{
				{ "trial.fullname", Model.FullName},
				{ "trial.email", Model.Email },
				{ "trial.company", Model.Company }
			});
		}

		private void SendRegistrationRequestCompleted(object sender, UploadValuesCompletedEventArgs uploadValuesCompletedEventArgs)
		{
			// Only errors are handled; a successful upload needs no action here.
			if (uploadValuesCompletedEventArgs.Error != null)
			{
				log.Error("Could not start trial ", uploadValuesCompletedEventArgs.Error);
				
				var messagePresenter = new MessagePresenter
				{
					Title = "Could not connect to trial server",
					Message = "Failed to connect to trial server, trial was not started" 
						+ Environment.NewLine + uploadValuesCompletedEventArgs.Error.Message
				};
				messagePresenter.ShowDialog();
			}
		}
	}
}
