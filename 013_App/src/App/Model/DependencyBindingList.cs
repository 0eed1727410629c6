/*
 * Holds the editable dependency rows as a binding list tied to one FacilityModel. The constructor
 * subscribes to model change, availability and listener-source events and relays each event to
 * every row, so the rows can re-resolve their resource or list names. Dispose removes the same
 * handlers. Every row add, edit, removal, move or reset marks the model's references as changed.
 * ApplyDependencies adjusts prior-usage counts for one candidate against several process names,
 * removing rows that reach zero and adding rows for new pairs. Rows are saved in one XML element,
 * and GetValuesFor supplies the names offered for the resource column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using AddInContexts;
using App.Bindings;
using App.Expressions2;
using App.Facility;
using App.ResourceLocations;
using App.Support2;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;

namespace App.Model
{
    internal sealed class DependencyBindingList : BindingList<ResourceAllocationDependency>, IValueProvider2, IDisposable, ITypedList
    {
        private const string SerializationName = "ResourceAllocationDependencies";

        /// <summary>
        /// Computed once for the type and returned by GetItemProperties, so bound columns follow
        /// the row's public properties.
        /// </summary>
        private static PropertyDescriptorCollection s_properites = TypeDescriptor.GetProperties(typeof(ResourceAllocationDependency));
        private readonly FacilityModel m_context;

        public DependencyBindingList(FacilityModel context)
        {
            this.m_context = context;
            this.AllowEdit = true;
            this.AllowNew = true;
            this.AllowRemove = true;

            // Dispose passes the same methods again; delegates over the same instance and method
            // compare equal, which is what lets those removals match.
            m_context.AddChangedHandler(new EventHandler<FacilityModel.ChangeArgs>(OnResourceOrListNameChanged));
            m_context.AddChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(OnModelObjectNameChanged));
            m_context.AddChangedHandler(new EventHandler<FacilityModel.ObjectTextEventArgs>(OnResourceOrListRemoved));
            m_context.AddAvailabilityChangedHandler(new EventHandler<FacilityModel.ChangeArgs>(SubrowNameChanged));

            m_context.AddChangedHandler(new EventHandler<FacilityModel.PropertyEventArgs>(OnStepAgentsChanged));

            // Gives the model a way to apply a listener action to each row's ReferenceBinding and
            // its listeners.
            this.m_context.AttachListenerSource(new Action<Action<IParentObjectListener>>(OnResourceChanging));
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // Any row add, edit, delete, move or list reset marks model references as changed, so
            // reference users update.
            if (e.ListChangedType == ListChangedType.Reset ||
                e.ListChangedType == ListChangedType.ItemAdded ||
                e.ListChangedType == ListChangedType.ItemChanged ||
                e.ListChangedType == ListChangedType.ItemDeleted ||
                e.ListChangedType == ListChangedType.ItemMoved)
            {
                // This runs before base raises ListChanged; PropertyDescriptor changes do not
                // trigger it.
                this.m_context.Update(FacilityModel.ChangeKind.UsedReferences | FacilityModel.ChangeKind.AnyReferences);
            }
            base.OnListChanged(e);
        }

        /// <summary>
        /// New rows get this list's model so they can resolve names; Add raises ItemAdded, which
        /// reaches OnListChanged.
        /// </summary>
        protected override object AddNewCore()
        {
            ResourceAllocationDependency newRow = new ResourceAllocationDependency(this.m_context);

            this.Add(newRow);

            return newRow;
        }

        public void RefreshAll()
        {
            foreach (ResourceAllocationDependency _rId in this)
            {
                _rId.Refresh();
            }
        }

        public void ResolveReferences() => RefreshAll();

        /// <summary>
        /// With Explicit scope, for each process P a row with FollowsEntity = candidate and
        /// CandidateEntity = P is counted down or removed; if no such row exists, a row with
        /// CandidateEntity = candidate and FollowsEntity = P is added or counted up. Inherited uses
        /// the two orientations the other way round. Any other scope value changes nothing.
        /// </summary>
        public void ApplyDependencies(string candidateName, IEnumerable<string> processNames, string resourceName, string seizeLocationName, RuleScope scopeMode)
        {
            // An empty process set returns before the change scope is entered.
            if (!processNames.Any())
            {
                return;
            }

            using (ListChangeScope.Enter(this, false, this.RaiseListChangedEvents,
                (list, raise) => list.RaiseListChangedEvents = raise,
                list => list.ResetBindings()))
            {
                if (scopeMode == RuleScope.Explicit)
                {
                    // Starts with all the processes; each process that an existing row absorbs is
                    // dropped, leaving those that need a row added or incremented.
                    List<string> newProcessesThatNeedDependencies = new List<string>(processNames);
                    // update existing process step info
                    foreach (var processName in processNames)
                    {
                        if (TryDecrementPriorUsageCount(candidateName, processName, resourceName, seizeLocationName))
                        {
                            newProcessesThatNeedDependencies.Remove(processName);
                        }
                    }

                    //add the rest
                    foreach (var processName in newProcessesThatNeedDependencies)
                    {
                        IncrementDependencyCount(processName, candidateName, resourceName, seizeLocationName);
                    }

                    return;
                }
                if (scopeMode == RuleScope.Inherited)
                {
                    List<string> newProcessesThatNeedDependencies = new List<string>(processNames);
                    // update existing process step info
                    foreach (var processName in processNames)
                    {
                        if (TryDecrementPriorUsageCount(processName, candidateName, resourceName, seizeLocationName))
                        {
                            newProcessesThatNeedDependencies.Remove(processName);
                        }
                    }

                    //add the rest
                    foreach (var processName in newProcessesThatNeedDependencies)
                    {
                        IncrementDependencyCount(candidateName, processName, resourceName, seizeLocationName);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Scans from the end and stops at the first match, so only the last matching row changes.
        /// A count of 1 removes the row, because the setter would ignore 0. The name is compared
        /// through the getter, so rows match by display name, and the location is compared with ==,
        /// so null and an empty string differ here.
        /// </summary>
        private bool TryDecrementPriorUsageCount(string processName, string candidateName, string resourceName, string seizeLocationName)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                var entry = this[i];
                if (entry.FollowsEntity == processName 
                    && entry.CandidateEntity == candidateName
                    && entry.ResourceOrListName == resourceName 
                    && entry.SeizeLocation == seizeLocationName)
                {
                    if (entry.PriorUsageCount > 1)
                    {
                        entry.PriorUsageCount--;
                    }
                    else
                    {
                        this.RemoveAt(i);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raises the last matching row's count; otherwise AddNew creates a row with count 1
        /// through AddNewCore, and the setters below then fill it in, with the name resolved as it
        /// is set.
        /// </summary>
        private void IncrementDependencyCount(string processName, string candidateName, string resourceName, string seizeLocationName)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                var entry = this[i];
                if (entry.FollowsEntity == processName 
                    && entry.CandidateEntity == candidateName 
                    && entry.ResourceOrListName == resourceName
                    && entry.SeizeLocation == seizeLocationName)
                {
                    entry.PriorUsageCount++;
                    return;
                }
            }

            ResourceAllocationDependency newRow = this.AddNew();
            newRow.FollowsEntity = processName;
            newRow.ResourceOrListName = resourceName;
            newRow.CandidateEntity = candidateName;
            newRow.SeizeLocation = seizeLocationName;
        }

        private void OnResourceOrListNameChanged(object sender, FacilityModel.ChangeArgs _e)
        {
            foreach (ResourceAllocationDependency dependencyRow in this)
            {
                dependencyRow.ValidateAndNotify();
            }
        }

        /// <summary>
        /// The arguments are cast to ChangeArgs to get the object; each row ignores objects other
        /// than its own resolved element.
        /// </summary>
        private void OnModelObjectNameChanged(object sender, FacilityModel.DataRecordEventArgs _e)
        {
            foreach (ResourceAllocationDependency dependencyRow in this)
            {
                dependencyRow.OnResourceChanged(((FacilityModel.ChangeArgs)_e).Object());
            }
        }

        /// <summary>
        /// A row copies its display name into its raw text only when the object is its resolved
        /// element.
        /// </summary>
        private void OnResourceOrListRemoved(object sender, FacilityModel.ObjectTextEventArgs _e)
        {
            foreach (ResourceAllocationDependency dependencyRow in this)
            {
                dependencyRow.OnResourceRenamed(_e.Object());
            }
        }

        /// <summary>
        /// Each row checks whether the object stopped, or started, being a usable resource for it.
        /// </summary>
        private void SubrowNameChanged(object sender, FacilityModel.ChangeArgs _e)
        {
            foreach (ResourceAllocationDependency dependencyRow in this)
            {
                dependencyRow.OnResourceAvailabilityChanged(_e.Object());
            }
        }

        /// <summary>
        /// Rows without a validation error do nothing.
        /// </summary>
        private void OnStepAgentsChanged(object sender, FacilityModel.PropertyEventArgs _e)
        {
            foreach (ResourceAllocationDependency dependencyRow in this)
            {
                dependencyRow.RevalidateResource();
            }
        }

        private void OnResourceChanging(Action<IParentObjectListener> action)
        {
            foreach (ResourceAllocationDependency dependencyRow in this)
            {
                // The cast requires each row's ReferenceBinding to implement
                // IParentObjectListener; the action reaches the binding first, then every listener
                // it exposes.
                action((IParentObjectListener)dependencyRow.Resolver);

                IListenerSource target = dependencyRow.Resolver;
                if (target != null)
                {
                    foreach (IParentObjectListener listener in target.Listeners)
                    {
                        action(listener);
                    }
                }
            }
        }

        /// <summary>
        /// For the resource column only: names of resource elements plus names of lists that
        /// include object types, merged and sorted; duplicates are kept. Every other column returns
        /// null.
        /// </summary>
        public System.Collections.IList GetValuesFor(string propertyName, object objValue)
        {
            if(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(_ => _.ResourceOrListName) == propertyName)
            {
                return (from resource in m_context.GetElementObjects()
                        where resource.GetObjectDefinition().IsResource()  
                        select resource.InstanceName).Concat(from global::App.Properties.ListDefinition resource in m_context.GetListDefinitions()
                                                              where ListTypeChecker.Includes(resource.ListType, ListType.Object)
                                                              select resource.InstanceName).OrderBy(_ => _).ToList();
            }

            return null;
        }

        public void Dispose()
        {
            this.m_context.RemoveChangedHandler(new EventHandler<FacilityModel.ChangeArgs>(OnResourceOrListNameChanged));
            this.m_context.RemoveChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(OnModelObjectNameChanged));
            this.m_context.RemoveChangedHandler(new EventHandler<FacilityModel.ObjectTextEventArgs>(OnResourceOrListRemoved));
            this.m_context.RemoveAvailabilityChangedHandler(new EventHandler<FacilityModel.ChangeArgs>(SubrowNameChanged));

            this.m_context.RemoveChangedHandler(new EventHandler<FacilityModel.PropertyEventArgs>(OnStepAgentsChanged));

            this.m_context.DetachListenerSource(new Action<Action<IParentObjectListener>>(OnResourceChanging));
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // The accessors are ignored; the list exposes one flat set of columns.
            return s_properites;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }
        public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext ctx)
        {
            writer.WriteStartElement(SerializationName);
            // Rows are written in list order, each as its own element.
            foreach (var row in this)
            {
                row.WriteXml(writer, ctx);
            }
            writer.WriteEndElement();
        }

        public bool ReadXml(System.Xml.XmlReader reader, LoadContext ctx)
        {
            // Appends to any rows already present; each child goes to LoadFromXml, and a child
            // that is not a row is reported as not read.
            return XmlHelper.ReadElement(reader, SerializationName, null,
                reader2 =>
                {
                    var newRow = ResourceAllocationDependency.LoadFromXml(reader2, ctx, this.m_context);
                    if (newRow != null)
                    {
                        this.Add(newRow);
                        return true;
                    }

                    return false;
                });
        }
    }
}
