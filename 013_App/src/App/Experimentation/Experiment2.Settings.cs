/*
 * Lets the experiment act as a bindable, editable list of its scenarios, as typed read and write
 * views over its controls, responses, constraints and parameters, and as a holder of run and
 * statistics settings. Events keep their handlers in delegate fields that are changed by
 * compare-and-swap retry loops, and the Raise methods invoke those fields only when a handler is
 * attached. The scenario list members work on the list returned by Instances(). AddNew, EndNew,
 * CancelNew, Insert and RemoveAt share pendingNewIndex, which marks the one scenario that has been
 * added but not yet committed. Start and end times pass straight to the model's settings, and the
 * warmup is stored in a chosen time unit and converted to base units when read.
 * SetConfidenceLevelType and the percentile value setters make the statistic collectors
 * recalculate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Dorvetec.DorvetecEnums;
using GalteZa;
using App.Model;
using App.Properties;
using App.Diagnostics;
using App.Memory;
using App.ResourceLocations;
using App.Support2;
using App.Expressions3;
using AddInRegistry;
using AddInLoader;
using AddInContexts;
using Csv;
using Parsing;
using TimeSpanConverter = TransformScopes.TimeSpanConverter;

namespace App.Experimentation
{
    /// <summary>
    /// GalteZa.IExperiment interface implementation.
    /// </summary>
    internal sealed partial class Experiment2 : PropertyGridContext, IBindingList, ICollection, IEnumerable, IList, ITypedList, ICancelAddNew, global::Dorvetec.IItemDescriptor, INotifyPropertyChanged, IValueProvider2, IExperiment, IRunSetup, IExperimentControls, INamedDorvetecCollection<IExperimentControl>, IDorvetecCollection<IExperimentControl>, IEnumerable<IExperimentControl>, IExperimentResponses, INamedDorvetecCollection<IExperimentResponse>, IDorvetecCollection<IExperimentResponse>, IEnumerable<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>, IMutableDorvetecCollection<IExperimentResponse>, IExperimentConstraints, INamedDorvetecCollection<IExperimentConstraint>, IDorvetecCollection<IExperimentConstraint>, IEnumerable<IExperimentConstraint>, IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>, IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>, IUnitContext, IDisposable, global::Resources.ICollectionProvider, IEditableObject, global::PropertyGrid.IGridObject
    {
        /// <summary>
        /// Takes handler out of StatusChanged without a lock. Delegate.Remove builds a new list
        /// from the snapshot, and CompareExchange stores it only if StatusChanged still holds that
        /// snapshot. If another thread changed the field in between, the value CompareExchange
        /// returns becomes the new snapshot and the loop tries again. Removing a handler that was
        /// never subscribed leaves the list as it was.
        /// </summary>
        public void RemoveStateHandler(EventHandler<ProgressStatus> handler)
        {
            EventHandler<ProgressStatus> previous;
            EventHandler<ProgressStatus> updated;
            EventHandler<ProgressStatus> current = StatusChanged;
            do
            {
                previous = current;
                updated = (EventHandler<ProgressStatus>)Delegate.Remove(previous, handler);
                // The loop ends when the returned value is the same reference as the snapshot,
                // which means the swap took place; it compares references, not delegate equality.
                current = Interlocked.CompareExchange(ref StatusChanged, updated, previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Wraps the text in a ProgressStatus and sends it to the StatusChanged subscribers; with
        /// no subscribers nothing is built or sent.
        /// </summary>
        internal void RaiseMessage(string response)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, new ProgressStatus(response));
            }
        }

        /// <summary>
        /// Occurs when one of the experiment scenario has successfully ended.
        /// </summary>
        public event EventHandler<ScenarioEndedEventArgs> ScenarioEnded
        {
            // Adds value to scenarioEnded with the same lock-free retry used by every event in
            // this class, so two concurrent subscriptions cannot overwrite each other.
            add
            {
                EventHandler<ScenarioEndedEventArgs> previous;
                EventHandler<ScenarioEndedEventArgs> updated;
                EventHandler<ScenarioEndedEventArgs> current = scenarioEnded;
                do
                {
                    previous = current;
                    updated = (EventHandler<ScenarioEndedEventArgs>)Delegate.Combine(previous, value);
                    // Same compare-and-swap retry as the other handlers: Combine yields a new
                    // delegate, which is stored only if scenarioEnded was not changed meanwhile. Otherwise
                    // the loop rebuilds from the value CompareExchange returned.
                    current = Interlocked.CompareExchange(ref scenarioEnded, updated, previous);
                }
                while ((object)current != previous);
            }
            // Removal mirrors add but uses Delegate.Remove; a handler that is not in the list
            // leaves scenarioEnded unchanged, so the first swap succeeds at once.
            remove
            {
                EventHandler<ScenarioEndedEventArgs> previous;
                EventHandler<ScenarioEndedEventArgs> updated;
                EventHandler<ScenarioEndedEventArgs> current = scenarioEnded;
                do
                {
                    previous = current;
                    updated = (EventHandler<ScenarioEndedEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref scenarioEnded, updated, previous);
                }
                while ((object)current != previous);
            }
        }

        /// <summary>
        /// The scenario is marked as run-completed before anyone is notified, so handlers already
        /// see it as finished, and the marking happens even when nobody is subscribed. The same
        /// scenario object is passed as both arguments of ScenarioEndedEventArgs.
        /// </summary>
        internal void RaiseScenarioEnded(ExperimentScenario scenario)
        {
            scenario.MarkRunCompleted();
            if (scenarioEnded != null)
            {
                scenarioEnded(this, new ScenarioEndedEventArgs(scenario, scenario));
            }
        }

        /// <summary>
        /// Subscribes to sessionEvent, the list that RaiseResponseChanged invokes. If a concurrent
        /// add or remove lands between the read and the swap, the loop recombines from the newer
        /// list, so neither change is lost.
        /// </summary>
        public void AddStateHandler(EventHandler<ExperimentEntry> handler)
        {
            EventHandler<ExperimentEntry> previous;
            EventHandler<ExperimentEntry> updated;
            EventHandler<ExperimentEntry> current = sessionEvent;
            do
            {
                previous = current;
                updated = (EventHandler<ExperimentEntry>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref sessionEvent, updated, previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Overload of the ProgressStatus version, chosen by the handler's type; this one edits
        /// sessionEvent rather than StatusChanged.
        /// </summary>
        public void RemoveStateHandler(EventHandler<ExperimentEntry> handler)
        {
            EventHandler<ExperimentEntry> previous;
            EventHandler<ExperimentEntry> updated;
            EventHandler<ExperimentEntry> current = sessionEvent;
            do
            {
                previous = current;
                updated = (EventHandler<ExperimentEntry>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref sessionEvent, updated, previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Packs the scenario name, the replication number and the warning arguments into one
        /// ExperimentEntry for the sessionEvent subscribers; it does nothing when none are
        /// attached.
        /// </summary>
        internal void RaiseResponseChanged(string scenario, int replication, WarningEventArgs results)
        {
            if (sessionEvent != null)
            {
                sessionEvent(this, new ExperimentEntry(scenario, replication, results));
            }
        }

        /// <summary>
        /// Determines how the run start time is computed at the beginning of the run.
        /// </summary>
        /// <remarks>Possible values are FixedDateTime or CurrentDateTime.</remarks>
        public RunStartingTimeType StartingTimeType
        {
            get
            {
                // The value lives in the model's settings object rather than on the experiment;
                // the experiment only forwards reads and writes to it.
                return Model2.GetSettings().GetStartingTimeType();
            }
            set
            {
                Model2.GetSettings().SetStartingTimeType(value);
            }
        }

        /// <summary>
        /// Gets or sets the date corresponding to the start of the simulation run.
        /// Dorvetec sets this to the date on which the experiment is defined.
        /// </summary>
        public DateTime StartingTime
        {
            get
            {
                // Passed straight through to the settings' StartTime, with no check against
                // EndingTime here.
                return Model2.GetSettings().StartTime;
            }
            set
            {
                Model2.GetSettings().StartTime = value;
            }
        }

        /// <summary>
        /// Determines how the run ending time is computed at the end of the run.
        /// </summary>
        /// <remarks>Possible values are FixedDateTime or SpecifiedRunLength.</remarks>
        public RunEndingTimeType EndingTimeType
        {
            get
            {
                // RunEndingTimeType and Dorvetec.RunEndType are converted by plain casts in both
                // directions, so the two enums must keep matching underlying values. A number that
                // one enum lacks passes through unchecked.
                return (RunEndingTimeType)Model2.GetSettings().RunEndType;
            }
            set
            {
                Model2.GetSettings().RunEndType = (global::Dorvetec.RunEndType)value;
            }
        }

        /// <summary>
        /// Gets or sets the date corresponding to the end of the simulation run.
        /// </summary>
        /// <remarks>Note that if the ending time type is set to RunLength, the simulation may not actually end exactly at the value returned by this property because the ending simulation time is determined dynamically.</remarks>
        public DateTime EndingTime
        {
            get
            {
                // Passed straight through to the settings' EndTime, like StartingTime.
                return Model2.GetSettings().EndTime;
            }
            set
            {
                Model2.GetSettings().EndTime = value;
            }
        }

        /// <summary>
        /// Exposes the warmup as a TimeSpan by treating the base-unit value from GetWarmupPeriod as
        /// hours. The setter passes TotalHours to ApplyWarmupPeriod, which converts it back into
        /// the selected unit. Example: a 90-minute TimeSpan passes 1.5.
        /// </summary>
        TimeSpan IRunSetup.WarmupPeriod
        {
            get
            {
                return TimeSpanConverter.FromHours(GetWarmupPeriod());
            }
            set
            {
                ApplyWarmupPeriod(value.TotalHours);
            }
        }

        /// <summary>
        /// Finds a control by scanning the control enumeration and matching names with
        /// NameComparer. A null name or an empty name throws, an unknown name returns null, and
        /// when two controls share a name the first one wins.
        /// </summary>
        IExperimentControl INamedDorvetecCollection<IExperimentControl>.this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                foreach (IExperimentControl current in (IEnumerable<IExperimentControl>)this)
                {
                    if (NameComparer.AreEqual(name, current.Name))
                    {
                        return current;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Counted by walking the whole enumeration on each call, because the controls exist only
        /// as what ControlEnumerator yields; the cost grows with the number of controls.
        /// </summary>
        int IDorvetecCollection<IExperimentControl>.Count
        {
            get
            {
                int num = 0;
                foreach (IExperimentControl current in (IEnumerable<IExperimentControl>)this)
                {
                    num++;
                }
                return num;
            }
        }

        /// <summary>
        /// Walks the enumeration and counts index down to zero, so index 2 returns the third
        /// control. A negative index never reaches zero, and an index past the end runs out of
        /// items; both end in ArgumentOutOfRangeException.
        /// </summary>
        IExperimentControl IDorvetecCollection<IExperimentControl>.this[int index]
        {
            get
            {
                foreach (IExperimentControl current in (IEnumerable<IExperimentControl>)this)
                {
                    if (index-- == 0)
                    {
                        return current;
                    }
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        IEnumerator<IExperimentControl> IEnumerable<IExperimentControl>.GetEnumerator()
        {
            // Each call makes a fresh ControlEnumerator tied to this experiment through its owner
            // field, so separate enumerations never share a position.
            return new ControlEnumerator(0) { owner = this };
        }

        /// <summary>
        /// Scans Responses() with NameComparer. A null or empty name throws, and no match returns
        /// null rather than throwing.
        /// </summary>
        IExperimentResponse INamedDorvetecCollection<IExperimentResponse>.this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                foreach (ExperimentResponse response in Responses())
                {
                    if (NameComparer.AreEqual(name, response.Name))
                    {
                        return response;
                    }
                }
                return null;
            }
        }

        int IDorvetecCollection<IExperimentResponse>.Count
        {
            get
            {
                return Responses().Count;
            }
        }

        /// <summary>
        /// Indexes Responses() directly, so an out-of-range index fails with whatever that list
        /// throws.
        /// </summary>
        IExperimentResponse IDorvetecCollection<IExperimentResponse>.this[int index]
        {
            get
            {
                return Responses()[index];
            }
        }

        IEnumerator<IExperimentResponse> IEnumerable<IExperimentResponse>.GetEnumerator()
        {
            // CastEnumerator yields the ExperimentResponse items typed as IExperimentResponse.
            return new CastEnumerator<ExperimentResponse, IExperimentResponse>(Responses());
        }

        /// <summary>
        /// Creates an ExperimentResponse with a specified name.
        /// </summary>
        /// <remarks>If the specified name is null, Dorvetec will create a new name unique to this model in the form of "Response[N]”.</remarks>
        /// <param name="name">The name of the response to create.</param>
        public IExperimentResponse Create(string name)
        {
            // A non-empty name is validated before anything is added, so an invalid name throws
            // ArgumentException with the validator's message and leaves the responses unchanged.
            // Null or empty skips validation.
            if (!string.IsNullOrEmpty(name))
            {
                string message = null;
                if (!TryValidateResponseName(name, ref message))
                {
                    throw new ArgumentException(message);
                }
            }
            // The response is added first and renamed afterwards. For a null or empty name it
            // keeps whatever name AddResponse gave it.
            ExperimentResponse experimentResponse = AddResponse();
            if (!string.IsNullOrEmpty(name))
            {
                experimentResponse.Name = name;
            }
            return experimentResponse;
        }

        /// <summary>
        /// Creates an Response with a default name.
        /// </summary>
        /// <remarks>ExperimentResponse name will be generated in the form of "Response[N]".</remarks>
        public IExperimentResponse Create()
        {
            // Passes null, which skips validation and keeps the generated name.
            return Create((string)null);
        }

        /// <summary>
        /// Removes an ExperimentResponse.
        /// </summary>
        /// <param name="response">The ExperimentResponse to remove.</param>
        /// <returns> Returns true if successful. </returns>
        public bool Remove(IExperimentResponse response)
        {
            // Null throws ArgumentNullException, and an IExperimentResponse that is not an
            // ExperimentResponse throws InvalidOperationException, because only that type can go
            // to RemoveResponse. The result is true when RemoveResponse returns zero or more.
            if (response == null)
            {
                throw new ArgumentNullException();
            }
            ExperimentResponse experimentResponse = response as ExperimentResponse;
            if (experimentResponse == null)
            {
                throw new InvalidOperationException();
            }
            return RemoveResponse(experimentResponse) >= 0;
        }

        void IMutableDorvetecCollection<IExperimentResponse>.RemoveAt(int index)
        {
            // The index is checked here, so a bad index throws ArgumentOutOfRangeException before
            // RemoveResponse is reached.
            if (index < 0 || index >= Responses().Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            RemoveResponse(Responses()[index]);
        }

        void IMutableDorvetecCollection<IExperimentResponse>.RemoveRange(int index, int count)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Example: with 5 responses, index 3 and count 2 pass (3 + 2 = 5), while count 3
            // throws.
            if (index + count > Responses().Count)
            {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }
            for (int i = 0; i < count; i++)
            {
                // The same index is removed count times, because each removal moves the later
                // responses down one place; Responses() is read again on each pass. Example: index
                // 1 and count 2 on A, B, C, D removes B and then C.
                RemoveResponse(Responses()[index]);
            }
        }

        /// <summary>
        /// Removes all of the experiment responses.
        /// </summary>
        void IMutableDorvetecCollection<IExperimentResponse>.Clear()
        {
            // Removes from the front until the list is empty; the loop ends only because each
            // RemoveResponse call shrinks Responses().
            while (Responses().Count > 0)
            {
                RemoveResponse(Responses()[0]);
            }
        }

        IExperimentConstraint INamedDorvetecCollection<IExperimentConstraint>.this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                // Constraints are looked up in Parameters(), and the foreach casts each item to
                // ExperimentConstraint; no match returns null.
                foreach (ExperimentConstraint constraint in Parameters())
                {
                    if (NameComparer.AreEqual(name, constraint.Name))
                    {
                        return constraint;
                    }
                }
                return null;
            }
        }

        int IDorvetecCollection<IExperimentConstraint>.Count
        {
            get
            {
                return Parameters().Count;
            }
        }

        IExperimentConstraint IDorvetecCollection<IExperimentConstraint>.this[int index]
        {
            get
            {
                return Parameters()[index];
            }
        }

        IEnumerator<IExperimentConstraint> IEnumerable<IExperimentConstraint>.GetEnumerator()
        {
            // Presents the Parameters() items as IExperimentConstraint through CastEnumerator.
            return new CastEnumerator<ExperimentConstraint, IExperimentConstraint>(Parameters());
        }

        /// <summary>
        /// Creates a Scenario with a specified instance name.
        /// </summary>
        /// <remarks>If the specified name is null, Dorvetec will create a new name unique to this model in the form of "Scenario[N]”.</remarks>
        /// <param name="instanceName">The instance name of the scenario to create.</param>
        [Obsolete("Use Create() or Create(string name) instead.")]
        public IScenario CreateScenario(string instanceName)
        {
            // Goes through IBindingList.AddNew, so the scenario is reported as added and stays
            // pending until EndNew or the next AddNew. The instance name is set afterwards,
            // without the duplicate-name check that the named Create performs.
            ExperimentScenario scenario = ((IBindingList)this).AddNew() as ExperimentScenario;
            if (!string.IsNullOrEmpty(instanceName))
            {
                scenario.InstanceName = instanceName;
            }
            return scenario;
        }

        IScenario INamedMutableDorvetecCollection<IScenario>.Create(string name)
        {
            // A name already used by any scenario's InstanceName, compared with NameComparer,
            // throws before anything is created. Null or empty names skip the check and keep the
            // default name.
            if (!string.IsNullOrEmpty(name) && Instances().Find((ObjectInstance instance) => NameComparer.AreEqual(name, ((ExperimentScenario)instance).InstanceName)) != null)
            {
                throw new ArgumentException(string.Format(ResourceStrings.ScenarioNameExists(), name));
            }
            ExperimentScenario scenario = ((IBindingList)this).AddNew() as ExperimentScenario;
            if (!string.IsNullOrEmpty(name))
            {
                scenario.InstanceName = name;
            }
            return scenario;
        }

        IScenario IMutableDorvetecCollection<IScenario>.Create()
        {
            // Creates a scenario with the default name through AddNew; it remains pending like any
            // other AddNew result.
            return ((IBindingList)this).AddNew() as ExperimentScenario;
        }

        bool IMutableDorvetecCollection<IScenario>.Remove(IScenario item)
        {
            // Null throws. Otherwise the scenario is located through IList.IndexOf and removed
            // through IList.Remove, which destroys it and keeps pendingNewIndex right. False means
            // the scenario was not in the list.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            IBindingList items = this;
            if (items.IndexOf(item) >= 0)
            {
                items.Remove(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses IList.RemoveAt, so the scenario is destroyed, the pending index is adjusted and
        /// ItemDeleted is reported.
        /// </summary>
        void IMutableDorvetecCollection<IScenario>.RemoveAt(int index)
        {
            ((IList)this).RemoveAt(index);
        }

        void IMutableDorvetecCollection<IScenario>.RemoveRange(int index, int count)
        {
            IBindingList scenarios = this;
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Example: with 4 scenarios, index 2 and count 2 pass, while index 3 and count 2
            // throw.
            if (index + count > scenarios.Count)
            {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }
            for (int i = 0; i < count; i++)
            {
                // Removing at the same index repeatedly takes consecutive scenarios as the later
                // ones move down; each removal reports its own ItemDeleted.
                scenarios.RemoveAt(index);
            }
        }

        /// <summary>
        /// IList.Clear destroys every scenario and reports a single Reset instead of one deletion
        /// per item.
        /// </summary>
        void IMutableDorvetecCollection<IScenario>.Clear()
        {
            ((IList)this).Clear();
        }

        IScenario INamedDorvetecCollection<IScenario>.this[string instanceName]
        {
            get
            {
                // Matching uses InstanceName, not Name; the exceptions name the parameter "name".
                if (instanceName == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (instanceName.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                // Find returns the first scenario whose InstanceName matches, or null, which the
                // as cast keeps as null.
                return Instances().Find((ObjectInstance instance) => NameComparer.AreEqual(instanceName, ((ExperimentScenario)instance).InstanceName)) as IScenario;
            }
        }

        int IDorvetecCollection<IScenario>.Count
        {
            get
            {
                return Instances().Count;
            }
        }

        IScenario IDorvetecCollection<IScenario>.this[int index]
        {
            get
            {
                // The as cast yields null for an instance that is not an IScenario, while an
                // out-of-range index throws from the list itself.
                return Instances()[index] as IScenario;
            }
        }

        /// <summary>
        /// Runs lazily as an iterator, and each element is cast explicitly, so an instance that is
        /// not an IScenario throws InvalidCastException only when enumeration reaches it.
        /// </summary>
        IEnumerator<IScenario> IEnumerable<IScenario>.GetEnumerator()
        {
            IEnumerator enumerator = Instances().GetEnumerator();
            while (enumerator.MoveNext())
            {
                IScenario scenario = (IScenario)(ObjectInstance)enumerator.Current;
                yield return scenario;
            }
        }

        /// <summary>
        /// The non-generic collection members forward to the Instances() list, so the count, sync
        /// root, copy and enumeration reflect it directly, and none of them reports a change.
        /// </summary>
        int ICollection.Count => Instances().Count;

        object ICollection.SyncRoot => ((ICollection)Instances()).SyncRoot;

        bool ICollection.IsSynchronized => ((ICollection)Instances()).IsSynchronized;

        void ICollection.CopyTo(Array array, int index) => ((ICollection)Instances()).CopyTo(array, index);

        IEnumerator IEnumerable.GetEnumerator() => Instances().GetEnumerator();

        bool IList.Contains(object value) => ((IList)Instances()).Contains(value);

        int IList.IndexOf(object value) => ((IList)Instances()).IndexOf(value);

        // The scenarios are the experiment's instances. A scenario made by AddNew stays pending
        // until the next AddNew or EndNew commits it, or CancelNew takes it out again.
        private int pendingNewIndex = -1;

        /// <summary>
        /// Commits any pending scenario first, so at most one scenario is ever pending. It then
        /// creates a scenario with a null name, records it as pending, and passes ItemAdded
        /// arguments for its index to A.
        /// </summary>
        object IBindingList.AddNew()
        {
            ((ICancelAddNew)this).EndNew(pendingNewIndex);
            // The new instance adds itself to the instances when it is made.
            ObjectInstance scenario = CreateInstance(null);
            // The index comes from a lookup, so it is -1 when the instance did not end up in
            // Instances(); in that case nothing counts as pending.
            pendingNewIndex = Instances().IndexOf(scenario);
            A(new ListChangedEventArgs(ListChangedType.ItemAdded, pendingNewIndex));
            return scenario;
        }

        void ICancelAddNew.CancelNew(int itemIndex)
        {
            // Only the pending scenario can be cancelled, and any other index is ignored. RemoveAt
            // then clears pendingNewIndex, because it equals the removed index.
            if (pendingNewIndex >= 0 && pendingNewIndex == itemIndex)
            {
                ((IList)this).RemoveAt(itemIndex);
            }
        }

        void ICancelAddNew.EndNew(int itemIndex)
        {
            // Committing only forgets the pending index, and the scenario stays in the list. When
            // nothing is pending (-1) or the index differs, the call does nothing, which lets
            // AddNew call it unconditionally.
            if (pendingNewIndex >= 0 && pendingNewIndex == itemIndex)
            {
                pendingNewIndex = -1;
            }
        }

        /// <summary>
        /// Editing, adding, removing and change notification are advertised. Searching and sorting
        /// are not, so the sort properties report a fixed unsorted state and ApplySort, RemoveSort
        /// and Find throw NotSupportedException.
        /// </summary>
        bool IBindingList.AllowEdit => true;

        bool IBindingList.AllowNew => true;

        bool IBindingList.AllowRemove => true;

        bool IBindingList.SupportsChangeNotification => true;

        bool IBindingList.SupportsSearching => false;

        bool IBindingList.SupportsSorting => false;

        bool IBindingList.IsSorted => false;

        ListSortDirection IBindingList.SortDirection => ListSortDirection.Ascending;

        PropertyDescriptor IBindingList.SortProperty => null;

        /// <summary>
        /// Index hints are accepted and ignored, since searching is not supported.
        /// </summary>
        void IBindingList.AddIndex(PropertyDescriptor property)
        {
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) => throw new NotSupportedException();

        void IBindingList.RemoveSort() => throw new NotSupportedException();

        int IBindingList.Find(PropertyDescriptor property, object key) => throw new NotSupportedException();

        bool IList.IsFixedSize => false;

        bool IList.IsReadOnly => false;

        object IList.this[int index]
        {
            get => Instances()[index];
            // Replacing a scenario overwrites the list slot and passes ItemChanged arguments for
            // that index to A. A value that is not an ObjectInstance throws InvalidCastException
            // at the cast.
            set
            {
                Instances()[index] = (ObjectInstance)value;
                A(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
            }
        }

        /// <summary>
        /// A scenario that is already in the list is not added twice: its existing index is
        /// returned, and ItemAdded is still passed to A for that index. Example: adding again the
        /// scenario at index 2 returns 2.
        /// </summary>
        int IList.Add(object value)
        {
            ObjectInstance scenario = (ObjectInstance)value;
            if (!Instances().Contains(scenario))
            {
                Instances().Add(scenario);
            }
            int index = Instances().IndexOf(scenario);
            A(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
            return index;
        }

        /// <summary>Adds the scenario at the end, as the bound grid's Add does (telling the grid).</summary>
        public void D(ObjectInstance scenario) => ((IList)this).Add(scenario);

        /// <summary>
        /// Inserting at or before the pending scenario moves it one place on, so pendingNewIndex is
        /// raised to keep pointing at it. Example: with pending 3, an insert at 1 makes it 4, while
        /// an insert at 5 leaves it at 3.
        /// </summary>
        void IList.Insert(int index, object value)
        {
            Instances().Insert(index, (ObjectInstance)value);
            if (pendingNewIndex >= index)
            {
                pendingNewIndex++;
            }
            A(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        /// <summary>
        /// A scenario that is not in the list is ignored. Otherwise removal goes through RemoveAt,
        /// so the pending index and the notification stay consistent.
        /// </summary>
        void IList.Remove(object value)
        {
            int index = Instances().IndexOf((ObjectInstance)value);
            if (index >= 0)
            {
                ((IList)this).RemoveAt(index);
            }
        }

        /// <summary>
        /// The pending index is adjusted before the scenario is destroyed. Removing the pending
        /// scenario clears the index, and removing one before it shifts it down. Example: with
        /// pending 4, removing index 2 makes it 3.
        /// </summary>
        void IList.RemoveAt(int index)
        {
            // The scenario is read before any bookkeeping, so an out-of-range index throws here
            // while no state has changed yet.
            ObjectInstance scenario = Instances()[index];
            if (pendingNewIndex == index)
            {
                pendingNewIndex = -1;
            }
            else if (pendingNewIndex > index)
            {
                pendingNewIndex--;
            }
            // Destroying the instance takes it out of the instances and of the model's validation
            // errors.
            DestroyInstance(scenario);
            A(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        void IList.Clear()
        {
            // The pending marker is dropped first, since every scenario is about to go.
            pendingNewIndex = -1;
            // The loop runs over a ToArray copy, because DestroyInstance takes each instance out
            // of the list that is being walked.
            foreach (ObjectInstance scenario in Instances().ToArray())
            {
                DestroyInstance(scenario);
            }
            // A single Reset with index -1 stands for all the deletions.
            A(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Property-grid description: the experiment uses its class name for both group and object
        /// type, shows its own Name, has group importance 0, gives null for category, icon and
        /// summary, and returns -1 for both icon indexes.
        /// </summary>
        public string Group => GetGridObjectClassName();

        public int GroupImportance => 0;

        public string DisplayName => Name;

        public string ObjectType => GetGridObjectClassName();

        public string Category => null;

        public int IconIndex => -1;

        public int StateIconIndex => -1;

        public System.Drawing.Image Icon => null;

        public string Summary => null;

        /// <summary>
        /// The grid object is the experiment itself.
        /// </summary>
        public object Item => this;

        /// <summary>
        /// Assigning Name runs the Name setter, so NameChanged handlers and PropertyChanged fire.
        /// </summary>
        public void Rename(string newName) => Name = newName;

        IExperimentParameter INamedDorvetecCollection<IExperimentParameter>.this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                // List.Find returns null when no parameter name matches under NameComparer.
                return ParameterList().Find((IExperimentParameter parameter) => NameComparer.AreEqual(name, parameter.Name));
            }
        }

        int IDorvetecCollection<IExperimentParameter>.Count
        {
            get
            {
                return ParameterList().Count;
            }
        }

        IExperimentParameter IDorvetecCollection<IExperimentParameter>.this[int index]
        {
            get
            {
                return ParameterList()[index];
            }
        }

        IEnumerator<IExperimentParameter> IEnumerable<IExperimentParameter>.GetEnumerator()
        {
            // Enumerates the same experimentParameters list that ParameterList returns.
            return ((IEnumerable<IExperimentParameter>)experimentParameters).GetEnumerator();
        }

        /// <summary>
        /// Returns the backing list itself, not a copy, so a caller that adds or removes items
        /// changes the experiment's parameters.
        /// </summary>
        public List<IExperimentParameter> ParameterList()
        {
            return experimentParameters;
        }

        /// <summary>
        /// Keeps one ExperimentControl per PropertyDefinition. The dictionary is made on first use,
        /// and later calls with the same definition return the same wrapper, so a control keeps its
        /// identity between lookups. A null key throws from the dictionary.
        /// </summary>
        internal ExperimentControl WrapResponse(PropertyDefinition runData)
        {
            if (rowsByControl == null)
            {
                rowsByControl = new Dictionary<PropertyDefinition, ExperimentControl>();
            }
            if (!rowsByControl.TryGetValue(runData, out var value))
            {
                value = new ExperimentControl(runData, this);
                rowsByControl.Add(runData, value);
            }
            return value;
        }

        /// <summary>
        /// Same memoising as WrapResponse, keyed by DataImporter in a separate dictionary, so the
        /// two kinds of source never share an entry.
        /// </summary>
        internal ExperimentControl WrapEntry(DataImporter importer)
        {
            if (rowsByResponse == null)
            {
                rowsByResponse = new Dictionary<DataImporter, ExperimentControl>();
            }
            if (!rowsByResponse.TryGetValue(importer, out var value))
            {
                value = new ExperimentControl(importer, this);
                rowsByResponse.Add(importer, value);
            }
            return value;
        }

        public string GetModelName()
        {
            return Model2.Name;
        }

        public string ModelName => GetModelName();

        /// <summary>
        /// GetScenarios, Instances and GetScenarioRows are the same call to BX().
        /// </summary>
        public List<ObjectInstance> GetScenarios() => BX();

        private List<ObjectInstance> Instances() => BX();

        private List<ObjectInstance> GetScenarioRows() => BX();

        private PropertyDefinitionSet GetDefinition() => GetProperties();

        private AgentStatistics.ModelContext OwnerProject => HXo;

        /// <summary>
        /// Creates an instance of the experiment scenario class.
        /// </summary>
        /// <param name="instanceName">The instance name of the scenario to create.</param>
        public override ObjectInstance CreateInstance(string instanceName)
        {
            // Every scenario created through AddNew comes from here, with this experiment as owner
            // and a null instance name.
            return new ExperimentScenario(this, instanceName);
        }

        /// <summary>
        /// Gets the title that appears as the heading of the scenario comparison report.
        /// </summary>
        /// <remarks>Default value is "Scenario Comparison".</remarks>
        public string GetComparisonName()
        {
            // Only null falls back to the fixed title; an empty string set by SetComparisonName is
            // returned as it is.
            if (statusText == null)
            {
                return "Scenario Comparison";
            }
            return statusText;
        }

        /// <summary>
        /// Sets the title that appears as the heading of the scenario comparison report.
        /// </summary>
        public void SetComparisonName(string value)
        {
            // Stores the title, then marks the model as changed and refreshes it. Setting null
            // brings back the default title on the next read.
            statusText = value;
            Model2.MarkDirty();
            Model2.Model.Refresh();
        }

        private string labelText;

        /// <summary>
        /// The label shown with the comparison report's title (as GetLabel reads it beside
        /// GetTitle); null until one is set.
        /// </summary>
        public string cb() => labelText;

        /// <summary>
        /// Sets the label shown with the comparison report's title; as for the title, the model is
        /// marked changed and refreshed.
        /// </summary>
        public void u(string value)
        {
            // Unlike the title, a null label has no fallback and reads back from cb as null.
            labelText = value;
            Model2.MarkDirty();
            Model2.Model.Refresh();
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // The base name is set before completionAction runs, so NameChanged handlers see
                // the new name on the experiment they receive; PropertyChanged for Name comes
                // last.
                base.Name = value;
                if (completionAction != null)
                {
                    completionAction(this);
                }
                OnPropertyChanged("Name");
            }
        }

        public override string GetGridObjectClassName()
        {
            // The class name comes from the resource strings and is used for both Group and
            // ObjectType.
            return ResourceStrings.ExperimentObjectClassName();
        }

        /// <summary>An experiment shows no description of its own in the property grid.</summary>
        public string GetGridObjectDescription()
        {
            return null;
        }

        /// <summary>The experiment is named in the property grid by its name.</summary>
        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Determines if an experiment can be renamed to a new name.
        /// </summary>
        /// <param name="newName">The new name of the experiment.</param>
        /// <param name="message">An out parameter describing the error if rename fails.</param>
        /// <returns>True if element can be renamed to newName, False otherwise.</returns>
        public bool CanRenameTo(string newName, ref string message)
        {
            // The format is checked first. The model-wide availability check runs only when
            // NameComparer finds the new name different from the current one, so renaming to the
            // current name passes. message is filled by whichever check fails.
            if (!NameValidator.TryValidateName(newName, ref message))
            {
                return false;
            }
            if (!NameComparer.AreEqual(newName, Name) && !Model2.IsNameAvailable(newName, ref message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Backed by completionAction, which the Name setter invokes after each assignment; add and
        /// remove use the same lock-free retry as the other events.
        /// </summary>
        public event Action<Experiment2> NameChanged
        {
            add
            {
                Action<Experiment2> previous;
                Action<Experiment2> updated;
                Action<Experiment2> current = completionAction;
                do
                {
                    previous = current;
                    updated = (Action<Experiment2>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref completionAction, updated, previous);
                }
                while ((object)current != previous);
            }
            remove
            {
                Action<Experiment2> previous;
                Action<Experiment2> updated;
                Action<Experiment2> current = completionAction;
                do
                {
                    previous = current;
                    updated = (Action<Experiment2>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref completionAction, updated, previous);
                }
                while ((object)current != previous);
            }
        }

        public double GetWarmupHours()
        {
            // The raw stored warmup amount, in the unit chosen by GetWarmupTimeUnit;
            // GetWarmupPeriod converts it to base units.
            return progressValue;
        }

        public void SetWarmupHours(double value)
        {
            progressValue = value;
            OnPropertyChanged("WarmupPeriod");
        }

        public int GetWarmupTimeUnit()
        {
            return progressCount;
        }

        public void SetWarmupTimeUnit(int value)
        {
            // Changing the unit does not rescale the stored amount, so the same number is
            // afterwards read in the new unit and GetWarmupPeriod changes with it.
            progressCount = value;
            OnPropertyChanged("WarmupPeriodTimeUnit");
        }

        /// <summary>
        /// Private aliases like this one return the public accessor's value unchanged.
        /// </summary>
        private int GetWarmupUnitIndex() => GetWarmupTimeUnit();

        private void SetWarmupUnitIndex(int value) => SetWarmupTimeUnit(value);

        public double GetWarmupPeriod()
        {
            // Converts the stored amount from the selected time unit to base units.
            // ApplyWarmupPeriod does the reverse, so a period that is set and then read comes back
            // up to rounding.
            return UnitConverter.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, GetWarmupTimeUnit(), null, GetWarmupHours());
        }

        internal void ApplyWarmupPeriod(double value)
        {
            SetWarmupHours(UnitConverter.FromBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, GetWarmupTimeUnit(), null, value));
        }

        private void SetWarmupPeriod(double value) => ApplyWarmupPeriod(value);

        /// <summary>
        /// Gets or sets the number of replications (independent runs) for the scenario.
        /// </summary>
        public int DefaultReplicationsRequired
        {
            get
            {
                return replicationCount;
            }
            set
            {
                // Nothing checks the range, so zero or negative counts are stored as given.
                replicationCount = value;
                OnPropertyChanged("DefaultReplicationsRequired");
            }
        }

        public int GetReplicationBatchSize()
        {
            return decimalPlaces;
        }

        /// <summary>
        /// The replication and flag setters from here on write straight to their fields and raise
        /// no PropertyChanged, unlike the warmup and replication-count setters.
        /// </summary>
        public void SetReplicationBatchSize(int size)
        {
            decimalPlaces = size;
        }

        private int GetConcurrentReplicationLimit() => GetReplicationBatchSize();

        public ReplicationRunType GetReplicationRunType()
        {
            return runType;
        }

        public void SetReplicationRunType(ReplicationRunType value)
        {
            runType = value;
        }

        private ReplicationRunType GetReplicationRunner() => GetReplicationRunType();

        public bool GetResetStatistics()
        {
            return isDirty;
        }

        public void SetResetStatistics(bool value)
        {
            isDirty = value;
        }

        public bool GetSaveReplicationResults()
        {
            return showStatistics;
        }

        public void SetSaveReplicationResults(bool value)
        {
            showStatistics = value;
        }

        public bool GetShowProgress()
        {
            return isLoaded;
        }

        public void SetShowProgress(bool value)
        {
            isLoaded = value;
        }

        /// <summary>
        /// Reads the same field as GetShowProgress.
        /// </summary>
        private bool GetUseControlValuesForNames() => GetShowProgress();

        /// <summary>
        /// Runs after SetConfidenceLevelType and the percentile value setters, so the collectors
        /// recompute with the new settings.
        /// </summary>
        private void RecalculateCollectors()
        {
            if (ResponseStatistics != null)
            {
                // List-changed events are suspended while every collector recalculates, so bound
                // views get a single reset afterwards rather than one event per item.
                // ResetBindings must come after re-enabling the events. Nothing happens when ResponseStatistics
                // is null.
                ResponseStatistics.RaiseListChangedEvents = false;
                foreach (StatisticCollector item in ResponseStatistics)
                {
                    item.Recalculate();
                }
                ResponseStatistics.RaiseListChangedEvents = true;
                ResponseStatistics.ResetBindings();
            }
        }

        /// <summary>
        /// Gets or sets the Statistic Confidence level.
        /// </summary>
        public string GetConfidenceLevelText()
        {
            // Returns the text exactly as stored by SetConfidenceLevelText, not text derived from
            // the current level type.
            return confidenceLevelText;
        }

        /// <summary>
        /// Gets or sets the Statistic Confidence level.
        /// </summary>
        public void SetConfidenceLevelText(string value)
        {
            // The text is stored first. ConfidenceIntervalFormatter then parses it and receives
            // SetConfidenceLevel as the callback for the result, and PropertyChanged is raised for
            // ConfidenceLevel.
            confidenceLevelText = value;
            global::App.OwnerGantt.ConfidenceIntervalFormatter.ParseAndApply(value, SetConfidenceLevel);
            OnPropertyChanged("ConfidenceLevel");
        }

        public StatisticConfidenceIntervalType ConfidenceLevel
        {
            get
            {
                return confidenceIntervalType;
            }
        }

        public void SetConfidenceLevelType(StatisticConfidenceIntervalType value)
        {
            // The type is stored before RecalculateCollectors runs, so the collectors use the new
            // level.
            confidenceIntervalType = value;
            RecalculateCollectors();
        }

        private void ApplyConfidenceLevel(StatisticConfidenceIntervalType level) => SetConfidenceLevelType(level);

        ExperimentConfidenceLevelType IExperiment.ConfidenceLevel
        {
            get
            {
                // The four known levels map one to one, and any other stored value reads as
                // Point95.
                return confidenceIntervalType switch
                {
                    StatisticConfidenceIntervalType.Point99 => ExperimentConfidenceLevelType.Point99,
                    StatisticConfidenceIntervalType.Point95 => ExperimentConfidenceLevelType.Point95,
                    StatisticConfidenceIntervalType.Point90 => ExperimentConfidenceLevelType.Point90,
                    StatisticConfidenceIntervalType.Point98 => ExperimentConfidenceLevelType.Point98,
                    _ => ExperimentConfidenceLevelType.Point95,
                };
            }
            set
            {
                // A value outside the four listed cases leaves the stored level unchanged.
                switch (value)
                {
                    case ExperimentConfidenceLevelType.Point99:
                        confidenceIntervalType = StatisticConfidenceIntervalType.Point99;
                        break;
                    case ExperimentConfidenceLevelType.Point95:
                        confidenceIntervalType = StatisticConfidenceIntervalType.Point95;
                        break;
                    case ExperimentConfidenceLevelType.Point90:
                        confidenceIntervalType = StatisticConfidenceIntervalType.Point90;
                        break;
                    case ExperimentConfidenceLevelType.Point98:
                        confidenceIntervalType = StatisticConfidenceIntervalType.Point98;
                        break;
                }
            }
        }

        private string[] GetConfidenceLevelOptions()
        {
            // The choices come from ConfidenceIntervalFormatter, so they match what
            // SetConfidenceLevelText can parse through it.
            return global::App.OwnerGantt.ConfidenceIntervalFormatter.GetPercentNames();
        }

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public int GetUpperPercentileValue()
        {
            return upperPercentile;
        }

        private int GetUpperPercentile() => GetUpperPercentileValue();

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public void SetUpperPercentileValue(int value)
        {
            // Only values from 51 to 99 are stored, and anything else is ignored without error.
            // Collectors still recalculate and PropertyChanged still fires. Example: 95 is kept,
            // while 50 or 100 leaves the old value.
            if (value > 50 && value < 100)
            {
                upperPercentile = value;
            }
            RecalculateCollectors();
            OnPropertyChanged("UpperPercentileValue");
        }

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public string GetUpperPercentileText()
        {
            // Digits followed by a percent sign, so 90 gives "90%", the same form as
            // GetUpperPercentileOptions.
            return $"{GetUpperPercentileValue()}%";
        }

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public void SetUpperPercentileText(string value)
        {
            int result = 0;
            // Trailing percent signs are trimmed before parsing, so "90%" and "90" both set 90,
            // and text that does not parse is ignored. A null value throws at TrimEnd.
            if (int.TryParse(value.TrimEnd('%'), out result))
            {
                SetUpperPercentileValue(result);
            }
        }

        int IExperiment.UpperPercentile
        {
            get
            {
                return upperPercentile;
            }
            set
            {
                // Same 51 to 99 range as SetUpperPercentileValue, but a value outside it throws
                // instead of being ignored, and a valid value is only stored.
                if (value <= 50 || value >= 100)
                {
                    throw new ArgumentOutOfRangeException("UpperPercentile", "value must be greater than 50 and less than 100");
                }
                upperPercentile = value;
            }
        }

        private string[] GetUpperPercentileOptions()
        {
            // Fixed choices, all within the 51 to 99 range that SetUpperPercentileValue accepts.
            return new string[5] { "75%", "80%", "90%", "95%", "99%" };
        }

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public int GetLowerPercentileValue()
        {
            return lowerPercentile;
        }

        private int GetLowerPercentile() => GetLowerPercentileValue();

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public void SetLowerPercentileValue(int value)
        {
            // Only values from 1 to 49 are stored. Example: 10 is kept, while 0 or 50 leaves the
            // old value. Recalculation and PropertyChanged happen either way.
            if (value < 50 && value > 0)
            {
                lowerPercentile = value;
            }
            RecalculateCollectors();
            OnPropertyChanged("LowerPercentileValue");
        }

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public string GetLowerPercentileText()
        {
            // Formatted like the upper value, so 10 gives "10%".
            return $"{GetLowerPercentileValue()}%";
        }

        /// <summary>
        /// Gets or sets the Percentile value for reported percentiles.
        /// </summary>
        public void SetLowerPercentileText(string value)
        {
            int result = 0;
            // Parses like SetUpperPercentileText: "5%" sets 5, text that does not parse is
            // ignored, and null throws at TrimEnd.
            if (int.TryParse(value.TrimEnd('%'), out result))
            {
                SetLowerPercentileValue(result);
            }
        }

        int IExperiment.LowerPercentile
        {
            get
            {
                return lowerPercentile;
            }
            set
            {
                // Rejects values outside 1 to 49 with an exception rather than ignoring them, and
                // only stores a valid value.
                if (value <= 0 || value >= 50)
                {
                    throw new ArgumentOutOfRangeException("LowerPercentile", "value must be greater than 0 and less than 50");
                }
                lowerPercentile = value;
            }
        }

        private string[] GetLowerPercentileOptions()
        {
            // Each choice is 100 minus the upper choice at the same position, for example 25 with
            // 75 and 1 with 99, and all fall within 1 to 49.
            return new string[5] { "25%", "20%", "10%", "5%", "1%" };
        }
    }
}
