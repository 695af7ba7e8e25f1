/*
 * A user control whose constructor only loads its XAML through InitializeComponent.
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
