/*
 * Tracking service whose members all do nothing. It is handed out when tracking is switched off,
 * so callers can call Track and Dispose without checking.
 */
using System;

namespace SolsaVels.Profiler.Client.Tracking
{
    public class NullTrackingService : ITrackingService, IDisposable
    {
        public void Dispose()
        {
        }

        public void Track(string category, string action)
        {
        }

        public void Track(string category, string action, string label)
        {
        }

        public void Track(string category, string action, string label, int? value)
        {
        }

        public void Initialize()
        {
        }
    }
}
