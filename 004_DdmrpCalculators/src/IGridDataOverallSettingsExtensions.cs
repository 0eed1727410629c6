namespace DdmrpCalculators
{
    using DdmrpCalculators.Properties;
    using GalteZa;
    using GalteZa.Extensions;
    using System;

    /// <summary>
    /// Provides extensions to the <see cref="IGridDataOverallSettings"/> class.
    /// </summary>
    public static class IGridDataOverallSettingsExtensions
    {
        /// <summary>
        /// Tries to get the value of the "CalculationStartDate" property.
        /// </summary>
        /// <param name="settings">The <see cref="IGridDataOverallSettings"/> settings.</param>
        /// <param name="runSetup">The <see cref="IRunSetup"/> run setup.</param>
        /// <param name="calculationStartDate">Returns the value of the property.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the property value was successfully retrieved; otherwise, <see langword="false"/>.</returns>
        public static bool TryGetCalculationStartDatePropertyValue(this IGridDataOverallSettings settings, IRunSetup runSetup, out DateTime calculationStartDate, out string failureMessage)
        {
            var calculationStartDateProperty = settings.Properties["CalculationStartDate"];
            failureMessage = null;

            var calculationStartDateString = Convert.ToString(calculationStartDateProperty.Value);

            // An empty setting defaults to the run's starting time.
            if (string.IsNullOrEmpty(calculationStartDateString))
            {
                calculationStartDate = runSetup.StartingTime;
            }
            else if (!DateTime.TryParse(calculationStartDateString, out calculationStartDate))
            {
                failureMessage = string.Format(Resources.Error_InvalidDateTimeString, calculationStartDateString, calculationStartDateProperty.Name);
                return false;
            }

            // The time of day is dropped, so every result starts at midnight.
            calculationStartDate = calculationStartDate.Date;

            return true;
        }

        /// <summary>
        /// Tries to get the value of the "NumberOfDays" property.
        /// </summary>
        /// <param name="settings">The <see cref="IGridDataOverallSettings"/> settings.</param>
        /// <param name="runSetup">The <see cref="IRunSetup"/> run setup.</param>
        /// <param name="numberOfDays">Returns the value of the property.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the property value was successfully retrieved; otherwise, <see langword="false"/>.</returns>
        public static bool TryGetNumberOfDaysPropertyValue(this IGridDataOverallSettings settings, IRunSetup runSetup, out int numberOfDays, out string failureMessage)
        {
            var numberOfDaysProperty = settings.Properties["NumberOfDays"];
            failureMessage = null;

            var numberOfDaysString = Convert.ToString(numberOfDaysProperty.Value);

            if (string.IsNullOrEmpty(numberOfDaysString))
            {
                // An empty setting derives the day count from the run length, rounded up, so 36
                // hours gives 2 days; an open-ended or non-positive run gives 1.
                numberOfDays = runSetup.EndingTimeType == RunEndingTimeType.Unspecified || DateTime.Compare(runSetup.EndingTime, runSetup.StartingTime) <= 0 ? 1 : (int)Math.Ceiling((runSetup.EndingTime - runSetup.StartingTime).TotalDays);
            }
            else if (!int.TryParse(numberOfDaysString, out numberOfDays) || numberOfDays <= 0)
            {
                failureMessage = string.Format(Resources.Error_InvalidPositiveInteger, numberOfDaysString, numberOfDaysProperty.Name);
                return false;
            }

            return true;
        }
    }
}
