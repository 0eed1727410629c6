/*
 * Extends a run context with a check that its link field is set, a hierarchical name built through
 * a path resolver, and a merge that pairs shape run spaces by index.
 */
namespace App.Hierarchy
{
    class HierarchyNode : Q.RunContext
    {
        public HierarchyNode(global::App.Facility.ObjectRunSpace associatedObject, global::AddInRegistry.SimulationRun allocationHost, NodeLoader loader): base(associatedObject, allocationHost, loader)
        {
        }

        public bool HasLink()
        {
            // True only when dxS is set; HierarchicalName passes dxS to A.
            return this.dxS != null;
        }

        public override string HierarchicalName
        {
            get
            {
                return ((object)this.csT.Cou as PathResolver).bA().X().A(this.dxS, (Q.RunContext)this);
            }
        }

        internal void MergeFrom(HierarchyNode other)
        {
            // When the lengths differ, nothing is merged.
            if (this.csS.Length == other.csS.Length)
            {
                for (int i = 0; i < this.csS.Length; i++)
                {
                    o.ShapeRunSpace target = this.csS[i];
                    o.ShapeRunSpace source = other.csS[i];
                    target.a(source);
                }
            }
        }
    }
}
