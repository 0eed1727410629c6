/*
 * Declares a display instance that maps an agent to its drawing element and lists the drawing
 * elements of all its agents.
 */
namespace Displays;
using System.Collections.Generic;
using IAddInAccessor = App.ModelHelper.IDrawingElement;
using ObservableList = AgentModel.Agent2;
using IGraphicsNode = AgentPopulations.IDisplayInstance;
internal interface IDisplayAgentSource : IGraphicsNode
{
    /// <summary>
    /// The parameter type is the alias ObservableList, which here names AgentModel.Agent2.
    /// </summary>
    IAddInAccessor DisplayForAgent(ObservableList agents);
    IEnumerable<IAddInAccessor> AgentsDisplays { get; }
}
