/*
 * Unitized expression property definition with a switch for candidate references.
 */
namespace GalteZa
{
    public interface IExpressionPropertyDefinition : IUnitizedPropertyDefinition
    {
        bool SupportsCandidateReferences { get; set; }
    }
}
