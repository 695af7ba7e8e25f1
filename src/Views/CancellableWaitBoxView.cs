/*
 * A dialog window showing the progress of a file load; the constructor just loads its XAML markup.
 */
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
    public partial class CancellableWaitBoxView : DialogWindow
    {
        public CancellableWaitBoxView()
        {
            InitializeComponent();
        }
    }
}
