/*
 * Code-behind for the main menu, which only loads its markup on construction.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	/// <summary>
	/// Interaction logic for MainMenu.xaml
	/// </summary>
	public partial class MainMenu : UserControl
	{
		public MainMenu()
		{
			InitializeComponent();
		}
	}
}
