/*
 * A dialog window with empty markup; the constructor only loads that XAML through
 * InitializeComponent.
 */
using System.Windows;
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views.RemoteConnections
{
    public partial class ConnectToProductionView : DialogWindow
    {
        public ConnectToProductionView()
        {
            InitializeComponent();
        }
    }
}
