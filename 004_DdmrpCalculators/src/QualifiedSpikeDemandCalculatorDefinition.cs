/*
 * Describes the qualified spike demand calculator to the host: a fixed name, description, icon and
 * identifier, two text settings added to the schema, and a factory that creates the calculator
 * with the host's context.
 */
namespace DdmrpCalculators
{
    using DdmrpCalculators.Properties;
    using GalteZa.Extensions;
    using System;
    using System.Drawing;

    /// <summary>
    /// Defines the qualified spike demand calculator.
    /// </summary>
    [RequiresGetLocalTableRecords]
    public class QualifiedSpikeDemandCalculatorDefinition : IGridDataImporterDefinition
    {
        /// <summary>
        /// A fixed value returned by UniqueID for every instance.
        /// </summary>
        private static readonly Guid Guid = new Guid("{85a62051-5d9a-4ce6-8366-7537b8fcfbbc}");

        public string Name => "Qualified Spike Demand Calculator";

        public string Description => Resources.Description_QualifiedSpikeDemandCalculator;

        public Image Icon => Resources.Image_QualifiedSpikeDemand;

        public Guid UniqueID => Guid;

        public void DefineSchema(IGridDataSchema schema)
        {
            // Both settings are strings. Their keys match those read by
            // IGridDataOverallSettingsExtensions, where an empty value falls back to the run
            // setup, so "CalculationStartDate" and "NumberOfDays" must keep these exact names.
            var calculationStartDate = schema.OverallProperties.AddStringProperty("CalculationStartDate");
            calculationStartDate.DisplayName = Resources.DisplayName_QualifiedSpikeDemandCalculator_CalculationStartDate;
            calculationStartDate.Description = Resources.Description_QualifiedSpikeDemandCalculator_CalculationStartDate;

            var numberOfDays = schema.OverallProperties.AddStringProperty("NumberOfDays");
            numberOfDays.DisplayName = Resources.DisplayName_QualifiedSpikeDemandCalculator_NumberOfDays;
            numberOfDays.Description = Resources.Description_QualifiedSpikeDemandCalculator_NumberOfDays;
        }

        public IGridDataImporter CreateInstance(IGridDataImporterContext context)
        {
            // Each call returns a new calculator built with the given context.
            return new QualifiedSpikeDemandCalculator(context);
        }
    }
}
