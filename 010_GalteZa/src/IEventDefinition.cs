/*
 * Event definition with a fixed name and an editable description.
 */
namespace GalteZa
{
    public interface IEventDefinition
    {
        string Name { get; }
        string Description { get; set; }
    }
}
