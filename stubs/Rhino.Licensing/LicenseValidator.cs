// Stand-in for Rhino.Licensing (which no registry serves): a licence validator that refuses every
// licence. It reads no key, date or setting and contacts no server; no licence ever passes it.
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Rhino.Licensing.Discovery.DiscoveryHost;

namespace Rhino.Licensing
{
	public abstract class AbstractLicenseValidator
	{
		protected static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractLicenseValidator));

		private readonly string licensePath;
		private readonly IDictionary<string, string> licenseAttributes = new Dictionary<string, string>();
		private bool futureChecksDisabled;

		protected AbstractLicenseValidator(string licensePath)
		{
			this.licensePath = licensePath;
		}

		/// <summary>Always null: no licence is ever accepted.</summary>
		public string Name { get; private set; }

		/// <summary>Always DateTime.MinValue: no licence is ever accepted.</summary>
		public DateTime ExpirationDate { get; private set; }

		/// <summary>Always Trial: no licence is ever accepted.</summary>
		public LicenseType LicenseType { get; private set; }

		public IDictionary<string, string> LicenseAttributes
		{
			get { return licenseAttributes; }
		}

		public string SubscriptionEndpoint { get; set; }

		public event Action<InvalidationType> LicenseInvalidated;

		public event EventHandler<ClientDiscoveredEventArgs> MultipleLicensesWereDiscovered;

		/// <summary>Refuses: the file is missing, or it holds no licence this stand-in accepts.</summary>
		public virtual void AssertValidLicense()
		{
			if (!File.Exists(licensePath))
			{
				Logger.WarnFormat("Could not find license file: {0}", licensePath);
				throw new LicenseFileNotFoundException();
			}
			Logger.WarnFormat("No license is accepted: {0}", licensePath);
			throw new LicenseNotFoundException();
		}

		public void RemoveExistingLicense()
		{
			File.Delete(licensePath);
		}

		/// <summary>Nothing re-checks the licence later; the flag only records the request.</summary>
		public void DisableFutureChecks()
		{
			futureChecksDisabled = true;
		}
	}

	public class LicenseValidator : AbstractLicenseValidator
	{
		public LicenseValidator(string publicKey, string licensePath)
			: base(licensePath)
		{
		}

		/// <summary>The licence server is never contacted.</summary>
		public LicenseValidator(string publicKey, string licensePath, string licenseServerUrl, Guid clientId)
			: base(licensePath)
		{
		}
	}

	public enum LicenseType
	{
		Trial
	}

	public enum InvalidationType
	{
		CannotGetNewLicense,
		TimeExpired
	}

	public class RhinoLicensingException : Exception
	{
		public RhinoLicensingException()
		{
		}

		public RhinoLicensingException(string message)
			: base(message)
		{
		}
	}

	public class LicenseNotFoundException : RhinoLicensingException
	{
	}

	public class LicenseFileNotFoundException : RhinoLicensingException
	{
	}

	public class FloatingLicenseNotAvialableException : RhinoLicensingException
	{
	}

	public class NotValidLicenseFileException : RhinoLicensingException
	{
		public NotValidLicenseFileException(string message)
			: base(message)
		{
		}
	}
}

namespace Rhino.Licensing.Discovery.DiscoveryHost
{
	public class ClientDiscoveredEventArgs : EventArgs
	{
		public string MachineName { get; set; }
		public string UserName { get; set; }
		public Guid UserId { get; set; }
	}
}
