/*
 * Records events by category and action, optionally with a label and a nullable integer value.
 */
using System;

namespace SolsaVels.Profiler.Client.Tracking
{
	public interface ITrackingService : IDisposable
	{
		void Initialize();

		void Track(string category, string action);

		void Track(string category, string action, string label);

		void Track(string category, string action, string label, int? value);
	}
}
