/*
 * A dialog window, named DiffViewWindow in its markup, showing two sessions side by side; the
 * constructor only loads that XAML through InitializeComponent.
 */
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Controls;
using SolsaVels.Profiler.Client.Model;
using Caliburn.Core;

namespace SolsaVels.Profiler.Client.Views
{
    public partial class DiffView : DialogWindow
    {
        public DiffView()
        {
            InitializeComponent();
        }
    }
}
