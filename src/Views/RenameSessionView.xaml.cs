/*
 * Once the dialog is built, it focuses the name box and selects its text, so that typing replaces
 * the current name.
 */
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class RenameSessionView : DialogWindow
	{
		public RenameSessionView()
		{
			InitializeComponent();
			SessionNameTextBox.Focus();
			SessionNameTextBox.SelectAll();
		}
	}
}
