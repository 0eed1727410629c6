/*
 * Immutable holder that bundles a grid data name, its overall settings and file services for code
 * reading them through IGridDataSummaryContext.
 */
using GalteZa;
using GalteZa.Extensions;

namespace App.Support
{
    internal class GridDataSummaryContext : IGridDataSummaryContext
    {
		private readonly IGridDataOverallSettings settings;

		public IGridDataOverallSettings Settings
		{
			get
			{
				return settings;
			}
		}

		private readonly string gridDataName;

		public string GridDataName
		{
			get
			{
				return gridDataName;
			}
		}

		private readonly IFileServices fileServices;

		public IFileServices FileServices
		{
			get
			{
				return fileServices;
			}
		}

		public GridDataSummaryContext(string gridDataName, IGridDataOverallSettings settings, IFileServices fileServices)
		{
			// Values are stored as given, with no null checks.
			this.settings = settings;
			this.gridDataName = gridDataName;
			this.fileServices = fileServices;
		}
    }
}
