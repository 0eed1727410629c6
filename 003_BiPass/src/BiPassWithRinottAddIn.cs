/*
 * Adds an add-in variant that extends BiPassAddIn with an Indifference Zone parameter and creates
 * its runner with the Rinott stage enabled. The definition class registers it under its own GUID
 * and resources, and creates a new BiPassWithRinottAddIn each time. The validation override checks
 * the new parameter, then defers to the base method, which decides the result from the shared
 * failureReason.
 */
using GalteZa;
using GalteZa.Extensions;
using System;
using P = BiPass.Properties;

namespace BiPass
{
    public class BiPassWithRinottAddInDefinition : IExperimentationAddInDefinition
    {
        public string Name
        {
            get { return P.Resources.BiPassWithRinottAddIn_Name; }
        }

        public string Description
        {
            get { return P.Resources.BiPassWithRinottAddIn_Description; }
        }

        public System.Drawing.Image Icon
        {
            get { return P.Resources.BiPassWithRinottAddIn_Icon; }
        }

        public Guid UniqueID
        {
            get { return MY_ID; }
        }

        public IExperimentationAddIn CreateExperimentationAddIn(IExperiment experiment)
        {
            return new BiPassWithRinottAddIn();
        }

        private static readonly Guid MY_ID = new Guid("{b79ff5b4-482c-400f-b8d3-9f3cb0a2cfed}");
    }

    public class BiPassWithRinottAddIn : BiPassAddIn
    {
        /// <summary>
        /// The runner reads this name as the literal "Indifference Zone", so the two must stay
        /// equal.
        /// </summary>
        internal const string EXPERIMENT_INDIFFERENCE_ZONE = "Indifference Zone";
        private readonly string EXPERIMENT_INDIFFERENCE_ZONE_DESCRIPTION = P.Resources.Experiment_IndifferenceZone_Description;
        private IExperimentParameter _indifferenceZoneParameter;

        public override void Initialize(IExperimentationAddInInitializationContext context)
        {
            base.Initialize(context);

            // Defined after the base parameters; its empty default fails to parse in the runner
            // until a value is entered.
            _indifferenceZoneParameter = context.DefineParameter(EXPERIMENT_INDIFFERENCE_ZONE, ExperimentParameterType.Real, null, EXPERIMENT_INDIFFERENCE_ZONE_DESCRIPTION, string.Empty);
        }

        public override bool ExperimentParameterValueChanging(IExperiment experiment, IExperimentParameter parameter, string proposedValue, ref string failureReason)
        {
            // A value such as "0" parses and sets the non-positive message. The base call then
            // matches none of its own parameters but returns false because failureReason is set.
            if (ReferenceEquals(parameter, _indifferenceZoneParameter))
            {
                if (!TryParseDouble(proposedValue, out var d, ref failureReason))
                {
                    return false;
                }

                if (d <= 0.0)
                {
                    failureReason = P.Resources.InputValidation_IndifferenceZoneLessThanOrEqualToZero;
                }
            }

            return base.ExperimentParameterValueChanging(experiment, parameter, proposedValue, ref failureReason);
        }

        /// <summary>
        /// Returns the IExperimentRunner.
        /// </summary>
        public override IExperimentRunner ExperimentRunner
        {
            // true turns on the Rinott switch in the runner's round loop.
            get { return new BiPassExperimentRunner(true); }
        }
    }
}
