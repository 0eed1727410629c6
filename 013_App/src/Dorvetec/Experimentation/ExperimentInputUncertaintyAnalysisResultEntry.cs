/*
 * Immutable result row for one input parameter: its share of the input uncertainty, and a stored
 * sensitivity whose negation is exposed as the benefit of additional samples.
 */
namespace Dorvetec.Experimentation
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal readonly struct ExperimentInputUncertaintyAnalysisResultEntry
    {
        private readonly string _inputParameterName;
        private readonly double _contribution;
        private readonly double _sensitivity;

        public ExperimentInputUncertaintyAnalysisResultEntry(string inputParameterName, double contribution,
            double sensitivity)
        {
            _inputParameterName = inputParameterName;
            _contribution = contribution;
            _sensitivity = sensitivity;
        }

        public string InputParameterName { get { return _inputParameterName; } }
        public double ContributionToUncertainty { get { return _contribution; } }
        /// <summary>
        /// A stored sensitivity of -0.02 reads as benefit 0.02. Analyze stores the negated
        /// contribution per sample, so this is positive for positive contributions.
        /// </summary>
        public double BenefitOfAdditionalSamples { get { return -_sensitivity; } }
    }
}
