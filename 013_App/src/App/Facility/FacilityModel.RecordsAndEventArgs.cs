/*
 * Holds the nested record, event-argument and helper types that FacilityModel hands to undo
 * handling, event subscribers, expression autocomplete and reference tracking. The undo records
 * (CleanupWrapper, ProcessWrap, InstanceRecord, RestorationBase and AdditionalRestoration) keep
 * removed or replaced objects alive until DoneWithObjects releases them. Most event-argument
 * classes only carry values; DataRecordEventArgs, ElementEventArgs and ObjectResultEventArgs also
 * let handlers write values back for the raiser to read. AutoCompleteProvider walks dotted names
 * one level at a time and hands back nested providers, ExpressionAutoComplete or CompositeObject
 * sources. PendingChange, ModeScope and UpdateScope are disposable scopes, and each constructor
 * must be paired with one Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GalteZa;
using GalteZa.Extensions;
using AgentModel;
using App.Containers;
using App.Elements;
using App.Inventory;
using App.Memory;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Tables;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Timeline;
using ValueProviders;

namespace App.Facility
{
	internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
	{
		private partial class CleanupWrapper : RemovalRecord
		{
			// What the replacement removed (restored on undo), the object put in its place, and
			// the (old node, new node) pairs whose links were moved.
			public RemovalRecord Inner;

			public AttachedObjectType Replacement;

			public List<Tuple<FacilityNode, FacilityNode>> MovedLinks;

			/// <summary>
			/// Forwards to Inner alone; Replacement and MovedLinks are not touched here.
			/// </summary>
			public void DoneWithObjects()
			{
				Inner.DoneWithObjects();
			}
		}

		/// <summary>
		/// The undo of reverting an override: the model, the override that was taken out and the
		/// inherited process that now fills its slot. Undoing puts the override back in the slot;
		/// dropping the undo releases the override, as a record with no state releases its instance.
		/// </summary>
		private sealed class ProcessWrap : ProcessUndo
		{
			private FacilityModel model;

			private ProcessElement process;

			private ProcessElement inherited;

			public ProcessWrap(FacilityModel model, ProcessElement process, ProcessElement inherited)
			{
				this.model = model;
				this.process = process;
				this.inherited = inherited;
			}

			public FacilityModel GetModel()
			{
				return model;
			}

			// The inherited process now in the slot.
			public ProcessElement GetInherited()
			{
				return inherited;
			}

			// The override that was taken out.
			public ProcessElement GetOverride()
			{
				return process;
			}

			public void DoneWithObjects()
			{
				// The null check makes a second call do nothing, because the first call clears
				// process along with the other references. The override is torn down in two steps:
				// its own instance state first, then through its definition.
				if (process != null)
				{
					process.DestroyInstance();
					process.definition.DestroyInstance(process);
					process = null;
					inherited = null;
					model = null;
				}
			}
		}

		/// <summary>
		/// Undo record for a removed element instance. When no state record is given, the record
		/// destroys the instance itself; otherwise release goes through the state record. Child
		/// records are released in both cases.
		/// </summary>
		private class InstanceRecord : ElementHandle
		{
			private Element instance;

			private int instanceId;

			private FacilityModel model;

			private ProcessUndo state;

			private List<ProcessUndo> children;

			private object parent;

			public InstanceRecord(Element instance, FacilityModel model, ProcessUndo state, List<ProcessUndo> children, object parent)
			{
				this.instance = instance;
				// RunSpaceIndex is copied here so InstanceId still answers after DoneWithObjects
				// clears instance.
				instanceId = instance.RunSpaceIndex;
				this.model = model;
				this.state = state;
				this.children = children;
				this.parent = parent;
			}

			public Element Instance()
			{
				return instance;
			}

			public int InstanceId()
			{
				return instanceId;
			}

			public FacilityModel Model()
			{
				return model;
			}

			public ProcessUndo Parent()
			{
				return state;
			}

			public List<ProcessUndo> Children()
			{
				return children;
			}

			public object State()
			{
				return parent;
			}

			public void DoneWithObjects()
			{
				// Guarded by instance, which is cleared at the end, so a repeated call releases
				// nothing a second time.
				if (instance != null)
				{
					// When a state record is present, destroying is left to state.DoneWithObjects
					// instead of happening here.
					if (state == null)
					{
						instance.DestroyInstance();
						instance.definition.DestroyInstance(instance);
					}
					else
					{
						state.DoneWithObjects();
					}
					if (children != null)
					{
						foreach (ProcessUndo child in children)
						{
							child.DoneWithObjects();
						}
					}
					instance = null;
					model = null;
					state = null;
					children = null;
				}
			}
		}

		/// <summary>
		/// Base undo record for a removed attached object. It holds the root, the per-Guid data
		/// gathered at removal (the same dictionary shape DataRecordEventArgs and CreateArgs use),
		/// child records and a depth. Restoring code can run type-specific work through
		/// DoAdditionalRestoration and flag completion with MarkRestored.
		/// </summary>
		internal class RestorationBase : RemovalRecord
		{
			private FacilityModel model;

			private AttachedObjectType root;

			private Dictionary<Guid, List<object>> records;

			private List<RemovalRecord> childRecords;

			private int depth;

			/// <summary>
			/// Starts false and is set only by MarkRestored; nothing in this class resets it.
			/// </summary>
			private bool isRestored;

			public RestorationBase(FacilityModel model, AttachedObjectType root, Dictionary<Guid, List<object>> records, List<RemovalRecord> childRecords, int depth)
			{
				this.model = model;
				this.root = root;
				this.records = records;
				this.childRecords = childRecords;
				this.depth = depth;
			}

			public FacilityModel Model()
			{
				return model;
			}

			public AttachedObjectType Root()
			{
				return root;
			}

			public List<RemovalRecord> ChildRecords()
			{
				return childRecords;
			}

			public int Depth()
			{
				return depth;
			}

			public void MarkRestored()
			{
				isRestored = true;
			}

			public bool IsRestored()
			{
				return isRestored;
			}

			public Dictionary<Guid, List<object>> Records()
			{
				return records;
			}

			/// <summary>
			/// No-op hook; AdditionalRestoration overrides it to put a network link back in place.
			/// </summary>
			public virtual void DoAdditionalRestoration()
			{
			}

			public void DoneWithObjects()
			{
				// Child records are released before the root is destroyed.
				if (childRecords != null)
				{
					foreach (RemovalRecord record in childRecords)
					{
						record.DoneWithObjects();
					}
				}
				// The root goes through DestroyInstance and then its definition's DestroyInstance,
				// the same two steps ProcessWrap and InstanceRecord use. Root is then nulled, so
				// this part runs once.
				if (root != null)
				{
					root.DestroyInstance();
					root.definition.DestroyInstance(root);
					root = null;
					model = null;
				}
			}
		}

		private class AdditionalRestoration : RestorationBase
		{
			/// <summary>
			/// Network elements to notify about the link when it is restored. May be null, in which
			/// case only the node lists are updated.
			/// </summary>
			private List<NetworkElementInstance> pendingRestores;

			public AdditionalRestoration(FacilityModel model, AttachedObjectType root, Dictionary<Guid, List<object>> records, List<RemovalRecord> childRecords, List<NetworkElementInstance> pendingRestores, int depth) : base(model, root, records, childRecords, depth)
			{
				this.pendingRestores = pendingRestores;
			}

			public override void DoAdditionalRestoration()
			{
				// The root is read as a NetworkLink, whose BeginNode and EndNode lists are updated
				// below.
				NetworkLink target = this.Root() as NetworkLink;
				if (this.pendingRestores != null)
				{
					// Each pending element gets OnLinkAdded before the link goes back into its
					// nodes' lists.
					this.pendingRestores.ForEach(delegate(NetworkElementInstance element)
					{
						element.OnLinkAdded(target);
					});
				}
				// The link is appended to its begin node's outbound list and its end node's
				// inbound list, so it can be reached from both ends again.
				target.BeginNode.OutboundLinkList.Add(target);
				target.EndNode.InboundLinkList.Add(target);
				base.DoAdditionalRestoration();
			}
		}

		public class CommitArgs : EventArgs
		{
			private Element instance;

			public CommitArgs(Element instance)
			{
				this.instance = instance;
			}

			public Element Instance()
			{
				return instance;
			}
		}

		/// <summary>
		/// Base for event arguments that carry one attached object; CreateArgs and
		/// DataRecordEventArgs extend it with per-Guid data.
		/// </summary>
		public class ChangeArgs : EventArgs
		{
			private AttachedObjectType element;

			public ChangeArgs(AttachedObjectType element)
			{
				this.element = element;
			}

			public AttachedObjectType Object()
			{
				return element;
			}
		}

		public class CreateArgs : ChangeArgs
		{
			private Dictionary<Guid, List<object>> records;

			public CreateArgs(AttachedObjectType element, Dictionary<Guid, List<object>> records) : base(element)
			{
				// An empty dictionary is dropped, so Find returns null both when no data was given
				// and when the map was empty. A null dictionary is stored as null, which also
				// makes Find return null.
				if (records == null || records.Count > 0)
				{
					this.records = records;
				}
			}

			/// <summary>
			/// Returns the values recorded under id, or null when there is no dictionary or no
			/// entry. The list returned is the stored list itself, not a copy.
			/// </summary>
			public List<object> Find(Guid id)
			{
				List<object> values = null;
				if (records != null)
				{
					records.TryGetValue(id, out values);
				}
				return values;
			}
		}

		/// <summary>
		/// Collects values keyed by Guid while the event runs, when the query kind asks for that;
		/// the raiser reads them back through Object().
		/// </summary>
		public class DataRecordEventArgs : ChangeArgs
		{
			private DataQueryKind mode;

			private Dictionary<Guid, List<object>> records = new Dictionary<Guid, List<object>>();

			public DataRecordEventArgs(AttachedObjectType element, DataQueryKind mode) : base(element)
			{
				this.mode = mode;
			}

			public void Record(Guid id, object value)
			{
				// Mode 0, the default value of DataQueryKind, turns recording off: calls are
				// ignored and the dictionary stays empty.
				if (mode == 0)
				{
					return;
				}
				// Values under one id are kept in call order. Recording 5 and then 7 under the
				// same id leaves the list [5, 7].
				List<object> values = null;
				if (!records.TryGetValue(id, out values))
				{
					values = new List<object>();
					records[id] = values;
				}
				values.Add(value);
			}

			/// <summary>
			/// Hides ChangeArgs.Object with new, so the result depends on the static type. Through
			/// a DataRecordEventArgs reference it is the record dictionary; through a ChangeArgs
			/// reference it is the attached object.
			/// </summary>
			internal new Dictionary<Guid, List<object>> Object()
			{
				return records;
			}
		}

		public class ObjectPairEventArgs : EventArgs
		{
			private readonly AttachedObjectType first;

			private readonly AttachedObjectType second;

			private readonly bool flag;

			public AttachedObjectType First()
			{
				return first;
			}

			public AttachedObjectType Second()
			{
				return second;
			}

			public bool Flag()
			{
				return flag;
			}

			/// <summary>
			/// IsValid returns Flag unchanged.
			/// </summary>
			public bool IsValid() => Flag();

			/// <summary>The object copied from.</summary>
			public AttachedObjectType Source() => First();

			/// <summary>The copy.</summary>
			public AttachedObjectType Target() => Second();

			public ObjectPairEventArgs(AttachedObjectType first, AttachedObjectType second, bool flag)
			{
				this.first = first;
				this.second = second;
				this.flag = flag;
			}
		}

		public class ObjectSettingEventArgs : EventArgs
		{
			private AttachedObjectType element;

			private Location2 location;

			private DoubleVector3 offset;

			public ObjectSettingEventArgs(AttachedObjectType elementObject, Location2 location, DoubleVector3 offset)
			{
				element = elementObject;
				this.location = location;
				this.offset = offset;
			}

			public AttachedObjectType Element()
			{
				return element;
			}

			public AttachedObjectType Object() => Element();

			public Location2 Location()
			{
				return location;
			}

			public DoubleVector3 Offset()
			{
				return offset;
			}
		}

		public class ObjectValueEventArgs : EventArgs
		{
			private readonly AttachedObjectType element;

			private readonly double value;

			public AttachedObjectType Element()
			{
				return element;
			}

			public AttachedObjectType Object() => Element();

			public double Value()
			{
				return value;
			}

			public ObjectValueEventArgs(AttachedObjectType element, double value)
			{
				this.element = element;
				this.value = value;
			}
		}

		public class ObjectTextEventArgs : EventArgs
		{
			private AttachedObjectType element;

			private string oldName;

			private string newName;

			public ObjectTextEventArgs(AttachedObjectType element, string oldName, string newName)
			{
				this.element = element;
				this.oldName = oldName;
				this.newName = newName;
			}

			public AttachedObjectType Element()
			{
				return element;
			}

			public AttachedObjectType Object() => Element();

			public string OldText() => OldName();

			public string NewText() => NewName();

			public string OldName()
			{
				return oldName;
			}

			public string NewName()
			{
				return newName;
			}
		}

		public class ObjectOnlyEventArgs : EventArgs
		{
			private AttachedObjectType element;

			public ObjectOnlyEventArgs(AttachedObjectType element)
			{
				this.element = element;
			}

			public AttachedObjectType Element()
			{
				return element;
			}

			public AttachedObjectType Object() => Element();
		}

		public class ExpressionEventArgs : EventArgs
		{
			private ExternalNode node;

			public ExpressionEventArgs(ExternalNode node)
			{
				this.node = node;
			}

			public ExternalNode Node()
			{
				return node;
			}
		}

		public class ElementPairEventArgs : EventArgs
		{
			private NetworkElementInstance networkElement;

			private NetworkLink link;

			public ElementPairEventArgs(NetworkElementInstance element, NetworkLink link)
			{
				networkElement = element;
				this.link = link;
			}

			public NetworkElementInstance NetworkElement()
			{
				return networkElement;
			}

			public NetworkLink Link()
			{
				return link;
			}
		}

		public class ObjectFlagEventArgs : EventArgs
		{
			private readonly AttachedObjectType element;

			private readonly ObjectSize mode;

			private readonly bool flag;

			public ObjectFlagEventArgs(AttachedObjectType element, ObjectSize mode, bool flag)
			{
				this.element = element;
				this.mode = mode;
				this.flag = flag;
			}

			public AttachedObjectType Element()
			{
				return element;
			}

			public AttachedObjectType Object() => Element();

			public ObjectSize Mode()
			{
				return mode;
			}

			public bool Flag()
			{
				return flag;
			}
		}

		public class ObjectIndexEventArgs : EventArgs
		{
			/// <summary>
			/// Element and Index are public readonly fields rather than accessor methods, and
			/// Object is a property alias for Element.
			/// </summary>
			public readonly AttachedObjectType Element;

			public readonly int Index;

			public ObjectIndexEventArgs(AttachedObjectType element, int index)
			{
				Element = element;
				Index = index;
			}

			public AttachedObjectType Object => Element;
		}

		public class ModelChangedArgs : EventArgs
		{
			private Agent2 agent;

			public ModelChangedArgs(Agent2 agent)
			{
				this.agent = agent;
			}

			public Agent2 Agent()
			{
				return agent;
			}

			public Agent2 Object() => Agent();

		}

		public class PairChangedArgs : EventArgs
		{
			private ProcessElement first;

			private ProcessElement second;

			public PairChangedArgs(ProcessElement first, ProcessElement second)
			{
				this.first = first;
				this.second = second;
			}

			public ProcessElement First()
			{
				return first;
			}

			public ProcessElement Second()
			{
				return second;
			}

			// The replaced process is the first of the pair, its replacement the second.
			public ProcessElement OldProcess() => First();

			public ProcessElement NewProcess() => Second();

		}

		public class FunctionEventArgs : EventArgs
		{
			private StepBase step;

			public FunctionEventArgs(StepBase step)
			{
				this.step = step;
			}

			public StepBase Step()
			{
				return step;
			}

			public StepBase Object() => Step();
		}

		public class ElementEventArgs : EventArgs
		{
			public readonly FacilityNode Node;

			private DoubleVector3 offset;

			public DoubleVector3 Offset()
			{
				return offset;
			}

			public void SetOffset(DoubleVector3 value)
			{
				offset = value;
			}

			public ElementEventArgs(FacilityNode node)
			{
				Node = node;
				// Offset starts at a fixed DoubleVector3 value from that type. A handler may
				// replace it with SetOffset for the raiser to read back.
				SetOffset(DoubleVector3.bGm);
			}
		}

		public class ObjectResultEventArgs : EventArgs
		{
			public readonly AttachedObjectType Element;

			public AttachedObjectType Target => Element;

			private ObjectSize result;

			public ObjectSize Result()
			{
				return result;
			}

			public void SetResult(ObjectSize value)
			{
				result = value;
			}

			public ObjectResultEventArgs(AttachedObjectType element)
			{
				Element = element;
				// Result starts as ObjectSize.None until a handler calls SetResult.
				SetResult(ObjectSize.None);
			}
		}

		public class PropertyEventArgs : EventArgs
		{
			private readonly ListDefinition definition;

			public PropertyEventArgs(ListDefinition definition)
			{
				this.definition = definition;
			}

			public ListDefinition Definition()
			{
				return definition;
			}
		}

		/// <summary>
		/// Immutable list entry pairing an index and a display name with an object class; Index and
		/// Name satisfy INamedIndex.
		/// </summary>
		private class InterfaceProcessChoiceItem : INamedIndex
		{
			private string name;

			private Dorvetec.ObjectClass entityClass;

			private int index;

			public int Index => index;

			public Dorvetec.ObjectClass EntityClass()
			{
				return entityClass;
			}

			public string Name => name;

			public InterfaceProcessChoiceItem(int index, string name, Dorvetec.ObjectClass entityClass)
			{
				this.index = index;
				this.name = name;
				this.entityClass = entityClass;
			}
		}

		/// <summary>
		/// Autocomplete source for one dotted level of function and namespace names. Deeper levels
		/// are reached through GetAutoCompleteObject, which builds a new provider with a longer
		/// prefix.
		/// </summary>
		private class AutoCompleteProvider : IAutoCompleteSource
		{
			private string prefix;

			private FacilityModel model;

			public AutoCompleteProvider(FacilityModel context, string prefix)
			{
				model = context;
				// The trailing dot is stored so member names can be joined directly. A prefix of
				// "Math" becomes "Math.", and a member "Max" is looked up as "Math.Max".
				this.prefix = prefix + ".";
			}

			public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel context)
			{
				// With the Member10 option set, this source adds no choices at all.
				if (flags.HasFlag(AutoCompleteOptions.Member10))
				{
					return;
				}
				IEnumerable<string> functionNames = model.GetVisibleFunctionNames(prefix);
				foreach (string current in functionNames)
				{
					string description = null;
					// The lookup uses the full dotted name. A name with no matching function still
					// yields a choice, just without a description.
					ExpressionFunctionItem function = model.GetChildQueries().A(prefix + current);
					if (function != null)
					{
						description = function.Description;
					}
					// True only for the result types Any and ElementReference, the same two for
					// which GetAutoCompleteObject returns an ExpressionAutoComplete, so this value
					// matches whether a deeper source exists.
					bool hasAutoCompleteChildren = function?.GetResultType() == Dorvetec.ExpressionResultType.Any || function?.GetResultType() == Dorvetec.ExpressionResultType.ElementReference;
					AutoCompleteChoice choice = new AutoCompleteChoice(current, Dorvetec.AutoCompleteChoiceType.Function, 2, description, null);
					choice.A(true);
					choice.a(hasAutoCompleteChildren);
					choices.Add(choice);
				}
				foreach (string namespaceName in model.GetNamespaceNames(prefix))
				{
					// A name that is both a function and a namespace gets no second choice; the
					// function choice added above is updated instead.
					if (functionNames.Contains(namespaceName))
					{
						AutoCompleteChoice existing = choices.Find((AutoCompleteChoice choice) => NameComparer.a(choice.A(), namespaceName));
						// If no choice added above matches under NameComparer, existing is null
						// and the namespace is not added at all.
						if (existing != null)
						{
							existing.a(true);
						}
					}
					else
					{
						AutoCompleteChoice choice = new AutoCompleteChoice(namespaceName, Dorvetec.AutoCompleteChoiceType.Namespace, -1, "", null);
						choice.a(true);
						choices.Add(choice);
					}
				}
			}

			public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel context)
			{
				IAutoCompleteSource namespaceSource = null;
				IAutoCompleteSource functionSource = null;
				// Every namespace name is compared with no early exit, so if several match, the
				// last one sets namespaceSource. Here the whole identifier is compared, including
				// any argument list.
				foreach (string item in model.GetNamespaceNames(prefix))
				{
					if (NameComparer.a(identifier, item))
					{
						namespaceSource = new AutoCompleteProvider(model, prefix + item);
					}
				}
				string text = identifier;
				// Arguments are cut off at the first '(' before the function lookup, so "Find(1,
				// 2)" becomes "Find".
				int num = text.IndexOf('(');
				if (num != -1)
				{
					text = text.Substring(0, num);
				}
				ExpressionFunctionItem function = model.GetChildQueries().A(prefix + text);
				if (function != null && (function.GetResultType() == Dorvetec.ExpressionResultType.ElementReference || function.GetResultType() == Dorvetec.ExpressionResultType.Any))
				{
					functionSource = new ExpressionAutoComplete(function);
				}
				// A name that is both a namespace and an element-valued function gets a
				// CompositeObject that merges both. Otherwise the call returns whichever source
				// exists, or null.
				if (namespaceSource != null && functionSource != null)
				{
					return new CompositeObject(new IAutoCompleteSource[2] { namespaceSource, functionSource });
				}
				if (namespaceSource != null)
				{
					return namespaceSource;
				}
				if (functionSource != null)
				{
					return functionSource;
				}
				return null;
			}
		}

		/// <summary>
		/// Autocomplete for the members of an element-valued function's result. Both calls pass
		/// null as the first argument to AutoCompleteHelper, with the last flag set to true.
		/// </summary>
		private class ExpressionAutoComplete : IAutoCompleteSource
		{
			private readonly ExpressionFunctionItem function;

			public ExpressionAutoComplete(ExpressionFunctionItem function)
			{
				this.function = function;
			}

			public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel context)
			{
				AutoCompleteHelper.AddAutoCompleteChoices(null, choices, flags, context, true);
			}

			public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel context)
			{
				return AutoCompleteHelper.FindAutoCompleteObject(null, identifier, flags, context, true);
			}
		}

		/// <summary>
		/// A name that is both a namespace and a function: the choices of every source, in order,
		/// and for a member name the sources that know it (one alone, or again a composite).
		/// </summary>
		private class CompositeObject : IAutoCompleteSource
		{
			private readonly IAutoCompleteSource[] sources;

			public CompositeObject(IAutoCompleteSource[] sources)
			{
				this.sources = sources;
			}

			public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel context)
			{
				foreach (IAutoCompleteSource source in sources)
				{
					source.GetAutoCompleteChoices(choices, flags, context);
				}
			}

			public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel context)
			{
				// found keeps the order of sources, so a nested composite offers its choices in
				// the same order as this one.
				List<IAutoCompleteSource> found = new List<IAutoCompleteSource>();
				foreach (IAutoCompleteSource source in sources)
				{
					IAutoCompleteSource member = source.GetAutoCompleteObject(identifier, flags, context);
					if (member != null)
					{
						found.Add(member);
					}
				}
				if (found.Count == 0)
				{
					return null;
				}
				return found.Count == 1 ? found[0] : new CompositeObject(found.ToArray());
			}
		}

		private class ObjectComparer : IEqualityComparer<FacilityModel>
		{
			/// <summary>
			/// Treats two models as equal when both the model id and the update count match, so the
			/// same model at another update count is a different entry.
			/// </summary>
			public bool Equals(FacilityModel first, FacilityModel second)
			{
				return first.GetModelId() == second.GetModelId() && first.GetUpdateCount() == second.GetUpdateCount();
			}

			public int GetHashCode(FacilityModel item)
			{
				// Standard 17/23 hash combine over the same two values Equals compares. For an id
				// hashing to 5 and an update count hashing to 2: (391 + 5) * 23 + 2 = 9110.
				return (17 * 23 + item.GetModelId().GetHashCode()) * 23 + item.GetUpdateCount().GetHashCode();
			}
		}

		/// <summary>
		/// Collects the other models referenced from this model. ObjectComparer makes the set store
		/// each id and update-count pair only once.
		/// </summary>
		private class ReferenceTracker : IReferenceCollector
		{
			private FacilityModel model;

			private IEqualityComparer<FacilityModel> comparer;

			private HashSet<FacilityModel> references;

			public ReferenceTracker(FacilityModel project)
			{
				model = project;
				comparer = new ObjectComparer();
				references = new HashSet<FacilityModel>(comparer);
			}

			public IEnumerable<FacilityModel> ReferencedModels()
			{
				List<FacilityModel> list = new List<FacilityModel>(references);
				if (list.Count > 0)
				{
					// Walks backwards so RemoveAt does not shift entries not yet visited. An entry
					// is dropped when another entry has the same id and a higher update count,
					// leaving only the newest per id: (A,1), (A,3), (B,2) becomes (A,3), (B,2).
					for (int num = list.Count - 1; num >= 0; num--)
					{
						FacilityModel reference = list[num];
						if (list.FindIndex((FacilityModel other) => other.GetModelId() == reference.GetModelId() && other.GetUpdateCount() > reference.GetUpdateCount()) != -1)
						{
							list.RemoveAt(num);
						}
					}
					// The result is ordered by id, then by update count.
					list.Sort(delegate(FacilityModel first, FacilityModel second)
					{
						int result = first.GetModelId().CompareTo(second.GetModelId());
						if (result == 0)
						{
							result = first.GetUpdateCount().CompareTo(second.GetUpdateCount());
						}
						return result;
					});
					return list;
				}
				// An empty set yields null rather than an empty sequence, so callers must check
				// for null.
				return null;
			}

			public void ObjectReferenced(FacilityModel referencedObject)
			{
				// Null, the root class and this model itself (same id and update count) are not
				// recorded. The same id at another update count is recorded.
				if (referencedObject != null && !referencedObject.IsRootClass() && !comparer.Equals(model, referencedObject))
				{
					references.Add(referencedObject);
				}
			}
		}

		/// <summary>
		/// Grid object shown for built-in functions. It has a fixed class name and no description,
		/// instance name or property items.
		/// </summary>
		private class BuiltInFunctionGridObject : IGridObject
		{
			public string GetGridObjectClassName()
			{
				return "Built-in Function";
			}

			public string GetGridObjectDescription()
			{
				return null;
			}

			public string GetGridObjectInstanceName()
			{
				return null;
			}

			public GridItemList GetGridPropertyItemList(GridItemList filteredItemList, PropertyGridContext treeList)
			{
				return null;
			}
		}

		/// <summary>
		/// Scope registered as the model's elementListener from construction until Dispose. It
		/// reads element and value entries from the previous scope's state and writes new ones into
		/// its own state. ScopeState hands that state out for the next PendingChange to take as
		/// modelState.
		/// </summary>
		public class PendingChange : IDisposable
		{
			private class ScopeState2
			{
				/// <summary>
				/// Per-scope maps from property to element and from property to value, plus an
				/// active flag. Each PendingChange builds a new one.
				/// </summary>
				private readonly Dictionary<ObjectNameProperty, AttachedObjectType> elements = new Dictionary<ObjectNameProperty, AttachedObjectType>();

				private readonly Dictionary<ObjectNameProperty, object> values = new Dictionary<ObjectNameProperty, object>();

				private bool isActive;

				public bool IsActive()
				{
					return isActive;
				}

				public void SetActive(bool value)
				{
					isActive = value;
				}

				public Dictionary<ObjectNameProperty, AttachedObjectType> Elements()
				{
					return elements;
				}

				public Dictionary<ObjectNameProperty, object> Values()
				{
					return values;
				}
			}

			private readonly FacilityModel model;

			private readonly Element element;

			private readonly ScopeState2 previousState;

			private readonly ScopeState2 currentState = new ScopeState2();

			private readonly UpdateLock updateLock = new UpdateLock(null);

			private readonly List<AttachedObjectType> trackedElements = new List<AttachedObjectType>();

			public PendingChange(FacilityModel project, Element element, object modelState)
			{
				model = project;
				this.element = element;
				// modelState arrives as object; anything that is not a ScopeState2, null included,
				// leaves previousState null.
				previousState = modelState as ScopeState2;
				// The active flag alternates between scopes and is set only when a previous state
				// exists and was inactive. No previous state gives false, an inactive one gives
				// true and an active one gives false.
				currentState.SetActive(previousState?.IsActive() == false);
				// The model has a single listener field, so a nested PendingChange replaces this
				// one, and disposing either of them clears the field.
				model.elementListener = this;
			}

			public IDisposable Dispose6()
			{
				return (IDisposable)updateLock.b();
			}

			public void Track(AttachedObjectType elementObject)
			{
				trackedElements.Add(elementObject);
			}

			public object ScopeState()
			{
				return currentState;
			}

			public bool? Release(Element candidate)
			{
				// Release and Hold answer only for the element this scope was built with. Any
				// other element, compared by reference, gets null.
				if ((object)element != candidate)
				{
					return null;
				}
				// True only when a previous state exists and is inactive, the same test that set
				// this scope's own flag.
				return previousState?.IsActive() == false;
			}

			public bool? Hold(Element candidate)
			{
				if ((object)element != candidate)
				{
					return null;
				}
				// True only when a previous state exists and is active. With no previous state the
				// answer is false, not null.
				return previousState?.IsActive() ?? false;
			}

			public void SetElement(ObjectNameProperty property, AttachedObjectType value)
			{
				// Writes go to this scope's state and are not visible to GetElement here, which
				// reads only the previous scope's entries.
				currentState.Elements()[property] = value;
			}

			public AttachedObjectType GetElement(ObjectNameProperty property)
			{
				AttachedObjectType value = null;
				// A missing previous state and a missing key both give null.
				if (previousState?.Elements().TryGetValue(property, out value) ?? false)
				{
					return value;
				}
				return null;
			}

			public void SetValue(ObjectNameProperty property, object value)
			{
				currentState.Values()[property] = value;
			}

			public object GetValue(ObjectNameProperty property)
			{
				if (previousState != null && previousState.Values().TryGetValue(property, out var value))
				{
					return value;
				}
				return null;
			}

			public void Dispose()
			{
				// Clears the model's listener field whatever it currently holds, so nested scopes
				// must be disposed in reverse order of creation.
				model.elementListener = null;
			}
		}

		public class ChangeEventArgs : EventArgs
		{
			private PropertyInstance property;

			public ChangeEventArgs(PropertyInstance property)
			{
				this.property = property;
			}

			public PropertyInstance Property()
			{
				return property;
			}
		}

		/// <summary>
		/// Calls BeginSuspend on construction and EndSuspend on Dispose. Use it in a using block so
		/// the two stay paired, and dispose it only once because Dispose has no guard.
		/// </summary>
		private class ModeScope : IDisposable
		{
			private FacilityModel model;

			public ModeScope(FacilityModel ec)
			{
				model = ec;
				model.BeginSuspend();
			}

			public void Dispose()
			{
				model.EndSuspend();
			}
		}

		private class UpdateScope : IDisposable
		{
			private FacilityModel model;

			/// <summary>
			/// The model and its ancestors hold their updates from construction until Dispose.
			/// </summary>
			public UpdateScope(FacilityModel ec)
			{
				model = ec;
				// Each UpdateScope adds one IncrementSuspend that only its own Dispose takes back;
				// disposing twice decrements twice.
				model.IncrementSuspend();
			}

			public void Dispose()
			{
				model.DecrementSuspend();
			}
		}

		public class ElementRenamedArgs : EventArgs
		{
			private IGridObject item;

			private string name;

			public ElementRenamedArgs(IGridObject item, string name)
			{
				this.item = item;
				this.name = name;
			}

			public IGridObject Item()
			{
				return item;
			}

			public string Name()
			{
				return name;
			}
		}

		public class ElementAddedArgs : EventArgs
		{
			private TableRow row;

			public ElementAddedArgs(TableRow row)
			{
				this.row = row;
			}

			public TableRow Row()
			{
				return row;
			}
		}

		public class ConnectorEventArgs : EventArgs
		{
			private RowCollection rows;

			public ConnectorEventArgs(RowCollection rows)
			{
				this.rows = rows;
			}

			public RowCollection Rows()
			{
				return rows;
			}
		}

		public class ElementRemovedArgs : EventArgs
		{
			private IGridObject item;

			public ElementRemovedArgs(IGridObject item)
			{
				this.item = item;
			}

			public IGridObject Item()
			{
				return item;
			}
		}

		/// <summary>
		/// Value-equality type with record-style members. Equality, hashing, Clone and Deconstruct
		/// all work on the error and warning messages, and equality and hashing also use ValueType.
		/// </summary>
		public class ExportOutcome : IEquatable<ExportOutcome>
		{
			private string errorMessage;

			private string warningMessage;

			public ExportOutcome(string errorMessage, string warningMessage)
			{
				this.errorMessage = errorMessage;
				this.warningMessage = warningMessage;
			}

			/// <summary>
			/// Part of equality and hashing, so a derived type that overrides it never equals a
			/// base instance that has the same messages.
			/// </summary>
			protected virtual Type ValueType
			{
				get
				{
					return typeof(ExportOutcome);
				}
			}

			public string ErrorMessage()
			{
				return errorMessage;
			}

			/// <summary>
			/// The messages can change after construction. Hashing uses them, so change them only
			/// while the object is not a key in a hash-based collection.
			/// </summary>
			public void SetErrorMessage(string value)
			{
				errorMessage = value;
			}

			public string WarningMessage()
			{
				return warningMessage;
			}

			public void SetWarningMessage(string value)
			{
				warningMessage = value;
			}

			public override string ToString()
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("NotifyPublishingResult");
				stringBuilder.Append(" { ");
				// PrintMembers returns true here, giving output such as NotifyPublishingResult {
				// ErrorMessage = x, WarningMessage = y }.
				if (PrintMembers(stringBuilder))
				{
					stringBuilder.Append(' ');
				}
				stringBuilder.Append('}');
				return stringBuilder.ToString();
			}

			protected virtual bool PrintMembers(StringBuilder stringBuilder)
			{
				// Throws InsufficientExecutionStackException when the stack is nearly exhausted,
				// instead of overflowing during deeply nested printing.
				RuntimeHelpers.EnsureSufficientExecutionStack();
				stringBuilder.Append("ErrorMessage = ");
				stringBuilder.Append((object)ErrorMessage());
				stringBuilder.Append(", WarningMessage = ");
				stringBuilder.Append((object)WarningMessage());
				return true;
			}

			public static bool operator !=(ExportOutcome _1, ExportOutcome _2)
			{
				return !(_1 == _2);
			}

			public static bool operator ==(ExportOutcome _1, ExportOutcome _2)
			{
				// Operands that are the same reference, including two nulls, are equal. Otherwise
				// a null left side is unequal, and every other case goes to Equals.
				return (object)_1 == _2 || (_1 != (object)null && _1.Equals(_2));
			}

			public override int GetHashCode()
			{
				// Combines the ValueType hash and both message hashes with the multiplier
				// -1521134295. EqualityComparer<string>.Default gives null messages a hash of
				// zero.
				return (EqualityComparer<Type>.Default.GetHashCode(ValueType) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(errorMessage)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(warningMessage);
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as ExportOutcome);
			}

			public virtual bool Equals(ExportOutcome other)
			{
				// ValueType must match exactly. A null message equals only a null message, through
				// EqualityComparer<string>.Default.
				return (object)this == other || (other != (object)null && ValueType == other.ValueType && EqualityComparer<string>.Default.Equals(errorMessage, other.errorMessage) && EqualityComparer<string>.Default.Equals(warningMessage, other.warningMessage));
			}

			public virtual ExportOutcome Clone()
			{
				// Copies both message references through the protected copy constructor; strings
				// are immutable, so the copy shares nothing that can change.
				return new ExportOutcome(this);
			}

			protected ExportOutcome(ExportOutcome original)
			{
				errorMessage = original.errorMessage;
				warningMessage = original.warningMessage;
			}

			/// <summary>
			/// Lets callers write var (error, warning) = outcome; to read both messages at once.
			/// </summary>
			public void Deconstruct(out string errorMessage, out string warningMessage)
			{
				errorMessage = ErrorMessage();
				warningMessage = WarningMessage();
			}
		}

		private partial class ObjectEnumerator : IEnumerator<IIntelligentObject>, IEnumerator, IDisposable
		{
		}
	}
}
