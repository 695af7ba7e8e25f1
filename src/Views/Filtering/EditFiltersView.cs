/*
 * A dialog window whose code-behind does nothing beyond loading its markup in the constructor.
 * Any behaviour comes from the markup and the DialogWindow base class.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.PresentationFramework.Triggers.Conventions;
using SolsaVels.Profiler.BackEnd.Filtering;
using SolsaVels.Profiler.BackEnd.Model;
using SolsaVels.Profiler.BackEnd.ProfilingInformation;
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views.Filtering
{
    public partial class EditFiltersView : DialogWindow
    {
        public EditFiltersView()
        {
            InitializeComponent();
        }
    }
}
