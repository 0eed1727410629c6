/*
 * A table-state element's run space that counts as owned and active while it has a parent object
 * run space, names itself through its table's name resolver, and copies state run spaces pairwise
 * from a peer.
 */
using AddInRegistry;
using App.Elements;
using App.Model;

namespace App.Facility
{
    internal class RunSpaceInfo : ElementRunSpace
    {
        public RunSpaceInfo(ObjectRunSpace owner, SimulationRun run, TableStateElement element) : base(owner, run, element)
        {
        }

        public bool HasOwner()
        {
            return this.ParentObjectRunSpace2 != null;
        }

        /// <summary>HasOwner under the names the row references ask it by: a row no longer owned is not active.</summary>
        public bool IsActive() => HasOwner();

        public override string HierarchicalName
        {
            get
            {
                // The parent definition must be a TableStateDefinition, since the cast result is
                // dereferenced without a null check.
                TableStateDefinition definition = this.Definition.ParentDefinition as TableStateDefinition;
                return definition.Table().GetNameResolver().GetHierarchicalName(this.ParentObjectRunSpace2, (ElementRunSpace)this);
            }
        }

        internal void CopyFrom(RunSpaceInfo other)
        {
            // If the two arrays differ in length, nothing is copied, not even a shared prefix.
            if (this.StateRunSpaces.Length == other.StateRunSpaces.Length)
            {
                for (int i = 0; i < this.StateRunSpaces.Length; i++)
                {
                    StateRunSpace yv = this.StateRunSpaces[i];
                    StateRunSpace other2 = other.StateRunSpaces[i];
                    yv.CopyFrom(other2);
                }
            }
        }
    }
}
