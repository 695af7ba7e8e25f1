/*
 * A user control with empty markup; the constructor only loads that XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
    public partial class FilterBySessionsGeneratedFromStaticFilesView : UserControl
    {
        public FilterBySessionsGeneratedFromStaticFilesView()
        {
            InitializeComponent();
        }
    }
}
