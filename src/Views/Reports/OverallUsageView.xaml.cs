/*
 * Shows the overall usage report. When the current profile doesn't support ClassSize, it removes
 * the entities section and its splitter from the grid.
 */
using System.Windows.Controls;
using SolsaVels.Profiler.BackEnd.Profiles;

namespace SolsaVels.Profiler.Client.Views.Reports
{
	/// <summary>
	/// Interaction logic for OverallUsageView.xaml
	/// </summary>
	public partial class OverallUsageView : UserControl
	{
		public OverallUsageView()
		{
		    InitializeComponent();
		    if (Profile.Current.Supports(SupportedFeatures.ClassSize))
		        return;
		    // Both the row definitions and their child elements are removed, so the remaining rows
		    // keep the space.
		    MainGrid.RowDefinitions.Remove(SplitterRow);
		    MainGrid.RowDefinitions.Remove(EntitiesRow);
		    MainGrid.Children.Remove(Splitter);
		    MainGrid.Children.Remove(Entities);
		}
	}
}
