// Stand-in for AqiStar.TextBox (a third-party SQL text box that no registry serves): a read-only
// WPF text box with the members the client uses.
namespace AqiStar
{
	public class TextBox : System.Windows.Controls.TextBox
	{
		public static string LicenseKey { get; set; }

		public TextSelection Selection
		{
			get { return new TextSelection(SelectedText); }
		}
	}

	public class TextSelection
	{
		public TextSelection(string text)
		{
			Text = text ?? "";
		}

		public string Text { get; private set; }

		public int TextLength
		{
			get { return Text.Length; }
		}
	}
}
