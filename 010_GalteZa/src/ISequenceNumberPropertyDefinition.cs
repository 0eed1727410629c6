namespace GalteZa
{
    /// <summary>
    /// A property definition whose value is a sequence number.
    /// </summary>
    public interface ISequenceNumberPropertyDefinition : IPropertyDefinition
    {
    }
}
