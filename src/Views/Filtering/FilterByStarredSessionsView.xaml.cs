/*
 * Code-behind for a user control whose constructor only loads its markup, with no other logic.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
    /// <summary>
    /// Interaction logic for FilterByStarredSessionsView.xaml
    /// </summary>
    public partial class FilterByStarredSessionsView : UserControl
    {
        public FilterByStarredSessionsView()
        {
            InitializeComponent();
        }
    }
}
