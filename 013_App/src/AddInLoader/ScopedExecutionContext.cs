using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using AutoCompleteProviders;
using Engine;

namespace AddInLoader;

/// <summary>
/// The context a selection rule sees: the element that uses the rule, the object the rule was
/// resolved from as parent and, when the call is about one candidate, that candidate as the
/// foreign object.
/// </summary>
internal class ScopedExecutionContext : ExecutionContextBase
{
    public ScopedExecutionContext(IRunSpaceContext context, ElementRunSpace element, ObjectRunSpace target, ObjectRunSpace ruleRunSpace)
        : base(context, ruleRunSpace, (ObjectInstance)element.Definition, (ITraceSink)element)
    {
        SetForeignObject(target);
    }

    /// <summary>
    /// A context derived for a candidate keeps the source context's element and parent.
    /// </summary>
    private ScopedExecutionContext(ExecutionContextBase context, ObjectRunSpace candidate) : base(context, candidate)
    {
    }

    protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidate)
    {
        return new ScopedExecutionContext(context, candidate);
    }
}
