/*
 * Immutable record of one value of a named input parameter within the bootstrap with the given
 * index. All three values are fixed in the constructor and exposed only through read-only
 * properties.
 */
namespace Dorvetec.Experimentation
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal readonly struct ExperimentInputUncertaintyInputParameterSample
    {
        private readonly string _inputParameterName;
        private readonly int _bootstrapIndex;
        private readonly double _value;

        public ExperimentInputUncertaintyInputParameterSample(string name, int bootstrapIndex, double value)
        {
            _inputParameterName = name;
            _bootstrapIndex = bootstrapIndex;
            _value = value;
        }

        public string InputParameterName { get { return _inputParameterName; } }
        public int BootstrapIndex { get { return _bootstrapIndex; } }
        public double Value { get { return _value; } }
    }
}
