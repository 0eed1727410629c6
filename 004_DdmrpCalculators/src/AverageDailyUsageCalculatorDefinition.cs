/*
 * Registers the average daily usage calculator with the host. It supplies a fixed display name, a
 * resource-based description and icon, a constant GUID as its identity, two string settings, and a
 * factory that builds the calculator. The setting keys CalculationStartDate and NumberOfDays are
 * the ones AverageDailyUsageCalculator.GetDataSummary reads, so renaming either one here needs the
 * same change there.
 */
using System;
using System.Drawing;
using GalteZa.Extensions;
using Resources = DdmrpCalculators.Properties.Resources;

namespace DdmrpCalculators
{
    [RequiresGetLocalTableRecords]
    public class AverageDailyUsageCalculatorDefinition : IGridDataImporterDefinition
    {
        public string Name => "Average Daily Usage Calculator";

        public string Description => Resources.Description_AverageDailyUsageCalculator;

        public Image Icon => Resources.Image_AverageDailyUsage;

        /// <summary>
        /// Returns the same constant on every call, so the identity stays stable.
        /// </summary>
        public Guid UniqueID => Guid;

        public void DefineSchema(IGridDataSchema schema)
        {
            // Both settings are stored as strings, and OpenData parses them against the run setup.
            var calculationStartDateProperty = schema.OverallProperties.AddStringProperty("CalculationStartDate");
            calculationStartDateProperty.DisplayName = Resources.DisplayName_AverageDailyUsageCalculator_CalculationStartDate;
            calculationStartDateProperty.Description = Resources.Description_AverageDailyUsageCalculator_CalculationStartDate;

            var numberOfDaysProperty = schema.OverallProperties.AddStringProperty("NumberOfDays");
            numberOfDaysProperty.DisplayName = Resources.DisplayName_AverageDailyUsageCalculator_NumberOfDays;
            numberOfDaysProperty.Description = Resources.Description_AverageDailyUsageCalculator_NumberOfDays;
        }

        public IGridDataImporter CreateInstance(IGridDataImporterContext context)
        {
            return new AverageDailyUsageCalculator(context);
        }

        private static readonly Guid Guid = new Guid("{d2ea1c91-b2b7-4ff1-846c-8e72de242600}");
    }
}
