/*
 * Code-behind for a dialog view that only loads its markup; it inherits the fade, Escape and
 * default-button closing of DialogWindow.
 */
using System.Windows;
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
    /// <summary>
    /// Interaction logic for LicenseTrialRegistrationView.xaml
    /// </summary>
    public partial class LicenseTrialRegistrationView : DialogWindow
    {
        public LicenseTrialRegistrationView()
        {
            InitializeComponent();
        }

    }
}
