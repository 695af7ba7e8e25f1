// Stand-in for Xceed.Wpf.DataGrid (a commercial WPF grid no registry serves): only the licence key
// the client sets at start-up; the key is kept and checked by nothing.
namespace Xceed.Wpf.DataGrid
{
	public static class Licenser
	{
		private static string licenseKey;

		public static string LicenseKey
		{
			set { licenseKey = value; }
		}
	}
}
