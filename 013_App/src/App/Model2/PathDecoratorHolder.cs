/*
 * Keeps at most one PathInstance built from a PathDecorator definition, and forwards point,
 * offset, rebuild, refresh, projection and XML calls to it when one exists. Attach, or ReadXml
 * through Attach, creates or replaces the instance and records the container and ChangeKind
 * target. When the instance reports a definition change, the holder raises its own changed event
 * and then tells the target that the container's appearance changed. With nothing attached, most
 * members do nothing or return null or -1, but Resolve needs an attached instance.
 */
using AgentPopulations;
using Displays;
using Presentation;
using AldaLix;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;

namespace App.Model2
{
    internal sealed class PathDecoratorHolder : IDisposable
    {
        /// <summary>
        /// Null means nothing is attached; Attach and Dispose are the places that set it back to
        /// null.
        /// </summary>
        private PathInstance decorator = null;
        /// <summary>
        /// Together with the container, this is passed to NotifyChanged when the definition
        /// changes. Attach clears both when it is given a null definition.
        /// </summary>
        private ChangeKind target = null;
        private IDisplayContainer container = null;
        /// <summary>
        /// Built once in the constructor, so the same delegate is registered on each new instance
        /// and removed from the old one.
        /// </summary>
        private Action<Displays.PathDecorator> definitionChangedHandler = null;
        /// <summary>
        /// Multicast delegate updated through the compare-exchange loops below rather than with an
        /// event accessor.
        /// </summary>
        private EventHandler changed;

        /// <summary>
        /// Wrapper element that WriteXml emits and ReadXml expects.
        /// </summary>
        public const string UsageElementName = "PathDecoratorUsage";

        public PathDecoratorHolder() : base()
        {
            this.definitionChangedHandler = new Action<Displays.PathDecorator>(this.OnDefinitionChanged);
        }

        public Displays.PathDecorator GetDrawable() => this.decorator?.GetDefinition();

        /// <summary>
        /// Lazy iterator, so the instance is read when enumeration starts, not when the method is
        /// called. It flattens every segment's addresses in segment order and yields nothing when
        /// detached.
        /// </summary>
        public IEnumerable<SurfaceAddress> EnumeratePoints()
        {
            if (decorator != null)
            {
                foreach (PathInstance.PathSegment segment in this.decorator.Segments)
                {
                    foreach (SurfaceAddress address in segment.GetAddresses())
                        yield return address;
                }
            }
        }

        public bool Attach(Displays.PathDecorator definition, IDisplayContainer displayContainer, IEnumerable<Vector3> points, ChangeKind changeTarget, bool includeRepeats,
            Func<int, Tuple<bool, int>> repeatFilter)
        {
            // Rebuilds only when the requested definition differs from the current one. If both
            // are null, or the same definition is passed again, it returns false and keeps the
            // existing points, repeat filter, container and target.
            if ((this.decorator == null && definition != null) || (this.decorator?.GetDefinition() != definition))
            {
                if (this.decorator != null)
                {
                    // Unhooks before disposing, so the old instance can no longer call
                    // OnDefinitionChanged on this holder.
                    this.decorator.RemoveDefinitionChangedHandler(this.definitionChangedHandler);
                    this.decorator.Dispose();
                }
                // Assigned before the null check; the null branch below clears them again along
                // with the instance.
                this.container = displayContainer;
                this.target = changeTarget;
                if (definition == null)
                {
                    this.decorator = null;
                    this.container = null;
                    this.target = null;
                }
                else
                {
                    this.decorator = new PathInstance(definition, includeRepeats);
                    this.decorator.AddDefinitionChangedHandler(this.definitionChangedHandler);
                    this.decorator.SetPoints(points);
                    this.decorator.SetRepeatFilter(repeatFilter);
                }
                // True means the attached definition changed, and that includes detaching.
                return true;
            }
            return false;
        }

        public void SetPoints(IEnumerable<Vector3> points)
        {
            if (this.decorator != null)
            {
                this.decorator.SetPoints(points);
            }
        }

        public void SetOffset(double offset)
        {
            if (this.decorator != null)
            {
                this.decorator.SetOffset(offset);
            }
        }

