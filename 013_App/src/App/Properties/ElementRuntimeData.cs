using System.Collections.Generic;
using System.Linq;
using AgentModel;
using GalteZa;
using ValueProviders;

namespace App.Properties
{
    /// <summary>
    /// Runtime data for a breakpoint run space, which exposes the runtime data of its attached
    /// nodes.
    /// </summary>
    internal class ElementRuntimeData : FacilityRuntimeData, IFixedRuntimeData, IIntelligentObjectRuntimeData, IElementData
    {
        private BreakpointRunSpace runSpace;

        public ElementRuntimeData(BreakpointRunSpace runSpace) : base(runSpace)
        {
            this.runSpace = runSpace;
        }

        public IEnumerable<INodeRuntimeData> AssociatedNodes
        {
            // Each enumeration maps the run space's node sequence afresh through
            // EvaluateSizeIndex.
            get { return runSpace.GetHierarchicalNameWithDisplay().Select(node => node.EvaluateSizeIndex()); }
        }
    }
}
