/*
 * A dialog window whose constructor only loads its XAML. Its
 * ComboBox_SourceUpdated handler has an empty body, so a call to it changes nothing.
 */
using System.Windows.Data;
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
    public partial class EditConnectionView : DialogWindow
    {
        public EditConnectionView()
        {
            InitializeComponent();
        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
    }
}
