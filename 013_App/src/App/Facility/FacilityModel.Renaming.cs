/*
 * Reads a facility model definition from XML and keeps a per-model name registry in step with the
 * model's named items, mirroring each registration into the active model's search index when one
 * is available. Most rename and change methods follow one shape: fill a small state object with
 * the item and its old name, update the registry through RenameEntry, notify parent listeners
 * unless suspended, request an update, then run the state object's Apply on each object through
 * ForEachObject. Updates go through ApplyUpdate. A suspend counter, which also checks the parent
 * facility, turns update requests into the pendingUpdate and pendingForce flags until EndSuspend
 * flushes them. An updateState machine folds requests that arrive during a running refresh into
 * one more pass. Change handlers are added and removed with compare-exchange loops, and raising
 * them is also deferred while suspended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Elements;
using App.Experimentation;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Support;
using App.Tables;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Csv;
using Parsing;
using PropertyGrid;
using ValueProviders;
using App.Links;

namespace App.Facility
{
    /// <inheritdoc cref="GalteZa.IModel" />
    ///<exclude/>
    internal partial class FacilityModel : ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        #region Methods
        /// <summary>
        /// Builds one definition from the element the reader is on, and returns null if it cannot.
        /// The element name must end with the Definition suffix, and the rest of the name chooses
        /// the object class. For example, "Entity" followed by the suffix, with a Name attribute,
        /// gives an EntityDefinition. The result is null when the suffix is absent, when a named
        /// BaseClass does not resolve, when the Name attribute is missing or empty, or when the
        /// parsed class is Object or has no case in the switch.
        /// </summary>
        public static FacilityModel ReadDefinition(System.Xml.XmlReader ec, LoadContext ed, AddInDataSource project, ReadContext ee)
        {
            string ef = ec.Name;
            if (ef.EndsWith(Definition))
            {
                // Removes the suffix by length. For example, a 16-character name with a
                // 10-character suffix keeps its first 6 characters.
                string eg = ef.Substring(0, ef.Length - Definition.Length);
                string eh = ec.GetAttribute("Name");
                string ei = ec.GetAttribute("BaseClass");
                FacilityModel ej = null;
                // BaseClass is optional, but once it is given it must resolve. Otherwise the whole
                // read returns null, and no definition is built without its base.
                if (!string.IsNullOrEmpty(ei))
                {
                    ej = ed.ResolveDefinition(ei, ed, null, false, false);
                    if (ej == null)
                    {
                        return null;
                    }
                }
                FacilityModel ek = null;
                Dorvetec.ObjectClass el = Dorvetec.ObjectClass.Object;
                // The TryParse result is not checked. Only the class left in el is tested below,
                // and Object counts as no match.
                System.Enum.TryParse(eg, out el);
                if (el != Dorvetec.ObjectClass.Object && !string.IsNullOrEmpty(eh))
                {
                    switch (el)
                    {
                        case Dorvetec.ObjectClass.Fixed: ek = new FixedDefinition(eh, null, ej, ed.GetContext());
                            break;
                        case Dorvetec.ObjectClass.Entity: ek = new EntityDefinition(eh, null, ej, ed.GetContext());
                            break;
                        case Dorvetec.ObjectClass.Transporter: ek = new TransporterDefinition(eh, null, ej, ed.GetContext());
                            break;
                        // The base is passed through "as LinkElement", so a resolved base of any
                        // other kind reaches the constructor as null.
                        case Dorvetec.ObjectClass.Link: ek = new LinkElement(eh, null, ej as LinkElement, ed.GetContext());
                            break;
                        case Dorvetec.ObjectClass.Agent: ek = new AgentDefinition(eh, null, ej, ed.GetContext());
                            break;
                        case Dorvetec.ObjectClass.Node: ek = new NodeObject(eh, null, ej, ed.GetContext());
                            break;
                    }
                }
                if (ek != null)
                {
                    // A runtime is created only when the new definition has none. Its Model is
                    // then pointed at the project if it is not already that same instance.
                    if (ek.Runtime == null)
                    {
                        ek.Runtime = new ExperimentRunner(ek, ed.GetContext());
                        if (!object.ReferenceEquals(ek.Runtime.Model, project))
                        {
                            ek.Runtime.Model = project;
                        }
                    }
                    ed.SetupDefinition(ek);
                    System.IDisposable em = null;
                    // An update scope is opened only when the format is not Direct. When em stays
                    // null, the using block below disposes nothing.
                    if (ed.GetFormat() != LoadContext.ExperimentFormat.Direct)
                    {
                        em = ek.BeginUpdateScope();
                    }
                    using (em)
                    {
                        // Reading the XML comes first because InitializeModelInstance works on the
                        // freshly read definition. Both steps run inside the same optional update
                        // scope.
                        ek.ReadFromXml(ec, ed, ee);
                        ek.Runtime.InitializeModelInstance();
                    }
                    return ek;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the registry from scratch. It clears the registry, then registers every
        /// built-in function name, every object's instance name, and the name of each definition
        /// category this model holds. Each RegisterName call also feeds the search index when this
        /// model is the runtime's active model. Call it after loading or after bulk changes, when
        /// individual rename notifications would not cover everything.
        /// </summary>
        internal void RegisterAllNames()
        {
            GetNameRegistry().Clear();
            // Every function name returned here is registered against the same shared
            // builtInFunctionScope object, not against a per-function object.
            foreach (string ed in FunctionLookup.GetFunctionNames(this, null, true, true, true, true, true, true))
            {
                RegisterName(ed, CreateNameScope());
            }
            ForEachObject(new Action<Element>(element => RegisterName(element.InstanceName, element)));
            // The enumerator is taken explicitly and wrapped in using so that it is disposed even
            // if a registration throws.
            using (List<PropertyDefinition>.Enumerator ee = GetPropertyDefinitions().EnumerateDefinitions())
            {
                while (ee.MoveNext())
                {
                    PropertyDefinition ef = ee.Current;
                    RegisterName(ef.Name, ef);
                }
            }
            foreach (StateVariable2 ef in GetStates())
            {
                RegisterName(ef.Name, ef);
            }
            foreach (EventDefinition eg in GetEvents())
            {
                RegisterName(eg.Name, eg);
            }
            foreach (ExpressionFunctionItem eh in GetExpressionFunctions())
            {
                RegisterName(eh.Name, eh);
            }
            foreach (InputParameter2 ei in GetInputParameters())
            {
                RegisterName(ei.Name, ei);
            }
            foreach (TokenDefinition ej in GetTokenDefinitions())
            {
                RegisterName(ej.Name, ej);
            }
            foreach (UserFunctionTable ek in GetUserFunctionTables())
            {
                RegisterName(ek.Name, ek);
            }
            foreach (RateTable el in GetRateTables())
            {
                RegisterName(el.Name, el);
            }
            foreach (NeuralNetworkModel em in GetNeuralNetworks())
            {
                RegisterName(em.Name, em);
            }
            foreach (ChangeoverMatrix2 en in GetChangeoverMatrices())
            {
                RegisterName(en.Name, en);
            }
            foreach (DayPattern2 eo in GetEnvironment().GetDayPatterns())
            {
                RegisterName(eo.Name, eo);
            }
            foreach (App.Experimentation.WorkSchedule ep in GetEnvironment().GetWorkSchedules())
            {
                RegisterName(ep.Name, ep);
            }
            foreach (TableSchedule eq in GetEnvironment().GetTableSchedules())
            {
                RegisterName(eq.Name, eq);
            }
            foreach (ExternalNode er in Nodes)
            {
                RegisterName(er.InstanceName, er);
            }
            foreach (ListDefinition es in GetLists())
            {
                RegisterName(es.Name, es);
            }
            foreach (Table2 et in GetTables())
            {
                // Tables are registered under their owner object rather than the table itself.
                // RenameLinkItem passes the same owner object, so the registry finds the matching
                // entry.
                RegisterName(et.Name, et.GetOwnerObject());
            }
            foreach (ImporterBase eu in GetDataConnectors())
            {
                RegisterName(eu.Name, eu);
            }
            foreach (ImporterBase ev in GetDataSources())
            {
                RegisterName(ev.Name, ev);
            }
            foreach (ImportScriptItem ew in GetImportScripts())
            {
                RegisterName(ew.Name, ew);
            }
            foreach (ExportScript ex in GetExportScripts())
            {
                RegisterName(ex.Name, ex);
            }
        }

        // The one object every built-in function name is registered under.
        private static readonly BuiltInFunctionGridObject builtInFunctionScope = new BuiltInFunctionGridObject();

        /// <summary>
        /// Returns the one static instance on every call. No new object is made, whatever the
        /// method's name suggests.
        /// </summary>
        private BuiltInFunctionGridObject CreateNameScope()
        {
            return builtInFunctionScope;
        }

        /// <summary>
        /// Creates the NameRegistry in UsedObjectsStore on first use. Every register, rename,
        /// validation and unique-name call in this class goes through here, so none of them sees a
        /// null registry.
        /// </summary>
        internal NameRegistry GetNameRegistry()
        {
            if (UsedObjectsStore == null)
            {
                UsedObjectsStore = new NameRegistry();
            }
            return UsedObjectsStore;
        }
        /// <summary>
        /// Always updates the registry. The search index is touched only when the object is
        /// ISearchable, a runtime exists, this model is the runtime's active model, and the runtime
        /// has a Model. If any of these fails, the name is registered but not searchable.
        /// </summary>
        private void RegisterName(string ec, object ed)
        {
            GetNameRegistry().Register(ec, ed);
            ISearchable ee = ed as ISearchable;
            if (ee != null && Runtime != null && Runtime.IsActiveModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().SetSearchItem(ee, SearchKeys.Definitions, Runtime);
                // An object (a placed object, element or process) hands in its name and its property values too; a step is handed in when it is added to a process (RaiseObjectCreated).
                (ed as ObjectInstance)?.SubmitToSearch(Runtime.Model.GetSearchIndex(), Runtime);
            }
        }
        /// <summary>
        /// The reverse of RegisterName under the same four conditions. It removes only the
        /// ISearchable entry and submits nothing further.
        /// </summary>
        private void UnregisterName(string ec, object ed)
        {
            GetNameRegistry().Unregister(ec, ed);
            ISearchable ee = ed as ISearchable;
            if (ee != null && Runtime != null && Runtime.IsActiveModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().RemoveSearchItem(ee);
            }
        }
        /// <summary>
        /// Moves the registry entry for ee from the old name ec to the new name ed. It then sets
        /// the search item again under the Definitions key so the index reflects the new name.
        /// Property values that an object submitted at registration time are not submitted again
        /// here.
        /// </summary>
        internal void RenameEntry(string ec, string ed, object ee)
        {
            GetNameRegistry().Rename(ec, ed, ee);
            ISearchable ef = ee as ISearchable;
            if (ef != null && Runtime != null && Runtime.IsActiveModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().SetSearchItem(ef, SearchKeys.Definitions, Runtime);
            }
        }
        /// <summary>
        /// Validity is decided entirely by the registry, so names registered in RegisterAllNames or
        /// by later renames count as taken. The ref parameter is passed straight through.
        /// </summary>
        public override bool IsValidIdentifier(string ec, ref string ed)
        {
            return GetNameRegistry().IsValidIdentifier(ec, ref ed);
        }
        /// <summary>
        /// Delegates to the registry. What the flag ed changes there is decided by NameRegistry.
        /// </summary>
        public override string GetUniqueName(string ec, bool ed)
        {
            return GetNameRegistry().GetUniqueName(ec, ed);
        }

        /// <summary>
        /// Handles a renamed property definition. The registry entry is renamed only for
        /// non-built-in properties. The group listener renames the matching rows, and the parent's
        /// group instance row for this property is refreshed. Listeners are notified unless
        /// suspended, an update is requested, and each object then receives the rename through
        /// ee.Apply.
        /// </summary>
        public override void NotifyPropertyDefinitionRenamed(PropertyDefinition ec, string ed)
        {
            NodeRenameState ee = new NodeRenameState();
            ee.property = ec;
            ee.oldName = ed;
            if (!ec.IsBuiltIn())
            {
                RenameEntry(ed, ec.Name, ec);
            }
            if (ec.Group != null && ec.Group.Listener != null)
            {
                ec.Group.Listener.RenameInRows(ec, ed, GetPropertyDefinitions());
            }
            if (ParentElement != null && ec.Group != null)
            {
                // Only properties that belong to a group have a group instance row to refresh.
                TableRow ef = ParentElement.GetPropertyGroupInstance(ec.Group.Key);
                // Bounds guard on the row. For example, a GroupIndex of 2 with a row Count of 2 is
                // skipped rather than indexing past the end.
                if (ef != null && ef.Count > 0 && ec.GroupIndex < ef.Count)
                {
                    ef[ec.GroupIndex].RefreshProperty(ec);
                }
            }
            // While suspended, the listener notice is dropped, not queued. Only the update
            // requested next is recorded as pending.
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            // Apply runs whether or not notifications are suspended, so every object learns the
            // old and new names at once.
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// Same sequence as the property rename, except that the registry entry is always renamed
        /// and there are no group rows to refresh.
        /// </summary>
        public override void NotifyStateDefinitionRenamed(StateVariable2 ec, string ed)
        {
            StateRenameNotifier ee = new StateRenameNotifier();
            ee.state = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// The name does not change here, so the registry is left alone. Only listeners, the update
        /// and each object's Apply hear of the new dimensions.
        /// </summary>
        public override void NotifyStateDefinitionChangedDimensions(StateVariable2 ec)
        {
            StateDimensionNotifier ed = new StateDimensionNotifier();
            ed.state = ec;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ed.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ed.Apply));
        }
        /// <summary>
        /// Event definitions follow the state rename sequence: registry rename, listener notice
        /// unless suspended, update request, then Apply on each object.
        /// </summary>
        public override void NotifyEventDefinitionRenamed(EventDefinition ec, string ed)
        {
            EventRenameNotifier ee = new EventRenameNotifier();
            ee.eventDefinition = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// Returns a three-state answer. Null means there is no elementListener to ask. Otherwise
        /// the answer is the listener's Release result for ec.
        /// </summary>
        public bool? CanExecute(Element ec)
        {
            if (elementListener == null)
            {
                return null;
            }
            return elementListener.Release(ec);
        }

        /// <summary>
        /// Like CanExecute, but the listener's Hold result decides. Null means there is no
        /// listener.
        /// </summary>
        public bool? CanSuspend(Element ec)
        {
            if (elementListener == null)
            {
                return null;
            }
            return elementListener.Hold(ec);
        }

        /// <summary>
        /// Stores the attached object for ec in the listener. Without a listener the call does
        /// nothing, and a later GetPendingObject returns null.
        /// </summary>
        internal void SetPendingObject(ObjectNameProperty ec, AttachedObjectType ed)
        {
            if (elementListener == null)
            {
                return;
            }
            elementListener.SetElement(ec, ed);
        }

        /// <summary>
        /// Returns null both when there is no listener and when the listener holds nothing for ec.
        /// Callers cannot tell these two cases apart.
        /// </summary>
        internal AttachedObjectType GetPendingObject(ObjectNameProperty ec)
        {
            if (elementListener == null)
            {
                return null;
            }
            return elementListener.GetElement(ec);
        }

        /// <summary>
        /// Stores the value for ec in the listener. Without a listener the value is discarded.
        /// </summary>
        internal void SetPendingValue(ObjectNameProperty ec, object ed)
        {
            if (elementListener == null)
            {
                return;
            }
            elementListener.SetValue(ec, ed);
        }

        /// <summary>
        /// Returns null when there is no listener, the same as when a stored value is null.
        /// </summary>
        internal object GetPendingValue(ObjectNameProperty ec)
        {
            if (elementListener == null)
            {
                return null;
            }
            return elementListener.GetValue(ec);
        }

        /// <summary>
        /// Creates a PendingChange only when elementListener is null. While a listener is set, the
        /// result is null and callers must handle that.
        /// </summary>
        public PendingChange BeginPendingChange(Element ec, object ed)
        {
            if (elementListener != null)
            {
                return null;
            }
            return new PendingChange(this, ec, ed);
        }
        /// <summary>
        /// The registry's new name is read from the element's current InstanceName. The element
        /// must therefore already carry its new name when this is called, with ed holding the old
        /// one.
        /// </summary>
        public void RenameGroupItem(Element ec, string ed)
        {
            GroupRenameState ee = new GroupRenameState();
            ee.element = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.InstanceName, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// Same sequence as the other renames, using the list's InstanceName as the new name.
        /// RaiseListRefreshed runs last, after every object has applied the rename.
        /// </summary>
        public void RenameFacilityItem(ListDefinition ec, string ed)
        {
            FacilityRenameState ee = new FacilityRenameState();
            ee.list = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.InstanceName, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
            RaiseListRefreshed(ec);
        }

        /// <summary>
        /// The registry entry is keyed by the table's owner object, matching RegisterAllNames.
        /// RaiseItemNamed fires before the objects apply the rename.
        /// </summary>
        public void RenameLinkItem(Table2 ec, string ed)
        {
            LinkRenameState ee = new LinkRenameState();
            ee.table = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec.GetOwnerObject());
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            RaiseItemNamed(ec, ed);
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }

        /// <summary>
        /// A renamed table column changes no registry entry. After the listeners and the update
        /// request, both the rename event and the property-changed event carry the old name ee and
        /// the new ec.Name. Only then does each object apply the change.
        /// </summary>
        public void OnTablePropertyRenamed(PropertyDefinition ec, Table2 ed, string ee)
        {
            PropertyChangeState ef = new PropertyChangeState();
            ef.table = ed;
            ef.column = ec;
            ef.oldName = ee;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ef.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            RaiseObjectRenamed(ec, ed, ee);
            RaisePropertyChanged(ed, ee, ec.Name);
            ForEachObject(new Action<FacilityModel>(ef.Apply));
        }

        /// <summary>
        /// Unlike the column rename, each object applies the change before RaisePropertyChanged
        /// fires. Handlers of that event therefore see objects already updated.
        /// </summary>
        public void OnTableStateRenamed(StateVariable2 ec, Table2 ed, string ee)
        {
            StateChangeState ef = new StateChangeState();
            ef.state = ec;
            ef.table = ed;
            ef.oldName = ee;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ef.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ef.Apply));
            RaisePropertyChanged(ed, ee, ec.Name);
        }

        /// <summary>
        /// No name is involved. The row, the changed key and the table are passed to listeners and
        /// then to each object.
        /// </summary>
        public void OnTableRowValueChanged(TableRow ec, PropertyInstance ed, Table2 ee)
        {
            GroupChangeState ef = new GroupChangeState();
            ef.table = ee;
            ef.row = ec;
            ef.key = ed;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ef.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ef.Apply));
        }

        /// <summary>
        /// No listener notice and no update request are made here. RaiseValueChanged fires first,
        /// then each object applies the binding change.
        /// </summary>
        public void OnTableBindingChanged(NamedDataBinding ec, Table2 ed, string ee)
        {
            ConnectionState ef = new ConnectionState();
            ef.binding = ec;
            ef.table = ed;
            ef.oldName = ee;
            RaiseValueChanged(ec, ed, ee);
            ForEachObject(new Action<FacilityModel>(ef.Apply));
        }

        /// <summary>
        /// The new name comes from GetName() rather than a Name property. Otherwise it follows the
        /// usual rename sequence.
        /// </summary>
        public void RenameWorkSchedule(App.Experimentation.WorkSchedule ec, string ed)
        {
            NodeChangeState ee = new NodeChangeState();
            ee.schedule = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.GetName(), ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// Forwards to RenameWorkSchedule with the same arguments.
        /// </summary>
        public void NotifyWorkScheduleRenamed(App.Experimentation.WorkSchedule schedule, string oldName) => RenameWorkSchedule(schedule, oldName);

        /// <summary>
        /// Day patterns follow the usual sequence: registry rename, listener notice unless
        /// suspended, update request, then Apply on each object.
        /// </summary>
        public void RenameDayPattern(DayPattern2 ec, string ed)
        {
            DayPatternChangeNotifier ee = new DayPatternChangeNotifier();
            ee.dayPattern = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }

        /// <summary>
        /// Changeover matrices follow the same rename sequence, keyed by the matrix's Name.
        /// </summary>
        public void RenameChangeoverMatrix(ChangeoverMatrix2 ec, string ed)
        {
            ChangeoverMatrixChangeNotifier ee = new ChangeoverMatrixChangeNotifier();
            ee.matrix = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// User function tables follow the same rename sequence, keyed by the table's Name.
        /// </summary>
        public void RenameUserFunctionTable(UserFunctionTable ec, string ed)
        {
            LookupTableChangeNotifier ee = new LookupTableChangeNotifier();
            ee.functionTable = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }

        /// <summary>
        /// Forwards to RenameUserFunctionTable.
        /// </summary>
        public void OnFunctionTableNameChanged(UserFunctionTable table, string oldName) => RenameUserFunctionTable(table, oldName);

        /// <summary>
        /// Rate tables follow the same rename sequence. The state object here is an
        /// EventChangeState carrying the rate table.
        /// </summary>
        public void RenameRateTable(RateTable ec, string ed)
        {
            EventChangeState ee = new EventChangeState();
            ee.rateTable = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// Neural networks follow the same rename sequence, keyed by the network's Name.
        /// </summary>
        public void RenameNeuralNetwork(NeuralNetworkModel ec, string ed)
        {
            NeuralNetworkChangeNotifier ee = new NeuralNetworkChangeNotifier();
            ee.network = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// Expression functions follow the same rename sequence, keyed by the function's Name.
        /// </summary>
        public void RenameExpressionFunction(ExpressionFunctionItem ec, string ed)
        {
            ExpressionFunctionChangeNotifier ee = new ExpressionFunctionChangeNotifier();
            ee.function = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// The function's name is unchanged, so the registry is not touched. Listeners, the update
        /// and each object's Apply receive the function itself.
        /// </summary>
        public void OnExpressionFunctionChanged(ExpressionFunctionItem ec)
        {
            ExpressionFunctionRemoveNotifier ed = new ExpressionFunctionRemoveNotifier();
            ed.function = ec;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ed.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ed.Apply));
        }

        /// <summary>
        /// Input parameters follow the same rename sequence, using an EventRemoveState to carry the
        /// parameter and its old name.
        /// </summary>
        public void RenameInputParameter(InputParameter2 ec, string ed)
        {
            EventRemoveState ee = new EventRemoveState();
            ee.parameter = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }
        /// <summary>
        /// Like OnExpressionFunctionChanged, this leaves the registry alone and passes the
        /// parameter to listeners and objects.
        /// </summary>
        public void OnInputParameterChanged(InputParameter2 ec)
        {
            EventDeleteState ed = new EventDeleteState();
            ed.parameter = ec;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ed.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ed.Apply));
        }
        /// <summary>
        /// Token definitions follow the same rename sequence, keyed by the token's Name.
        /// </summary>
        public void RenameTokenDefinition(TokenDefinition ec, string ed)
        {
            ObjectChangeState ee = new ObjectChangeState();
            ee.token = ec;
            ee.oldName = ed;
            RenameEntry(ed, ec.Name, ec);
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }

        /// <summary>
        /// Forwards to RenameTokenDefinition.
        /// </summary>
        public void OnTokenDefinitionRenamed(TokenDefinition token, string oldName) => RenameTokenDefinition(token, oldName);

        /// <summary>
        /// The registry is left as is. Only listeners, the update request and each object's Apply
        /// receive the state and its old name.
        /// </summary>
        public void OnStateDefinitionRemoved(StateVariable2 ec, string ed)
        {
            StateRemoveNotifier ee = new StateRemoveNotifier();
            ee.state = ec;
            ee.oldName = ed;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ee.Apply));
        }

        /// <summary>A token's state renamed: listeners are told of the rename and related models take the old name.</summary>
        public void OnTokenStateRenamed(StateVariable2 state, string oldName) => OnStateDefinitionRemoved(state, oldName);

        /// <summary>
        /// The listeners are called without the CanNotify check, so they hear of this change even
        /// while the model is suspended. The update request itself is still deferred.
        /// </summary>
        public void OnStateDefinitionChanged(StateVariable2 ec)
        {
            ChildChangeState ed = new ChildChangeState();
            ed.state = ec;
            ProcessListeners(new Action<IParentObjectListener>(ed.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            RequestUpdate();
            ForEachObject(new Action<FacilityModel>(ed.Apply));
        }

        /// <summary>
        /// Forwards to OnStateDefinitionChanged, so a token state's dimension change follows that
        /// path.
        /// </summary>
        public void OnTokenStateDimensionsChanged(StateVariable2 state) => OnStateDefinitionChanged(state);

        /// <summary>
        /// A change to a library definition only notifies listeners and requests an update. No
        /// object runs Apply, and the string ed is not read.
        /// </summary>
        public void OnLibraryDefinitionChanged(FacilityModel ec, string ed)
        {
            LibraryDefinitionNotifier ee = new LibraryDefinitionNotifier();
            ee.definition = ec;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
        }

        /// <summary>
        /// Same as OnLibraryDefinitionChanged with a rename notifier. No registry entry is renamed
        /// here.
        /// </summary>
        public void OnLibraryDefinitionRenamed(FacilityModel ec, string ed)
        {
            LibraryDefinitionRenameNotifier ee = new LibraryDefinitionRenameNotifier();
            ee.definition = ec;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
        }

        /// <summary>
        /// Forwards to OnLibraryDefinitionRenamed.
        /// </summary>
        public void NotifyDefinitionRenamed(FacilityModel definition, string oldName) => OnLibraryDefinitionRenamed(definition, oldName);

        /// <summary>
        /// A removal likewise reaches only the listeners and the update request.
        /// </summary>
        public void OnLibraryDefinitionRemoved(FacilityModel ec)
        {
            LibraryDefinitionRemoveNotifier ed = new LibraryDefinitionRemoveNotifier();
            ed.definition = ec;
            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ed.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }
            RequestUpdate();
        }

        /// <summary>
        /// Renames an external node in the registry and tells listeners. It then renames, in each
        /// attached object, the first local node that ee.Matches accepts, using
        /// BuildInstanceName(ec, k). The update is requested only after every attached object has
        /// been scanned.
        /// </summary>
        public void RenameExternalNode(ExternalNode ec, string ed)
        {
            InstanceRenameState ee = new InstanceRenameState();
            ee.transferNode = ec;
            RenameEntry(ed, ec.InstanceName, ec);

            if (CanNotify())
            {
                ProcessListeners(new Action<IParentObjectListener>(ee.NotifyListener), ListenerScope.All, true, null, null, ListenerFilter.None);
            }

            foreach (AttachedObjectType k in GetAttachedObjects())
            {
                // Attached objects without local nodes are skipped, and the scan goes on.
                if (k.LocalNodes == null)
                {
                    continue;
                }
                // FirstOrDefault stops at the first match, so at most one local node per attached
                // object is renamed.
                var v = k.LocalNodes.FirstOrDefault(new Func<FacilityNode, bool>(ee.Matches));
                if (v != null)
                {
                    v.InstanceName = BuildInstanceName(ec, k);
                }
            }
            RequestUpdate();
        }
        /// <summary>
        /// Creates ChangeHistory on first use so callers never receive null.
        /// </summary>
        private List<PropertyInstance> GetChangeLog()
        {
            if (ChangeHistory == null)
            {
                ChangeHistory = new List<PropertyInstance>();
            }
            return ChangeHistory;
        }

        /// <summary>
        /// A non-forced update, deferred like any other while the model is suspended.
        /// </summary>
        public void RefreshModel()
        {
            ApplyUpdate(false);
        }

        /// <summary>The model's own update once a run's saved settings have been read into it.</summary>
        public void RefreshAfterLoad() => RefreshModel();

        /// <summary>
        /// A model counts as suspended if its own depth is above zero or if any ancestor facility
        /// is suspended, checked recursively up the ParentFacility chain.
        /// </summary>
        private bool IsSuspended()
        {
            return suspendDepth > 0 || (ParentFacility != null && ParentFacility.IsSuspended());
        }
        private bool CanNotify()
        {
            return !IsSuspended();
        }

        /// <summary>
        /// Each call must be matched by one EndSuspend. Only when the depth returns to zero can
        /// pending work be flushed.
        /// </summary>
        public void BeginSuspend()
        {
            suspendDepth++;
        }
        /// <summary>
        /// When neither this model nor any ancestor remains suspended, a recorded update is
        /// replayed once and each object's model is reset. For example, two BeginSuspend calls and
        /// a RequestUpdate leave pendingUpdate and pendingForce set. The first EndSuspend does
        /// nothing, and the second runs ApplyUpdate(true).
        /// </summary>
        public void EndSuspend()
        {
            suspendDepth--;
            if (!IsSuspended())
            {
                if (pendingUpdate)
                {
                    bool ec = pendingForce;
                    // The flags are cleared before ApplyUpdate runs, so a request raised during
                    // the replay is handled as a new one and not lost.
                    pendingUpdate = false;
                    pendingForce = false;
                    ApplyUpdate(ec);
                    ForEachObject(new Action<FacilityModel>(DelegateCache.Instance.ResetModel));
                }
            }
        }

        /// <summary>
        /// Returns true when the caller must stop because the model is suspended. A null or false
        /// ec records a pending update but never clears an earlier force, so one forced request
        /// keeps the replay forced.
        /// </summary>
        private bool DeferIfSuspended(System.Nullable<bool> ec = default(System.Nullable<bool>))
        {
            if (IsSuspended())
            {
                pendingUpdate = true;
                if (ec == true)
                {
                    pendingForce = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a ModeScope bound to this model, for use in a using block.
        /// </summary>
        public System.IDisposable SuspendScope()
        {
            return new ModeScope(this);
        }

        /// <summary>
        /// Runs a non-forced update inside an update scope that closes when the update returns.
        /// </summary>
        internal void ResetUpdate()
        {
            using (BeginUpdateScope())
            {
                ApplyUpdate(false);
            }
        }

        /// <summary>
        /// Runs RunRefresh inside an update scope.
        /// </summary>
        internal void ProcessPending()
        {
            using (BeginUpdateScope())
            {
                RunRefresh();
            }
        }

        /// <summary>
        /// The forced form of ApplyUpdate, used by every rename and change notice in this class.
        /// </summary>
        internal void RequestUpdate()
        {
            ApplyUpdate(true);
        }

        /// <summary>
        /// Runs one refresh pass over the listeners, or records the request. While suspended the
        /// request is stored for EndSuspend. While ExecutionGate is locked it is dropped without
        /// record. A call made during a running pass only marks the state Pending or PendingForced,
        /// and the outer pass then loops once more.
        /// </summary>
        private void ApplyUpdate(bool ec)
        {
            if (DeferIfSuspended(ec)) { return; }
            if (ExecutionGate.IsLocked()) { return; }

            bool ee = false;
            do
            {

                switch (updateState)
                {
                    case UpdateState.Idle:
                        {
                            updateState = UpdateState.Running;
                            // Validation error updates and refreshes are held for the listener
                            // pass. With no runtime, both usings receive null and hold nothing.
                            using (Runtime?.GetValidationErrors()?.SuspendUpdates())
                            {
                                using (Runtime?.GetValidationErrors()?.SuspendRefresh())
                                {
                                    // The force flag ec goes to ProcessListeners together with the
                                    // SuspendRuntime factory and the ContainsActiveItem filter.
                                    ProcessListeners(new Action<IParentObjectListener>(DelegateCache.Instance.RefreshDirect), ListenerScope.All, ec,
                                    new Func<FacilityModel, IDisposable>(DelegateCache.Instance.SuspendRuntime),
                                    new Func<PropertyDefinitionSet, bool>(ContainsActiveItem), ListenerFilter.None);
                                }
                            }
                            // FinishModelSetup runs on each object after the validation holds are
                            // released.
                            ForEachObject(new Action<ObjectInstance>(DelegateCache.Instance.FinishModelSetup));
                            // This checks what nested calls recorded while the pass ran. For
                            // example, a forced request during a non-forced pass leaves
                            // PendingForced, so the loop repeats with ec set to true.
                            switch (updateState)
                            {
                                case UpdateState.Running:
                                    {
                                        updateState = UpdateState.Idle;
                                        ee = false;
                                    }
                                    break;
                                case UpdateState.Pending:
                                    {
                                        updateState = UpdateState.Idle;
                                        // A plain Pending rerun is non-forced even if the first
                                        // pass was forced.
                                        ec = false;
                                        ee = true;
                                    }
                                    break;
                                case UpdateState.PendingForced:
                                    {
                                        updateState = UpdateState.Idle;
                                        ec = true;
                                        ee = true;
                                    }
                                    break;
                            }
                        }
                        break;
                    // A re-entrant call only records the request and returns, because ee stays
                    // false. The outer call performs the extra pass.
                    case UpdateState.Running:
                        {
                            if (ec)
                            {
                                updateState = UpdateState.PendingForced;
                            }
                            else
                            {
                                updateState = UpdateState.Pending;
                            }
                        }
                        break;
                    // A forced request upgrades Pending to PendingForced. PendingForced has no
                    // case, so further requests leave it unchanged.
                    case UpdateState.Pending:
                        {
                            if (ec)
                            {
                                updateState = UpdateState.PendingForced;
                            }
                        }
                        break;
                }
            } while (ee);
        }

        /// <summary>
        /// Refreshes, runs a non-forced update, then revalidates the data store with no context, in
        /// that order.
        /// </summary>
        public void ResetModel()
        {
            RunRefresh();
            ApplyUpdate(false);
            GetDataStore().RevalidateWithContext(null);
        }

        /// <summary>
        /// Revalidates the data store with the given context instead of null.
        /// </summary>
        public void ApplyEdit(ModelValidator.ValidationContext ec)
        {
            GetDataStore().RevalidateWithContext(ec);
        }

        /// <summary>
        /// Acts only when the attached object's definition name equals ed or ee by NameComparer. It
        /// resolves the definition again and raises the removal event only if the resolved state
        /// flipped. For example, if the object resolved before the rename and not after, or the
        /// reverse, the event fires. If the state is the same both times, nothing is raised.
        /// </summary>
        private void RefreshElementName(AttachedObjectType ec, string ed, string ee)
        {
            if (ec != null)
            {
                AttachedObjectType ef = ec;
                if (NameComparer.AreEqual(ec.definition.Name, ed) || NameComparer.AreEqual(ec.definition.Name, ee))
                {
                    bool eh = (ef.GetResolvedDefinition() != null);
                    ef.ResolveDefinition();
                    bool eg = (ef.GetResolvedDefinition() != null);
                    if (eh != eg)
                    {
                        RaiseElementRemoved(ef);
                    }
                }
            }
        }
        /// <summary>
        /// Re-resolves each attached object in Elements2 against the definition's current name and
        /// the old name ed. The whole call is skipped while suspended and is not replayed later.
        /// </summary>
        public void RefreshChildModels(FacilityModel ec, string ed)
        {
            if (CanNotify())
            {
                foreach (AttachedObjectType ee in Elements2)
                {
                    RefreshElementName(ee, ec.Name, ed);
                }
                foreach (AttachedObjectType ef in Elements2)
                {
                    RefreshElementName(ef, ec.Name, ed);
                }
            }
        }
        /// <summary>
        /// Clears the data store's notifications when a run starts.
        /// </summary>
        public void StartRun()
        {
            GetDataStore().ClearNotifications();
        }
        /// <summary>
        /// Refreshes the data store when a run stops.
        /// </summary>
        public void StopRun()
        {
            GetDataStore().Refresh();
        }
        /// <summary>
        /// Revalidates the data store with no context.
        /// </summary>
        public void ClearValidation()
        {
            GetDataStore().RevalidateWithContext(null);
        }
        /// <summary>
        /// Revalidates the data store, then reports the RunCleared change through Update.
        /// </summary>
        public void ClearRun()
        {
            GetDataStore().RevalidateWithContext(null);
            Update(ChangeKind.RunCleared);
        }
        /// <summary>
        /// Does the same as ClearValidation.
        /// </summary>
        public void ClearCache2()
        {
            GetDataStore().RevalidateWithContext(null);
        }
        /// <summary>
        /// Also only revalidates the data store with no context.
        /// </summary>
        public void ClearState()
        {
            GetDataStore().RevalidateWithContext(null);
        }

        /// <summary>
        /// Adds a handler without a lock. The loop combines the handler into the current delegate
        /// and writes the result only if the field still holds the delegate that was read, retrying
        /// if another thread changed it first. Adding the same handler twice makes it run twice.
        /// </summary>
        public void AddChangedHandler(System.EventHandler<ChangeEventArgs> ec)
        {
            System.EventHandler<ChangeEventArgs> ed = definitionChanged;
            System.EventHandler<ChangeEventArgs> ee;
            do
            {
                ee = ed;
                System.EventHandler<ChangeEventArgs> ef = (System.EventHandler<ChangeEventArgs>)System.Delegate.Combine(ee, ec);
                ed = System.Threading.Interlocked.CompareExchange(ref definitionChanged, ef, ee);
            }
            while (ed != ee);
        }
        /// <summary>
        /// The same compare-exchange loop with Delegate.Remove. Removing a handler that is not
        /// present leaves the delegate unchanged, and removing a duplicate removes its last
        /// occurrence.
        /// </summary>
        public void RemoveChangedHandler(System.EventHandler<ChangeEventArgs> ec)
        {
            System.EventHandler<ChangeEventArgs> ed = definitionChanged;
            System.EventHandler<ChangeEventArgs> ee;
            do
            {
                ee = ed;
                System.EventHandler<ChangeEventArgs> ef = (System.EventHandler<ChangeEventArgs>)System.Delegate.Remove(ee, ec);
                ed = System.Threading.Interlocked.CompareExchange(ref definitionChanged, ef, ee);
            }
            while (ed != ee);
        }
        /// <summary>
        /// While suspended, only a generic pending update is recorded and the PropertyInstance is
        /// not kept, so this event is not raised later for ec. The handler is copied to a local
        /// before the null check so a concurrent removal cannot clear it between the check and the
        /// call.
        /// </summary>
        private void RaiseDefinitionChanged(PropertyInstance ec)
        {
            if (DeferIfSuspended()) { return; }

            System.EventHandler<ChangeEventArgs> ed = definitionChanged;
            if (ed != null)
            {
                ed(this, new ChangeEventArgs(ec));
            }
        }

        /// <summary>
        /// The public entry point for RaiseDefinitionChanged.
        /// </summary>
        public void OnDefinitionChanged(PropertyInstance ec)
        {
            RaiseDefinitionChanged(ec);
        }

        /// <summary>
        /// Adds to the elementChanged handler using the same compare-exchange loop as
        /// AddChangedHandler.
        /// </summary>
        public void AddConnectorRemoved(System.EventHandler<ChangeEventArgs> ec)
        {
            System.EventHandler<ChangeEventArgs> ed = elementChanged;
            System.EventHandler<ChangeEventArgs> ee;
            do
            {
                ee = ed;
                System.EventHandler<ChangeEventArgs> ef = (System.EventHandler<ChangeEventArgs>)System.Delegate.Combine(ee, ec);
                ed = System.Threading.Interlocked.CompareExchange(ref elementChanged, ef, ee);
            }
            while (ed != ee);
        }
        /// <summary>
        /// Removes from elementChanged with the same retry loop.
        /// </summary>
        public void RemoveConnectorRemoved(System.EventHandler<ChangeEventArgs> ec)
        {
            System.EventHandler<ChangeEventArgs> ed = elementChanged;
            System.EventHandler<ChangeEventArgs> ee;
            do
            {
                ee = ed;
                System.EventHandler<ChangeEventArgs> ef = (System.EventHandler<ChangeEventArgs>)System.Delegate.Remove(ee, ec);
                ed = System.Threading.Interlocked.CompareExchange(ref elementChanged, ef, ee);
            }
            while (ed != ee);
        }

        /// <summary>
        /// Same deferral and local copy as RaiseDefinitionChanged, but raises elementChanged.
        /// </summary>
        private void RaiseElementChanged(PropertyInstance ec)
        {
            if (DeferIfSuspended()) { return; }

            System.EventHandler<ChangeEventArgs> ed = elementChanged;
            if (ed != null)
            {
                ed(this, new ChangeEventArgs(ec));
            }
        }

        /// <summary>
        /// The public entry point for RaiseElementChanged.
        /// </summary>
        public void OnElementChanged(PropertyInstance ec)
        {
            RaiseElementChanged(ec);
        }
    }

    #endregion
}
