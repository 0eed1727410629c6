/*
 * Small sealed helper classes nested in the model, each holding a few captured values and offering
 * one or more narrow methods that forward to the model or to one of its collections. Classes with
 * Apply(model) store the arguments of a single model call so it can run later against whichever
 * model is passed in. Classes with Notify(listener) report the object that a paired Apply takes
 * out or replaces to an IParentObjectListener, usually as Removed. The list editors bind an owner
 * model so a caller can drive Insert, Move, Remove and Replace by index. Two XML readers work
 * together to map a resource usage log expression's Purpose to the expression whose name matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using App.Containers;
using App.Elements;
using App.Experimentation;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Parsing;
using PropertyGrid;
using ValueProviders;
using ListenerChangeKind = PropertyGrid.ChangeKind;

namespace App.Facility {
	internal partial class FacilityModel : ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery {

		/// <summary>
		/// Holds a from/to index pair for the model's events list; Apply replays it as a single
		/// GetEvents().Move call.
		/// </summary>
		private sealed class ElementIndexPair {
			public int FromIndex;
			public int ToIndex;

			internal void Apply(FacilityModel model) {
				model.GetEvents().Move(FromIndex, ToIndex);
			}
		}

		/// <summary>
		/// Describes one slot change in the events list. Previous is the event that Replacement
		/// displaces at Index.
		/// </summary>
		private sealed class ParentObjectChange {
			public EventDefinition Previous;
			public int Index;
			public EventDefinition Replacement;

			/// <summary>
			/// Reports Previous, the displaced event, as Removed; the replacement itself is not
			/// reported here.
			/// </summary>
			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectEventChange(Previous, ListenerChangeKind.Removed);
			}

			/// <summary>
			/// Writes Replacement into slot Index, so Index must be a valid position in the events
			/// list when this runs.
			/// </summary>
			internal void Apply(FacilityModel model) {
				model.GetEvents().Replace(Index, Replacement);
			}
		}

		/// <summary>
		/// Captures an element and position for InsertConnector, the same call
		/// ProcessObjectListEditor.Insert makes.
		/// </summary>
		private sealed class InsertElementAt {
			public ProcessElement Element;
			public int Index;

			internal void Apply(FacilityModel model) {
				model.InsertConnector(Element, Index);
			}
		}

		/// <summary>
		/// Flag is passed through unchanged as RemoveConnector's second argument.
		/// ProcessObjectListEditor.Remove makes the same call with true.
		/// </summary>
		private sealed class RemoveElementFlag {
			public ProcessElement Element;
			public bool Flag;

			internal void Apply(FacilityModel model) {
				model.RemoveConnector(Element, Flag);
			}
		}

		/// <summary>
		/// Replays MoveObject with the stored indices, the same call ProcessObjectListEditor.Move
		/// uses.
		/// </summary>
		private sealed class MoveElementPair {
			public int FromIndex;
			public int ToIndex;

			internal void Apply(FacilityModel model) {
				model.MoveObject(FromIndex, ToIndex);
			}
		}

		/// <summary>
		/// Stores the group and position for InsertItem, which takes the group first and the index
		/// second.
		/// </summary>
		private sealed class SetCommandPair {
			public PropertyGroup Group;
			public int Index;

			internal void Apply(FacilityModel model) {
				model.InsertItem(Group, Index);
			}
		}

		/// <summary>
		/// Removes the property group by reference rather than by position.
		/// </summary>
		private sealed class RemoveCommand {
			public PropertyGroup Group;

			internal void Apply(FacilityModel model) {
				model.RemoveItem(Group);
			}
		}

		/// <summary>
		/// Apply replaces the property group at Index with Group through ReplaceItem, which takes
		/// the index first.
		/// </summary>
		private sealed class InsertCommandAt {
			public int Index;
			public PropertyGroup Group;

			internal void Apply(FacilityModel model) {
				model.ReplaceItem(Index, Group);
			}
		}

		/// <summary>
		/// Replays NotifyItemMoved with the stored indices, the same call ElementListEditor.Move
		/// makes.
		/// </summary>
		private sealed class SwapElementPair {
			public int FromIndex;
			public int ToIndex;

			internal void Apply(FacilityModel model) {
				model.NotifyItemMoved(FromIndex, ToIndex);
			}
		}

		/// <summary>
		/// Reports the captured model to a listener as a Removed library definition.
		/// </summary>
		private sealed class LibraryChangeNotifier {
			public FacilityModel Model;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectLibraryDefinitionChange(Model, ListenerChangeKind.Removed);
			}
		}

		/// <summary>
		/// Reports the captured model as a Removed library definition, through the same listener
		/// call as LibraryChangeNotifier.
		/// </summary>
		private sealed class LibraryDefinitionNotifier2 {
			public FacilityModel Model;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectLibraryDefinitionChange(Model, ListenerChangeKind.Removed);
			}
		}

		/// <summary>
		/// Predicate over property grid items, built around a single property definition.
		/// </summary>
		private sealed class ParentPropertyMatcher {
			public PropertyDefinition Property;

			/// <summary>
			/// True when the grid item's PropertyName equals the name of Property's parent
			/// property. Property.ParentProperty must be set, or reading its Name throws a
			/// NullReferenceException.
			/// </summary>
			internal bool Matches(PropertyGridItem item) {
				return item.PropertyName == Property.ParentProperty.Name;
			}
		}

		/// <summary>
		/// Adds the same Offset to the current position of nodes and attached objects.
		/// </summary>
		private sealed class TimeUnitScaler {
			public DoubleVector3 Offset;

			/// <summary>
			/// Node overload: writes the shifted position with ValueMode.NodeOffset.
			/// </summary>
			internal void Shift(FacilityNode node) {
				node.SetLocation(node.Position + Offset, ValueMode.NodeOffset);
			}

			/// <summary>
			/// Attached-object overload: identical except that it passes ValueMode.ObjectOffset.
			/// </summary>
			internal void Shift(AttachedObjectType element) {
				element.SetLocation(element.Position + Offset, ValueMode.ObjectOffset);
			}
		}

		/// <summary>
		/// Stores all four arguments for NotifyElementMoved and replays them in the same order.
		/// </summary>
		private sealed class AddMemberElement {
			public AttachedObjectType Element;
			public Location2 Location;
			public DoubleVector3 Offset;
			public ValueMode Mode;

			internal void Apply(FacilityModel model) {
				model.NotifyElementMoved(Element, Location, Offset, Mode);
			}
		}

		/// <summary>
		/// Stores an element and angle for NotifyRotated.
		/// </summary>
		private sealed class SetElementValue {
			public AttachedObjectType Element;
			public double Angle;

			internal void Apply(FacilityModel model) {
				model.NotifyRotated(Element, Angle);
			}
		}

		/// <summary>
		/// Pairs a listener notice with the detach it describes.
		/// </summary>
		private sealed class MemberElementChange {
			public AttachedObjectType Element;

			/// <summary>
			/// Uses the Detached change kind, not Removed as most other Notify methods in this file
			/// do.
			/// </summary>
			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectMemberElementChange(Element, ListenerChangeKind.Detached);
			}

			internal void Apply(FacilityModel model) {
				model.DetachElement(Element);
			}
		}

		/// <summary>
		/// Replays NotifyLinkAdded for the stored link.
		/// </summary>
		private sealed class AddItemLookup {
			public NetworkLink Link;

			internal void Apply(FacilityModel model) {
				model.NotifyLinkAdded(Link);
			}
		}

		/// <summary>
		/// Replays NotifyLinkRemoved for the stored link.
		/// </summary>
		private sealed class RemoveItemLookup {
			public NetworkLink Link;

			internal void Apply(FacilityModel model) {
				model.NotifyLinkRemoved(Link);
			}
		}

		/// <summary>
		/// Replays RaiseLinkChanged for the stored link.
		/// </summary>
		private sealed class ClearItemLookup {
			public NetworkLink Link;

			internal void Apply(FacilityModel model) {
				model.RaiseLinkChanged(Link);
			}
		}

		/// <summary>
		/// Stores a node and a location for NotifyNodeMoved. GroupSyncContext.Replace makes the
		/// same call, passing the node's location from before a replacement.
		/// </summary>
		private sealed class AddTaggedElement {
			public ExternalNode Node;
			public Location2 Location;

			internal void Apply(FacilityModel model) {
				model.NotifyNodeMoved(Node, Location);
			}
		}

		/// <summary>
		/// Replays AddNode for the stored node.
		/// </summary>
		private sealed class AddElementEntry {
			public ExternalNode Node;

			internal void Apply(FacilityModel model) {
				model.AddNode(Node);
			}
		}

		/// <summary>
		/// Notify reports Node to listeners as a removed transfer point. Apply, separately, passes
		/// Node to NotifyNodeAdded.
		/// </summary>
		private sealed class TransferPointChange {
			public ExternalNode Node;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectTransferPointChange(Node, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.NotifyNodeAdded(Node);
			}
		}

		private sealed class RemoveTransferPoint {
			public ExternalNode Node;

			internal void Apply(FacilityModel model) {
				model.NotifyNodeRemoved(Node);
			}
		}

		/// <summary>
		/// Replays RaiseElementSelected with null as its second argument.
		/// </summary>
		private sealed class AddWithEmptyMap {
			public AttachedObjectType Element;

			internal void Apply(FacilityModel model) {
				model.RaiseElementSelected(Element, null);
			}
		}

		/// <summary>
		/// Replays RaiseElementActivated for the stored element.
		/// </summary>
		private sealed class DeleteMember {
			public AttachedObjectType Element;

			internal void Apply(FacilityModel model) {
				model.RaiseElementActivated(Element);
			}
		}

		/// <summary>
		/// Replays RaiseElementDeactivated for the stored element.
		/// </summary>
		private sealed class RemoveMember2 {
			public AttachedObjectType Element;

			internal void Apply(FacilityModel model) {
				model.RaiseElementDeactivated(Element);
			}
		}

		/// <summary>
		/// Stores an element and a query kind and passes both to QueryElementData.
		/// </summary>
		private sealed class AddMemberWithType {
			public AttachedObjectType Element;
			public DataQueryKind Kind;

			internal void Apply(FacilityModel model) {
				model.QueryElementData(Element, Kind);
			}
		}

		/// <summary>
		/// Passes source, target and flag to RaiseElementConnected in that order.
		/// </summary>
		private sealed class AddMemberWithFlag {
			public AttachedObjectType Source;
			public AttachedObjectType Target;
			public bool Flag;

			internal void Apply(FacilityModel model) {
				model.RaiseElementConnected(Source, Target, Flag);
			}
		}

		/// <summary>
		/// Stores an element and a name for NotifyRenamed.
		/// </summary>
		private sealed class SetNamedElement {
			public AttachedObjectType Element;
			public string Name;

			internal void Apply(FacilityModel model) {
				model.NotifyRenamed(Element, Name);
			}
		}

		/// <summary>
		/// Element predicate. Its settings are a type and, for user elements, a definition id.
		/// </summary>
		private sealed class ElementTypeFilter {
			public Type FilterType;
			public Guid DefinitionId;

			/// <summary>
			/// &amp;&amp; binds tighter than ||, so a null FilterType accepts every element.
			/// Otherwise the element must be FilterType or derive from it. In addition, if its
			/// runtime type is exactly UserElement, its definition's id must equal DefinitionId.
			/// Example: with FilterType set to UserElement, a UserElement whose definition id is
			/// DefinitionId passes, and one with another id fails. The id check is skipped for
			/// subclasses of UserElement. The cast throws if a UserElement's definition is not a
			/// UserElementDefinition.
			/// </summary>
			internal bool Matches(Element element) {
				return FilterType == null || (element.GetType() == FilterType || element.GetType().IsSubclassOf(FilterType)) && (element.GetType() != typeof(UserElement) || ((UserElementDefinition)element.definition).GetDefinitionId() == DefinitionId);
			}
		}

		/// <summary>
		/// Inserts Item into the lookup tables at Index. Index must lie between 0 and the current
		/// count.
		/// </summary>
		private sealed class InsertLookupEntry {
			public int Index;
			public UserFunctionTable Item;

			internal void Apply(FacilityModel model) {
				model.GetLookupTables().Insert(Index, Item);
			}
		}

		/// <summary>
		/// Notify reports Item as Removed. Apply removes it from the lookup tables by reference.
		/// </summary>
		private sealed class LookupTableChange {
			public UserFunctionTable Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectLookupTableChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetLookupTables().Remove(Item);
			}
		}

		/// <summary>
		/// Previous is the table being displaced and is what listeners hear about. Apply writes
		/// Replacement at Index through Replace.
		/// </summary>
		private sealed class LookupTableReplace {
			public UserFunctionTable Previous;
			public int Index;
			public UserFunctionTable Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectLookupTableChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetLookupTables().Replace(Index, Replacement);
			}
		}

		/// <summary>
		/// Same insert, remove and replace pattern as the lookup tables, applied to changeover
		/// matrices.
		/// </summary>
		private sealed class InsertChangeover {
			public int Index;
			public ChangeoverMatrix2 Item;

			internal void Apply(FacilityModel model) {
				model.GetChangeoverMatrices().Insert(Index, Item);
			}
		}

		private sealed class ChangeoverMatrixChange {
			public ChangeoverMatrix2 Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectChangeoverMatrixChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetChangeoverMatrices().Remove(Item);
			}
		}

		/// <summary>
		/// Changeover matrices use ReplaceAt for the slot write. Previous is still the object
		/// listeners are told was removed.
		/// </summary>
		private sealed class ChangeoverMatrixReplace {
			public ChangeoverMatrix2 Previous;
			public int Index;
			public ChangeoverMatrix2 Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectChangeoverMatrixChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetChangeoverMatrices().ReplaceAt(Index, Replacement);
			}
		}

		/// <summary>
		/// Work schedules live under GetEnvironment(). This group and the next two follow the same
		/// pattern on that environment's lists.
		/// </summary>
		private sealed class InsertWorkSchedule {
			public int Index;
			public WorkSchedule Item;

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetWorkSchedules().Insert(Index, Item);
			}
		}

		/// <summary>
		/// Notify reports the work schedule as Removed. Apply removes it by reference from the
		/// environment's list.
		/// </summary>
		private sealed class WorkScheduleChange {
			public WorkSchedule Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectWorkScheduleChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetWorkSchedules().Remove(Item);
			}
		}

		private sealed class WorkScheduleReplace {
			public WorkSchedule Previous;
			public int Index;
			public WorkSchedule Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectWorkScheduleChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetWorkSchedules().ReplaceAt(Index, Replacement);
			}
		}

		private sealed class InsertDayPattern {
			public int Index;
			public DayPattern2 Item;

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetDayPatterns().Insert(Index, Item);
			}
		}

		/// <summary>
		/// Day-pattern counterpart, which reports through the listener's day-pattern change method.
		/// </summary>
		private sealed class DayPatternChange {
			public DayPattern2 Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectDayPatternChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetDayPatterns().Remove(Item);
			}
		}

		private sealed class DayPatternReplace {
			public DayPattern2 Previous;
			public int Index;
			public DayPattern2 Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectDayPatternChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetDayPatterns().ReplaceAt(Index, Replacement);
			}
		}

		private sealed class InsertWorkScheduleEntry {
			public int Index;
			public TableSchedule Item;

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetTableSchedules().Insert(Index, Item);
			}
		}

		/// <summary>
		/// Table schedules are reported through the listener's work schedule change method, the
		/// same one WorkScheduleChange uses.
		/// </summary>
		private sealed class WorkScheduleEntryChange {
			public TableSchedule Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectWorkScheduleChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetTableSchedules().Remove(Item);
			}
		}

		/// <summary>
		/// Reports Previous through the work schedule change method, then replaces the table
		/// schedule at Index with ReplaceAt.
		/// </summary>
		private sealed class WorkScheduleEntryReplace {
			public TableSchedule Previous;
			public int Index;
			public TableSchedule Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectWorkScheduleChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetEnvironment().GetTableSchedules().ReplaceAt(Index, Replacement);
			}
		}

		/// <summary>
		/// Rate tables follow the same insert, remove and replace pattern directly on the model.
		/// </summary>
		private sealed class InsertRateTable {
			public int Index;
			public RateTable Item;

			internal void Apply(FacilityModel model) {
				model.GetRateTables().Insert(Index, Item);
			}
		}

		private sealed class RateTableChange {
			public RateTable Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectRateTableChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetRateTables().Remove(Item);
			}
		}

		private sealed class RateTableReplace {
			public RateTable Previous;
			public int Index;
			public RateTable Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectRateTableChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetRateTables().ReplaceAt(Index, Replacement);
			}
		}

		/// <summary>
		/// Neural network models follow the same pattern. Listeners are notified through the neural
		/// network model change method.
		/// </summary>
		private sealed class InsertNeuralNetwork {
			public int Index;
			public NeuralNetworkModel Item;

			internal void Apply(FacilityModel model) {
				model.GetNeuralNetworks().Insert(Index, Item);
			}
		}

		private sealed class NeuralNetworkChange {
			public NeuralNetworkModel Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectNeuralNetworkModelChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetNeuralNetworks().Remove(Item);
			}
		}

		private sealed class NeuralNetworkReplace {
			public NeuralNetworkModel Previous;
			public int Index;
			public NeuralNetworkModel Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectNeuralNetworkModelChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetNeuralNetworks().ReplaceAt(Index, Replacement);
			}
		}

		/// <summary>
		/// Expression functions follow the same pattern, but the replace step below calls Replace
		/// rather than ReplaceAt.
		/// </summary>
		private sealed class InsertExpressionFunction {
			public int Index;
			public ExpressionFunctionItem Item;

			internal void Apply(FacilityModel model) {
				model.GetFunctions().Insert(Index, Item);
			}
		}

		private sealed class ExpressionFunctionChange {
			public ExpressionFunctionItem Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectExpressionFunctionChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetFunctions().Remove(Item);
			}
		}

		private sealed class ExpressionFunctionReplace {
			public ExpressionFunctionItem Previous;
			public int Index;
			public ExpressionFunctionItem Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectExpressionFunctionChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetFunctions().Replace(Index, Replacement);
			}
		}

		/// <summary>
		/// Input parameters follow the same pattern, using ReplaceAt for the replace step.
		/// </summary>
		private sealed class InsertInputParameter {
			public int Index;
			public InputParameter2 Item;

			internal void Apply(FacilityModel model) {
				model.GetInputParameters().Insert(Index, Item);
			}
		}

		private sealed class InputParameterChange {
			public InputParameter2 Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectInputParameterChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetInputParameters().Remove(Item);
			}
		}

		private sealed class InputParameterReplace {
			public InputParameter2 Previous;
			public int Index;
			public InputParameter2 Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectInputParameterChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetInputParameters().ReplaceAt(Index, Replacement);
			}
		}

		/// <summary>
		/// Token definitions follow the same pattern, using ReplaceAt for the replace step.
		/// </summary>
		private sealed class InsertTokenDefinition {
			public int Index;
			public TokenDefinition Item;

			internal void Apply(FacilityModel model) {
				model.GetTokenDefinitions().Insert(Index, Item);
			}
		}

		private sealed class TokenDefinitionChange {
			public TokenDefinition Item;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectTokenDefinitionChange(Item, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetTokenDefinitions().Remove(Item);
			}
		}

		private sealed class TokenDefinitionReplace {
			public TokenDefinition Previous;
			public int Index;
			public TokenDefinition Replacement;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectTokenDefinitionChange(Previous, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.GetTokenDefinitions().ReplaceAt(Index, Replacement);
			}
		}

		/// <summary>
		/// Notify reports State as Removed. Apply hands it to DeleteBinding instead of removing it
		/// from the states list directly.
		/// </summary>
		private sealed class StateChange {
			public StateVariable2 State;

			internal void Notify(IParentObjectListener listener) {
				listener.UpdateForParentObjectStateChange(State, ListenerChangeKind.Removed);
			}

			internal void Apply(FacilityModel model) {
				model.DeleteBinding(State);
			}
		}

		/// <summary>
		/// Index-based adapter over the model's property groups. It reorders arguments where the
		/// model's methods take the group first or the index first.
		/// </summary>
		private sealed class ElementListEditor {
			public FacilityModel Owner;

			internal void Insert(int index, PropertyGroup group) {
				Owner.InsertItem(group, index);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.NotifyItemMoved(fromIndex, toIndex);
			}

			/// <summary>
			/// Looks up the group at index in the current GetProperties().GetGroups() and removes
			/// it by reference. The index is read before the removal, so it must be valid at call
			/// time.
			/// </summary>
			internal void Remove(int index) {
				PropertyGroup group = Owner.GetProperties().GetGroups()[index];
				Owner.RemoveItem(group);
			}

			internal void Replace(PropertyGroup group, int index) {
				Owner.ReplaceItem(index, group);
			}
		}

		/// <summary>
		/// Passes the disposable list and the factory together to TrackDisposable on the model
		/// given to Apply.
		/// </summary>
		private sealed class DisposableRegistrar {
			public List<IDisposable> Disposables;
			public Func<FacilityModel, IDisposable> Factory;

			internal void Apply(FacilityModel model) {
				model.TrackDisposable(Disposables, Factory);
			}
		}

		/// <summary>
		/// Edits Target's property list. Replace also draws on Source's bags and builds a copy
		/// context from Source to Destination.
		/// </summary>
		private sealed class ProcessListEditor {
			public FacilityModel Target;
			public FacilityModel Source;
			public FacilityModel Destination;

			internal void Insert(int index, PropertyDefinition property) {
				Target.GetProperties().Insert(index, property);
			}

			internal void Move(int fromIndex, int toIndex) {
				Target.GetProperties().Move(fromIndex, toIndex);
			}

			internal void Remove(int index) {
				Target.GetProperties().RemoveAt(index);
			}

			/// <summary>
			/// First copies Source's bag at index into Target's bag at index, so both Bags lists
			/// need an entry there. It then builds a CopyContext from Source's properties to
			/// Destination's and replaces the property at index using that context.
			/// </summary>
			internal void Replace(PropertyDefinition property, int index) {
				BagNode targetBag = Target.GetProperties().Bags[index];
				BagNode sourceBag = Source.GetProperties().Bags[index];
				targetBag.CopyFrom(sourceBag);
				PropertyDefinition.CopyContext context = new PropertyDefinition.CopyContext(Source.GetProperties(), Destination.GetProperties());
				Target.GetProperties().Replace(index, property, context);
			}
		}

		/// <summary>
		/// Index-based adapter over the model's list definitions.
		/// </summary>
		private sealed class ListFunctionEditor {
			public FacilityModel Owner;

			internal void Insert(int index, ListDefinition list) {
				Owner.GetLists().Insert(index, list);
			}

			/// <summary>
			/// Implemented as read, RemoveAt, then Insert, so toIndex counts positions after the
			/// removal. Example: with [A,B,C], Move(0,2) removes A to give [B,C], then inserts it
			/// at 2 to give [B,C,A]. Move(2,0) gives [C,A,B].
			/// </summary>
			internal void Move(int fromIndex, int toIndex) {
				ListDefinition list = Owner.GetLists()[fromIndex];
				Owner.GetLists().RemoveAt(fromIndex);
				Owner.GetLists().Insert(toIndex, list);
			}

			internal void Remove(int index) {
				Owner.GetLists().RemoveAt(index);
			}

			internal void Replace(ListDefinition list, int index) {
				Owner.GetLists().ReplaceAt(index, list);
			}
		}

		/// <summary>
		/// Index-based adapter over the model's states list, which has its own Move and Replace.
		/// </summary>
		private sealed class ResourceSyncContext {
			public FacilityModel Owner;

			internal void Insert(int index, StateVariable2 state) {
				Owner.GetStates().Insert(index, state);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.GetStates().Move(fromIndex, toIndex);
			}

			internal void Remove(int index) {
				Owner.GetStates().RemoveAt(index);
			}

			internal void Replace(StateVariable2 state, int index) {
				Owner.GetStates().Replace(index, state);
			}
		}

		/// <summary>
		/// Index-based adapter over the model's events list, using its native Move and Replace.
		/// </summary>
		private sealed class ElementListEditorX {
			public FacilityModel Owner;

			internal void Insert(int index, EventDefinition eventDefinition) {
				Owner.GetEvents().Insert(index, eventDefinition);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.GetEvents().Move(fromIndex, toIndex);
			}

			internal void Remove(int index) {
				Owner.GetEvents().RemoveAt(index);
			}

			internal void Replace(EventDefinition eventDefinition, int index) {
				Owner.GetEvents().Replace(index, eventDefinition);
			}
		}

		/// <summary>
		/// Index-based adapter over expression functions. Move removes and then inserts, so toIndex
		/// is a position in the shortened list.
		/// </summary>
		private sealed class ExpressionListEditor {
			public FacilityModel Owner;

			internal void Insert(int index, ExpressionFunctionItem function) {
				Owner.GetFunctions().Insert(index, function);
			}

			internal void Move(int fromIndex, int toIndex) {
				ExpressionFunctionItem function = Owner.GetFunctions()[fromIndex];
				Owner.GetFunctions().RemoveAt(fromIndex);
				Owner.GetFunctions().Insert(toIndex, function);
			}

			internal void Remove(int index) {
				Owner.GetFunctions().RemoveAt(index);
			}

			internal void Replace(ExpressionFunctionItem function, int index) {
				Owner.GetFunctions().Replace(index, function);
			}
		}

		/// <summary>
		/// Input parameter adapter. Move works the same way as in the list and function editors:
		/// the item is taken out first, then reinserted at toIndex.
		/// </summary>
		private sealed class InputParameterListEditor {
			public FacilityModel Owner;

			internal void Insert(int index, InputParameter2 parameter) {
				Owner.GetInputParameters().Insert(index, parameter);
			}

			internal void Move(int fromIndex, int toIndex) {
				InputParameter2 parameter = Owner.GetInputParameters()[fromIndex];
				Owner.GetInputParameters().RemoveAt(fromIndex);
				Owner.GetInputParameters().Insert(toIndex, parameter);
			}

			internal void Remove(int index) {
				Owner.GetInputParameters().RemoveAt(index);
			}

			internal void Replace(InputParameter2 parameter, int index) {
				Owner.GetInputParameters().ReplaceAt(index, parameter);
			}
		}

		/// <summary>
		/// Rate table adapter with the same remove-then-insert Move.
		/// </summary>
		private sealed class QueueSyncContext {
			public FacilityModel Owner;

			internal void Insert(int index, RateTable table) {
				Owner.GetRateTables().Insert(index, table);
			}

			internal void Move(int fromIndex, int toIndex) {
				RateTable table = Owner.GetRateTables()[fromIndex];
				Owner.GetRateTables().RemoveAt(fromIndex);
				Owner.GetRateTables().Insert(toIndex, table);
			}

			internal void Remove(int index) {
				Owner.GetRateTables().RemoveAt(index);
			}

			internal void Replace(RateTable table, int index) {
				Owner.GetRateTables().ReplaceAt(index, table);
			}
		}

		/// <summary>
		/// Neural network adapter with the same remove-then-insert Move.
		/// </summary>
		private sealed class NeuralNetworkListEditor {
			public FacilityModel Owner;

			internal void Insert(int index, NeuralNetworkModel network) {
				Owner.GetNeuralNetworks().Insert(index, network);
			}

			internal void Move(int fromIndex, int toIndex) {
				NeuralNetworkModel network = Owner.GetNeuralNetworks()[fromIndex];
				Owner.GetNeuralNetworks().RemoveAt(fromIndex);
				Owner.GetNeuralNetworks().Insert(toIndex, network);
			}

			internal void Remove(int index) {
				Owner.GetNeuralNetworks().RemoveAt(index);
			}

			internal void Replace(NeuralNetworkModel network, int index) {
				Owner.GetNeuralNetworks().ReplaceAt(index, network);
			}
		}

		/// <summary>
		/// Token definition adapter with the same remove-then-insert Move.
		/// </summary>
		private sealed class TokenListEditor {
			public FacilityModel Owner;

			internal void Insert(int index, TokenDefinition token) {
				Owner.GetTokenDefinitions().Insert(index, token);
			}

			internal void Move(int fromIndex, int toIndex) {
				TokenDefinition token = Owner.GetTokenDefinitions()[fromIndex];
				Owner.GetTokenDefinitions().RemoveAt(fromIndex);
				Owner.GetTokenDefinitions().Insert(toIndex, token);
			}

			internal void Remove(int index) {
				Owner.GetTokenDefinitions().RemoveAt(index);
			}

			internal void Replace(TokenDefinition token, int index) {
				Owner.GetTokenDefinitions().ReplaceAt(index, token);
			}
		}

		/// <summary>
		/// Element adapter whose edits go through the model's element methods rather than raw list
		/// operations. Reindex runs on a separate ReindexTarget.
		/// </summary>
		private sealed class RateListEditor {
			public FacilityModel Owner;
			public FacilityModel ReindexTarget;

			internal void Insert(int index, Element element) {
				Owner.InsertElement(element, index);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.ReorderElement(fromIndex, toIndex);
			}

			/// <summary>
			/// Reads the element at index from Elements3 before removing it by reference.
			/// </summary>
			internal void Remove(int index) {
				Element element = Owner.Elements3[index];
				Owner.RemoveElement(element);
			}

			internal void Replace(Element element, int index) {
				Owner.ReplaceElement(index, element);
			}

			/// <summary>
			/// Ignores the list it receives and asks ReindexTarget to reindex its elements.
			/// </summary>
			internal void Reindex(BindingList<Element> elements) {
				ReindexTarget.ReindexElements();
			}
		}

		/// <summary>
		/// Node adapter over GetProcesses(). Reindex ignores its argument and calls ReindexNodes on
		/// ReindexTarget.
		/// </summary>
		private sealed class CrewSyncContext {
			public FacilityModel Owner;
			public FacilityModel ReindexTarget;

			internal void Insert(int index, FacilityNode node) {
				Owner.InsertNode(node, index);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.MoveNode(fromIndex, toIndex);
			}

			internal void Remove(int index) {
				FacilityNode node = Owner.GetProcesses()[index];
				Owner.RemoveNode(node);
			}

			internal void Replace(FacilityNode node, int index) {
				Owner.ReplaceNodeAt(index, node);
			}

			internal void Reindex(IList<FacilityNode> nodes) {
				ReindexTarget.ReindexNodes();
			}
		}

		/// <summary>
		/// Attached-object adapter over GetElements(). Reindex calls ReindexIntelligentObjects on
		/// ReindexTarget and ignores its argument.
		/// </summary>
		private sealed class ModelObjectListEditor {
			public FacilityModel Owner;
			public FacilityModel ReindexTarget;

			internal void Insert(int index, AttachedObjectType element) {
				Owner.InsertElement(element, index);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.MoveElement(fromIndex, toIndex);
			}

			internal void Remove(int index) {
				AttachedObjectType element = Owner.GetElements()[index];
				Owner.RemoveElement(element);
			}

			internal void Replace(AttachedObjectType element, int index) {
				Owner.ReplaceElementAt(index, element);
			}

			internal void Reindex(IList<AttachedObjectType> elements) {
				ReindexTarget.ReindexIntelligentObjects();
			}
		}

		/// <summary>
		/// External-node adapter. Insert passes null as InsertNodeAt's third argument, and Remove
		/// detaches the node with false.
		/// </summary>
		private sealed class GroupSyncContext {
			public FacilityModel Owner;
			public FacilityModel ReindexTarget;

			internal void Insert(int index, ExternalNode node) {
				Owner.InsertNodeAt(node, index, null);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.MoveNodeIndex(fromIndex, toIndex);
			}

			internal void Remove(int index) {
				ExternalNode node = Owner.Nodes[index];
				Owner.DetachNode(node, false);
			}

			/// <summary>
			/// The previous node is read from GetObjects() before the slot is overwritten, because
			/// afterwards that slot holds the new node. A move notice is raised only when the two
			/// locations differ, and it carries the old location.
			/// </summary>
			internal void Replace(ExternalNode node, int index) {
				ExternalNode previous = Owner.GetObjects()[index];
				Owner.ReplaceExternalNodeAt(index, node);
				if (previous.GetLocation() != node.GetLocation()) {
					Owner.NotifyNodeMoved(node, previous.GetLocation());
				}
			}

			/// <summary>
			/// Ignores its argument and asks ReindexTarget to reindex segments.
			/// </summary>
			internal void Reindex(IList<ExternalNode> nodes) {
				ReindexTarget.ReindexSegments();
			}
		}

		/// <summary>
		/// Process-element adapter over Experiments2, using the connector methods on the owner.
		/// </summary>
		private sealed class ProcessObjectListEditor {
			public FacilityModel Owner;
			public FacilityModel ReindexTarget;

			internal void Insert(int index, ProcessElement element) {
				Owner.InsertConnector(element, index);
			}

			internal void Move(int fromIndex, int toIndex) {
				Owner.MoveObject(fromIndex, toIndex);
			}

			internal void Remove(int index) {
				ProcessElement element = Owner.Experiments2[index];
				Owner.RemoveConnector(element, true);
			}

			/// <summary>
			/// Does nothing when index is at or past Experiments2.Count, or when the existing
			/// element's Parent is the owner itself. Only an existing element with another parent
			/// is handed to ReplaceProcessIfCurrent.
			/// </summary>
			internal void Replace(ProcessElement element, int index) {
				if (index < Owner.Experiments2.Count) {
					ProcessElement existing = Owner.Experiments2[index];
					if (!ReferenceEquals(existing.Parent, Owner)) {
						Owner.ReplaceProcessIfCurrent(existing, element);
					}
				}
			}

			/// <summary>
			/// Ignores its argument and calls ReindexConnectors on ReindexTarget.
			/// </summary>
			internal void Reindex(List<ProcessElement> elements) {
				ReindexTarget.ReindexConnectors();
			}
		}

		/// <summary>
		/// Reads one resource usage log expression element from Reader, using a fresh
		/// XmlPurposeReader to collect its attributes.
		/// </summary>
		private sealed class XmlPropertyReader {
			public XmlReader Reader;
			public FacilityModel Owner;

			/// <summary>
			/// Reads from the Reader field; the element parameter is not used. It returns true
			/// whenever the element named by ActiveResourceUsageLogExpression was read, even if no
			/// mapping results. An entry is written to objectsByName only when Purpose is not blank
			/// and an expression with the matching name is found. The indexer overwrites any
			/// earlier entry with the same Purpose.
			/// </summary>
			internal bool ReadLogExpression(XmlReader element) {
				XmlPurposeReader purposeReader = new XmlPurposeReader();
				if (XmlHelper.ReadElement(Reader, ActiveResourceUsageLogExpression, purposeReader.Read, null)) {
					if (!string.IsNullOrWhiteSpace(purposeReader.Purpose)) {
						ResourceUsageLogExpression expression = Owner.GetResourceUsageLogExpressions().Find(purposeReader.MatchesName);
						if (expression != null) {
							Owner.objectsByName[purposeReader.Purpose] = expression;
						}
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Collects the Purpose and Name attributes. MatchesName then serves as the search
		/// predicate.
		/// </summary>
		private sealed class XmlPurposeReader {
			public string Purpose;
			public string Name;

			internal void Read(XmlReader reader) {
				XmlHelper.ReadAttribute(reader, "Purpose", SetPurpose);
				XmlHelper.ReadAttribute(reader, "Name", SetName);
			}

			internal void SetPurpose(string value) {
				Purpose = value;
			}

			internal void SetName(string value) {
				Name = value;
			}

			/// <summary>
			/// Uses string ==, which is ordinal and case-sensitive. A null Name matches only
			/// expressions whose name is null.
			/// </summary>
			internal bool MatchesName(ResourceUsageLogExpression expression) {
				return expression.GetName() == Name;
			}
		}

		private sealed partial class ConnectorSyncContext {
			public FacilityModel Owner;

			/// <summary>
			/// Inserts the table into the model's lookup tables at index, which must lie between 0
			/// and the current count.
			/// </summary>
			internal void InsertAt(int index, UserFunctionTable table) {
				Owner.GetLookupTables().Insert(index, table);
			}
		}
	}
}
