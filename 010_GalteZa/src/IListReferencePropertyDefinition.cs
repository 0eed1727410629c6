/*
 * Property definition that refers to a list by its name.
 */
namespace GalteZa
{
    public interface IListReferencePropertyDefinition : IPropertyDefinition
    {
        string ListName { get; set; }
    }
}
