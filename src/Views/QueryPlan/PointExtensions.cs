using System.Windows;

namespace SolsaVels.Profiler.Client.Views.QueryPlan
{
	public static class PointExtensions
	{
		public static Point Add(this Point origin, double x, double y)
		{
			return new Point(origin.X + x, origin.Y + y);
		}
	}
}
