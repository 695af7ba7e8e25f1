/*
 * A user control drawing one row of the session diff; the constructor only loads that XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Views
{
    public partial class DiffStatementModelRowTemplate : UserControl
    {
        public DiffStatementModelRowTemplate()
        {
            InitializeComponent();
        }
    }
}
