/*
 * Keeps the ordered state definitions of one element definition, Model, in a StateBindingList and
 * mirrors each structural change into every instance returned by Model.BX(). Inserts, moves,
 * removals and replacements touch the same position in each element's States list, then
 * IntegerValue numbers are refreshed and Model is notified. Name lookups use a dictionary built on
 * first use and discarded by InvalidateNameIndex, which the binding list calls on its change
 * events, with Model.StateForBinding as a fallback. Each Add…State factory builds a definition and
 * passes it to Append, and WriteXml writes only the states owned by Model.
 */
namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using  GalteZa;

    internal class StateCollection
    : IEnumerable<StateVariable2>
    , global::System.Collections.IEnumerable
    , IStateDefinitions
    , INamedDorvetecCollection<IStateDefinition>
    , IDorvetecCollection<IStateDefinition>
    , IEnumerable<IStateDefinition>
    , global::Parsing.INameValidator
    {
        /// <summary>
        /// The definition whose instances mirror this list; Insert, Move, Remove and Replace walk
        /// Model.BX() and cast each entry to Element.
        /// </summary>
        public global::App.Elements.ElementDefinitionBase Model;
        /// <summary>
        /// Positions here match those in each instance's States list; changing Items directly
        /// bypasses that mirroring and the renumbering.
        /// </summary>
        public global::App.Expressions3.StateBindingList Items;
        /// <summary>
        /// Created on the first BeginTransaction call; while its A() reports true, Remove skips its
        /// owner check.
        /// </summary>
        private global::App.ResourceLocations.UpdateLock updateLock;
        /// <summary>
        /// Built on demand by GetNameIndex and set to null by InvalidateNameIndex; each name maps
        /// to every state carrying it, in list order.
        /// </summary>
        private global::System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<StateVariable2>> nameIndex;
        /// <summary>
        /// Guards both building and clearing nameIndex.
        /// </summary>
        private readonly object syncRoot = new global::System.Object();

        /// <summary>
        /// Passes itself to the binding list so that list change events reach InvalidateNameIndex.
        /// </summary>
        public StateCollection(
            global::App.Elements.ElementDefinitionBase model
            )
        {
            Model = model;
            Items = new global::App.Expressions3.StateBindingList(this);
        }

        public global::App.Elements.ElementDefinitionBase Definition => Model;

        public global::App.Elements.ElementDefinitionBase ElementDefinition => Model;

        /// <summary>The definition holding these states (<see cref="Model"/>), under its short name.</summary>
        public global::App.Elements.ElementDefinitionBase dYw => Model;

        // Expose IEnumerable<StateVariable2> implementation
        public IEnumerator<StateVariable2> GetEnumerator()
        {
            return Items.GetEnumerator();
        }//GetEnumerator

        // Non-empty explicit implementation required by .NET
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }//System.Collections.IEnumerable.GetEnumerator()

        public int Count
        {
            get
            {
                return Items.Count;
            }//get
        }//Count

        // ----------------------------------------
        // Other Collection Methods

        public StateVariable2 ItemAt(
            int index
            )
        {
            return Items[index];
        }

        public StateVariable2 GetAt(int index)
        {
            return ItemAt(index);
        }

        public StateVariable2 GetByIndex(int index)
        {
            return ItemAt(index);
        }

        public StateVariable2 A(int index)
        {
            return ItemAt(index);
        }

        public global::App.Expressions3.StateBindingList dYX => Items;

        public void b(StateVariable2 state)
        {
            Append(state);
        }

        public void A(int index, StateVariable2 state)
        {
            Insert(index, state);
        }

        /// <summary>
        /// Unlike A(int, StateVariable2), which inserts, this overload moves an entry.
        /// </summary>
        public void A(int fromIndex, int toIndex)
        {
            Move(fromIndex, toIndex);
        }

        public void a(int index, StateVariable2 state)
        {
            Replace(index, state);
        }

        public void C(StateVariable2 state)
        {
            Remove(state);
        }

        public bool Contains(StateVariable2 state)
        {
            return Items.Contains(state);
        }

        /// <summary>
        /// Scans Items one by one with Csv.NameComparer.a instead of using the name index, and
        /// never consults the host as FindAllByName does.
        /// </summary>
        public bool HasName(string name)
        {
            foreach (StateVariable2 state in Items)
            {
                if (global::Csv.NameComparer.a(state.Name, name))
                {
                    return true;
                }
            }
            return false;
        }

        public int IndexOf(StateVariable2 state)
        {
            return Items.IndexOf(state);
        }

        /// <summary>
        /// Adds at the end as Insert does (a definition's schema, a state added to a token), so the
        /// state is owned and numbered for the run spaces that find it by its number.
        /// </summary>
        public void Add(StateVariable2 state )
        {
            // Unlike Append, this leaves ownership to Insert, which sets Owner only when it is
            // null, so a state owned by another collection keeps that owner.
            Insert(Items.Count, state );
        }

        public void Append(
            StateVariable2 state
            )
        {
            // Ownership is taken before inserting, replacing any previous owner.
            state.Owner = this;
            Insert(Items.Count, state);
        }

        public void Register(StateVariable2 state)
        {
            Append(state);
        }

        public void Insert(
            int index,
            StateVariable2 state
            )
        {
            // Insert claims only unowned states; a state owned elsewhere is listed here but keeps
            // its owner.
            if(state.Owner == null)
            {
                state.Owner = this;
            }
            Items.Insert(index, state);
            StateValueList states;
            // Each instance gets a new value object from state.CreateInstance at the same index,
            // keeping its States list parallel to Items.
            foreach(ObjectInstance instance in Model.BX())
            {
                states = ((global::App.Elements.Element)instance).States;
                states.Insert(index, state.CreateInstance(states));
            }
            // Only owned entries get their position; entries owned elsewhere keep their
            // IntegerValue but still advance the counter. For example, with items [owned, foreign,
            // new owned], the owned ones get 0 and 2.
            int position = 0;
            foreach (StateVariable2 item in this)
            {
                if (item.Owner == this)
                {
                    item.IntegerValue = position; // added for state indexing
                }

                position++;
            }

            // Notifications come last, after all instance lists and numbers agree.
            state.NotifyStateInserted();
            Model.NotifyStateAdded(this, state, index);
        }

        /// <summary>
        /// Returns one past the last entry not owned by this collection, or 0 when every entry is
        /// owned. For example, owners [other, this, this] give 1 and [this, other, this] give 2.
        /// </summary>
        public int OwnedPrefixLength()
        {
            for (int index = Count - 1; index >= 0; index--)
            {
                if (ItemAt(index).Owner != this)
                {
                    return index + 1;
                }
            }
            return 0;
        }

        public void Move(
            int fromIndex,
            int toIndex
            )
        {
            // Both indexes must be below Count, so moving to the end uses Count - 1; a negative
            // index makes the list calls below throw.
            if (fromIndex >= Count
                || toIndex >= Count)
            {
                throw new global::System.ArgumentException(@"Bad index for move");
            }
            StateVariable2 state = ItemAt(fromIndex);
            // Removing and then inserting at toIndex leaves the entry at toIndex; for example,
            // moving 0 to 2 in [a, b, c] gives [b, c, a].
            Items.RemoveAt(fromIndex);
            Items.Insert(toIndex, state);
            foreach (ObjectInstance instance in Model.BX())
            {
                // Each instance's value object is moved the same way, so values travel with their
                // definition.
                StateValueList states = ((global::App.Elements.Element)instance).States;
                StateValueProperty value = states[fromIndex];
                states.RemoveAt(fromIndex);
                states.Insert(toIndex, value);
            }
            // Unlike Insert, renumbering gives every entry its position, owned or not.
            RenumberItems();                        // Re-index

            Model.NotifyStateMoved(this, state, fromIndex, toIndex);
        }

        private bool IsInTransaction()
        {
            // False until BeginTransaction has created the lock.
            return updateLock != null && updateLock.A();
        }

        internal global::System.IDisposable BeginTransaction()
        {
            if (updateLock == null)
            {
                updateLock = new global::App.ResourceLocations.UpdateLock(null);
            }

            // Creates one lock on first use, reuses it on later calls, and returns what its b()
            // returns.
            return updateLock.b();
        }

        public void Remove(
            StateVariable2 state
            )
        {
            // Outside a transaction, a state owned by another collection that still contains it is
            // left alone and the call does nothing. A state with no owner, or one owned here, is
            // removed.
            if (!IsInTransaction() && state.Owner != this && state.Owner != null)
            {
                if (state.Owner.Contains(state))
                {
                    return;
                }
            }
            Items.Remove(state);
            state.NotifyStateRemoved();
            // Owner is cleared only when this collection held it.
            if (state.Owner == this)
            {
                state.Owner = null;
            }
            foreach (ObjectInstance instance in Model.BX())
            {
                StateValueList states = ((global::App.Elements.Element)instance).States;
                // The value is detached by clearing its Owner and then removed at
                // state.IntegerValue, which still holds the position from before the removal from
                // Items because RenumberItems runs only afterwards.
                states[state.IntegerValue].Owner = null;   // Make sure it's been detached
                states.RemoveAt(state.IntegerValue);
            }
            RenumberItems();                        // Re-index

            Model.NotifyStateRemoved(this, state);
        }

        public void RemoveAt(int index)
        {
            StateVariable2 state = ItemAt(index);
            Remove(state);
        }

        /// <summary>
        /// The same instance at the index returns without notification. Otherwise the new
        /// definition takes the slot and gets IntegerValue = index, and each instance's existing
        /// value object there is rebound with SetElement instead of being recreated; Owner is not
        /// changed.
        /// </summary>
        public void Replace(int index, StateVariable2 state)
        {
            StateVariable2 previous = Items[index];
            if (previous == state)
            {
                return;
            }
            Items[index] = state;
            state.IntegerValue = index;
            foreach (ObjectInstance instance in Model.BX())
            {
                (instance
                as global::App.Elements.Element).States[index].SetElement(state);
            }
            Model.NotifyStateReplaced(this, index, previous, state);
        }

        /// <summary>
        /// Returns the first result of FindAllByName: the last state of that name in list order, or
        /// else the host's state, or null when neither exists.
        /// </summary>
        public StateVariable2 FindByName(string name)
        {
            return 
                System.Linq.Enumerable.FirstOrDefault(FindAllByName(name));
        }

        public StateVariable2 Find(string name)
        {
            return FindByName(name);
        }

        /// <summary>The state of the given name (as <see cref="FindByName"/>), under its short name.</summary>
        public StateVariable2 D(string name) => FindByName(name);

        public IEnumerable<StateVariable2> FindAllByName(string name)
        {
            // A null name skips the index but still asks the host below.
            if (name != null)
            {
                Dictionary<string, List<StateVariable2>> index = GetNameIndex();
                if (index.TryGetValue(name, out List<StateVariable2> matches))
                {
                    // There could be more than one, so return all of them
                    for (int position = matches.Count - 1; position >= 0; position--)
                    {
                        // Walks backwards, so duplicates come out from the last in list order to
                        // the first.
                        yield return matches[position];
                    }
                }
            }

            // Also try to look it up in the host.
            if (Model != null)
            {
                // The host's state is yielded after any local matches, and only when it is a
                // StateVariable2.
                if (Model.StateForBinding(name) is StateVariable2 hostState)
                {
                    yield return hostState;
                }
            }
        }

        // Expose a new dictionary keyed by the names for quick access
        private Dictionary<string, List<StateVariable2>> GetNameIndex()
        {
            // The test outside the lock skips locking once the index exists; the test inside stops
            // a second caller from rebuilding it.
            if (nameIndex == null)
            {
                lock (syncRoot)
                {
                    if (nameIndex == null)
                    {
                        // Keys compare with Csv.NameComparer.Get(); states sharing a name under
                        // that comparer are collected in one list, in list order.
                        nameIndex = new Dictionary<string, List<StateVariable2>>(global::Csv.NameComparer.Get());
                        foreach (var state in this)
                        {
                            if (!nameIndex.TryGetValue(state.Name, out var states))
                            {
                                states = new List<StateVariable2>();
                                nameIndex[state.Name] = states;
                            }

                            states.Add(state);
                        }
                    }
                }
            }

            return nameIndex;
        }

        // Listen for any changes to this collection itself and update the index if it's being used
        internal void InvalidateNameIndex(global::System.ComponentModel.ListChangedEventArgs e)
        {
            // Add, delete, reset and item-changed events all discard the index, and Replace's
            // Items[index] assignment raises ItemChanged. ItemMoved and property-descriptor events
            // leave the index in place.
            switch (e.ListChangedType)
            {
            case global::System.ComponentModel.ListChangedType.Reset:
            case global::System.ComponentModel.ListChangedType.ItemAdded:
            case global::System.ComponentModel.ListChangedType.ItemDeleted:
                {
                    lock (syncRoot)
                    {
                        nameIndex = null; // Needs reindexing next time this collection is accessed
                    }
                    break;
                }

            case global::System.ComponentModel.ListChangedType.ItemChanged:
                {
                    lock (syncRoot)
                    {
                        nameIndex = null; // Needs reindexing next time this collection is accessed
                    }
                    break;
                }

            default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same as AddRealState(name): a plain numeric state.
        /// </summary>
        public global::GalteZa.IStateDefinition AddState(
            global::System.String name
            )
        {
            return AddRealState(name);
        } 

        /// <summary>Adds a state built by the caller, as the other Add…State members do (<see cref="Append"/>).</summary>
        public void AddState(StateVariable2 state) => Append(state);

        public global::GalteZa.IStateDefinition AddRealState(
            global::System.String name
            ) {
            // Each factory below builds an unowned definition with the (name, false, false)
            // constructor and hands it to Append, which takes ownership and adds it to every
            // instance.
            StateVariable2 state = new StateVariable2(name, false, false);
            Append(state);
            return state;
        } 

        public global::GalteZa.IStateDefinition AddRealState(
            global::System.String name,
            global::GalteZa.DorvetecUnitType unitType
            ) {
            StateVariable2 state = new StateVariable2(name, false, false);
            // The unit type passes through TransformScopes.UnitConverter.A before it is set.
            state.SetUnitType(global::TransformScopes.UnitConverter.A(unitType));
            Append(state);
            return state;
        } 

        public global::GalteZa.IStateDefinition AddStringState(
            global::System.String name
            ) {
            StateVariable2 state = new global::App.Tables.StringStateDefinition(name, false, false);
            Append(state);
            return state;
        } 

        public global::GalteZa.IStateDefinition AddDateTimeState(
            global::System.String name
            ) {
            StateVariable2 state = new StateVariable2(name, false, false);
            // Date, integer and boolean states differ from a real state only in DataType.
            state.DataType = global::Dorvetec.DorvetecEnums.NumericDataType.DateTime;
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition AddIntegerState(
            global::System.String name
            ) {
            StateVariable2 state = new StateVariable2(name, false, false);
            state.DataType = global::Dorvetec.DorvetecEnums.NumericDataType.Integer;
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition AddBooleanState(
            global::System.String name
            ) {
            StateVariable2 state = new StateVariable2(name, false, false);
            state.DataType = global::Dorvetec.DorvetecEnums.NumericDataType.Boolean;
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition AddListState(
            global::System.String name
            ) {
            global::App.Properties.ResourceVariable state = new global::App.Properties.ResourceVariable(name, false, false);
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition AddRecordState(
            global::System.String name
            ) {
            global::App.Facility.RateProperties state = new global::App.Facility.RateProperties(name, false, false);
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition AddTableState(
            global::System.String name
            ) {
            global::AgentModel.AccelerationGridObject state = new global::AgentModel.AccelerationGridObject(name, false, false);
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition AddMatrixState(
            global::System.String name
            ) {
            global::App.Containers.PoseElement state = new global::App.Containers.PoseElement(name, false, false);
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition AddSequenceState(
            global::System.String name
            ) {
            global::App.Facility.BoxDimensions state = new global::App.Facility.BoxDimensions(name, false, false);
            Append(state);
            return state;
        }

        public global::GalteZa.IStateDefinition this[
            global::System.String name
            ]
        {
            // Rejects null with ArgumentNullException and an empty name with ArgumentException,
            // then scans Items with Csv.NameComparer.a. It returns the first match in list order,
            // or null, and unlike FindByName ignores the host and the index.
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException(@"name");
                }
                if (name.Length == 0)
                {
                    throw new global::System.ArgumentException(global::Parsing.NameValidator.EmptyNameMessage, @"name");
                }
                foreach (StateVariable2 state in Items)
                {
                    if (global::Csv.NameComparer.a(state.Name, name))
                    {
                        return state;
                    }
                }
                return null;
            }
        }

        // Explicit non-empty implementation required by .NET
        global::GalteZa.IStateDefinition global::GalteZa.IDorvetecCollection<global::GalteZa.IStateDefinition>.this[int index]
        {
            get
            {
                return Items[index];
            }
        }

        // Explicit non-empty implementation required by .NET
        System.Collections.Generic.IEnumerator<global::GalteZa.IStateDefinition> System.Collections.Generic.IEnumerable<global::GalteZa.IStateDefinition>.GetEnumerator()
        {
            // A separate enumerator that reads positions through ItemAt instead of using the Items
            // enumerator.
            return new StateEnumerator(this);
        }

        public string XmlElementName()
        {
            return @"States";
        }

        public void WriteXml(global::System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context = null)
        {
            // An empty collection writes nothing, not even an empty States element.
            if (Items.Count > 0)
            {
                writer.WriteStartElement(XmlElementName());
                
                // States not owned by Model are skipped, but the wrapper element is still written
                // when every state is skipped.
                foreach(var state in Items)
                {
                    // Only serialize the state if it's owned by the collection
                    if (state.IsOwnedBy(Model))
                    {
                        state.WriteXml(writer, context);
                    }
                }

                writer.WriteEndElement();
            }
        }

        public bool ReadXml(
            System.Xml.XmlReader reader, global::AddInContexts.LoadContext context
            )
        {
            // The callback reports success when StateVariable2.ReadState returns a state for
            // Model; this method adds nothing to Items itself.
            return global::Parsing.XmlHelper.A(
                reader, XmlElementName(), null,
                delegate (global::System.Xml.XmlReader itemReader)
                {
                    return StateVariable2.ReadState(reader, context, Model) != null;
                });
        }

        public bool IsValidIdentifier(string name, ref string message)
        {
            // Uniqueness is checked through FindByName, so a name held by the host also counts as
            // taken.
            return global::Parsing.NameValidator.TryValidateUniqueName(name, ref message, FindByName);
        } // IsValidIdentifier

        public string GetUniqueName(string name)
        {
            // IsNameTaken also goes through FindByName, so host names are avoided too.
            return global::Parsing.NameValidator.MakeUniqueName(name, IsNameTaken);
        } // GetUniqueName

        internal void RenumberItems()
        {
            // Gives every entry, owned or not, its list position; for example, [a, b, c] get 0, 1
            // and 2.
            int index = 0;
            foreach (StateVariable2 state in this)
            {
                state.IntegerValue = index++;
            }
        }

        private bool IsNameTaken(string name)
        {
            return FindByName(name) != null;
        }

        /// <summary>
        /// Starts before the first item. MoveNext reads Items.Count on each call, so it sees the
        /// current count, and Current reads ItemAt(position) on demand.
        /// </summary>
        private class StateEnumerator : global::System.Collections.Generic.IEnumerator<global::GalteZa.IStateDefinition>, global::System.Collections.IEnumerator, global::System.IDisposable
        {
            private StateCollection collection;
            private int position;

            public StateEnumerator(StateCollection owner)
            {
                collection = owner;
                position = -1;
            }

            global::GalteZa.IStateDefinition global::System.Collections.Generic.IEnumerator<global::GalteZa.IStateDefinition>.Current
            {
                get
                {
                    return collection.ItemAt(position);
                }
            }

            /// <summary>
            /// Nothing to release; the enumerator holds only the collection and a position.
            /// </summary>
            public void Dispose()
            {
            }

            public void Reset()
            {
                position = -1;
            }

            public bool MoveNext()
            {
                position++;
                if (position >= collection.Items.Count)
                {
                    return false;
                }
                return true;
            }

            public object Current
            {
                get
                {
                    return collection.ItemAt(position);
                }
            }
        }
    }
}
