/*
 * Code-behind for the main window toolbar, which only loads its markup on construction; its
 * buttons are bound in the markup.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	/// <summary>
	/// Interaction logic for MainWindowToolbar.xaml
	/// </summary>
	public partial class MainWindowToolbar : UserControl
	{
		public MainWindowToolbar()
		{
			InitializeComponent();
		}
	}
}
