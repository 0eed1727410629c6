/*
 * Shows a run space as a reference to a static formation taken from its symbol definition, held in
 * one group tagged with the run space. The constructor finds a symbol only when the change is an
 * object view that yields one, but adds the formation reference to the group either way.
 * UpdateGraphics derives a normalized scale from the run space's sizes and applies it only when it
 * differs from the last one.
 */
using System;
using System.Collections.Generic;
using AgentPopulations;
using App.Adapters;
using App.Facility;
using App.ModelHelper;
using App.Tokens;

namespace Displays
{
    internal class StaticFormationDisplay : IDisplayInstance
    {
        public StaticFormationDisplay(IModelScene scene, ChangeKind change, ObjectRunSpace runSpace)
        {
            currentScale = AldaLix.Vector3.UNIT_SCALE;
            this.runSpace = runSpace;
            group = scene.CreateGroup();
            group.Object = new RunSpaceTarget(runSpace);
            IDisplayStaticFormation formationReference = scene.CreateStaticFormationReference();
            if (change is ObjectView objectView)
            {
                SymbolDefinition symbol = objectView.GetSymbolFor(runSpace);
                if (symbol != null)
                {
                    // Remembered so UpdateGraphics can size the formation later.
                    symbolDefinition = symbol;
                    formationReference.StaticFormation = symbol.GetOrCreateFormation(scene);
                }
            }
            group.Add(formationReference);
        }

        private AldaLix.Vector3 currentScale;

        public void UpdateGraphics(DisplayGroupKind kind, IModelScene scene, ChangeKind change, AldaLix.Vector3 scale, IDisplayTransform parentGroup, ObjectRunSpace parentRunSpace, PlacementContext context)
        {
            double maximumSize = runSpace.GetMaximumSize();
            double minimumSize = runSpace.GetMinimumSize();
            double nominalSize = runSpace.GetNominalSize();
            // A symbol definition is set only when the constructor found a symbol; without one
            // there is nothing to scale.
            if (symbolDefinition == null)
                return;
            // Dividing by the scale passed in cancels it: a normalized scale of 4 under a passed
            // scale of 2 gives 2.
            AldaLix.Vector3 newScale = symbolDefinition.ComputeNormalizedScale(maximumSize, minimumSize, nominalSize) / scale;
            // The current scale starts at unit scale, so a first result equal to unit scale sets
            // nothing on the group.
            if (newScale != currentScale)
            {
                currentScale = newScale;
                group.SetScale(currentScale);
            }
        }

        public void DestroyGraphics(IDisplayTransform parentGroup)
        {
            if (group != null)
            {
                // With no parent, the group destroys itself; clearing the field makes a second
                // call do nothing.
                if (parentGroup != null)
                    parentGroup.DestroyChild(group);
                else
                    group.Destroy();
                group = null;
            }
        }

        public IEnumerable<IDrawingElement> TopLevelDisplays
        {
            get
            {
                yield return group;
            }
        }

        public AldaLix.Vector3 Offset { get => offset; set => offset = value; }

        public IEnumerable<IDisplayInstance> ChildDisplays => null;

        public IDisplayContainer Source => null;

        public IEnumerable<AldaLix.IMaterial> AppliedMaterials => null;

        private ObjectRunSpace runSpace;
        private IDisplayTransform group;
        private SymbolDefinition symbolDefinition;
        private AldaLix.Vector3 offset;
    }
}
