/*
 * Picks the tracking implementation from the default user settings: the no-op service when
 * AvoidTrackingFeaturesUsage is set, otherwise TrackingServiceImpl.
 */
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Tracking
{
    public static class TrackingService
    {
        public static ITrackingService Create()
        {
            if (UserSettings.Default.AvoidTrackingFeaturesUsage)
                return new NullTrackingService();
            return new TrackingServiceImpl();
        }
    }
}
