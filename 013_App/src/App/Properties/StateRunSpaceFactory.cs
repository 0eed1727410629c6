/*
 * Ties a table key property to the per-run state that records which table row it points at.
 */
namespace App.Properties;

using AgentStatistics;
using global::App.Elements;
using global::App.Expressions3;
using global::ValueProviders;
using global::App.Model;

#nullable disable

internal class StateRunSpaceFactory : StateValueProperty
{
    public StateRunSpaceFactory(TableKeyProperty keyProperty, StateValueList context) : base(keyProperty, context)
    {
    }

    /// <summary>
    /// Each call builds a new KeyStateElement; none is cached or shared.
    /// </summary>
    public override StateRunSpace CreateStateRunSpace(ElementRunSpace runSpace)
    {
        return new KeyStateElement(this, runSpace);
    }
}
