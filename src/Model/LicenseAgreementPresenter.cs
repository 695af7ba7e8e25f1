/*
 * Records acceptance of the license agreement as a file in the profile settings directory. Only
 * the file's existence is checked later; its dated text is informational.
 */
using System;
using System.IO;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Views;
using log4net;

namespace SolsaVels.Profiler.Client.Model
{
	public class LicenseAgreementPresenter : DialogPresenter<LicenseAgreementView>, IDisposable
	{
		private const string EulaAgreementFileName = "agreedToEula.txt";

		public LicenseAgreementPresenter()
			: this(new LicenseAgreementView())
		{
		}

		public LicenseAgreementPresenter(IDialogWindow view)
			: base(view)
		{
		}

		public bool HasAgreementBeenAccepted()
		{
			string agreementFile = Path.Combine(Profile.SettingsDirectory, EulaAgreementFileName);
			return File.Exists(agreementFile);
		}

		public void AcceptAgreement()
		{
			string agreementFile = Path.Combine(Profile.SettingsDirectory, EulaAgreementFileName);
			// File.CreateText overwrites any earlier file, and the dialog is closed with a true
			// result only once the write has completed without throwing.
			using (var stream = File.CreateText(agreementFile))
			{
				stream.WriteLine(String.Format("EULA Agreement accepted on {0}.", DateTime.Now));
			}

			Close(true);
		}

		/// <summary>
		/// Disposing closes the view directly rather than closing it with a dialog result.
		/// </summary>
		public override void Dispose()
		{
			View.Close();
		}
	}
}
