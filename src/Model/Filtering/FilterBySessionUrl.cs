/*
 * Filters open sessions by whether their URL contains a given text, matched case-insensitively
 * with the invariant culture. Contains chooses whether matching sessions are kept or excluded.
 * Setting Url also announces IsValid, which stays false until a non-empty text is entered.
 */
using System;
using System.ComponentModel;
using SolsaVels.Profiler.BackEnd.Bridge;
using SolsaVels.Profiler.BackEnd.Profiles;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	[DisplayName("[[sessions]] by URL")]
	public class FilterBySessionUrl : AbstractFilter
	{
		private bool contains = true;
		private string url;

		public bool[] SupportedOperators
		{
			get { return new[] {true, false}; }
		}

		public override bool IsValid
		{
			get { return !string.IsNullOrEmpty(Url); }
		}

		public bool Contains
		{
			get { return contains; }
			set
			{
				contains = value;
				NotifyOfPropertyChange("Contains");
				NotifyOfPropertyChange("ToolTip");
			}
		}

		public string Url
		{
			get { return url; }
			set
			{
				url = value;
				NotifyOfPropertyChange("Url");
				NotifyOfPropertyChange("IsValid");
			}
		}

		public override string ToolTip
		{
			get { return Profile.Current.Translate("[[sessions]] with url " + (Contains ? null : "not ") + "contains: '") + Url + "'."; }
		}

		public override bool IsValidOpenSession(IFilterableSessionSnapshot snapshot)
		{
			// A session with no URL never contains the text, so it passes only when the filter is
			// set to exclude matches.
			if (string.IsNullOrEmpty(snapshot.Url))
			{
				return !Contains;
			}
			// Example: Url "orders" is found in "/Shop/Orders/5", so that session passes when
			// Contains is true and fails when it is false.
			bool itContains = snapshot.Url.IndexOf(Url, StringComparison.InvariantCultureIgnoreCase) != -1;
			return itContains == Contains;
		}
	}
}
