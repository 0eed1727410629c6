/*
 * A sub-entity with a material name that can be read and written.
 */
namespace OgreBindingInterfaces;

public interface IOgreSubEntity
{
    string MaterialName { get; set; }
}
