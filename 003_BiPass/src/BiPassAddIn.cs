/*
 * Declares the experiment-level and response-level parameters for a simulation-experiment add-in,
 * and checks the values a user proposes for them before they are accepted. Initialize defines five
 * experiment parameters and keeps the returned objects. The validation and list-value callbacks
 * recognise a parameter by reference against those stored objects, so Initialize has to run before
 * they can match anything. ResponseAdded gives each response a Weight parameter. The
 * ExperimentRunner property hands back a BiPassExperimentRunner, which later reads these values by
 * the same names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalteZa;
using GalteZa.Extensions;
using P = BiPass.Properties;

namespace BiPass
{
    public class BiPassAddIn : IExperimentationAddIn
    {
        /// <summary>
        /// BiPassExperimentRunner looks parameters up with these same constants, so a renamed
        /// constant changes both sides together.
        /// </summary>
        protected internal const string EXPERIMENT_CONFIDENCE_LEVEL = "Confidence Level";
        protected internal const string EXPERIMENT_INITIAL_REPLICATIONS = "Initial Replications";
        protected internal const string EXPERIMENT_MAXIMUM_REPLICATIONS = "Maximum Replications";
        protected internal const string EXPERIMENT_LOWER_BOUND = "Lower Bound";
        protected internal const string EXPERIMENT_OBJECTIVE_TYPE = "Objective Type";
        /// <summary>
        /// Defaults are strings because parameters are defined with string values; "-Infinity"
        /// parses under the invariant culture to negative infinity, so by default the runner's
        /// lower-bound floor has no effect.
        /// </summary>
        private protected const string EXPERIMENT_CONFIDENCE_LEVEL_DEFAULT = "0.95";
        private protected const string EXPERIMENT_INITIAL_REPLICATIONS_DEFAULT = "6";
        private protected const string EXPERIMENT_MAXIMUM_REPLICATIONS_DEFAULT = "10";
        private protected const string EXPERIMENT_LOWER_BOUND_DEFAULT = "-Infinity";
        private protected const string EXPERIMENT_OBJECTIVE_TYPE_DEFAULT = EXPERIMENT_OBJECTIVE_TYPE_SINGLE;
        /// <summary>
        /// Descriptions come from resource strings and are read per instance, unlike the const
        /// names above.
        /// </summary>
        private protected readonly string EXPERIMENT_CONFIDENCE_LEVEL_DECRIPTION = P.Resources.Experiment_ConfidenceLevel_Description;
        private protected readonly string EXPERIMENT_INITIAL_REPLICATIONS_DESCRIPTION = P.Resources.Experiment_InitialReplications_Description;
        private protected readonly string EXPERIMENT_MAXIMUM_REPLICATIONS_DESCRIPTION = P.Resources.Experiment_MaximumReplications_Description;
        private protected readonly string EXPERIMENT_LOWER_BOUND_DESCRIPTION = P.Resources.Experiment_LowerBound_Description;
        private protected readonly string EXPERIMENT_OBJECTIVE_TYPE_DESCRIPTION = P.Resources.Experiment_ObjectiveType_Description;
        private protected readonly string RESPONSE_WEIGHT_DESCRIPTION = P.Resources.Response_Weight_Description;
        /// <summary>
        /// Assigned by Initialize and compared by reference in the callbacks; null until Initialize
        /// runs.
        /// </summary>
        private protected IExperimentParameter _confidenceLevelParameter;
        private protected IExperimentParameter _initialReplicationsParameter;
        private protected IExperimentParameter _maximumReplicationsParameter;
        private protected IExperimentParameter _lowerBoundParameter;
        private protected IExperimentParameter _objectiveTypeParameter;
        /// <summary>
        /// Choices offered for the Confidence Level enum; the runner maps 0.9 and 0.95 to their own
        /// elimination constants and treats any other value as 0.99.
        /// </summary>
        private protected static readonly string[] EXPERIMENT_CONFIDENCE_LEVEL_STRINGS = new[] { EXPERIMENT_CONFIDENCE_LEVEL_90, EXPERIMENT_CONFIDENCE_LEVEL_95, EXPERIMENT_CONFIDENCE_LEVEL_99 };

        internal const string EXPERIMENT_CONFIDENCE_LEVEL_90 = "0.9";
        internal const string EXPERIMENT_CONFIDENCE_LEVEL_95 = "0.95";
        internal const string EXPERIMENT_CONFIDENCE_LEVEL_99 = "0.99";

        /// <summary>
        /// Choices for Objective Type; the runner compares the value with the Single Objective
        /// string and treats anything else as weighted.
        /// </summary>
        private protected static readonly string[] EXPERIMENT_OBJECTIVE_TYPE_STRINGS = new[] { EXPERIMENT_OBJECTIVE_TYPE_SINGLE, EXPERIMENT_OBJECTIVE_TYPE_MULTI_WEIGHTED };

        internal const string EXPERIMENT_OBJECTIVE_TYPE_SINGLE = "Single Objective";
        internal const string EXPERIMENT_OBJECTIVE_TYPE_MULTI_WEIGHTED = "Multi-Objective Weighted";
        /// <summary>
        /// Name of the per-response parameter; the runner reads it with the literal "Weight", so
        /// the two must stay equal.
        /// </summary>
        internal const string RESPONSE_WEIGHT = "Weight";
        private protected const string RESPONSE_WEIGHT_DEFAULT = "1";
        /// <summary>
        /// Smallest accepted replication counts; a proposed 1 is rejected with a message that
        /// includes this limit.
        /// </summary>
        private const int INITIAL_REPLICATIONS_LOWER_LIMIT = 2;
        private const int MAXIMUM_REPLICATIONS_LOWER_LIMIT = 2;

        /// <summary>
        /// Virtual so the Rinott variant can define its indifference zone after these five
        /// parameters.
        /// </summary>
        public virtual void Initialize(IExperimentationAddInInitializationContext context)
        {
            _confidenceLevelParameter = context.DefineParameter(EXPERIMENT_CONFIDENCE_LEVEL, ExperimentParameterType.Enum, null, EXPERIMENT_CONFIDENCE_LEVEL_DECRIPTION, EXPERIMENT_CONFIDENCE_LEVEL_DEFAULT);
            _initialReplicationsParameter = context.DefineParameter(EXPERIMENT_INITIAL_REPLICATIONS, ExperimentParameterType.Integer, null, EXPERIMENT_INITIAL_REPLICATIONS_DESCRIPTION, EXPERIMENT_INITIAL_REPLICATIONS_DEFAULT);
            _maximumReplicationsParameter = context.DefineParameter(EXPERIMENT_MAXIMUM_REPLICATIONS, ExperimentParameterType.Integer, null, EXPERIMENT_MAXIMUM_REPLICATIONS_DESCRIPTION, EXPERIMENT_MAXIMUM_REPLICATIONS_DEFAULT);
            _lowerBoundParameter = context.DefineParameter(EXPERIMENT_LOWER_BOUND, ExperimentParameterType.Real, null, EXPERIMENT_LOWER_BOUND_DESCRIPTION, EXPERIMENT_LOWER_BOUND_DEFAULT);
            _objectiveTypeParameter = context.DefineParameter(EXPERIMENT_OBJECTIVE_TYPE, ExperimentParameterType.Enum, null, EXPERIMENT_OBJECTIVE_TYPE_DESCRIPTION,
                EXPERIMENT_OBJECTIVE_TYPE_DEFAULT);
        }

        /// <summary>
        /// Returns true only when failureReason ends up empty, so the result also depends on any
        /// reason already present on entry; the Rinott override relies on this by setting a reason
        /// and then calling here. A parse failure returns false at once, while a range failure only
        /// sets the reason and falls through. Example: "1" for Initial Replications parses, is
        /// below 2, and returns false with the lower-limit message. Unmatched parameters pass
        /// unless a reason was already set.
        /// </summary>
        public virtual bool ExperimentParameterValueChanging(IExperiment experiment, IExperimentParameter parameter, string proposedValue, ref string failureReason)
        {
            if (ReferenceEquals(parameter, _initialReplicationsParameter))
            {
                if (!TryParseInteger(proposedValue, out int d, ref failureReason))
                {
                    return false;
                }

                if (d < INITIAL_REPLICATIONS_LOWER_LIMIT)
                {
                    failureReason = string.Format(P.Resources.InputValidation_InitialReplicationsLowerLimit, INITIAL_REPLICATIONS_LOWER_LIMIT);
                }
            }
            else if (ReferenceEquals(parameter, _maximumReplicationsParameter))
            {
                if (!TryParseInteger(proposedValue, out int d, ref failureReason))
                {
                    return false;
                }

                if (d < MAXIMUM_REPLICATIONS_LOWER_LIMIT)
                {
                    failureReason = string.Format(P.Resources.InputValidation_MaximumReplicationsLowerLimit, MAXIMUM_REPLICATIONS_LOWER_LIMIT);
                }
            }
            else if (ReferenceEquals(parameter, _confidenceLevelParameter))
            {
                // Only emptiness is checked here; a value outside the offered list is not
                // rejected.
                if (string.IsNullOrEmpty(proposedValue))
                {
                    failureReason = P.Resources.InputValidation_ConfidenceLevelMustBeSpecified;
                }
            }
            else if (ReferenceEquals(parameter, _lowerBoundParameter))
            {
                // Only parseability is checked, so any real value is accepted, including the
                // default -Infinity.
                if (!TryParseDouble(proposedValue, out var d, ref failureReason))
                {
                    return false;
                }
            }

            return string.IsNullOrEmpty(failureReason);
        }

        /// <summary>
        /// Supplies choices for the two enum parameters and null for any other parameter.
        /// </summary>
        public IEnumerable<string> GetExperimentParameterListValues(IExperiment experiment, IExperimentParameter parameter)
        {
            if (ReferenceEquals(parameter, _confidenceLevelParameter))
            {
                return EXPERIMENT_CONFIDENCE_LEVEL_STRINGS;
            }
            
            if (ReferenceEquals(parameter, _objectiveTypeParameter))
            {
                return EXPERIMENT_OBJECTIVE_TYPE_STRINGS;
            }

            return null;
        }

        /// <summary>
        /// Gives the response a Weight parameter defaulting to 1; in weighted mode the runner
        /// multiplies it by the sign of the response's objective.
        /// </summary>
        public void ResponseAdded(IResponseParametersDefinitionContext context)
        {
            context.DefineParameter(RESPONSE_WEIGHT, ExperimentParameterType.Real, null, RESPONSE_WEIGHT_DESCRIPTION, RESPONSE_WEIGHT_DEFAULT);
        }

        /// <summary>
        /// Matches by name, ignoring case, because response parameters are not stored for a
        /// reference check. Zero and negatives are rejected because the direction comes from the
        /// objective, not from the weight's sign. Example: "-2" parses but sets the positive-weight
        /// message and returns false.
        /// </summary>
        public bool ResponseParameterValueChanging(IExperimentResponse response, IExperimentParameter parameter, string proposedValue, ref string failureReason)
        {
            if (string.Equals(parameter.Name, RESPONSE_WEIGHT, StringComparison.OrdinalIgnoreCase))
            {
                if (!TryParseDouble(proposedValue, out double d, ref failureReason))
                {
                    return false;
                }

                if (d <= 0.0)
                {
                    failureReason = P.Resources.InputValidation_WeightMustBePositive;
                }
            }
            return string.IsNullOrEmpty(failureReason);
        }

        /// <summary>
        /// Returns the IExperimentRunner.
        /// </summary>
        public virtual IExperimentRunner ExperimentRunner
        {
            // Each read creates a new runner; false leaves the Rinott stage off.
            get { return new BiPassExperimentRunner(false); }
        }

        #region Intentionally unused interface methods
	    /// <summary>
	    /// No-op implementations; the Changing callbacks return true, so control values are always
	    /// accepted.
	    /// </summary>
	    public void ExperimentParameterValueChanged(IExperiment experiment, IExperimentParameter parameter) {}
        public void ControlAdded(IControlParametersDefinitionContext context) {}
        public void ControlRemoved(IExperimentControl control) {}
        public bool ControlValueChanging(IExperimentControl control, string proposedValue, ref string failureReason) { return true; }
        public void ControlValueChanged(IExperimentControl control) {}
        public bool ControlParameterValueChanging(IExperimentControl control, IExperimentParameter parameter, string proposedValue, ref string failureReason) { return true; }
        public void ControlParameterValueChanged(IExperimentControl control, IExperimentParameter parameter) { }
        public IEnumerable<string> GetControlParameterListValues(IExperimentControl control, IExperimentParameter parameter) { return null; }
        public IEnumerable<string> GetResponseParameterListValues(IExperimentResponse response, IExperimentParameter parameter) { return null; }
        public string LoadTimeMessage { get { return null; } }
        public void ResponseRemoved(IExperimentResponse response) {}
        public void ResponseParameterValueChanged(IExperimentResponse response, IExperimentParameter parameter) {}
        public void Terminate() {}
        #endregion

        /// <summary>
        /// Parses with NumberStyles.Any and the invariant culture, so "1,000" reads as 1000 and a
        /// comma is never a decimal separator; on failure it sets the invalid-real message and
        /// returns false with d left at 0.
        /// </summary>
        private protected bool TryParseDouble(string s, out double d, ref string errorMessage)
        {
            if (!double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
            {
                errorMessage = P.Resources.InputValidation_InvalidRealNumber;
                return false;
            }

            return true;
        }

        /// <summary>
        /// NumberStyles.Integer allows only surrounding whitespace and a leading sign, so "6.0" or
        /// "1,000" fail with the invalid-integer message.
        /// </summary>
        private protected bool TryParseInteger(string s, out int i, ref string errorMessage)
        {
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                errorMessage = P.Resources.InputValidation_InvalidInteger;
                return false;
            }

            return true;
        }
    }
}
