/*
 * Keeps the session's selected tab index in a two-way multi-binding. Convert reads it from the
 * SessionPresenter in values[0], and ConvertBack writes it to the presenter held by
 * ApplicationModel.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SolsaVels.Profiler.Client.Model;
using Microsoft.Practices.ServiceLocation;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(object[]), typeof(int))]
	public class TabIndexConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var presenter = ((SessionPresenter)values[0]);
			var model = values[1] as IStatementModel;
			if(model != null)
			{
				// Converting also changes state: when the statement model has no alerts, tab 1 is
				// replaced by tab 0.
				if(model.Alerts.Count == 0 && presenter.SelectedTabIndex == 1)
				{
					presenter.SelectedTabIndex = 0;
				}
			}
			return presenter.SelectedTabIndex;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			ServiceLocator.Current.GetInstance<ApplicationModel>().SessionPresenter.SelectedTabIndex = System.Convert.ToInt32(value);
			return null;
		}
	}
}
