namespace GalteZa
{
    /// <summary>
    /// A property definition whose value is true or false.
    /// </summary>
    public interface IBooleanPropertyDefinition : IPropertyDefinition
    {
    }
}
