/*
 * Keeps, for one owning FacilityModel, two lists of named references to other definitions
 * (internal and associated), and resolves names to definitions through them. Name lookup tries the
 * built-in factories first, then the owner itself, then the model's experiment runners, then the
 * two lists, and finally the parent facility's registry. Matches from a runner or the parent are
 * imported as internal references through GetOrAddDefinition. The three name dictionaries are lazy
 * caches: each change to a list or each runner event clears a validity flag, and the next lookup
 * rebuilds that dictionary. Replacements requested while the change lock is held are queued and
 * replayed by the lock's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.ResourceLocations;
using App.Transporters;
using Csv;
using Parsing;
using App.Links;

namespace ValueProviders
{
	internal class ReferenceStore : IDefinitionLookup
	{
		private const string InternalReferencesElement = "InternalReferences";

		private const string InternalReferenceElement = "InternalReference";

		public FacilityModel Definition => owner;

		private readonly FacilityModel owner;
		private AddInDataSource dataSource;

		/// <summary>
		/// Pairs a definition with the name used for it inside this store. That name can differ
		/// from the definition's own Name, and only such differing entries are saved by WriteXml.
		/// </summary>
		public class ReferenceEntry
		{
			private string name;

			private FacilityModel definition;

			/// <summary>
			/// Stays null until AddReference is called with a non-null referrer, so readers must
			/// check for null.
			/// </summary>
			private HashSet<string> associatedNames;
			public ReferenceEntry(FacilityModel definition, string name)
			{
				this.definition = definition;
				this.name = name;
			}
			public string Name => name;
			public void SetName(string value)
			{
				name = value;
			}
			public FacilityModel Definition => definition;
			public void SetDefinition(FacilityModel value)
			{
				definition = value;
			}
			public HashSet<string> AssociatedNames => associatedNames;
			public void SetAssociatedNames(HashSet<string> value)
			{
				associatedNames = value;
			}
		}

		/// <summary>
		/// Validity flags for the three lazy dictionaries. Any code that changes a backing list or
		/// an entry name must clear the matching flag, or name lookups return stale entries.
		/// </summary>
		private bool internalIndexValid;

		private bool associatedIndexValid;

		private bool runnerIndexValid;

		/// <summary>
		/// Set only while a removal action from CreateRemovalAction runs. During that time
		/// GetDefinitionByName returns just the local match and skips the runner and parent
		/// fallbacks.
		/// </summary>
		private bool suppressInheritedLookup;

		/// <summary>
		/// Maps a class name to the factory for that built-in definition. GetDefinitionByName
		/// checks this table before anything else, so these names always resolve to the built-ins.
		/// </summary>
		private static readonly Dictionary<string, Func<ModelContext, FacilityModel>> DefinitionFactories;

		private readonly List<ReferenceEntry> internalReferences = new List<ReferenceEntry>();

		private readonly Dictionary<string, ReferenceEntry> internalByName = new Dictionary<string, ReferenceEntry>(NameComparer.Get());

		private readonly List<ReferenceEntry> associatedReferences = new List<ReferenceEntry>();

		private readonly Dictionary<string, ReferenceEntry> associatedByName = new Dictionary<string, ReferenceEntry>(NameComparer.Get());

		/// <summary>
		/// Keyed by the name of each runner's facility, not by the runner's own Name.
		/// </summary>
		private readonly Dictionary<string, ExperimentRunner> runnersByName = new Dictionary<string, ExperimentRunner>(NameComparer.Get());

		static ReferenceStore()
		{
			DefinitionFactories = new Dictionary<string, Func<ModelContext, FacilityModel>>
			{
				{
					"Object",
					(ModelContext context) => FacilityModel.Get(context)
				},
				{
					AgentDefinition.ClassName,
					(ModelContext context) => AgentDefinition.GetFromContext(context)
				},
				{
					EntityDefinition.DefinitionName,
					(ModelContext context) => EntityDefinition.GetFromContext(context)
				},
				{
					FixedDefinition.FixedClassName,
					(ModelContext context) => FixedDefinition.GetFromContext(context)
				},
				{
					LinkElement.ClassName,
					(ModelContext context) => LinkElement.GetFromContext(context)
				},
				{
					NodeObject.NodeTypeName,
					(ModelContext context) => NodeObject.GetFromContext(context)
				},
				{
					TransporterDefinition.ObjectClassName,
					(ModelContext context) => TransporterDefinition.GetFromContext(context)
				}
			};
		}

		private readonly UpdateLock changeLock;

		/// <summary>
		/// Holds (original, replacement) pairs queued while ChangeLock is held; the set drops an
		/// identical pair queued twice.
		/// </summary>
		private readonly HashSet<Tuple<FacilityModel, FacilityModel>> pendingReplacements = new HashSet<Tuple<FacilityModel, FacilityModel>>();

		public ReferenceStore(FacilityModel owner)
		{
			this.owner = owner;
			// Runtime or Model may be null here. In that case no handlers are attached, and
			// RefreshDataSource attaches them once a model appears.
			dataSource = this.owner.Runtime?.Model;
			if (dataSource != null)
			{
				dataSource.AddItemsChanged(OnItemsChanged);
				dataSource.AddRunnerAdded(OnRunnerAdded);
				dataSource.AddRunnerRemoved(OnRunnerRemoved);
				dataSource.AddRunnerRenamed(OnRunnerRenamed);
			}
			// The callback given to the lock replays the replacements that ReplaceDefinition
			// queued while the lock was held.
			changeLock = new UpdateLock(ApplyPendingReplacements);
		}

		private void RefreshDataSource()
		{
			// The model is compared by reference. When it has changed, the handlers move from the
			// old model to the new one and the runner index is marked stale, so it is rebuilt
			// against the new runners.
			AddInDataSource current = owner.Runtime?.Model;
			if (!ReferenceEquals(current, dataSource))
			{
				if (dataSource != null)
				{
					dataSource.RemoveItemsChanged(OnItemsChanged);
					dataSource.RemoveRunnerAdded(OnRunnerAdded);
					dataSource.RemoveRunnerRemoved(OnRunnerRemoved);
					dataSource.RemoveRunnerRenamed(OnRunnerRenamed);
				}
				dataSource = current;
				if (dataSource != null)
				{
					dataSource.AddItemsChanged(OnItemsChanged);
					dataSource.AddRunnerAdded(OnRunnerAdded);
					dataSource.AddRunnerRemoved(OnRunnerRemoved);
					dataSource.AddRunnerRenamed(OnRunnerRenamed);
				}
				runnerIndexValid = false;
			}
		}

		private ModelContext Context => owner.Context;

		/// <summary>
		/// Rebuilds the index on demand and returns null when no internal entry has the name under
		/// NameComparer.
		/// </summary>
		private ReferenceEntry FindInternalByName(string name)
		{
			if (!internalIndexValid)
			{
				RebuildInternalIndex();
			}

			if (internalByName.TryGetValue(name, out ReferenceEntry entry))
			{
				return entry;
			}
			return null;
		}

		private void RebuildInternalIndex()
		{
			internalByName.Clear();
			foreach (ReferenceEntry item in internalReferences)
			{
				// Uses the indexer rather than Add, so entries with equal names do not throw; the
				// later entry in the list wins.
				internalByName[item.Name] = item;
			}
			internalIndexValid = true;
		}

		private ReferenceEntry FindAssociatedByName(string name)
		{
			if (!associatedIndexValid)
			{
				RebuildAssociatedIndex();
			}

			if (associatedByName.TryGetValue(name, out ReferenceEntry entry))
			{
				return entry;
			}
			return null;
		}

		private void RebuildAssociatedIndex()
		{
			associatedByName.Clear();
			foreach (ReferenceEntry item in associatedReferences)
			{
				associatedByName[item.Name] = item;
			}
			associatedIndexValid = true;
		}

		public IEnumerable<ReferenceEntry> InternalReferences => internalReferences;

		public IEnumerable<ReferenceEntry> AssociatedReferences => associatedReferences;

		/// <summary>
		/// Lists internal entries first, then associated ones.
		/// </summary>
		public IEnumerable<ReferenceEntry> AllReferences => internalReferences.Concat(associatedReferences);

		/// <summary>
		/// Appends a new entry for each built-in definition, named by its own Name. These entries
		/// are created afresh on every enumeration.
		/// </summary>
		public IEnumerable<ReferenceEntry> AllReferencesIncludingDefinitions => AllReferences.Concat(EnumerateDefinitions.Select((FacilityModel definition) => new ReferenceEntry(definition, definition.Name)));

		/// <summary>
		/// Compares by reference, and only against sibling facilities, not against the internal or
		/// associated lists.
		/// </summary>
		public bool IsReferenced(FacilityModel definition)
		{
			return SiblingReferences.Any((ReferenceEntry entry) => entry.Definition == definition);
		}

		/// <summary>
		/// Yields the facilities of all runners in the owner's model, with the owner added at the
		/// end if it is not among them, and nothing when Runners is null. For example, runners for
		/// X and Y with owner Z give X, Y, Z. The query is lazy, so each enumeration reads the
		/// runner list again.
		/// </summary>
		public IEnumerable<ReferenceEntry> SiblingReferences
		{
			get
			{
				List<ExperimentRunner> runners = Runners;
				if (runners != null)
				{
					IEnumerable<FacilityModel> facilities = runners.Select((ExperimentRunner runner) => runner.GetFacility());
					if (!facilities.Contains(owner))
					{
						return facilities.Concat(Enumerable.Repeat(owner, 1)).Select((FacilityModel facility) => new ReferenceEntry(facility, facility.Name));
					}
					return facilities.Select((FacilityModel facility) => new ReferenceEntry(facility, facility.Name));
				}
				return Enumerable.Empty<ReferenceEntry>();
			}
		}

		private List<ExperimentRunner> Runners
		{
			get
			{
				// Runners are exposed only while the runtime is attached, its facility is this
				// owner and a model exists; otherwise every runner-based lookup finds nothing.
				if (owner.Runtime != null && !owner.Runtime.IsDetached() && owner.Runtime.GetFacility() == owner && owner.Runtime.Model != null)
				{
					return owner.Runtime.Model.Runners;
				}
				return null;
			}
		}

		private ExperimentRunner FindRunnerByName(string name)
		{
			RefreshDataSource();
			if (!runnerIndexValid)
			{
				RebuildRunnerIndex();
			}

			if (runnersByName.TryGetValue(name, out ExperimentRunner runner))
			{
				return runner;
			}
			return null;
		}

		private void RebuildRunnerIndex()
		{
			runnersByName.Clear();
			if (Runners != null)
			{
				foreach (ExperimentRunner item in Runners)
				{
					// Runners whose facilities share a name leave only the last one in the index.
					runnersByName[item.GetFacility().Name] = item;
				}
			}
			runnerIndexValid = true;
		}

		private void OnRunnerRemoved(ExperimentRunner runner)
		{
			runnerIndexValid = false;
		}

		/// <summary>
		/// The owner is told the old name before the index is invalidated, because the index keys
		/// are facility names.
		/// </summary>
		private void OnRunnerRenamed(ExperimentRunner runner, string oldName)
		{
			owner?.RefreshChildModels(runner.GetFacility(), oldName);
			runnerIndexValid = false;
		}

		private void OnRunnerAdded(ExperimentRunner runner)
		{
			runnerIndexValid = false;
		}

		/// <summary>
		/// Any item change in the model marks the runner index stale, since a facility's name,
		/// which is the index key, may have changed.
		/// </summary>
		private void OnItemsChanged(object sender, ItemEventArgs e)
		{
			runnerIndexValid = false;
		}

		/// <summary>
		/// Returns null for null. If an internal entry shares the guid, that entry's definition is
		/// returned. Otherwise, if a built-in shares the guid, a base-class definition made from it
		/// is added and returned instead of the argument. In the remaining case the argument itself
		/// is added. None of these paths notifies the owner.
		/// </summary>
		public FacilityModel GetOrAddDefinition(FacilityModel definition)
		{
			if (definition == null)
			{
				return null;
			}
			FacilityModel result = null;
			ReferenceEntry match = null;
			foreach (ReferenceEntry entry in internalReferences)
			{
				if (entry.Definition.HasSameGuid(definition))
				{
					match = entry;
					break;
				}
			}
			if (match != null)
			{
				result = match.Definition;
			}
			if (result == null)
			{
				FacilityModel sibling = EnumerateDefinitions.FirstOrDefault((FacilityModel candidate) => candidate.HasSameGuid(definition));
				if (sibling != null)
				{
					FacilityModel baseDefinition = sibling.CreateNewBaseClassDefinition();
					// The plain FacilityModel fallback applies only when the built-in's runtime
					// type is exactly FacilityModel.
					if (baseDefinition == null && sibling.GetType() == typeof(FacilityModel))
					{
						baseDefinition = new FacilityModel(null, sibling.Context);
					}
					AddInternal(baseDefinition, null, notifyOwner: false);
					result = baseDefinition;
				}
				else
				{
					FacilityModel previous = null;
					// Matches by exact string equality on the name. Only a prior entry whose
					// definition cannot reach the owner is scheduled for removal.
					ReferenceEntry existing = internalReferences.Find((ReferenceEntry entry) => entry.Name == definition.Name);
					if (existing != null)
					{
						previous = existing.Definition;
					}
					// The action is null unless the previous definition exists and cannot reach
					// the owner. AddInternal runs it after the new entry is inserted.
					Action removal = CreateRemovalAction(previous);
					AddInternal(definition, removal, notifyOwner: false);
					result = definition;
				}
			}
			return result;
		}

		public FacilityModel B(FacilityModel definition) => GetOrAddDefinition(definition);

		public FacilityModel Resolve(FacilityModel definition) => GetOrAddDefinition(definition);

		public void A(NodeObject node, FacilityModel referrer, string name) => AddReference(node, referrer, name);

		/// <summary>
		/// Finds the associated entry with the same identity as the node, or creates one named
		/// after it. The method then records the referrer's name and applies an optional alias.
		/// Last, it drops an internal entry of the same identity whose definition cannot reach the
		/// owner.
		/// </summary>
		public void AddReference(NodeObject node, FacilityModel referrer, string name = null)
		{
			FacilityModel existingDefinition = null;
			ReferenceEntry entry = null;
			entry = associatedReferences.Find((ReferenceEntry item) => item.Definition.HasSameIdentity(node));
			if (entry != null)
			{
				existingDefinition = entry.Definition;
			}
			if (existingDefinition == null)
			{
				entry = new ReferenceEntry(node, node.Name);
				associatedReferences.Add(entry);
				associatedIndexValid = false;
			}
			if (referrer != null)
			{
				if (entry.AssociatedNames == null)
				{
					entry.SetAssociatedNames(new HashSet<string>());
				}
				// A HashSet, so the same referrer added twice is kept once.
				entry.AssociatedNames.Add(referrer.Name);
			}
			if (name != null)
			{
				entry.SetName(name);
				associatedIndexValid = false;
			}
			entry = internalReferences.Find((ReferenceEntry item) => item.Definition.HasSameIdentity(node));
			if (entry != null && !entry.Definition.CanReach(owner))
			{
				internalReferences.Remove(entry);
				internalIndexValid = false;
			}
		}

		private Action CreateRemovalAction(FacilityModel previous)
		{
			Action removal = null;
			if (previous != null && !previous.CanReach(owner))
			{
				removal = delegate
				{
					// The flag surrounds the removal so that any GetDefinitionByName call made
					// meanwhile returns only local matches.
					suppressInheritedLookup = true;
					RemoveInternal(previous);
					suppressInheritedLookup = false;
				};
			}
			return removal;
		}

		/// <summary>
		/// A definition already present, compared by reference, is ignored. Otherwise the entry is
		/// added and its name and change events are subscribed. afterAdd then runs, and the owner
		/// is notified last, only if notifyOwner is set.
		/// </summary>
		private void AddInternal(FacilityModel definition, Action afterAdd, bool notifyOwner = true)
		{
			if (internalReferences.Any((ReferenceEntry entry) => entry.Definition == definition))
			{
				return;
			}
			internalReferences.Add(new ReferenceEntry(definition, definition.Name));
			internalIndexValid = false;
			definition.AddNameChanged(OnDefinitionNameChanged);
			definition.AddChangedHandler(new EventHandler(OnDefinitionChanged));
			if (afterAdd != null)
			{
				afterAdd();
			}
			if (owner != null && notifyOwner)
			{
				owner.HandleFacilityChanged(definition);
			}
		}

		/// <summary>
		/// Removes every entry that holds this definition by reference. The owner updates its link
		/// even when no entry matched.
		/// </summary>
		private void RemoveInternal(FacilityModel definition)
		{
			definition.RemoveNameChanged(OnDefinitionNameChanged);
			definition.RemoveChangedHandler(new EventHandler(OnDefinitionChanged));
			// Iterates over a ToArray copy, because removing from a List while enumerating that
			// same list throws.
			foreach (ReferenceEntry item in internalReferences.Where((ReferenceEntry entry) => entry.Definition == definition).ToArray())
			{
				internalReferences.Remove(item);
			}
			internalIndexValid = false;
			if (owner != null)
			{
				owner.UpdateFacilityLink(definition);
			}
		}

		/// <summary>
		/// Copies the definition's new name into its entry, which overwrites any alias. The owner
		/// is notified whether or not an entry was found.
		/// </summary>
		private void OnDefinitionNameChanged(object sender, FacilityModel.NameChangedArgs e)
		{
			ReferenceEntry entry = internalReferences.Find((ReferenceEntry item) => item.Definition == e.Definition);
			if (entry != null)
			{
				entry.SetName(e.Definition.Name);
				internalIndexValid = false;
			}
			if (owner != null)
			{
				owner.NotifyDefinitionRenamed(e.Definition, e.OldName);
			}
		}

		/// <summary>
		/// Drops the definition once no owner node uses it as its node class and owner.IsInUse
		/// reports false. Senders that are not FacilityModel are ignored.
		/// </summary>
		private void OnDefinitionChanged(object sender, EventArgs e)
		{
			if (!(sender is FacilityModel definition))
			{
				return;
			}
			if (owner.Nodes.Any((ExternalNode node) => node.NodeClassName == definition))
			{
				return;
			}
			if (owner.IsInUse(definition))
			{
				return;
			}
			RemoveInternal(definition);
		}

		/// <summary>
		/// Uses the dictionary's default ordinal, case-sensitive comparison and returns null for
		/// unknown names.
		/// </summary>
		public static FacilityModel CreateDefinitionByName(string name, ModelContext context)
		{
			DefinitionFactories.TryGetValue(name, out Func<ModelContext, FacilityModel> factory);
			if (factory != null)
			{
				return factory(context);
			}
			return null;
		}

		/// <summary>
		/// Builds one definition per registered class name, seven in all, in dictionary enumeration
		/// order.
		/// </summary>
		public static List<FacilityModel> CreateAllDefinitions(ModelContext context)
		{
			List<FacilityModel> definitions = new List<FacilityModel>();
			foreach (KeyValuePair<string, Func<ModelContext, FacilityModel>> pair in DefinitionFactories)
			{
				definitions.Add(pair.Value?.Invoke(context));
			}
			return definitions;
		}

		/// <summary>
		/// Root classes give their ExpressionIdentifier. Otherwise the method returns the internal
		/// alias by model id, then the associated alias by identity, and falls back to the
		/// definition's own Name.
		/// </summary>
		public string GetReferenceNameForDefinition(FacilityModel definition)
		{
			if (definition.IsRootClass())
			{
				return definition.ExpressionIdentifier;
			}
			ReferenceEntry internalEntry = internalReferences.Find((ReferenceEntry entry) => entry.Definition.GetModelId() == definition.GetModelId());
			if (internalEntry != null)
			{
				return internalEntry.Name;
			}
			ReferenceEntry associatedEntry = associatedReferences.Find((ReferenceEntry entry) => entry.Definition.HasSameIdentity(definition));
			if (associatedEntry != null)
			{
				return associatedEntry.Name;
			}
			return definition.Name;
		}

		/// <summary>
		/// For example, suppose a name matches a runner's facility and also an internal entry whose
		/// definition cannot reach the owner. The runner's facility then goes through
		/// GetOrAddDefinition, which returns the internal entry with the same guid if one exists.
		/// </summary>
		public FacilityModel GetDefinitionByName(string name)
		{
			FacilityModel created = CreateDefinitionByName(name, Context);
			if (created != null)
			{
				return created;
			}
			if (owner != null && NameComparer.AreEqual(owner.Name, name))
			{
				return owner;
			}
			FacilityModel runnerDefinition = null;
			ReferenceEntry runnerEntry = null;
			ExperimentRunner runner = FindRunnerByName(name);
			if (runner != null)
			{
				runnerEntry = new ReferenceEntry(runner.GetFacility(), runner.GetFacility().Name);
			}
			if (runnerEntry != null)
			{
				runnerDefinition = runnerEntry.Definition;
			}
			FacilityModel referenced = null;
			ReferenceEntry entry = FindInternalByName(name);
			if (entry != null)
			{
				referenced = entry.Definition;
			}
			if (referenced == null)
			{
				entry = FindAssociatedByName(name);
				if (entry != null)
				{
					referenced = entry.Definition;
				}
			}
			if (suppressInheritedLookup)
			{
				return referenced;
			}
			// The runner wins when there is no local match, or when the local match cannot reach
			// the owner.
			if (runnerDefinition != null && (referenced == null || (referenced != null && !referenced.CanReach(owner))))
			{
				return GetOrAddDefinition(runnerDefinition);
			}
			// The comparison with false skips this step when ParentFacility is null. The step also
			// runs only when the parent is not a root class. A hit is imported locally through
			// GetOrAddDefinition.
			if (owner.ParentFacility?.IsRootClass() == false)
			{
				FacilityModel inherited = owner.ParentFacility?.GetDefinitionRegistry()?.GetDefinitionByName(name);
				if (inherited != null)
				{
					return GetOrAddDefinition(inherited);
				}
			}
			return referenced;
		}

		public bool ContainsInternal(FacilityModel definition)
		{
			foreach (ReferenceEntry entry in internalReferences)
			{
				if (entry.Definition.HasSameGuid(definition))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the internal entry with the matching guid only when its definition cannot reach
		/// the owner. When no entry matches, the owner still updates its link. An entry that can
		/// reach the owner stays, and no link update happens.
		/// </summary>
		internal void RemoveReference(FacilityModel definition)
		{
			runnerIndexValid = false;
			int index = internalReferences.FindIndex((ReferenceEntry entry) => entry.Definition.HasSameGuid(definition));
			if (index == -1 || !internalReferences[index].Definition.CanReach(owner))
			{
				if (index != -1)
				{
					internalReferences.RemoveAt(index);
					internalIndexValid = false;
				}
				if (owner != null)
				{
					owner.UpdateFacilityLink(definition);
				}
			}
		}

		/// <summary>
		/// Returns the first internal entry with this model id, or null.
		/// </summary>
		private FacilityModel FindByGuid(Guid id)
		{
			return internalReferences.FirstOrDefault((ReferenceEntry entry) => entry.Definition.GetModelId() == id)?.Definition;
		}

		private FacilityModel FindMatching(FacilityModel definition)
		{
			return FindByGuid(definition.GetModelId());
		}

		/// <summary>
		/// Returns false for null and when no internal entry shares the model id.
		/// </summary>
		public bool CanUpdateDefinition(FacilityModel definition, ExportChoice choice = ExportChoice.Member0)
		{
			if (definition == null)
			{
				return false;
			}
			return FindMatching(definition)?.IsCompatibleWith(definition, choice) == true;
		}

		public FacilityModel FindDefinitionWithOffset(FacilityModel definition)
		{
			return FindDefinitionByIdAndOffset(definition.GetModelId(), definition.GetUpdateCount());
		}

		/// <summary>
		/// A guid match is returned only if IsCompatibleScope accepts the given offset and choice.
		/// </summary>
		public FacilityModel FindDefinitionByIdAndOffset(Guid id, int offset, ExportChoice choice = ExportChoice.Member0)
		{
			FacilityModel definition = FindByGuid(id);
			if (definition != null && definition.IsCompatibleScope(id, offset, choice))
			{
				return definition;
			}
			return null;
		}

		/// <summary>
		/// Does nothing when no internal match exists or the match is the same object, and throws
		/// ArgumentException when the pair is incompatible. The instance list is copied before any
		/// change so the later loop walks a fixed set. The entry name follows the replacement only
		/// if it had no alias.
		/// </summary>
		public void UpdateDefinition(FacilityModel replacement, ExportChoice choice = ExportChoice.Member0)
		{
			FacilityModel current = FindMatching(replacement);
			if (current != null && current != replacement)
			{
				if (!CanUpdateDefinition(replacement, choice))
				{
					throw new ArgumentException("The definition passed in cannot be updated to");
				}
				List<ObjectInstance> instances = new List<ObjectInstance>(current.GetInstances());
				ReferenceEntry entry = internalReferences.FirstOrDefault((ReferenceEntry item) => item.Definition.GetModelId() == replacement.GetModelId());
				if (entry != null)
				{
					if (entry.Name == entry.Definition.Name && entry.Definition.Name != replacement.Name)
					{
						entry.SetName(replacement.Name);
						internalIndexValid = false;
						entry.Definition.Name = replacement.Name;
					}
					entry.SetDefinition(replacement);
				}
				// This foreach casts each filtered ObjectInstance to AttachedObjectType. The
				// current definition's ParentElement is left unchanged.
				foreach (AttachedObjectType instance in instances.Where((ObjectInstance item) => IsOwnedInstance(item)))
				{
					if (instance != current.ParentElement)
					{
						instance.ChangeDefinition(replacement);
					}
				}
				owner.ReplaceFacility(current, replacement, true);
			}
		}

		/// <summary>
		/// Counts as owned in three cases: a non-node whose Parent is the owner; a node with no
		/// container directly under the owner; or a node whose container's Parent is the owner
		/// while its own Parent is not. A node with a container and Parent equal to the owner
		/// returns false.
		/// </summary>
		private bool IsOwnedInstance(ObjectInstance instance)
		{
			FacilityNode node = instance as FacilityNode;
			if (node == null && instance.Parent == owner)
			{
				return true;
			}
			if (node != null)
			{
				if (node.Container == null && node.Parent == owner)
				{
					return true;
				}
				if (node.Container != null && node.Parent != owner)
				{
					return node.Container.Parent == owner;
				}
			}
			return false;
		}

		private HashSet<Tuple<FacilityModel, FacilityModel>> PendingReplacements => pendingReplacements;

		private UpdateLock ChangeLock => changeLock;

		/// <summary>
		/// While the returned scope holds the lock, ReplaceDefinition only queues its pairs.
		/// </summary>
		public UpdateLock.UpdateScope BeginChangeBatch()
		{
			return ChangeLock.Begin();
		}

		/// <summary>
		/// Only NodeObject originals that have an associated entry are handled; every other call
		/// returns without effect once the lock is free.
		/// </summary>
		internal void ReplaceDefinition(FacilityModel original, FacilityModel replacement)
		{
			if (ChangeLock.IsLocked())
			{
				PendingReplacements.Add(Tuple.Create(original, replacement));
				return;
			}
			if (original is NodeObject)
			{
				ReferenceEntry entry = associatedReferences.FirstOrDefault((ReferenceEntry item) => item.Definition.HasSameIdentity(original));
				if (entry != null)
				{
					// While the owner still holds instances of the original, the replacement is
					// added as a new associated entry under the old name, and the old entry stays.
					// Otherwise the entry is repointed and any other entry with the same identity
					// is removed, so the identity appears only once.
					if (entry.Definition.ReferencesModel(owner))
					{
						AddReference(replacement as NodeObject, null, entry.Name);
					}
					else
					{
						entry.SetDefinition(replacement);
						associatedReferences.RemoveAll((ReferenceEntry item) => item.Definition.HasSameIdentity(replacement) && item != entry);
						associatedIndexValid = false;
					}
					owner.ReplaceFacility(original, replacement, false);
				}
			}
		}

		private void ApplyPendingReplacements()
		{
			// Replays the pairs in set order, then empties the queue.
			foreach (Tuple<FacilityModel, FacilityModel> item in PendingReplacements)
			{
				ReplaceDefinition(item.Item1, item.Item2);
			}
			PendingReplacements.Clear();
		}

		/// <summary>
		/// Yields seven built-ins, in an order that differs from the factory table. The enumeration
		/// is lazy, so each pass calls the factories again, and GetOrAddDefinition stops at the
		/// first guid match.
		/// </summary>
		internal IEnumerable<FacilityModel> EnumerateDefinitions
		{
			get
			{
				yield return FacilityModel.Get(Context);
				yield return AgentDefinition.GetFromContext(Context);
				yield return EntityDefinition.GetFromContext(Context);
				yield return TransporterDefinition.GetFromContext(Context);
				yield return LinkElement.GetFromContext(Context);
				yield return FixedDefinition.GetFromContext(Context);
				yield return NodeObject.GetFromContext(Context);
			}
		}

		/// <summary>
		/// Looks only at internal entries and returns null when the id is absent.
		/// </summary>
		public string GetReferenceNameById(Guid id)
		{
			ReferenceEntry entry = internalReferences.Find((ReferenceEntry item) => item.Definition.GetModelId() == id);
			if (entry != null)
			{
				return entry.Name;
			}
			return null;
		}

		public bool A(Guid id, int offset, string newName) => RenameReference(id, offset, newName);

		/// <summary>
		/// Rejects blank names and the ids of sibling facilities. The method renames every internal
		/// and associated entry whose id and update count both match. For example, entries at
		/// update count 3 are renamed for offset 3, while offset 2 renames nothing and returns
		/// false.
		/// </summary>
		public bool RenameReference(Guid id, int offset, string newName)
		{
			if (string.IsNullOrWhiteSpace(newName))
			{
				return false;
			}
			if (SiblingReferences.Any((ReferenceEntry item) => item.Definition.GetModelId() == id))
			{
				return false;
			}
			IEnumerable<ReferenceEntry> all = internalReferences.Concat(associatedReferences);
			bool renamed = false;
			ReferenceEntry[] matches = (from item in all
			           where item.Definition.GetModelId() == id && item.Definition.GetUpdateCount() == offset
			           select item).ToArray();
			for (int index = 0; index < matches.Length; index++)
			{
				ReferenceEntry entry = matches[index];
				string oldName = entry.Name;
				entry.SetName(newName);
				renamed = true;
				internalIndexValid = false;
				associatedIndexValid = false;
				if (owner != null)
				{
					owner.ForwardElementRenamed(entry.Definition, oldName);
				}
				// The Concat is lazy, so this scan sees names set in earlier iterations. Every
				// other entry now sharing the new name is reported to the owner.
				foreach (ReferenceEntry conflict in all.Where((ReferenceEntry item) => item != entry && NameComparer.AreEqual(item.Name, newName)))
				{
					if (owner != null)
					{
						owner.NotifyNameConflict(conflict.Definition);
					}
				}
			}
			return renamed;
		}

		public int GetReferenceOffset(Guid id)
		{
			// Returns 0 when the id is absent, which looks the same as a stored 0.
			return internalReferences.Find((ReferenceEntry item) => item.Definition.GetModelId() == id)?.Definition.GetUpdateCount() ?? 0;
		}

		public int B(Guid id) => GetReferenceOffset(id);

		public void A(Guid id, int offset) => SetReferenceOffset(id, offset);

		public void SetReferenceOffset(Guid id, int offset)
		{
			// Skips entries whose definition is a sibling facility, so only imported copies get a
			// new update count.
			ReferenceEntry entry = internalReferences.Find((ReferenceEntry item) => item.Definition.GetModelId() == id && !SiblingReferences.Any((ReferenceEntry sibling) => sibling.Definition.HasSameIdentity(item.Definition)));
			if (entry != null)
			{
				entry.Definition.SetUpdateCount(offset);
			}
		}

		/// <summary>
		/// For each sibling facility, points internal entries with the same guid and an update
		/// count no newer than the sibling's at the sibling itself, and takes its name.
		/// </summary>
		public void NormalizeReferences()
		{
			foreach (ReferenceEntry sibling in SiblingReferences)
			{
				ReferenceEntry[] snapshot = Array.Empty<ReferenceEntry>();
				// Repeats a pass until the list is the same before and after, compared by entry
				// reference. An empty list runs no pass, because it equals the empty start
				// snapshot.
				while (!internalReferences.SequenceEqual(snapshot))
				{
					snapshot = internalReferences.ToArray();
					ReferenceEntry[] array = snapshot;
					foreach (ReferenceEntry entry in array)
					{
						if (sibling.Definition.HasSameGuid(entry.Definition) && sibling.Definition.GetUpdateCount() >= entry.Definition.GetUpdateCount() && sibling.Definition != entry.Definition)
						{
							FacilityModel previous = entry.Definition;
							entry.SetDefinition(sibling.Definition);
							entry.SetName(sibling.Name);
							internalIndexValid = false;
							owner.ReplaceFacility(previous, entry.Definition, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the same-name warning only when the instance's definition name matches a runner,
		/// and resolving that runner's name gives a different definition from the runner's facility
		/// that is also the instance's definition. Every other case returns null.
		/// </summary>
		public string FormatInstanceReference(AttachedObjectType instance)
		{
			FacilityModel definition = (instance.definition as FacilityModel);
			ExperimentRunner runner = FindRunnerByName(definition.Name);
			if (runner == null)
			{
				return null;
			}
			FacilityModel resolved = GetDefinitionByName(runner.Name);
			if (resolved != runner.GetFacility() && instance.definition == resolved)
			{
				return string.Format(ResourceStrings.ProjectSameNameObjectWarning(), instance.InstanceName, definition.Name);
			}
			return null;
		}

		public void WriteXml(XmlWriter writer, XmlWriteContext context)
		{
			// Only entries with an alias are written. When there are none, not even the wrapper
			// element is written.
			IEnumerable<ReferenceEntry> renamedInternal = internalReferences.Where((ReferenceEntry item) => item.Name != item.Definition.Name);
			IEnumerable<ReferenceEntry> renamedAssociated = associatedReferences.Where((ReferenceEntry item) => item.Name != item.Definition.Name);
			// Tag 0 marks internal entries and tag 1 associated ones. Only tag 1 writes a Type
			// element.
			IEnumerable<TaggedItem<ReferenceEntry, int>> entries = renamedInternal.Select((ReferenceEntry item) => new TaggedItem<ReferenceEntry, int>(item, 0)).Concat(renamedAssociated.Select((ReferenceEntry item) => new TaggedItem<ReferenceEntry, int>(item, 1)));
			if (entries.Any())
			{
				writer.WriteStartElement(InternalReferencesElement);
				foreach (TaggedItem<ReferenceEntry, int> entry in entries)
				{
					writer.WriteStartElement(InternalReferenceElement);
					XmlHelper.WriteElement(writer, "Id", context.GetReferenceId(entry.Value.Definition));
					XmlHelper.WriteElement(writer, "Name", entry.Value.Name);
					if (entry.Type == 1)
					{
						XmlHelper.WriteElement(writer, "Type", "AssociatedReference");
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Skips items with a blank id or name, or whose definition does not resolve. Items without
		/// the associated type become internal entries. Entries are appended directly, without the
		/// event subscriptions that AddInternal sets up.
		/// </summary>
		public bool ReadXml(XmlReader reader, LoadContext context)
		{
			return XmlHelper.ReadElement(reader, InternalReferencesElement, null, (XmlReader listReader) => XmlHelper.ReadElement(listReader, InternalReferenceElement, (XmlReader itemReader) =>
			{
				string id = null;
				string name = null;
				string type = null;
				XmlHelper.ReadValue(reader, "Id", delegate(string value)
				{
					id = value;
				});
				XmlHelper.ReadValue(reader, "Name", delegate(string value)
				{
					name = value;
				});
				XmlHelper.ReadValue(reader, "Type", delegate(string value)
				{
					type = value;
				});
				if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(name))
				{
					FacilityModel definition = context.ResolveDefinition(id, context, (owner.Runtime != null) ? owner.Runtime.Model : null, false, false);
					if (definition != null)
					{
						if (type == "AssociatedReference")
						{
							associatedReferences.Add(new ReferenceEntry(definition, name));
							associatedIndexValid = false;
						}
						else
						{
							internalReferences.Add(new ReferenceEntry(definition, name));
							internalIndexValid = false;
						}
					}
				}
			}, null));
		}
	}
}
