/*
 * A user control whose constructor only loads its XAML.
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
