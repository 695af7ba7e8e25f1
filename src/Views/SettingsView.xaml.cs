/*
 * Dialog window for the settings that SettingsPresenter edits; OK confirms, Cancel or Escape
 * discards.
 */
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class SettingsView : DialogWindow
	{
		public SettingsView()
		{
			InitializeComponent();
		}
	}
}
