/*
 * A dialog window whose constructor only loads its XAML through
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
