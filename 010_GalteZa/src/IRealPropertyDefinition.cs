namespace GalteZa
{
    /// <summary>
    /// A property definition whose value is a real number, with a unit.
    /// </summary>
    public interface IRealPropertyDefinition : IUnitizedPropertyDefinition
    {
    }
}
