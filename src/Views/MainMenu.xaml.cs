/*
 * Code-behind for the main menu. The commands of the container and the model's own actions are
 * bound in its markup; saving and the XML export, which first ask for a file name, and the settings
 * dialog are handled here.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;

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

		private static ApplicationModel Model
		{
			get { return ServiceLocator.Current.GetInstance<ApplicationModel>(); }
		}

		private void SaveClick(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveFileDialog { Filter = "Profiler Output (.prof)|*.prof|All files (*.*)|*.*", Title = Profile.CurrentProfileDisplayName };
			if (dialog.ShowDialog() == true)
				Model.SaveModel(dialog.FileName);
		}

		private void ExportXmlClick(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveFileDialog { Filter = "Profiler Output Export (.xml)|*.xml", Title = Profile.CurrentProfileDisplayName };
			if (dialog.ShowDialog() == true)
				Model.ExportModelAsXml(dialog.FileName);
		}

		private void SettingsClick(object sender, RoutedEventArgs e)
		{
			new SettingsPresenter(UserSettings.Default).ShowDialog();
		}

		private void ExitClick(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow.Close();
		}
	}
}
