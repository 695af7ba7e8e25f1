/*
 * Shows a string in a read-only text box and lets the user copy it. Setting Text pushes the new
 * value into _textBox through the property-changed callback, and CopyClick reads back from that
 * box, copying the selection if there is one and the whole text otherwise, through SafeClipboard's
 * retrying write.
 */
using System.Windows;
using System.Windows.Controls;
using SolsaVels.Profiler.Client.Infrastructure;

namespace SolsaVels.Profiler.Client.Controls
{
	/// <summary>
	/// Interaction logic for SyntaxHighlighter.xaml
	/// </summary>
	public partial class SyntaxHighlighter
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SyntaxHighlighter),
		                                                                                     new PropertyMetadata(TextChanged));

		public SyntaxHighlighter()
		{
			InitializeComponent();
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				var highlighter = (SyntaxHighlighter)d;
				highlighter._textBox.IsReadOnly = false;
				// A null value is shown as an empty box, and the box is writable only for the
				// length of this assignment.
				highlighter._textBox.Text = e.NewValue!=null ? e.NewValue.ToString() : string.Empty;
				highlighter._textBox.IsReadOnly = true;
			}
		}

		private void CopyClick(object sender, RoutedEventArgs e)
		{
			if(_textBox.Selection.TextLength == 0)
			{
				if(string.IsNullOrEmpty(_textBox.Text)==false)
				{
					SafeClipboard.SetText(_textBox.Text);
				}
			}
			else
			{
				SafeClipboard.SetText(_textBox.Selection.Text);
			}
			
		}
	}
}
