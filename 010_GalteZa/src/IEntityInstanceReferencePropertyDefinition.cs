/*
 * Object instance reference property definition with a flag for using the default entity.
 */
namespace GalteZa
{
    public interface IEntityInstanceReferencePropertyDefinition : IObjectInstanceReferencePropertyDefinition
    {
        bool UseDefaultEntity { get; set; }
    }
}
