namespace GalteZa
{
    /// <summary>
    /// Type of an experiment parameter; the value itself is stored as a string.
    /// </summary>
    public enum ExperimentParameterType
    {
        Real,
        Integer,
        List
    }
}
