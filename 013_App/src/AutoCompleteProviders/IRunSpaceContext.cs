/*
 * A trace sink that exposes the element run space, the associated and parent object run spaces,
 * the element instance and a cache of table row references.
 */
using App.Elements;
using Engine;
using App.Facility;

namespace AutoCompleteProviders
{
    internal interface IRunSpaceContext : Engine.ITraceSink
    {
        ElementRunSpace ContextElementRunSpace { get; }
        ObjectRunSpace AssociatedObjectRunSpace { get; }
        ObjectRunSpace ParentObjectRunSpace { get; }
        Element MyElementInstance { get; }
        App.Definitions.RefSetCache GetTableRowReferences();
    }
}
