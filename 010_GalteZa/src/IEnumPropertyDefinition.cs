/*
 * Property definition tied to an enum type named by EnumTypeName.
 */
namespace GalteZa
{
    public interface IEnumPropertyDefinition : IPropertyDefinition
    {
        string EnumTypeName { get; set; }
    }
}
