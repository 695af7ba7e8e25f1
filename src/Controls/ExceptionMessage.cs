/*
 * Content control with an Exception dependency property that defaults to null, so templates can
 * bind an exception to display; it adds no behaviour of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Controls
{
	public class ExceptionMessage : ContentControl
	{
		public static DependencyProperty ExceptionProperty =
			DependencyProperty.Register("Exception", typeof(Exception), typeof(ExceptionMessage), new PropertyMetadata(null));
		
		public Exception Exception
		{
			get { return (Exception)GetValue(ExceptionProperty); }
			set { SetValue(ExceptionProperty, value); }
		}
	}
}
