/*
 * Reads a DXF file into a DxfModel. The reader's own progress events go to the caller's reporter,
 * scaled into the first half of the range. An exception during the read yields a null model and
 * puts its message in the error.
 */
namespace App.Elements2
{
	using System;
	using WW.Cad.Base;
	using WW.Cad.IO;
	using WW.Cad.Model;
	using Presentation;
	using App.ResourceLocations;
	using App.Interop;

	internal class DxfImporter : global::App.EditHelpers.DxfImporterBase
	{
		public DxfImporter(string text1, ImportOptions config)
			: base(text1, config)
		{
		}

		protected override DxfModel ModelFrom(string fileName, IProgressReporter tracker, out string error)
		{
			ProgressRelay relay = new DxfImporter.ProgressRelay();
			relay.reporter = tracker;
			error = null;
			DxfModel dxfModel;
			try
			{
				relay.reporter.OnProgress("Reading file", 0.009999999776482582);
				dxfModel = DxfReader.Read(fileName, new ProgressEventHandler(relay.OnReaderProgress));
				relay.reporter.OnProgress("Reading file", 0.5);
			}
			catch (Exception ex)
			{
				error = ex.Message;
				dxfModel = null;
			}
			return dxfModel;
		}

		private sealed class ProgressRelay
		{
			public IProgressReporter reporter;

			internal void OnReaderProgress(object sender, ProgressEventArgs e)
			{
				// Halving maps the reader's fraction into the first half of the range, so a reader
				// value of 0.6 is reported as 0.3.
				this.reporter.OnProgress("Reading file", e.Progress / 2f);
			}
		}
	}
}
