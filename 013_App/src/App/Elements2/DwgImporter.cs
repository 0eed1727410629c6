/*
 * Reads a DWG file into a DxfModel for the shared import base. It reports progress at 0.1 before
 * the read and 0.5 after it. Any exception from the read becomes a null model with its message in
 * the error.
 */
namespace App.Elements2
{
	using System;
	using WW.Cad.IO;
	using WW.Cad.Model;
	using Presentation;
	using App.ResourceLocations;
	using App.Interop;

	internal class DwgImporter : global::App.EditHelpers.DxfImporterBase
	{
		public DwgImporter(string text1, ImportOptions config)
			: base(text1, config)
		{
		}

		protected override DxfModel ModelFrom(string fileName, IProgressReporter tracker, out string error)
		{
			error = null;
			DxfModel result;
			try
			{
				tracker.OnProgress("Reading file", 0.10000000149011612);
				result = DwgReader.Read(fileName);
				// Reading only advances progress to the halfway mark.
				tracker.OnProgress("Reading file", 0.5);
			}
			catch (Exception ex)
			{
				error = ex.Message;
				result = null;
			}
			return result;
		}
	}
}
