/*
 * Defines custom control types. The two watermark controls keep a read-only HasText flag in step
 * with their Text and IsEnabled values through metadata callbacks, and expose a WatermarkText
 * string for their styles to read. IconButton and ValidityIndicator add nothing to their bases.
 */
using System.Windows.Controls;
using System.Windows;

namespace SolsaVels.Profiler.Client.Controls
{
	public class IconButton: Button
	{
		public IconButton()
		{
		}
	}

	public class ValidityIndicator : ContentControl
	{
		public ValidityIndicator()
		{
		}
	}

	public class WatermarkComboBox : ComboBox
	{
		/// <summary>
		/// HasText can only be written through HasTextPropertyKey, so outside code and bindings can
		/// read it but never set it.
		/// </summary>
		public static readonly DependencyProperty HasTextProperty;
		private static readonly DependencyPropertyKey HasTextPropertyKey;
		public static readonly DependencyProperty WatermarkTextProperty;

		static WatermarkComboBox()
		{
			// Points the default style lookup at this type, so the control takes its own theme
			// style instead of the one for ComboBox.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkComboBox), new FrameworkPropertyMetadata(typeof(WatermarkComboBox)));
			// Hooks Text and IsEnabled changes on this subclass only, leaving plain ComboBox
			// metadata unchanged.
			ComboBox.TextProperty.OverrideMetadata(typeof(WatermarkComboBox), new FrameworkPropertyMetadata(TextPropertyChanged));
			UIElement.IsEnabledProperty.OverrideMetadata(typeof(WatermarkComboBox), new FrameworkPropertyMetadata(IsEnabledPropertyChanged));
			HasTextPropertyKey = DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(WatermarkComboBox), new FrameworkPropertyMetadata(false));
			HasTextProperty = HasTextPropertyKey.DependencyProperty;
			WatermarkTextProperty = DependencyProperty.Register("WatermarkText", typeof(string), typeof(WatermarkComboBox), new PropertyMetadata(string.Empty));
		}
		public string WatermarkText
		{
			get
			{
				return (string)GetValue(WatermarkTextProperty);
			}
			set 
			{
				SetValue(WatermarkTextProperty, value);
			}
		}

		public bool HasText
		{
			get 
			{
				return (bool)GetValue(HasTextProperty);
			}
		}

		/// <summary>
		/// A disabled box always reports HasText true, whatever its content; on re-enabling, the
		/// flag is recomputed from Text, so empty text gives false.
		/// </summary>
		private static void IsEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var cb = (WatermarkComboBox)sender;

			if (!cb.IsEnabled)
			{
				cb.SetValue(HasTextPropertyKey, true);
			}
			else
			{
				cb.SetValue(HasTextPropertyKey, cb.Text.Length > 0);
			}
		}

		/// <summary>
		/// Writes HasText only when the computed value differs. This runs while disabled too, so
		/// clearing the text of a disabled box sets HasText false.
		/// </summary>
		private static void TextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var cb = (WatermarkComboBox)sender;
			bool hasText = cb.Text.Length > 0;
			if (hasText != cb.HasText)
			{
				cb.SetValue(HasTextPropertyKey, hasText);				
			}
		}
	}

	/// <summary>
	/// Uses the same HasText and watermark scheme as WatermarkComboBox, applied to the Text and
	/// IsEnabled of TextBox.
	/// </summary>
	public class WatermarkTextBox : TextBox
	{
		public static readonly DependencyProperty HasTextProperty;
		private static readonly DependencyPropertyKey HasTextPropertyKey;
		public static readonly DependencyProperty WatermarkTextProperty;

		static WatermarkTextBox()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(typeof(WatermarkTextBox)));
			TextBox.TextProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(TextPropertyChanged));
			UIElement.IsEnabledProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(IsEnabledPropertyChanged));
			HasTextPropertyKey = DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(WatermarkTextBox), new FrameworkPropertyMetadata(false));
			HasTextProperty = HasTextPropertyKey.DependencyProperty;
			WatermarkTextProperty = DependencyProperty.Register("WatermarkText", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(string.Empty));
		}
		public string WatermarkText
		{
			get
			{
				return (string)GetValue(WatermarkTextProperty);
			}
			set 
			{
				SetValue(WatermarkTextProperty, value);
			}
		}

		public bool HasText
		{
			get 
			{
				return (bool)GetValue(HasTextProperty);
			}
		}

		/// <summary>
		/// As in the combo box, disabling forces HasText true and enabling recomputes it from the
		/// text length.
		/// </summary>
		private static void IsEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var textBox = (WatermarkTextBox)sender;

			if (!textBox.IsEnabled)
			{
				textBox.SetValue(HasTextPropertyKey, true);
			}
			else
			{
				textBox.SetValue(HasTextPropertyKey, textBox.Text.Length > 0);
			}
		}

		private static void TextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var textBox = (WatermarkTextBox)sender;
			bool hasText = textBox.Text.Length > 0;
			if (hasText != textBox.HasText)
			{
				textBox.SetValue(HasTextPropertyKey, hasText);				
			}
		}
	}
}
