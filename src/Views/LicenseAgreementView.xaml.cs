/*
 * Shows the license agreement in a dialog by loading license.txt from the application's base
 * directory as plain text into a new FlowDocument once the window has loaded. If the file is
 * absent, File.OpenRead throws inside the Loaded handler.
 */
using System;
using System.IO;
using System.Windows;
using SolsaVels.Profiler.Client.Controls;
using System.Windows.Documents;

namespace SolsaVels.Profiler.Client.Views
{
	/// <summary>
	/// Interaction logic for LicenseAgreementView.xaml
	/// </summary>
	public partial class LicenseAgreementView : DialogWindow
	{
		public LicenseAgreementView()
		{
			InitializeComponent();
			Loaded += delegate
			{
				var doc = new FlowDocument();
				var textFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt");
				using (var stream = File.OpenRead(textFile))
				{
					var range = new TextRange(doc.ContentStart, doc.ContentEnd);
					// DataFormats.Text loads the file as unformatted text, replacing the empty
					// range of the new document.
					range.Load(stream, DataFormats.Text);
				}

				AgreementReader.Document = doc;
			};
		}
	}
}
