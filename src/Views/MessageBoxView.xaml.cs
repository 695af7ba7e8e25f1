/*
 * Dialog window showing a MessagePresenter's message with an OK button.
 */
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	public partial class MessageBoxView : DialogWindow
	{
		public MessageBoxView()
		{
			InitializeComponent();
		}
	}
}
