/*
 * Registers the buffer zone sizes calculator with the host in the same shape as the average daily
 * usage definition. It supplies a fixed name, a resource description and icon, a constant GUID
 * identity, two string settings named CalculationStartDate and NumberOfDays, and a factory method.
 * Each call to CreateInstance builds a new BufferZoneSizesCalculator from the given context.
 */
using System;
using System.Drawing;
using GalteZa.Extensions;
using Resources = DdmrpCalculators.Properties.Resources;

namespace DdmrpCalculators
{
    [RequiresGetLocalTableRecords]
    public class BufferZoneSizesCalculatorDefinition : IGridDataImporterDefinition
    {
        public string Name => "Buffer Zone Sizes Calculator";

        public string Description => Resources.Description_BufferZoneSizesCalculator;

        public Image Icon => Resources.Image_BufferZoneSizes;

        public Guid UniqueID => Guid;

        public void DefineSchema(IGridDataSchema schema)
        {
            // The property keys are the names the created calculator must look up; display names
            // and descriptions come from this calculator's own resources.
            var calculationStartDateProperty = schema.OverallProperties.AddStringProperty("CalculationStartDate");
            calculationStartDateProperty.DisplayName = Resources.DisplayName_BufferZoneSizesCalculator_CalculationStartDate;
            calculationStartDateProperty.Description = Resources.Description_BufferZoneSizesCalculator_CalculationStartDate;

            var numberOfDaysProperty = schema.OverallProperties.AddStringProperty("NumberOfDays");
            numberOfDaysProperty.DisplayName = Resources.DisplayName_BufferZoneSizesCalculator_NumberOfDays;
            numberOfDaysProperty.Description = Resources.Description_BufferZoneSizesCalculator_NumberOfDays;
        }

        public IGridDataImporter CreateInstance(IGridDataImporterContext context)
        {
            return new BufferZoneSizesCalculator(context);
        }

        /// <summary>
        /// A fixed GUID, distinct from the average daily usage definition's, identifies this
        /// definition.
        /// </summary>
        private static readonly Guid Guid = new Guid("{c0727ad1-9a18-4e4e-a213-51073641e014}");
    }
}
