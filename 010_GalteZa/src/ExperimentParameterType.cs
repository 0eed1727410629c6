namespace GalteZa
{
    /// <summary>
    /// Type of an experiment parameter; the value itself is stored as a string.
    /// A List value is chosen from the values the add-in gives; Enum and Choice are other names of List,
    /// Double of Real and Int of Integer.
    /// </summary>
    public enum ExperimentParameterType
    {
        Real,
        Integer,
        List,
        Enum = List,
        Choice = List,
        Double = Real,
        Int = Integer
    }
}