        public void AddChangedListener(EventHandler eventHandler)
        {
            // Lock-free add: combine with the snapshot and publish only if the field still holds
            // that snapshot. Otherwise retry with the value another thread stored.
            EventHandler current = this.changed;
            EventHandler expected;
            EventHandler combined;
            do
            {
                expected = current;
                combined = (EventHandler)Delegate.Combine(expected, eventHandler);
                current = Interlocked.CompareExchange<EventHandler>(ref this.changed, combined, expected);
            }
            while (current != expected);
        }

        public void RemoveChangedListener(EventHandler eventHandler)
        {
            EventHandler current = this.changed;
            EventHandler expected;
            EventHandler reduced;
            do
            {
                expected = current;
                // Delegate.Remove drops the last matching entry and leaves the list unchanged if
                // the handler is not in it. Removing the only handler yields null.
                reduced = (EventHandler)Delegate.Remove(expected, eventHandler);
                current = Interlocked.CompareExchange<EventHandler>(ref this.changed, reduced, expected);
            }
            while (current != expected);
        }

        private void RaiseChanged()
        {
            if (this.changed != null)
                this.changed(this, EventArgs.Empty);
        }

        private void OnDefinitionChanged(Displays.PathDecorator definition)
        {
            this.RaiseChanged();
            // Attach always sets the target whenever it creates an instance, so it is set whenever
            // this handler can fire.
            this.target.NotifyChanged(this.container, ChangeKind.ObjectChangeKind.Appearance, true);
        }

        public IList<Extrusion> Shapes
        {
            get
            {
                // Returns null rather than an empty list, both when detached and when the
                // definition has no extrusions.
                if (this.decorator == null || this.decorator.GetDefinition().GetExtrusions().Count <= 0)
                    return null;
                return this.decorator.GetDefinition().GetExtrusions();
            }
        }

        public int GetIndex()
        {
            if (this.decorator == null)
                return -1;
            return this.decorator.GetIndex();
        }

        public void Rebuild()
        {
            if (this.decorator == null)
                return;
            this.decorator.Rebuild();
        }

        public void Refresh()
        {
            if (this.decorator == null)
                return;
            this.decorator.Refresh();
        }

        public void Dispose()
        {
            if (this.decorator == null)
                return;
            this.decorator.Dispose();
            // Cleared so a second Dispose call returns early.
            this.decorator = null;
        }

        internal ObjectHandle Resolve(IList<IDisplayContainer> containers, int index, ObjectHandle handle)
        {
            // No null check here, so callers must only use this after a successful Attach.
            return this.decorator.Resolve(containers, index, handle);
        }

        public void WriteXml(XmlWriter writer, ModelWriter modelWriter)
        {
            // When detached, nothing is written, and reading the output back leaves the holder
            // detached.
            if (this.GetDrawable() == null)
                return;
            // Layout is the definition reference first, then the instance's own data, in the order
            // ReadXml consumes them.
            writer.WriteStartElement(UsageElementName);
            this.GetDrawable().WriteReference(writer, modelWriter);
            this.decorator.WriteXml(writer, modelWriter);
            writer.WriteEndElement();
        }

        public void ReadXml(
          XmlReader reader,
          ModelReader modelReader,
          IDisplayContainer displayContainer,
          IEnumerable<Vector3> points,
          ChangeKind changeTarget,
          bool includeRepeats,
          Func<int, Tuple<bool, int>> repeatFilter)
        {
            // The handler returns true for each child element it consumed inside the wrapper and
            // false for any it did not handle.
            Parsing.XmlHelper.ReadElements(reader, UsageElementName, (Parsing.XmlHelper.ElementReadAction)null, (Parsing.XmlHelper.ElementHandler)(_ =>
            {
                // Resolving the reference calls Attach, which builds the instance from the points
                // and repeat filter given to ReadXml.
                if (Displays.PathDecorator.ReadReference(reader, modelReader, definition => this.Attach(definition, displayContainer, points, changeTarget, includeRepeats, repeatFilter)))
                    return true;
                // RepeatUsages can only be applied once an instance exists, so in the XML it has
                // to come after the reference.
                if (!(reader.Name == "RepeatUsages") || this.decorator == null)
                    return false;
                this.decorator.ReadRepeatUsages(reader, modelReader);
                return true;
            }));
        }

        internal IDisplayInstance Project(App.ModelHelper.IModelScene scene, ChangeKind changeTarget, DisplayRole role, Vector3 position)
        {
            if (this.decorator != null)
                return this.decorator.Project(scene, changeTarget, role, position);
            return null;
        }
    }
}
