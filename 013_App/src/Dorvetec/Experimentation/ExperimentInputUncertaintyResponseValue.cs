/*
 * Immutable record of one observed value of a named response within the bootstrap with the given
 * index. The values are set once in the constructor and exposed through read-only properties.
 */
namespace Dorvetec.Experimentation
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal readonly struct ExperimentInputUncertaintyResponseValue
    {
        private readonly int _bootstrapIndex;
        private readonly string _responseName;        
        private readonly double _value;

        public ExperimentInputUncertaintyResponseValue(int bootstrapIndex, string responseName, double value)
        {
            _bootstrapIndex = bootstrapIndex;
            _responseName = responseName;
            _value = value;                                 
        }

        public int BootstrapIndex { get { return _bootstrapIndex; } }
        public string ResponseName { get { return _responseName ; } }
        public double Value { get { return _value; } }
    }
}
