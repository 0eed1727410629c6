namespace Displays;
using System.Collections.Generic;
using AddInRegistry;
using Curves;
using Display;
/// <summary>
/// Supplies display accessors for agents in an observable list.
/// </summary>
internal interface IDisplayAgentSource : IGraphicsNode
{
    IAddInAccessor DisplayForAgent(ObservableList agents);
    IEnumerable<IAddInAccessor> AgentsDisplays { get; }
}
