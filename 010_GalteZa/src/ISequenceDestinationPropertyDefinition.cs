/*
 * Sequence destination definition with a flag for accepting any node.
 */
namespace GalteZa
{
  public interface ISequenceDestinationPropertyDefinition : IPropertyDefinition
  {
    bool AcceptsAnyNode { get; set; }
  }
}
