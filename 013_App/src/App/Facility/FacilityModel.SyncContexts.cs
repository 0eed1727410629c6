/*
 * Holds small state objects for FacilityModel. Each one is filled through public fields and then
 * has one of its methods passed on as a callback, which changes one of the model's ordered
 * collections, tests a candidate during a search, or sends a change notice to a listener. The sync
 * and relocator contexts insert, move, remove and replace entries in the collections they reach
 * through Owner. The matcher and filter classes compare a stored Target or name with each
 * candidate. The changer, remover and restorer classes pair a listener notice with a model call.
 * The constructors here have empty bodies, so every field a method reads must be assigned before
 * that method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace App.Facility
{
    internal partial class FacilityModel : GalteZa.IModel
    {
        private sealed partial class ConnectorSyncContext
        {
            /// <summary>
            /// Reads the item at from, removes it, then inserts it at to, so to counts positions in
            /// the shortened collection. For example, with [A, B, C, D], Move(0, 2) removes A to
            /// leave [B, C, D] and then inserts it to give [B, C, A, D]. The item is captured
            /// before RemoveAt because the later insert needs it.
            /// </summary>
            internal void Move(int from, int to)
            {
                global::AutoCompleteProviders.UserFunctionTable item = Owner.GetUserFunctionTables()[from];
                Owner.GetUserFunctionTables().RemoveAt(from);
                Owner.GetUserFunctionTables().Insert(to, item);
            }

            /// <summary>
            /// Forwards index unchanged; no range check is made here, so an out-of-range index is
            /// left to the collection.
            /// </summary>
            internal void Remove2(int index)
            {
                Owner.GetUserFunctionTables().RemoveAt(index);
            }

            /// <summary>
            /// Overwrites the slot at index through ReplaceAt instead of growing the collection.
            /// The parameters arrive as (item, index), but ReplaceAt takes (index, item).
            /// </summary>
            internal void Insert2(global::AutoCompleteProviders.UserFunctionTable item, int index)
            {
                Owner.GetUserFunctionTables().ReplaceAt(index, item);
            }
        }

        /// <summary>
        /// Edits the list returned by Owner.GetTables(). Owner is null until the creator assigns
        /// it, because the constructor sets nothing.
        /// </summary>
        private sealed class FlowSyncContext
        {
            public FacilityModel Owner;

            public FlowSyncContext()
            {
            }

            /// <summary>
            /// Inserts at index, which shifts the item already there and any later items one place
            /// along.
            /// </summary>
            internal void Insert3(int index, global::App.Tables.Table2 item)
            {
                Owner.GetTables().Insert(index, item);
            }

            /// <summary>
            /// Uses the same remove-then-insert order as the other Move methods, so to is read
            /// against the collection after the item has left it.
            /// </summary>
            internal void Move(int from, int to)
            {
                global::App.Tables.Table2 item = Owner.GetTables()[from];
                Owner.GetTables().RemoveAt(from);
                Owner.GetTables().Insert(to, item);
            }

            internal void Remove3(int index)
            {
                Owner.GetTables().RemoveAt(index);
            }

            /// <summary>
            /// Replaces the table at index instead of adding one, with the arguments reordered for
            /// ReplaceAt.
            /// </summary>
            internal void Add3(global::App.Tables.Table2 item, int index)
            {
                Owner.GetTables().ReplaceAt(index, item);
            }
        }

        /// <summary>
        /// Applies the same insert, move, remove and replace steps to
        /// Owner.GetChangeoverMatrices().
        /// </summary>
        private sealed class LinkRelocator
        {
            public FacilityModel Owner;

            public LinkRelocator()
            {
            }

            internal void Insert4(int index, global::ValueProviders.ChangeoverMatrix2 item)
            {
                Owner.GetChangeoverMatrices().Insert(index, item);
            }

            /// <summary>
            /// Captures the matrix first, then removes it and inserts it at to in the shortened
            /// list. For example, Move(3, 0) on five items puts the fourth item first.
            /// </summary>
            internal void Move(int from, int to)
            {
                global::ValueProviders.ChangeoverMatrix2 item = Owner.GetChangeoverMatrices()[from];
                Owner.GetChangeoverMatrices().RemoveAt(from);
                Owner.GetChangeoverMatrices().Insert(to, item);
            }

            internal void Remove4(int index)
            {
                Owner.GetChangeoverMatrices().RemoveAt(index);
            }

            /// <summary>
            /// Overwrites the matrix at index through ReplaceAt, so the list length stays the same.
            /// </summary>
            internal void Add4(global::ValueProviders.ChangeoverMatrix2 item, int index)
            {
                Owner.GetChangeoverMatrices().ReplaceAt(index, item);
            }
        }

        /// <summary>
        /// Edits the day patterns held by the model's environment. Each call re-fetches the
        /// collection through Owner.GetEnvironment().GetDayPatterns().
        /// </summary>
        private sealed class ProcessSyncContext
        {
            public FacilityModel Owner;

            public ProcessSyncContext()
            {
            }

            internal void Insert5(int index, global::AutoCompleteProviders.DayPattern2 item)
            {
                Owner.GetEnvironment().GetDayPatterns().Insert(index, item);
            }

            /// <summary>
            /// Calls GetEnvironment three times, once each for the read, the removal and the
            /// insert, so all three steps act on whatever collection each call returns at that
            /// moment.
            /// </summary>
            internal void Move(int from, int to)
            {
                global::AutoCompleteProviders.DayPattern2 item = Owner.GetEnvironment().GetDayPatterns()[from];
                Owner.GetEnvironment().GetDayPatterns().RemoveAt(from);
                Owner.GetEnvironment().GetDayPatterns().Insert(to, item);
            }

            internal void Remove5(int index)
            {
                Owner.GetEnvironment().GetDayPatterns().RemoveAt(index);
            }

            /// <summary>
            /// Overwrites the day pattern at index and does not insert a new one.
            /// </summary>
            internal void Add5(global::AutoCompleteProviders.DayPattern2 item, int index)
            {
                Owner.GetEnvironment().GetDayPatterns().ReplaceAt(index, item);
            }
        }

        /// <summary>
        /// Edits the work schedules reached through Owner.GetEnvironment(), with the same four
        /// operations as the other contexts.
        /// </summary>
        private sealed class RouteSyncContext
        {
            public FacilityModel Owner;

            public RouteSyncContext()
            {
            }

            internal void Insert6(int index, global::App.Experimentation.WorkSchedule item)
            {
                Owner.GetEnvironment().GetWorkSchedules().Insert(index, item);
            }

            /// <summary>
            /// Moves by reading, removing, then inserting, so to is counted after the removal.
            /// </summary>
            internal void Move(int from, int to)
            {
                global::App.Experimentation.WorkSchedule item = Owner.GetEnvironment().GetWorkSchedules()[from];
                Owner.GetEnvironment().GetWorkSchedules().RemoveAt(from);
                Owner.GetEnvironment().GetWorkSchedules().Insert(to, item);
            }

            internal void Remove6(int index)
            {
                Owner.GetEnvironment().GetWorkSchedules().RemoveAt(index);
            }

            /// <summary>
            /// Overwrites the schedule at index through ReplaceAt.
            /// </summary>
            internal void Add6(global::App.Experimentation.WorkSchedule item, int index)
            {
                Owner.GetEnvironment().GetWorkSchedules().ReplaceAt(index, item);
            }
        }

        /// <summary>
        /// Edits the table schedules reached through Owner.GetEnvironment().GetTableSchedules().
        /// </summary>
        private sealed class ProfileRelocator
        {
            public FacilityModel Owner;

            public ProfileRelocator()
            {
            }

            internal void Insert7(int index, global::App.Experimentation.TableSchedule item)
            {
                Owner.GetEnvironment().GetTableSchedules().Insert(index, item);
            }

            /// <summary>
            /// Moves by reading, removing, then inserting. On [A, B, C], Move(2, 0) gives [C, A,
            /// B].
            /// </summary>
            internal void Move(int from, int to)
            {
                global::App.Experimentation.TableSchedule item = Owner.GetEnvironment().GetTableSchedules()[from];
                Owner.GetEnvironment().GetTableSchedules().RemoveAt(from);
                Owner.GetEnvironment().GetTableSchedules().Insert(to, item);
            }

            internal void Remove7(int index)
            {
                Owner.GetEnvironment().GetTableSchedules().RemoveAt(index);
            }

            /// <summary>
            /// Overwrites the table schedule at index through ReplaceAt.
            /// </summary>
            internal void Add7(global::App.Experimentation.TableSchedule item, int index)
            {
                Owner.GetEnvironment().GetTableSchedules().ReplaceAt(index, item);
            }
        }

        /// <summary>
        /// Matches a step only when both tests hold: its parent object definition has the same
        /// model id as Target's, and its Name equals Target's Name.
        /// </summary>
        private sealed class ParentDefMatcher
        {
            public global::App.Inventory.ScriptedStep Target;

            public ParentDefMatcher()
            {
            }

            internal bool Matches(global::App.Inventory.ScriptedStep step)
            {
                // Compares the model ids first; because && short-circuits, the names are compared
                // only when the ids agree.
                return step.ParentObjDef.GetModelId() == Target.ParentObjDef.GetModelId() && step.Name == Target.Name;
            }
        }

        /// <summary>
        /// Matches a property whose name equals Target.Name. String == is ordinal and
        /// case-sensitive, so "Speed" and "speed" do not match.
        /// </summary>
        private sealed class NameMatcher3
        {
            public global::App.Model.PropertyInstance Target;

            public NameMatcher3()
            {
            }

            internal bool Matches(global::ValueProviders.NameValueProperty property)
            {
                return property.GetPropertyName() == Target.Name;
            }
        }

        /// <summary>
        /// Stores an element together with a position, and reinserts that element into the model at
        /// that position.
        /// </summary>
        private sealed class AddElementState
        {
            public global::App.Elements.Element Source;
            /// <summary>
            /// Passed as the insertion position for Source; it is not checked here.
            /// </summary>
            public int Index2;

            public AddElementState()
            {
            }

            internal void Connect(FacilityModel model)
            {
                model.InsertElement(Source, Index2);
            }
        }

        /// <summary>
        /// Stores an element and removes it from the model when Disconnect runs.
        /// </summary>
        private sealed class AddProcessState
        {
            public global::App.Elements.Element Source;

            public AddProcessState()
            {
            }

            internal void Disconnect(FacilityModel model)
            {
                model.RemoveElement(Source);
            }
        }

        /// <summary>
        /// Passes the two stored indices to ReorderElement in the order First, Second.
        /// </summary>
        private sealed class ItemSwapper
        {
            public int First;
            public int Second;

            public ItemSwapper()
            {
            }

            internal void Swap(FacilityModel model)
            {
                model.ReorderElement(First, Second);
            }
        }

        /// <summary>
        /// Passes Target and the stored ProcessUndo list to ResetProcessOverrides.
        /// </summary>
        private sealed class ItemReplacer
        {
            public ProcessElement Target;
            public System.Collections.Generic.List<ProcessUndo> Items;

            public ItemReplacer()
            {
            }

            internal void Replace(FacilityModel model)
            {
                model.ResetProcessOverrides(Target, Items);
            }
        }

        /// <summary>
        /// Passes First and Second to ReplaceProcessIfCurrent in that order.
        /// </summary>
        private sealed class ObjectPairSwapper
        {
            public ProcessElement First;
            public ProcessElement Second;

            public ObjectPairSwapper()
            {
            }

            internal void Swap(FacilityModel model)
            {
                model.ReplaceProcessIfCurrent(First, Second);
            }
        }

        /// <summary>
        /// Selects node links whose Element compares equal to Target with ==.
        /// </summary>
        private sealed class ConnectorState
        {
            public AttachedObjectType Target;

            public ConnectorState()
            {
            }

            internal bool Matches(NodeLink link)
            {
                return link.Element == Target;
            }
        }

        /// <summary>
        /// Selects the facility node whose InstanceName equals Binding.NodeName according to
        /// Csv.NameComparer.AreEqual, not plain string ==.
        /// </summary>
        private sealed class ConnectorLookup
        {
            public NodeLink Binding;

            public ConnectorLookup()
            {
            }

            internal bool Matches(global::App.Containers.FacilityNode node)
            {
                return global::Csv.NameComparer.AreEqual(node.InstanceName, Binding.NodeName);
            }
        }

        /// <summary>
        /// Puts Element into the model at Index3 through ReplaceExternalNodeAt, which replaces the
        /// node at that slot.
        /// </summary>
        private sealed class IndexedObjectAdder
        {
            public int Index3;
            public global::App.Elements.ExternalNode Element;

            public IndexedObjectAdder()
            {
            }

            internal void Add8(FacilityModel model)
            {
                model.ReplaceExternalNodeAt(Index3, Element);
            }
        }

        /// <summary>
        /// Inserts Element at Index4 and passes Items, the node links, with it in a single
        /// InsertNodeAt call.
        /// </summary>
        private sealed class InsertNodeState
        {
            public global::App.Elements.ExternalNode Element;
            public int Index4;
            public IEnumerable<NodeLink> Items;

            public InsertNodeState()
            {
            }

            internal void AddRange(FacilityModel model)
            {
                model.InsertNodeAt(Element, Index4, Items);
            }
        }

        /// <summary>
        /// Detaches Element from the model and appends the returned links to Results. Results must
        /// already be a list; each call adds to it and nothing clears it. Recursive is passed
        /// through to DetachNode.
        /// </summary>
        private sealed class RangeCollector
        {
            public System.Collections.Generic.List<NodeLink> Results;
            public global::App.Elements.ExternalNode Element;
            public bool Recursive;

            public RangeCollector()
            {
            }

            internal void Collect(FacilityModel model)
            {
                Results.AddRange(model.DetachNode(Element, Recursive));
            }
        }

        private sealed class IndexPairSwapper
        {
            public int First;
            public int Second;

            public IndexPairSwapper()
            {
            }

            internal void Swap(FacilityModel model)
            {
                model.MoveNodeIndex(First, Second);
            }
        }

        /// <summary>
        /// Matches nodes by the external node's InstanceName, using ordinal, case-sensitive string
        /// ==.
        /// </summary>
        private sealed class CopyInstancesState
        {
            public global::App.Elements.ExternalNode Element;
            public global::App.Containers.NodeObject Context;
            public System.Collections.Generic.Dictionary<Guid, object> Values;
            public Func<global::App.Containers.FacilityNode, bool> Predicate;

            public CopyInstancesState()
            {
            }

            internal bool Matches(global::App.Containers.FacilityNode node)
            {
                return node.ExternalNode.InstanceName == Element.InstanceName;
            }

            /// <summary>
            /// Passes a null third argument to ChangeNodeClass. If the returned dictionary holds a
            /// key that is already in Values, Dictionary.Add throws ArgumentException, and the keys
            /// copied before it stay in Values.
            /// </summary>
            internal void Fill(FacilityModel model)
            {
                // Copies entries only when ChangeNodeClass returns a Dictionary<Guid, object>;
                // any other result, including null, adds nothing. Values must already exist.
                if (model.ChangeNodeClass(Element, Context, (object)null) is Dictionary<Guid, object> dictionary)
                {
                    foreach (KeyValuePair<Guid, object> keyValuePair in dictionary)
                        Values.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// Reports Element to a listener as a transfer point change of kind Removed.
        /// </summary>
        private sealed class ParentTransferNotifier
        {
            public global::App.Elements.ExternalNode Element;

            public ParentTransferNotifier()
            {
            }

            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTransferPointChange(Element, global::PropertyGrid.ChangeKind.Removed);
            }
        }

        /// <summary>
        /// Matches a dictionary entry by its value only, with == against Target; the key is
        /// ignored, so every key mapped to Target matches.
        /// </summary>
        private sealed class ValueMatcher
        {
            public global::App.Tables.ResourceUsageLogExpression Target;

            public ValueMatcher()
            {
            }

            internal bool Matches(KeyValuePair<string, global::App.Tables.ResourceUsageLogExpression> entry)
            {
                return entry.Value == Target;
            }
        }

        /// <summary>
        /// Turns the check into a count so the results can be summed: 1 when the definition
        /// resolved for Target.propertyGroup is a LinkElement, otherwise 0. A null definition also
        /// gives 0, because is yields false for null.
        /// </summary>
        private sealed class DefaultsState
        {
            public AttachedObjectType Target;

            public DefaultsState()
            {
            }

            internal int Count(global::App.Properties.ObjectReferenceProperty property)
            {
                return !(property.GetObjectDefinition(Target.propertyGroup) is global::App.Links.LinkElement) ? 0 : 1;
            }
        }

        /// <summary>
        /// Matches an instance whose definition, taken as a FacilityModel, reports
        /// FacilityRelation.Same against the definition that Context resolves for
        /// Target.propertyGroup.
        /// </summary>
        private sealed class DefaultLinkState
        {
            public global::App.Properties.ObjectReferenceProperty Context;
            public AttachedObjectType Target;

            public DefaultLinkState()
            {
            }

            internal bool Matches(AttachedObjectType instance)
            {
                return (instance.definition as FacilityModel).CompareInheritance(Context.GetObjectDefinition(Target.propertyGroup)) == FacilityRelation.Same;
            }
        }

        /// <summary>
        /// Casts Source to Element, asks it for the run space that matches runSpace, and runs that
        /// run space's initialization sequence. Nothing runs when the result is null or is not an
        /// ObjectRunSpace.
        /// </summary>
        private sealed class ElementAddClosure
        {
            public AttachedObjectType Source;

            public ElementAddClosure()
            {
            }

            internal void Unlink(ObjectRunSpace runSpace)
            {
                (((global::App.Elements.Element)Source).GetRunSpace(runSpace) as ObjectRunSpace)?.RunInitializationSequence();
            }
        }

        /// <summary>
        /// Keeps external nodes whose InstanceName is a key in Elements4. The test uses the
        /// dictionary's own key comparer, and Dictionary.ContainsKey throws ArgumentNullException
        /// on a null name.
        /// </summary>
        private sealed class ElementNameFilter
        {
            public System.Collections.Generic.Dictionary<string, global::App.Elements.ExternalNode> Elements4;
            public Func<global::App.Elements.ExternalNode, bool> Predicate;

            public ElementNameFilter()
            {
            }

            internal bool Matches(global::App.Elements.ExternalNode node)
            {
                return Elements4.ContainsKey(node.InstanceName);
            }
        }

        /// <summary>
        /// Adapts a predicate on external nodes so it can test facility nodes; each node is judged
        /// by its ExternalNode.
        /// </summary>
        private sealed class MatchPredicateClosure
        {
            public Func<global::App.Elements.ExternalNode, bool> Predicate;

            public MatchPredicateClosure()
            {
            }

            internal bool Matches(global::App.Containers.FacilityNode node)
            {
                return Predicate(node.ExternalNode);
            }
        }

        /// <summary>
        /// Passes a pair of property instances, together with the four stored name and type
        /// strings, to Context.ShouldKeepReference and returns its answer.
        /// </summary>
        private sealed class LinkPairMatcher
        {
            public FacilityModel Context;
            public string FirstName;
            public string FirstType;
            public string SecondName;
            public string SecondType;

            public LinkPairMatcher()
            {
            }

            internal bool Matches(global::App.Model.PropertyInstance first, global::App.Model.PropertyInstance second)
            {
                return this.Context.ShouldKeepReference(first, second, this.FirstName, this.FirstType, this.SecondName, this.SecondType);
            }
        }

        /// <summary>
        /// Tests facility nodes against a node-to-clone mapping, either by key or by mapped value.
        /// </summary>
        private sealed class CloneClosure
        {
            public System.Collections.Generic.Dictionary<global::App.Containers.FacilityNode, global::App.Elements.ExternalNode> Mapping;

            public CloneClosure()
            {
            }

            /// <summary>
            /// Returns true for a node that is not a key of Mapping.
            /// </summary>
            internal bool IsUnmappedKey(global::App.Containers.FacilityNode node)
            {
                return !this.Mapping.Keys.Contains(node);
            }

            /// <summary>
            /// Returns true when the node's ExternalNode is not among Mapping's values. The check
            /// compares each value in turn, so its cost grows with the size of the mapping.
            /// </summary>
            internal bool IsUnmappedValue(global::App.Containers.FacilityNode node)
            {
                return !this.Mapping.Values.Contains(node.ExternalNode);
            }
        }

        /// <summary>
        /// Matches a node whose ExternalNode is the value half of Pair, compared with ==; the key
        /// half is not read.
        /// </summary>
        private sealed class CloneMatchClosure
        {
            public KeyValuePair<global::App.Containers.FacilityNode, global::App.Elements.ExternalNode> Pair;

            public CloneMatchClosure()
            {
            }

            internal bool Matches(global::App.Containers.FacilityNode node)
            {
                return node.ExternalNode == this.Pair.Value;
            }
        }

        /// <summary>
        /// Applies the same test as CloneMatchClosure, comparing only Pair.Value with ==.
        /// </summary>
        private sealed class CloneFixClosure
        {
            public KeyValuePair<global::App.Containers.FacilityNode, global::App.Elements.ExternalNode> Pair;

            public CloneFixClosure()
            {
            }

            internal bool Matches(global::App.Containers.FacilityNode node)
            {
                return node.ExternalNode == this.Pair.Value;
            }
        }

        /// <summary>
        /// Remove8 passes Element to the run space's AddElementInstance.
        /// </summary>
        private sealed class ElementRemover
        {
            public global::App.Elements.Element Element;

            public ElementRemover()
            {
            }

            internal void Remove8(ObjectRunSpace runSpace)
            {
                runSpace.AddElementInstance(Element);
            }
        }

        /// <summary>
        /// Add9 passes Element to the run space's RemoveElementInstance.
        /// </summary>
        private sealed class ElementAdder
        {
            public global::App.Elements.Element Element;

            public ElementAdder()
            {
            }

            internal void Add9(ObjectRunSpace runSpace)
            {
                runSpace.RemoveElementInstance(Element);
            }
        }

        /// <summary>
        /// Passes Link to the run space's InitializeLinkInstance.
        /// </summary>
        private sealed class LinkAdder
        {
            public global::App.Containers.NetworkLink Link;

            public LinkAdder()
            {
            }

            internal void Add10(ObjectRunSpace runSpace)
            {
                runSpace.InitializeLinkInstance(Link);
            }
        }

        /// <summary>
        /// Passes the stored network element instance to the run space's ApplyNetworkPathUpdate.
        /// </summary>
        private sealed class NotifyIntelligentClosure
        {
            public global::App.Inventory.NetworkElementInstance Type;

            public NotifyIntelligentClosure()
            {
            }

            internal void Remove9(ObjectRunSpace runSpace)
            {
                runSpace.ApplyNetworkPathUpdate(Type);
            }
        }

        /// <summary>
        /// Passes Link to the run space's RefreshLinkInstance.
        /// </summary>
        private sealed class LinkRemover
        {
            public global::App.Containers.NetworkLink Link;

            public LinkRemover()
            {
            }

            internal void Remove10(ObjectRunSpace runSpace)
            {
                runSpace.RefreshLinkInstance(Link);
            }
        }

        /// <summary>
        /// Passes Target to the run space's ApplySizeSpecification.
        /// </summary>
        private sealed class NotifyElementMovedClosure
        {
            public AttachedObjectType Target;

            public NotifyElementMovedClosure()
            {
            }

            internal void Remove11(ObjectRunSpace runSpace)
            {
                runSpace.ApplySizeSpecification(Target);
            }
        }

        /// <summary>
        /// Passes the stored breakpoint element to the run space's UpdateLocation.
        /// </summary>
        private sealed class NotifyImportedClosure
        {
            public global::AgentModel.BreakpointElement State;

            public NotifyImportedClosure()
            {
            }

            internal void Remove12(ObjectRunSpace runSpace)
            {
                runSpace.UpdateLocation(State);
            }
        }

        /// <summary>
        /// Pairs a listener notice with a model change. Notify reports Element as an Added member
        /// element, while Replace puts Target at Index5 through ReplaceElementAt. Element and
        /// Target are separate fields and may hold different objects.
        /// </summary>
        private sealed class MemberElementChanger
        {
            public AttachedObjectType Element;
            public int Index5;
            public AttachedObjectType Target;

            public MemberElementChanger()
            {
            }

            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, global::PropertyGrid.ChangeKind.Added);
            }

            internal void Replace(FacilityModel model)
            {
                model.ReplaceElementAt(Index5, Target);
            }
        }

        /// <summary>
        /// Inserts Element into the model at Index6.
        /// </summary>
        private sealed class InsertElementClosure
        {
            public AttachedObjectType Element;
            public int Index6;

            public InsertElementClosure()
            {
            }

            internal void Remove13(FacilityModel model)
            {
                model.InsertElement(Element, Index6);
            }
        }

        /// <summary>
        /// Removes Element from the model through RemoveElement.
        /// </summary>
        private sealed class MemberElementClearer
        {
            public AttachedObjectType Element;

            public MemberElementClearer()
            {
            }

            internal void Clear2(FacilityModel model)
            {
                model.RemoveElement(Element);
            }
        }

        /// <summary>
        /// Passes First and Second to MoveElement in that order.
        /// </summary>
        private sealed class MemberElementSwapper
        {
            public int First;
            public int Second;

            public MemberElementSwapper()
            {
            }

            internal void Swap(FacilityModel model)
            {
                model.MoveElement(First, Second);
            }
        }

        /// <summary>
        /// Works like MemberElementChanger but on facility nodes. Notify reports Element as Added,
        /// and Replace puts Target at Index7 through ReplaceNodeAt.
        /// </summary>
        private sealed class LocalElementChanger
        {
            public global::App.Containers.FacilityNode Element;
            public int Index7;
            public global::App.Containers.FacilityNode Target;

            public LocalElementChanger()
            {
            }

            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, global::PropertyGrid.ChangeKind.Added);
            }

            internal void Replace(FacilityModel model)
            {
                model.ReplaceNodeAt(Index7, Target);
            }
        }

        /// <summary>
        /// Inserts the stored node into the model at Index8 through InsertNode.
        /// </summary>
        private sealed class InsertNodeClosure
        {
            public global::App.Containers.FacilityNode Element;
            public int Index8;

            public InsertNodeClosure()
            {
            }

            internal void Remove14(FacilityModel model)
            {
                model.InsertNode(Element, Index8);
            }
        }

        /// <summary>
        /// Removes the stored node from the model through RemoveNode.
        /// </summary>
        private sealed class LocalElementDeleter
        {
            public global::App.Containers.FacilityNode Element;

            public LocalElementDeleter()
            {
            }

            internal void Delete(FacilityModel model)
            {
                model.RemoveNode(Element);
            }
        }

        /// <summary>
        /// Notify reports Element as a Removed member element; Detach passes the same node to the
        /// model's AddNode.
        /// </summary>
        private sealed class LocalElementDetacher
        {
            public global::App.Containers.FacilityNode Element;

            public LocalElementDetacher()
            {
            }

            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, global::PropertyGrid.ChangeKind.Removed);
            }

            internal void Detach(FacilityModel model)
            {
                model.AddNode(Element);
            }
        }

        /// <summary>
        /// Sends the same Removed notice as LocalElementDetacher. The only difference is that
        /// Unlink uses AddNodeWithoutEvents instead of AddNode.
        /// </summary>
        private sealed class LocalElementUnlinker
        {
            public global::App.Containers.FacilityNode Element;

            public LocalElementUnlinker()
            {
            }

            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, global::PropertyGrid.ChangeKind.Removed);
            }

            internal void Unlink(FacilityModel model)
            {
                model.AddNodeWithoutEvents(Element);
            }
        }

        /// <summary>
        /// Passes First and Second to the model's MoveNode in that order.
        /// </summary>
        private sealed class IndexSwapper
        {
            public int First;
            public int Second;

            public IndexSwapper()
            {
            }

            internal void Swap(FacilityModel model)
            {
                model.MoveNode(First, Second);
            }
        }

        /// <summary>
        /// Notify reports Element as Added; Replace puts Target at Index9 through ReplaceElement.
        /// </summary>
        private sealed class MemberObjectChanger
        {
            public global::App.Elements.Element Element;
            public int Index9;
            public global::App.Elements.Element Target;

            public MemberObjectChanger()
            {
            }

            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, global::PropertyGrid.ChangeKind.Added);
            }

            internal void Replace(FacilityModel model)
            {
                model.ReplaceElement(Index9, Target);
            }
        }

        /// <summary>
        /// Holds the filter and the output list that PrefixedNameCollector and VisibleNameCollector
        /// share, so names from several owners can build up in one Names list.
        /// </summary>
        private sealed class ElementNameCollector
        {
            public System.Predicate<global::App.Model.PropertyDefinition> Predicate;
            public List<string> Names;

            public ElementNameCollector()
            {
            }
        }

        /// <summary>
        /// Builds qualified names as the owner's name, a dot, and the definition's name; a table
        /// "Orders" with a definition "Qty" yields "Orders.Qty". Definitions rejected by the shared
        /// Predicate are skipped.
        /// </summary>
        private sealed class PrefixedNameCollector
        {
            public global::App.Tables.Table2 Owner;
            public ElementNameCollector Collector;

            public PrefixedNameCollector()
            {
            }

            internal void Collect(global::App.Model.PropertyDefinition definition)
            {
                if (!this.Collector.Predicate(definition))
                    return;
                this.Collector.Names.Add(this.Owner.Name + "." + definition.Name);
            }
        }

        private sealed class VisibleNameCollector
        {
            public global::App.Properties.RepeatingPropertyDefinition Owner;
            public ElementNameCollector Collector;

            public VisibleNameCollector()
            {
            }

            /// <summary>
            /// Tests the shared Predicate first; because || short-circuits, the visibility setting
            /// against Owner.ChildDefinitions is read only for definitions that pass it.
            /// </summary>
            internal void Collect(global::App.Model.PropertyDefinition definition)
            {
                if (!this.Collector.Predicate(definition) || !definition.GetVisiblitySetting(this.Owner.ChildDefinitions))
                    return;
                this.Collector.Names.Add(this.Owner.Name + "." + definition.Name);
            }
        }

        /// <summary>
        /// Searches definitions by name, keeping the first match in Found.
        /// </summary>
        private sealed class NamedElementFinder
        {
            public global::App.Model.PropertyDefinition Found;
            public string Name10;
            public string OwnerName;

            public NamedElementFinder()
            {
            }

            /// <summary>
            /// Stops looking once Found is set, so a later definition with the same name does not
            /// replace the first one. Found must be set back to null before the finder is reused
            /// for another search.
            /// </summary>
            internal void Find(global::App.Model.PropertyDefinition definition)
            {
                if (this.Found != null || definition.Name != this.Name10)
                    return;
                this.Found = definition;
            }

            /// <summary>
            /// Matches a repeating property definition whose Name equals OwnerName exactly.
            /// </summary>
            internal bool MatchesOwner(global::App.Properties.RepeatingPropertyDefinition definition)
            {
                return definition.Name == this.OwnerName;
            }

            /// <summary>
            /// Applies the same first-match rule as Find and fills the same Found field.
            /// </summary>
            internal void FindAlt(global::App.Model.PropertyDefinition definition)
            {
                if (this.Found != null || definition.Name != this.Name10)
                    return;
                this.Found = definition;
            }
        }

        /// <summary>
        /// Filters list definitions: when Restricted is false every list passes, and when it is
        /// true only lists whose Parent is Model pass.
        /// </summary>
        private sealed class VisibilityFilter
        {
            public FacilityModel Model;
            public bool Restricted;

            public VisibilityFilter()
            {
            }

            internal bool Matches(global::App.Properties.ListDefinition list)
            {
                if (!this.Restricted)
                    return true;
                return list.Parent == Model;
            }
        }

        /// <summary>
        /// Always applies the ownership test, keeping only lists whose Parent is Model.
        /// </summary>
        private sealed class ModelOwnerMatcher
        {
            public FacilityModel Model;

            public ModelOwnerMatcher()
            {
            }

            internal bool Matches(global::App.Properties.ListDefinition list)
            {
                return list.Parent == Model;
            }
        }

        /// <summary>
        /// Inserts Item into the model's list definitions at Index10.
        /// </summary>
        private sealed class ListItemInserter
        {
            public int Index10;
            public global::App.Properties.ListDefinition Item;

            public ListItemInserter()
            {
            }

            internal void Insert8(FacilityModel model)
            {
                model.GetListDefinitions().Insert(Index10, Item);
            }
        }

        /// <summary>
        /// Gathers undo handles from listeners before a list is removed, then passes them to the
        /// model.
        /// </summary>
        private sealed class ListItemRestorer
        {
            public global::App.Properties.ListDefinition Item;
            public Dictionary<global::PropertyGrid.IListRestorer, object> Handles;

            public ListItemRestorer()
            {
            }

            /// <summary>
            /// Only listeners that implement IListRestorer take part. A null handle is not stored,
            /// so Handles holds only real handles, and a second handle from the same restorer
            /// overwrites the first.
            /// </summary>
            internal void Restore(global::PropertyGrid.IParentObjectListener listener)
            {
                if (!(listener is global::PropertyGrid.IListRestorer restorer))
                    return;
                object handle = restorer.RestoreHandleForListRemoving(Item);
                if (handle == null)
                    return;
                Handles[restorer] = handle;
            }

            /// <summary>
            /// Passes Handles as it stands when this runs, so a handle is included only if the
            /// listener overload collected it first.
            /// </summary>
            internal void Restore(FacilityModel model)
            {
                model.RestoreElementHandles(Item, Handles);
            }
        }

        private sealed class ListItemRemover
        {
            public global::App.Properties.ListDefinition Item;

            public ListItemRemover()
            {
            }

            /// <summary>
            /// Reports Item to listeners as a list change of kind Added.
            /// </summary>
            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectListChange(Item, global::PropertyGrid.ChangeKind.Added);
            }

            /// <summary>
            /// Removes Item from the model's list definitions by value, not by position.
            /// </summary>
            internal void Remove15(FacilityModel model)
            {
                model.GetListDefinitions().Remove(Item);
            }
        }

        private sealed class ListItemReplacer
        {
            public global::App.Properties.ListDefinition Item;
            public int Index11;
            public global::App.Properties.ListDefinition Replacement;

            public ListItemReplacer()
            {
            }

            /// <summary>
            /// Reports the stored Item as Added; the object placed in the list is Replacement, not
            /// Item.
            /// </summary>
            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectListChange(Item, global::PropertyGrid.ChangeKind.Added);
            }

            /// <summary>
            /// Puts Replacement at Index11 through ReplaceAt, so the number of list definitions
            /// does not change.
            /// </summary>
            internal void Replace(FacilityModel model)
            {
                model.GetListDefinitions().ReplaceAt(Index11, Replacement);
            }
        }

        /// <summary>
        /// Passes the list, the row, its position and the collected handles to
        /// NotifyListItemRestored in one call.
        /// </summary>
        private sealed class ListTupleRestorer
        {
            public global::App.Properties.ListDefinition Item;
            public global::App.Model.TableRow Tuple;
            public int Index12;
            public Dictionary<global::PropertyGrid.IListRestorer, object> Handles;

            public ListTupleRestorer()
            {
            }

            internal void Restore(FacilityModel model)
            {
                model.NotifyListItemRestored(Item, Tuple, Index12, Handles);
            }
        }

        private sealed class ListTupleItemRestorer
        {
            public global::App.Properties.ListDefinition Item;
            public global::App.Model.TableRow Tuple;
            public Dictionary<global::PropertyGrid.IListRestorer, object> Handles;

            public ListTupleItemRestorer()
            {
            }

            /// <summary>
            /// Works like ListItemRestorer.Restore, but asks each IListRestorer for a handle for
            /// removing one row from the list. Null handles are skipped, and a later handle from
            /// the same restorer overwrites an earlier one.
            /// </summary>
            internal void Restore(global::PropertyGrid.IParentObjectListener listener)
            {
                if (!(listener is global::PropertyGrid.IListRestorer restorer))
                    return;
                object handle = restorer.RestoreHandleForListItemRemoving(Item, Tuple);
                if (handle == null)
                    return;
                Handles[restorer] = handle;
            }

            /// <summary>
            /// Passes whatever handles are in Handles at this moment to RestoreListItem.
            /// </summary>
            internal void Restore(FacilityModel model)
            {
                model.RestoreListItem(Item, Tuple, Handles);
            }
        }

        private sealed class ListTupleNotifier
        {
            public global::App.Properties.ListDefinition Item;
            public global::App.Model.TableRow Tuple;
            public Action<global::PropertyGrid.IParentObjectListener> Handler;

            public ListTupleNotifier()
            {
            }

            /// <summary>
            /// Reports the row Tuple of list Item as Added.
            /// </summary>
            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectListTupleChange(Item, Tuple, global::PropertyGrid.ChangeKind.Added);
            }

            /// <summary>
            /// Creates the Notify2 delegate on the first call and stores it in Handler, so later
            /// calls pass the same delegate. It runs over all listeners (ListenerScope.All) with
            /// the default filter and no scope factory or definition-set condition.
            /// </summary>
            internal void Subscribe(FacilityModel model)
            {
                model.ProcessListeners(Handler ?? (Handler = new Action<global::PropertyGrid.IParentObjectListener>(this.Notify2)), ListenerScope.All, true, (Func<FacilityModel, IDisposable>)null, (Func<global::App.Model.PropertyDefinitionSet, bool>)null, ListenerFilter.Default);
            }

            /// <summary>
            /// Sends the same Added notice as Notify.
            /// </summary>
            internal void Notify2(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectListTupleChange(Item, Tuple, global::PropertyGrid.ChangeKind.Added);
            }
        }

        private sealed class ListTupleRemover
        {
            public global::App.Properties.ListDefinition Item;
            public global::App.Model.TableRow Tuple;

            public ListTupleRemover()
            {
            }

            /// <summary>
            /// Reports the row Tuple of list Item as Removed.
            /// </summary>
            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectListTupleChange(Item, Tuple, global::PropertyGrid.ChangeKind.Removed);
            }

            /// <summary>
            /// Removes the row Tuple from list Item through the model.
            /// </summary>
            internal void Remove16(FacilityModel model)
            {
                model.RemoveListItem(Item, Tuple);
            }
        }

        /// <summary>
        /// Removes each node it is given, along with its links, and appends the returned record to
        /// Results, keeping the records in call order.
        /// </summary>
        private sealed class LocalObjectCollector
        {
            public List<RemovalRecord> Results;
            public FacilityModel Model;

            public LocalObjectCollector()
            {
            }

            internal void Collect(global::App.Containers.FacilityNode node)
            {
                this.Results.Add(this.Model.RemoveNodeWithLinks(node));
            }
        }

        /// <summary>
        /// Removes each link it is given with LinkRemovalMode.Default and appends the returned
        /// record to Results. Collect and CollectAlt do the same thing, so either one can serve as
        /// the callback.
        /// </summary>
        private sealed class SignalCollector
        {
            public List<RemovalRecord> Results;
            public FacilityModel Model;

            public SignalCollector()
            {
            }

            internal void Collect(global::App.Containers.NetworkLink link)
            {
                this.Results.Add(this.Model.RemoveLink(link, LinkRemovalMode.Default));
            }

            internal void CollectAlt(global::App.Containers.NetworkLink link)
            {
                this.Results.Add(this.Model.RemoveLink(link, LinkRemovalMode.Default));
            }
        }

        private sealed class ElementVisitor
        {
            public Action<global::Parsing.ISearchable> Visitor;

            public ElementVisitor()
            {
            }

            /// <summary>
            /// Visits every element referenced by the instance's ObjectReferenceProperty values, in
            /// enumeration order, and then the instance itself. Properties with no referenced
            /// element are skipped. GetReferencedElement is called once for the check and once for
            /// the visit.
            /// </summary>
            internal void Visit(global::App.Model.ObjectInstance instance)
            {
                // The using block disposes the enumerator even if Visitor throws partway through.
                using (List<global::App.Model.PropertyInstance>.Enumerator enumerator = instance.propertyGroup.GetValuesEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current is global::App.Elements.ObjectReferenceProperty property && property.GetReferencedElement() != null)
                            this.Visitor((global::Parsing.ISearchable)property.GetReferencedElement());
                    }
                }
                this.Visitor((global::Parsing.ISearchable)instance);
            }
        }

        private sealed class ConditionalVisitor
        {
            public Action<global::App.Model.TableRow> Visitor;
            public Func<global::App.Model.PropertyDefinitionSet, bool> Condition;

            public ConditionalVisitor()
            {
            }

            /// <summary>
            /// Always visits the property group once. With no Condition, or a Condition that
            /// returns false, the method stops there; a Condition that returns true makes it visit
            /// the same group a second time.
            /// </summary>
            internal void Visit(global::App.Model.ObjectInstance instance)
            {
                this.Visitor(instance.propertyGroup);
                // When Condition is null, ?. yields null, ! keeps it null, and ?? turns it into
                // true, so the method returns.
                if (!this.Condition?.Invoke(instance.propertyGroup.DefinitionSet) ?? true)
                    return;
                this.Visitor(instance.propertyGroup);
            }
        }

        /// <summary>
        /// Holds the listener callback and the ownership scope shared by the Dispatch overloads
        /// below, so a single dispatcher can walk values, rows, states, definitions and bag nodes.
        /// </summary>
        private sealed class EventDispatcher
        {
            public Action<global::PropertyGrid.IParentObjectListener> Handler;
            public ListenerScope Mode;
            public FacilityModel Owner;
            public Action<global::App.Model.PropertyInstance> ValueHandler;
            public Action<global::App.Model.StateVariable2> UpdateHandler;

            public EventDispatcher()
            {
            }

            /// <summary>
            /// Order is the value itself, then its nested sources, then its own listeners.
            /// </summary>
            internal void Dispatch(global::App.Model.PropertyInstance value)
            {
                this.Handler((global::PropertyGrid.IParentObjectListener)value);
                // Passes value as a listener source, which is null when value does not implement
                // that interface.
                FacilityModel.NotifyNested(value as global::PropertyGrid.IListenerSource, this.Handler);
                value.ForEachListener(this.Handler);
            }

            /// <summary>
            /// Under ListenerScope.All every row passes. In any other scope, a row is skipped when
            /// it has no Definition or when Owner does not own that Definition; rows that pass have
            /// their values sent to ValueHandler.
            /// </summary>
            internal void Dispatch(global::App.Model.TableRow row)
            {
                if (this.Mode != ListenerScope.All && (row.Definition == null || !row.Definition.IsOwnedBy(this.Owner)))
                    return;
                row.ForEachValue(this.ValueHandler);
            }

            internal void Dispatch(global::App.Model.StateVariable2 state)
            {
                this.Handler((global::PropertyGrid.IParentObjectListener)state);
            }

            /// <summary>
            /// Applies the same ownership rule as the row overload: outside ListenerScope.All, only
            /// definitions owned by Owner reach Handler.
            /// </summary>
            internal void Dispatch(global::App.Model.PropertyDefinition definition)
            {
                if (this.Mode != ListenerScope.All && !definition.IsOwnedBy(this.Owner))
                    return;
                this.Handler((global::PropertyGrid.IParentObjectListener)definition);
            }

            internal void Dispatch(global::ValueProviders.BagNode node)
            {
                this.Handler((global::PropertyGrid.IParentObjectListener)node);
            }
        }

        private sealed class MemberElementNotifier
        {
            public global::App.Elements.Element Element;

            public MemberElementNotifier()
            {
            }

            /// <summary>
            /// Reports Element as an Added member element.
            /// </summary>
            internal void Notify(global::PropertyGrid.IParentObjectListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, global::PropertyGrid.ChangeKind.Added);
            }
        }

        private sealed class ObjectStateMatcher
        {
            public FacilityModel Model;

            public ObjectStateMatcher()
            {
            }

            /// <summary>
            /// Matches an object instance whose Parent is the same as Model, according to
            /// CompareInheritance.
            /// </summary>
            internal bool Matches(global::App.Model.ObjectInstance instance)
            {
                return this.Model.CompareInheritance(instance.Parent) == FacilityRelation.Same;
            }
        }

        private sealed class LogExpressionFilter
        {
            public global::App.Elements.TaskLogExpression Target;

            public LogExpressionFilter()
            {
            }

            /// <summary>
            /// Matches a dictionary entry by value only, comparing it with == against Target; the
            /// key is ignored.
            /// </summary>
            internal bool Matches(KeyValuePair<string, global::App.Elements.TaskLogExpression> entry)
            {
                return entry.Value == Target;
            }
        }

        private sealed class ThresholdMatcher
        {
            public int Threshold;

            public ThresholdMatcher()
            {
            }

            /// <summary>
            /// Keeps changes whose version is strictly greater than Threshold; with Threshold 3,
            /// version 3 is dropped and version 4 is kept.
            /// </summary>
            internal bool Matches(global::App.Expressions2.StringReplacementChange change)
            {
                return change.GetVersion() > Threshold;
            }
        }

        private sealed class EntryListApplier
        {
            public System.Collections.Generic.List<global::App.Expressions2.StringReplacementChange> Entries;

            public EntryListApplier()
            {
            }

            /// <summary>
            /// Passes the whole Entries list to AddFunctionChoices in one call.
            /// </summary>
            internal void Apply(FacilityModel model)
            {
                model.AddFunctionChoices(this.Entries);
            }
        }

        private sealed class SecondThresholdMatcher
        {
            public int Threshold;

            public SecondThresholdMatcher()
            {
            }

            /// <summary>
            /// Uses the same strictly-greater rule as ThresholdMatcher, for ChangeDescription
            /// items.
            /// </summary>
            internal bool Matches(global::App.Expressions2.ChangeDescription change)
            {
                return change.GetVersion() > Threshold;
            }
        }

        private sealed class LogExpressionReader
        {
            public System.Xml.XmlReader Reader;
            public FacilityModel Model;

            public LogExpressionReader()
            {
            }

            /// <summary>
            /// Reads from the Reader field; the reader parameter is not used. It returns false only
            /// when ReadElement fails, and in that case elementsByName is left unchanged. A read
            /// that succeeds returns true even when Purpose is blank or no expression has the read
            /// name.
            /// </summary>
            internal bool Load(System.Xml.XmlReader reader)
            {
                XmlPropertyReader2 propertyReader = new XmlPropertyReader2();
                propertyReader.Purpose = (string)null;
                propertyReader.Name11 = (string)null;
                if (!global::Parsing.XmlHelper.ReadElement(Reader, ActiveTaskLogExpression, new global::Parsing.XmlHelper.ElementReadAction(propertyReader.Read), (global::Parsing.XmlHelper.ElementHandler)null))
                    return false;
                if (!string.IsNullOrWhiteSpace(propertyReader.Purpose))
                {
                    // Takes the first task log expression whose name equals the read Name; Find
                    // gives null when none does, and then nothing is stored.
                    global::App.Elements.TaskLogExpression expression = this.Model.GetTaskLogExpressions().Find(new System.Predicate<global::App.Elements.TaskLogExpression>(propertyReader.MatchesName));
                    // A match is stored under Purpose with the indexer, so it replaces any
                    // expression already mapped to that purpose.
                    if (expression != null)
                        this.Model.elementsByName[propertyReader.Purpose] = expression;
                }
                return true;
            }
        }

        private sealed class XmlPropertyReader2
        {
            public string Purpose;
            public string Name11;
            public Action<string> PurposeSetter;
            public Action<string> NameSetter;

            public XmlPropertyReader2()
            {
            }

            /// <summary>
            /// Reads the Purpose child and then the Name child. The setter delegates are created on
            /// the first call and kept in PurposeSetter and NameSetter for later calls.
            /// </summary>
            internal void Read(System.Xml.XmlReader reader)
            {
                global::Parsing.XmlHelper.ReadElement(reader, "Purpose", PurposeSetter ?? (PurposeSetter = new Action<string>(this.SetPurpose)));
                global::Parsing.XmlHelper.ReadElement(reader, "Name", NameSetter ?? (NameSetter = new Action<string>(this.SetName)));
            }

            internal void SetPurpose(string value)
            {
                Purpose = value;
            }

            internal void SetName(string value)
            {
                Name11 = value;
            }

            /// <summary>
            /// Compares names with ordinal, case-sensitive ==. When no Name was read, Name11 stays
            /// null, and only an expression whose GetName returns null matches.
            /// </summary>
            internal bool MatchesName(global::App.Elements.TaskLogExpression expression)
            {
                return expression.GetName() == Name11;
            }
        }

        private sealed class CreatedContext
        {
            public global::App.Tables.StepBase Target;

            public CreatedContext()
            {
            }

            /// <summary>
            /// Raises the model's object-created notice for Target.
            /// </summary>
            internal void Relink(FacilityModel model)
            {
                model.RaiseObjectCreated(Target);
            }
        }

        private sealed class DeletedContext
        {
            public global::App.Tables.StepBase Target;

            public DeletedContext()
            {
            }

            /// <summary>
            /// Raises the model's object-deleted notice for Target.
            /// </summary>
            internal void Relink(FacilityModel model)
            {
                model.RaiseObjectDeleted(Target);
            }
        }

        private sealed class IndexedItemInserter
        {
            public global::App.Tables.Table2 Item;
            public int Index13;
            public int Count;

            public IndexedItemInserter()
            {
            }

            /// <summary>
            /// Passes Item, Index13 and Count to RaisePositionChanged in that order.
            /// </summary>
            internal void Insert9(FacilityModel model)
            {
                model.RaisePositionChanged(Item, Index13, Count);
            }
        }

        private sealed class NodePositionContext
        {
            public global::App.Properties.DataImporter Items;
            public int Index14;
            public int Count;

            public NodePositionContext()
            {
            }

            /// <summary>
            /// Passes Items, Index14 and Count to RaiseNodeMoved in that order.
            /// </summary>
            internal void Insert10(FacilityModel model)
            {
                model.RaiseNodeMoved(Items, Index14, Count);
            }
        }
    }
}
