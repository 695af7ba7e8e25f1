/*
 * A user control with empty markup; its constructor only loads that XAML.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
    public partial class FilterByNotTransactionView : UserControl
    {
        public FilterByNotTransactionView()
        {
            InitializeComponent();
        }
    }
}
