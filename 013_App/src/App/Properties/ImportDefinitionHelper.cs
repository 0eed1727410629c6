using System;
using GalteZa.Extensions;

namespace App.Properties
{
	/// <summary>
	/// Tells the demand-driven calculators among the grid data importer definitions, by the unique
	/// ids their add-in gives them: the table views import their tables automatically, and the
	/// import menus list them after the other importers.
	/// </summary>
	internal static class ImportDefinitionHelper
	{
		private static readonly Guid AverageDailyUsageCalculator = new Guid("{d2ea1c91-b2b7-4ff1-846c-8e72de242600}");

		private static readonly Guid DecoupledLeadTimesCalculator = new Guid("{4812d1d1-8702-4131-8dee-aab37bd4f2ca}");

		private static readonly Guid BufferZoneSizesCalculator = new Guid("{c0727ad1-9a18-4e4e-a213-51073641e014}");

		private static readonly Guid QualifiedSpikeDemandCalculator = new Guid("{85a62051-5d9a-4ce6-8366-7537b8fcfbbc}");

		/// <summary>True for the average daily usage calculator.</summary>
		public static bool IsAverageDailyUsageCalculator(IGridDataImporterDefinition definition) => definition.UniqueID == AverageDailyUsageCalculator;

		/// <summary>True for the decoupled lead times calculator.</summary>
		public static bool IsDecoupledLeadTimesCalculator(IGridDataImporterDefinition definition) => definition.UniqueID == DecoupledLeadTimesCalculator;

		/// <summary>True for the buffer zone sizes calculator.</summary>
		public static bool IsBufferZoneSizesCalculator(IGridDataImporterDefinition definition) => definition.UniqueID == BufferZoneSizesCalculator;

		/// <summary>True for the qualified spike demand calculator.</summary>
		public static bool IsQualifiedSpikeDemandCalculator(IGridDataImporterDefinition definition) => definition.UniqueID == QualifiedSpikeDemandCalculator;

		/// <summary>True for any of the four calculators.</summary>
		public static bool IsDemandDrivenCalculator(IGridDataImporterDefinition definition) => IsAverageDailyUsageCalculator(definition) || IsDecoupledLeadTimesCalculator(definition) || IsBufferZoneSizesCalculator(definition) || IsQualifiedSpikeDemandCalculator(definition);

		/// <summary>The calculators, under the name the import binding menu uses.</summary>
		public static bool IsRestricted(IGridDataImporterDefinition definition) => IsDemandDrivenCalculator(definition);
	}
}
