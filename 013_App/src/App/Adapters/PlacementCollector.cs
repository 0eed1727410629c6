/*
 * Previews a symbol while it is placed and then creates the real instance. AdjustLastPoint builds
 * a preview group once, on the first call after a reset, and after that only moves it to each new
 * point. CollectPoint creates the symbol instance at the chosen point. CollectPoint,
 * FinishCollection and CancelCollection all tear the preview down, so the next AdjustLastPoint
 * builds a fresh one.
 */
using System.Collections.Generic;
using System.Linq;
using App.Adapters;
using App.Drawing;

namespace App.Adapters
{
    internal class PlacementCollector : App.Model2.ICollectionTool
    {
        /// <summary>
        /// The preview state starts as null and is built together by AdjustLastPoint. Null means no
        /// preview exists.
        /// </summary>
        private Displays.IDisplayTransform group;
        private Displays.IDisplayStaticFormation formationReference;
        private List<AgentPopulations.IDisplayInstance> instances;
        private readonly Displays.GraphicsContainer graphics;
        private readonly SymbolDefinition symbol;
        private readonly string lookName;

        public PlacementCollector(Displays.GraphicsContainer graphics, SymbolDefinition symbol, string lookName)
        {
            this.graphics = graphics;
            this.symbol = symbol;
            this.lookName = lookName;
        }

        /// <summary>
        /// Creates the placed instance through the graphics container, then removes the preview.
        /// The look is applied only when a name was given and the symbol finds a look with that
        /// name; otherwise the instance keeps its defaults.
        /// </summary>
        public App.Model2.TargetSet CollectPoint(AldaLix.Vector3 point, Displays.IDisplayContainer container, App.Model2.IConstructionHost host)
        {
            IStaticSymbol instance = graphics.CreateSymbolInstance(point, symbol);
            if (lookName != null)
            {
                Presentation.SymbolLook look = symbol.FindLook(lookName);
                if (look != null)
                {
                    instance.A(look, true);
                }
            }
            CancelCollection();
            return App.Model2.TargetSet.A(instance);
        }

        /// <summary>
        /// The preview is built only when none exists and graphics.Htr is not null. While Htr is
        /// null, group stays null and the final null-conditional MoveTo does nothing, so every call
        /// after the first costs only a move.
        /// </summary>
        public void AdjustLastPoint(AldaLix.Vector3 point, App.Model2.IConstructionHost host)
        {
            if (formationReference == null && graphics.Htr != null)
            {
                List<Presentation.SurfaceAddress> addresses;
                group = graphics.Htr.CreateGroup();
                formationReference = graphics.Htr.CreateStaticFormationReference();
                formationReference.StaticFormation = symbol.GetOrCreateFormation(graphics.Htr);
                group.Add(formationReference);
                // One display instance is created per display object of the symbol, through
                // CreateInstance. The list is kept so CancelCollection can destroy each one.
                instances = symbol.GetDisplayObjects().Select(new System.Func<Displays.IDisplayContainer, AgentPopulations.IDisplayInstance>(CreateInstance)).ToList<AgentPopulations.IDisplayInstance>();
                addresses = new List<Presentation.SurfaceAddress>();
                IStaticSymbol.A(symbol, addresses);
                // The surface addresses are only forwarded when the symbol produced at least one.
                if (addresses.Count > 0)
                {
                    IStaticSymbol.A(formationReference, graphics.Htr, null, instances.Concat<AgentPopulations.IDisplayInstance>(symbol.GetDisplayInstances()), addresses);
                }
                if (lookName != null)
                {
                    Presentation.SymbolLook look = symbol.FindLook(lookName);
                    if (look != null)
                    {
                        IStaticSymbol.A(formationReference, graphics.Htr, null, instances.Concat<AgentPopulations.IDisplayInstance>(symbol.GetDisplayInstances()), look.GetMaterials());
                    }
                }
                // The top-level displays of each instance are added to the group, so one MoveTo of
                // the group moves the whole preview.
                foreach (AgentPopulations.IDisplayInstance instance in instances)
                {
                    foreach (App.ModelHelper.IDrawingElement display in instance.TopLevelDisplays)
                    {
                        group.Add(display);
                    }
                }
            }
            group?.MoveTo(point);
        }

        /// <summary>
        /// Placement through this path only clears the preview and returns a fixed result, without
        /// creating anything.
        /// </summary>
        public App.Model2.OptionalTarget FinishCollection(AgentPopulations.ChangeKind changeKind, AldaLix.Vector3 point)
        {
            CancelCollection();
            return App.Model2.OptionalTarget.CwL;
        }

        /// <summary>
        /// The teardown order is instance graphics, then the formation reference, then the group,
        /// because the first two steps both pass or use the group. Each field is nulled, so
        /// repeated calls are harmless.
        /// </summary>
        public void CancelCollection()
        {
            if (instances != null)
            {
                foreach (AgentPopulations.IDisplayInstance instance in instances)
                {
                    instance.DestroyGraphics(group);
                }
                instances = null;
            }
            if (formationReference != null)
            {
                group?.DestroyChild(formationReference);
                formationReference = null;
            }
            if (group != null)
            {
                group.Destroy();
                group = null;
            }
        }

        /// <summary>
        /// Instances are created at the zero vector, because the group's MoveTo supplies their
        /// position.
        /// </summary>
        private AgentPopulations.IDisplayInstance CreateInstance(Displays.IDisplayContainer container)
        {
            return container.CreateDisplayInstance(graphics.Htr, graphics, AgentPopulations.DisplayRole.CWw, AldaLix.Vector3.ZERO);
        }
    }
}
