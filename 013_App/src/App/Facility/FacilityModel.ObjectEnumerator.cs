/*
 * Lists a facility model's intelligent objects by walking its Elements2 sequence first and then
 * its Connectors sequence, as one flat run. Both inner enumerators are taken once at construction
 * and feed a single current slot. Each MoveNext drains the first sequence before touching the
 * second. Elements2 items whose definition is a Fixed-class model are swapped for the object that
 * GetFacilityObject returns.
 */
namespace App.Facility
{
    using AgentModel;
    using App.Containers;
    using App.Elements;
    using Dorvetec;
    using GalteZa;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        private partial class ObjectEnumerator : IEnumerator<IIntelligentObject>, IEnumerator, IDisposable
        {
            private FacilityModel owner;

            /// <summary>
            /// Drained first; its items are converted to IIntelligentObject before being yielded.
            /// </summary>
            private IEnumerator<AttachedObjectType> objectEnumerator;

            /// <summary>
            /// Only advanced after the first enumerator reports no more items.
            /// </summary>
            private IEnumerator<FacilityNode> elementEnumerator;

            /// <summary>
            /// Holds the last yielded object; it is null before the first MoveNext and after Reset.
            /// </summary>
            private IIntelligentObject current;

            public ObjectEnumerator(FacilityModel model)
            {
                this.owner = model;
                this.objectEnumerator = this.owner.Elements2.GetEnumerator();
                this.elementEnumerator = this.owner.Connectors.GetEnumerator();
            }

            public IIntelligentObject Current
            {
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// The null checks let Dispose run more than once without touching an already disposed
            /// enumerator.
            /// </summary>
            public void Dispose()
            {
                if (this.objectEnumerator != null)
                {
                    this.objectEnumerator.Dispose();
                    this.objectEnumerator = null;
                }
                if (this.elementEnumerator != null)
                {
                    this.elementEnumerator.Dispose();
                    this.elementEnumerator = null;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.current;
                }
            }

            public bool MoveNext()
            {
                // Once both sequences are exhausted, this returns false and current keeps the last
                // yielded value.
                if (this.objectEnumerator.MoveNext())
                {
                    this.current = this.objectEnumerator.Current;
                    // For a Fixed-class definition the item itself is not yielded; it is treated
                    // as a BreakpointElement and its facility object is yielded instead.
                    if (((FacilityModel)this.objectEnumerator.Current.definition).MyObjectClass == ObjectClass.Fixed)
                    {
                        this.current = ((BreakpointElement)this.objectEnumerator.Current).GetFacilityObject();
                    }
                    return true;
                }
                if (this.elementEnumerator.MoveNext())
                {
                    this.current = this.elementEnumerator.Current;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                // Resetting both inner enumerators restarts the walk at the first Elements2 item.
                this.current = null;
                this.objectEnumerator.Reset();
                this.elementEnumerator.Reset();
            }
        }
    }
}
