/*
 * Dialog window for the license prompt that only loads its markup on construction.
 */
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
    public partial class LicensePromptView : DialogWindow
    {
    	public LicensePromptView()
        {
            InitializeComponent();
        }
    }
}
