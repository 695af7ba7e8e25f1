/*
 * Asks for an .html path, writes the current model there as HTML, then opens the file with its
 * associated program.
 */
using System;
using System.Diagnostics;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;
using Microsoft.Win32;

namespace SolsaVels.Profiler.Client.Commands
{
	public class ExportFile : CommandBase
	{
		private readonly ApplicationModel _model;

		public ExportFile( ApplicationModel model)
		{
			_model = model;
		}

		public override void Execute(object parameter)
		{
			var dialog = new SaveFileDialog
			             	{
			             		Filter = "Profiler Output Export (.html)|*.html",
								Title = Profile.CurrentProfileDisplayName
			             	};
			// A cancelled or closed dialog returns false or null, so nothing is exported.
			if (dialog.ShowDialog() != true)
				return;
			_model.TrackingService.Track("Reports", "Html Export");
			_model.ExportModelAsHtml(dialog.FileName);
			// Any failure to open the file is discarded, and the written export stays in place.
			try
			{
				Process.Start(dialog.FileName);
			}
			catch (Exception)
			{

			}
			
		}
	}
}
