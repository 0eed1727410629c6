namespace GalteZa
{
    /// <summary>
    /// A property definition whose value is a color.
    /// </summary>
    public interface IColorPropertyDefinition : IPropertyDefinition
    {
    }
}
