/*
 * Keeps one PolylineObject for each surface of every extrusion held by a PathDecorator, and keeps
 * that map in step with the decorator through binding-list events. The constructor listens on the
 * extrusion list and walks the extrusions already present. Each extrusion then gets the shared
 * surfaces handler and a PolylineObject for each of its surfaces. Added items create displays, and
 * a changed extrusion re-notifies every surface's display. Items whose ItemChangedEventArgs
 * reports GetItem() equal to 0 are released along with their handler. Dispose releases every
 * extrusion and then detaches the extrusion-list handler.
 */
namespace App.Adapters
{
    sealed class PolylineDisplayManager : global::AgentPopulations.ChangeKind, System.IDisposable
    {
        private global::Displays.PathDecorator decorator;
        private System.ComponentModel.ListChangedEventHandler extrusionsChangedHandler;

        /// <summary>
        /// Keyed by surface, so a surface has at most one display here; the owning extrusion is
        /// held by the PolylineObject itself.
        /// </summary>
        private System.Collections.Generic.Dictionary<global::App.Model2.Extrusion.Surface2, global::App.Drawing.PolylineObject> displays = new System.Collections.Generic.Dictionary<global::App.Model2.Extrusion.Surface2, global::App.Drawing.PolylineObject>();

        private System.ComponentModel.ListChangedEventHandler surfacesChangedHandler;

        public PolylineDisplayManager (global::Displays.PathDecorator Zones, global::AgentPopulations.ISelectionHandler restoreData, global::AgentStatistics.ModelContext processBar) : base(restoreData, processBar)
        {
            decorator = Zones;

            // The handlers are kept in fields so the same delegate instances can be detached later
            // in RemoveReference and Dispose.
            extrusionsChangedHandler = new System.ComponentModel.ListChangedEventHandler(this.ZoneChanged);
            surfacesChangedHandler = new System.ComponentModel.ListChangedEventHandler(this.PointsChanged);
            
            // Subscribing before the loop means extrusions added later reach ZoneChanged, while
            // the loop covers those already present.
            decorator.GetExtrusions().ListChanged += extrusionsChangedHandler;
            foreach (global::App.Model2.Extrusion Zone in decorator.GetExtrusions())
            {
                this.Changed(Zone);
            }
        }

        /// <summary>
        /// Only ItemAdded and ItemChanged are switched on; any other change type reaches only the
        /// removal check below.
        /// </summary>
        void ZoneChanged(object Sender, System.ComponentModel.ListChangedEventArgs eventArgs)
        {
            switch (eventArgs.ListChangedType)
            {
                case System.ComponentModel.ListChangedType.ItemAdded:

                    this.Changed((global::App.Model2.Extrusion)((System.ComponentModel.IBindingList)Sender)[eventArgs.NewIndex]);
                    break;

                case System.ComponentModel.ListChangedType.ItemChanged:

                    this.PointChanged((global::App.Model2.Extrusion)((System.ComponentModel.IBindingList)Sender)[eventArgs.NewIndex]);
                    break;
            }

            // Check if the element being removed is a zone
            if ((object)eventArgs is global::App.Model2.ItemChangedEventArgs objectListChangedEventArgs)
            {
                if (objectListChangedEventArgs.GetItem() == 0)
                {
                    // Reads the extrusion at NewIndex from the sending list, so it must still be
                    // present there when this event is raised.
                    RemoveReference((global::App.Model2.Extrusion)((System.ComponentModel.IBindingList)Sender)[eventArgs.NewIndex]);
                }
            }
        }

        /// <summary>
        /// Each call adds another subscription of the shared surfaces handler, then builds a
        /// display for every surface the extrusion holds.
        /// </summary>
        void Changed(global::App.Model2.Extrusion Zone)
        {
            Zone.GetSurfaces().ListChanged += this.surfacesChangedHandler;
            foreach (global::App.Model2.Extrusion.Surface2 Point in Zone.GetSurfaces())
            {
                this.Changed(Zone, Point);
            }
        }

        void PointChanged(global::App.Model2.Extrusion Zone)
        {
            foreach (global::App.Model2.Extrusion.Surface2 Point in Zone.GetSurfaces())
            {
                this.PointChanged(Zone, Point);
            }
        }

        void RemoveReference(global::App.Model2.Extrusion Zone)
        {
            foreach (global::App.Model2.Extrusion.Surface2 Point in Zone.GetSurfaces())
            {
                this.RemoveReference(Zone, Point);
            }

            // Detached only after the surfaces are released, so no surface event for this
            // extrusion arrives once its displays are gone.
            Zone.GetSurfaces().ListChanged -= this.surfacesChangedHandler;
        }

        void PointsChanged(object Sender, System.ComponentModel.ListChangedEventArgs Eventargs)
        {
            if (Eventargs.ListChangedType == System.ComponentModel.ListChangedType.ItemAdded)
            {
                this.Changed(((global::App.Model2.Extrusion.SurfaceCollection)Sender).GetOwner(), ((global::App.Model2.Extrusion.SurfaceCollection)Sender)[Eventargs.NewIndex]);
            }

            if ((object)Eventargs is global::App.Model2.ItemChangedEventArgs Objectlistchangedeventargs)
            {
                if (Objectlistchangedeventargs.GetItem() == 0)
                {
                    this.RemoveReference(((global::App.Model2.Extrusion.SurfaceCollection)Sender).GetOwner(), ((global::App.Model2.Extrusion.SurfaceCollection)Sender)[Eventargs.NewIndex]);
                }
            }
        }

        void Changed(global::App.Model2.Extrusion parent, global::App.Model2.Extrusion.Surface2 child)
        {
            // Indexer assignment replaces any display already stored for this surface instead of
            // throwing on a duplicate key.
            this.displays[child] = this.A((global::App.Drawing.PolylineObject)new global::App.Drawing.PolylineObject(parent, (global::App.Model2.Extrusion.Surface2)child, this));
        }

        void PointChanged(global::App.Model2.Extrusion parent, global::App.Model2.Extrusion.Surface2 child)
        {
            this.NotifyChanged((global::Displays.IDisplayContainer)this.displays[child], global::AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        void RemoveReference(global::App.Model2.Extrusion parent, global::App.Model2.Extrusion.Surface2 child)
        {
            // The dictionary indexer throws KeyNotFoundException when the surface has no display,
            // so every surface passed here must have gone through Changed first.
            this.B((global::Displays.IDisplayContainer)this.displays[child], global::AgentPopulations.ChangeKind.RemoveKind.EFX);
            this.displays.Remove(child);
        }

        public global::App.Drawing.PolylineObject GetDisplay(global::App.Model2.Extrusion.Surface2 input)
        {
            global::App.Drawing.PolylineObject result = null;
            // Returns null for a surface without a display rather than throwing, unlike the
            // indexer lookups used elsewhere in this class.
            if (this.displays.TryGetValue(input, out result))
            {
                return result;
            }
            return null;
        }

        protected override global::PropertyGrid.IGridObject DefaultSelectedObject
        {
            get { return this.decorator; }
        }

        public global::Displays.PathDecorator Polylines
        {
            get { return this.decorator; }
        }

        public void Dispose()
        {
            foreach (global::App.Model2.Extrusion zone in decorator.GetExtrusions())
            {
                RemoveReference(zone);
            }
            
            this.decorator.GetExtrusions().ListChanged -= extrusionsChangedHandler;
        }
    }
}
