/*
 * A license validator that sets the subscription endpoint and logs invalidation and
 * duplicate-license events. After the base checks, it also requires the license's profile to match
 * the running application profile.
 */
using System;
using SolsaVels.Profiler.BackEnd.Profiles;
using Rhino.Licensing;

namespace SolsaVels.Profiler.Client.Model
{
	internal sealed class ProfilerLicenseValidator : LicenseValidator
	{
		private const string SubscriptionEndpointUrl = "http://subscriptions.example/Subscriptions.svc";

		public ProfilerLicenseValidator(string publicKey, string licensePath)
			: base(publicKey, licensePath)
		{
			Initialize();
		}

		public ProfilerLicenseValidator(string publicKey, string licensePath, string licenseServerUrl, Guid clientId)
			: base(publicKey, licensePath, licenseServerUrl, clientId)
		{
			Initialize();
		}

		/// <summary>
		/// Both constructors run this, so every instance gets the endpoint and the logging
		/// handlers. These handlers only log; dialogs come from other subscribers.
		/// </summary>
		private void Initialize()
		{
			SubscriptionEndpoint = SubscriptionEndpointUrl;
			LicenseInvalidated += OnLicenseInvalidated;
			MultipleLicensesWereDiscovered += OnMultipleLicensesWereDiscovered;
		}

		private void OnMultipleLicensesWereDiscovered(object sender, Rhino.Licensing.Discovery.DiscoveryHost.ClientDiscoveredEventArgs clientDiscoveredEventArgs)
		{
			AbstractLicenseValidator.Logger.ErrorFormat(
				"A duplicate license was found at {0} for user {1}. User Id: {2}. Both licenses were disabled!",
				clientDiscoveredEventArgs.MachineName, clientDiscoveredEventArgs.UserName, clientDiscoveredEventArgs.UserId);
		}

		private void OnLicenseInvalidated(InvalidationType invalidationType)
		{
			AbstractLicenseValidator.Logger.Error("The license have expired and can no longer be used");
		}

		public override void AssertValidLicense()
		{
			// The base check runs first and throws on an invalid license, so the profile check
			// below sees only licenses that passed it.
			base.AssertValidLicense();
			string profile;
			// If the license has no "prof" attribute, profile stays null and is passed to IsMatch
			// as is.
			LicenseAttributes.TryGetValue("prof", out profile);

			// A "Uber" license is accepted for every profile without the IsMatch check.
			if (profile == "Uber")
				return;

			// A mismatch is logged and thrown as NotValidLicenseFileException, naming both the
			// license profile and the current one.
			if (Profile.Current.IsMatch(profile) == false)
			{
				AbstractLicenseValidator.Logger.WarnFormat("Not accepting '{0}' license for '{1}'", profile,
					 Profile.CurrentProfileDisplayName);
				throw new NotValidLicenseFileException("The license you provided isn't valid for this profile of the application." +
									   Environment.NewLine +
									   "License is for: '" + profile + "' " +
									   "but the current application profile is: " + Profile.CurrentProfileDisplayName);
			}

			AbstractLicenseValidator.Logger.DebugFormat("License accepted for {0}", Profile.CurrentProfileDisplayName);
		}
	}
}
