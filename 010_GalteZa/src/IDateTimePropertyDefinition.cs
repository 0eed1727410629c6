namespace GalteZa
{
    /// <summary>
    /// A property definition whose value is a date and time.
    /// </summary>
    public interface IDateTimePropertyDefinition : IPropertyDefinition
    {
    }
}
