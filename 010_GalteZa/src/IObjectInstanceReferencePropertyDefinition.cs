/*
 * Property definition that refers to an object instance, with a resource filter, a
 * default-instantiation mode, an object type name and auto-created X, Y and Z offsets held as
 * strings.
 */
namespace GalteZa
{
  public interface IObjectInstanceReferencePropertyDefinition : IPropertyDefinition
  {
    bool FilterToResources { get; set; }
    DefaultValueInstantiation DefaultValueInstantiation { get; set; }
    string ObjectTypeName { get; set; }
    string AutoCreatedOffsetX { get; set; }
    string AutoCreatedOffsetY { get; set; }
    string AutoCreatedOffsetZ { get; set; }       
  }
}
