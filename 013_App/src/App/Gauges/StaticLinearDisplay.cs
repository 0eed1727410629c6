using System;
using AgentModel;
using AgentPopulations;
using App.Drawing;
using App.Facility;
using App.ModelHelper;
using Displays;

namespace App.Gauges
{
    /// <summary>
    /// Fixed symbol display bound to one run space (the static counterpart of DynamicLinearDisplay,
    /// on the same symbol graphics); labels, indicators and location updates are
    /// turned off because the controller handles placement.
    /// </summary>
    internal class StaticLinearDisplay : SymbolGraphics
    {
        public StaticLinearDisplay(ChartSettings symbolGroup, IModelScene scene, ChangeKind change, ObjectRunSpace runSpace) : base(symbolGroup, scene, change, DisplayRole.Primary, AldaLix.Vector3.ZERO, false)
        {
            this.runSpace = runSpace;

            // Runs after runSpace is set, since creating the extra graphics may ask for the run
            // space through the overrides.
            CreateAdditionalGraphics(scene, change);
            Group.Object = new RunSpaceTarget(runSpace);
        }

        protected override bool UseLabel => false;

        protected override bool UseIndicator => false;

        protected override bool DoStaticLocationUpdates => false;

        private ObjectRunSpace runSpace;

        /// <summary>
        /// Always returns the bound run space and ignores the candidate.
        /// </summary>
        protected override ObjectRunSpace GetRunSpace(ObjectRunSpace candidate)
        {
            return runSpace;
        }

        protected override ObjectRunSpace GetParentRunSpace(ObjectRunSpace candidate)
        {
            if (candidate != null)
                return candidate.CurrentParentObjectRunSpace;
            return null;
        }
    }
}
