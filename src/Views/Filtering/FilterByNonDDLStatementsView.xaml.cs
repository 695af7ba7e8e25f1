/*
 * The user control FilterByNonDDLStatementsView; its constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
    public partial class FilterByNonDDLStatementsView : UserControl
    {
        public FilterByNonDDLStatementsView()
        {
            InitializeComponent();
        }
    }
}
