/*
 * Keeps, for one owning ElementContainer, the definitions it refers to by name, split into a
 * primary list, a list of associated references and the archive contexts of the owner's
 * collection. Each source has a name-keyed dictionary that is rebuilt lazily: every change clears
 * a flag, and the next lookup rebuilds the dictionary. GetDefinitionByName resolves a name by
 * trying the built-in factories, then the owner itself, then contexts, primary entries, associated
 * entries and finally the resolver reached through dIB, adding what it finds through
 * GetOrAddDefinition. Definitions added here get rename and release handlers. ReplaceReference
 * queues its pairs while the replacement scope's A() is true, and ApplyPendingReplacements replays
 * them. Entries whose reference name differs from their definition's name are written to XML and
 * read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using App.Batching;
using Bindings2;
using Configuration;
using Conversion;
using Curves;
using Interop;
using ModelDefinitions;
using ObjectRuntime;
using Packaging;
using XmlHelper = Parsing.XmlHelper;
using s;
using W;
using x;
using CacheStore = AgentStatistics.ModelContext;
using LinkedElement = App.Facility.AttachedObjectType;

namespace App.Entities
{
	public class ReferenceIndex : IDefinitionResolver
	{
		/// <summary>
		/// Lookups, notifications and the store for built-ins all go through this; several members
		/// still test it for null.
		/// </summary>
		private readonly ElementContainer owner;
		/// <summary>
		/// Ordered primary entries. An entry's name is the reference name and may differ from its
		/// definition's Name; such entries are what WriteReferences persists.
		/// </summary>
		private readonly List<ReferenceEntry> definitions = new List<ReferenceEntry>();
		/// <summary>
		/// Collection whose events are subscribed. RefreshContextCollection re-reads owner.dim?.edM
		/// and moves the handlers when the instance changes.
		/// </summary>
		private Ow contextCollection;
		/// <summary>
		/// False means definitionsByName is stale. Every change to the list or to an entry name
		/// clears it.
		/// </summary>
		private bool definitionsIndexed;
		/// <summary>
		/// Keys use the comparer from ExtensionMatcher.A(). When two entries share a name, the
		/// later one in the list overwrites the earlier.
		/// </summary>
		private readonly Dictionary<string, ReferenceEntry> definitionsByName = new Dictionary<string, ReferenceEntry>(ExtensionMatcher.A());
		/// <summary>
		/// Filled by AddAssociatedReference, ReplaceReference and by ReadReferences for entries
		/// typed "AssociatedReference".
		/// </summary>
		private readonly List<ReferenceEntry> associatedDefinitions = new List<ReferenceEntry>();
		private bool associatedIndexed;
		private readonly Dictionary<string, ReferenceEntry> associatedByName = new Dictionary<string, ReferenceEntry>(ExtensionMatcher.A());
		private bool contextsIndexed;
		/// <summary>
		/// Keyed by the Name of each context's aT(), not by the context's own Name.
		/// </summary>
		private readonly Dictionary<string, ArchiveContext> contextsByName = new Dictionary<string, ArchiveContext>(ExtensionMatcher.A());
		/// <summary>
		/// Shared by all instances and built once in the static constructor; keys are matched by
		/// the dictionary's default comparer.
		/// </summary>
		private static readonly Dictionary<string, Func<CacheStore, ElementContainer>> definitionFactories;
		/// <summary>
		/// True only while a deferred removal runs. During that time GetDefinitionByName returns
		/// the direct match without adding or inheriting anything.
		/// </summary>
		private bool removingDeferred;
		/// <summary>
		/// Pairs of old and new definitions queued by ReplaceReference. Tuple equality is
		/// structural, so the same pair queued twice is stored once.
		/// </summary>
		private readonly HashSet<Tuple<ElementContainer, ElementContainer>> pendingReplacements = new HashSet<Tuple<ElementContainer, ElementContainer>>();
		private readonly nb replacementScope;
		private const string InternalReferencesElement = "InternalReferences";
		private const string InternalReferenceElement = "InternalReference";

		/// <summary>
		/// Subscribes four handlers so that any change to the contexts marks the context index
		/// stale. The replacement scope receives ApplyPendingReplacements as its callback.
		/// </summary>
		public ReferenceIndex(ElementContainer owner)
		{
			this.owner = owner;
			this.contextCollection = this.owner.dim?.edM;
			if (this.contextCollection != null)
			{
				this.contextCollection.A(new EventHandler<ObjectEventArgs>(this.OnCollectionChanged));
				this.contextCollection.A(new Action<ArchiveContext>(this.OnContextAdded));
				this.contextCollection.B(new Action<ArchiveContext>(this.OnContextRemoved));
				this.contextCollection.A(new Action<ArchiveContext, string>(this.OnContextRenamed));
			}
			this.replacementScope = new nb(new Action(this.ApplyPendingReplacements));
		}

		/// <summary>
		/// Called before every context lookup, because owner.dim or its edM can change after
		/// construction. An unchanged reference returns at once; otherwise the previous collection
		/// gets the lowercase counterparts of the registration calls, the new one is registered,
		/// and the index is marked stale.
		/// </summary>
		private void RefreshContextCollection()
		{
			Ow current = this.owner.dim?.edM;
			if (current == this.contextCollection)
			{
				return;
			}
			if (this.contextCollection != null)
			{
				this.contextCollection.a(new EventHandler<ObjectEventArgs>(this.OnCollectionChanged));
				this.contextCollection.a(new Action<ArchiveContext>(this.OnContextAdded));
				this.contextCollection.b(new Action<ArchiveContext>(this.OnContextRemoved));
				this.contextCollection.a(new Action<ArchiveContext, string>(this.OnContextRenamed));
			}
			this.contextCollection = current;
			if (this.contextCollection != null)
			{
				this.contextCollection.A(new EventHandler<ObjectEventArgs>(this.OnCollectionChanged));
				this.contextCollection.A(new Action<ArchiveContext>(this.OnContextAdded));
				this.contextCollection.B(new Action<ArchiveContext>(this.OnContextRemoved));
				this.contextCollection.A(new Action<ArchiveContext, string>(this.OnContextRenamed));
			}
			this.contextsIndexed = false;
		}

		public ElementContainer Owner()
		{
			return this.owner;
		}

		/// <summary>
		/// Store passed to every built-in factory and to EnumerateDefinitions.
		/// </summary>
		private CacheStore GetStore()
		{
			return this.owner.eeu;
		}

		/// <summary>
		/// Rebuilds the index on demand and returns null for an unknown name.
		/// </summary>
		private ReferenceEntry FindDefinitionEntry(string name)
		{
			if (!this.definitionsIndexed)
			{
				this.IndexDefinitions();
			}
			ReferenceEntry result;
			if (this.definitionsByName.TryGetValue(name, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Full rebuild from the list. For two entries named "Pump", the one later in definitions
		/// is the one found.
		/// </summary>
		private void IndexDefinitions()
		{
			this.definitionsByName.Clear();
			mT.hnn<ReferenceEntry>.hno enumerator = mT.A<ReferenceEntry>(this.definitions).A();
			try
			{
				while (enumerator.MoveNext())
				{
					ReferenceEntry current = enumerator.Current;
					this.definitionsByName[current.Name()] = current;
				}
			}
			finally
			{
				enumerator.Dispose();
			}
			this.definitionsIndexed = true;
		}

		/// <summary>
		/// Same lazy pattern as FindDefinitionEntry, over the associated list.
		/// </summary>
		private ReferenceEntry FindAssociatedEntry(string name)
		{
			if (!this.associatedIndexed)
			{
				this.IndexAssociated();
			}
			ReferenceEntry result;
			if (this.associatedByName.TryGetValue(name, out result))
			{
				return result;
			}
			return null;
		}

		private void IndexAssociated()
		{
			this.associatedByName.Clear();
			mT.hnn<ReferenceEntry>.hno enumerator = mT.A<ReferenceEntry>(this.associatedDefinitions).A();
			try
			{
				while (enumerator.MoveNext())
				{
					ReferenceEntry current = enumerator.Current;
					this.associatedByName[current.Name()] = current;
				}
			}
			finally
			{
				enumerator.Dispose();
			}
			this.associatedIndexed = true;
		}

		/// <summary>
		/// Returns the live list, so callers see later additions and removals.
		/// </summary>
		public IEnumerable<ReferenceEntry> Definitions()
		{
			return this.definitions;
		}

		public IEnumerable<ReferenceEntry> AssociatedDefinitions()
		{
			return this.associatedDefinitions;
		}

		/// <summary>
		/// Lazy concatenation that is evaluated when enumerated; primary entries come first.
		/// </summary>
		public IEnumerable<ReferenceEntry> DefinitionsAndAssociated()
		{
			return this.definitions.Concat(this.associatedDefinitions);
		}

		/// <summary>
		/// Also yields a fresh entry for each built-in from EnumerateDefinitions, named after that
		/// definition. The factories run again on every enumeration.
		/// </summary>
		public IEnumerable<ReferenceEntry> AllEntries()
		{
			return this.DefinitionsAndAssociated().Concat(this.EnumerateDefinitions().Select((ElementContainer definition) => new ReferenceEntry(definition, definition.Name)));
		}

		/// <summary>
		/// Compares by reference against context entries only; the primary and associated lists are
		/// not consulted.
		/// </summary>
		public bool ContainsDefinition(ElementContainer definition)
		{
			return this.ResolvedEntries().Any((ReferenceEntry entry) => entry.Definition() == definition);
		}

		/// <summary>
		/// One entry per context definition, with the owner appended when it is not already among
		/// them. The result is empty when GetContexts yields null. The query is lazy, so contexts
		/// are read again each time it is enumerated.
		/// </summary>
		public IEnumerable<ReferenceEntry> ResolvedEntries()
		{
			List<ArchiveContext> contexts = this.GetContexts();
			if (contexts != null)
			{
				IEnumerable<ElementContainer> source = from context in contexts
				select context.aT();
				if (!source.Contains(this.owner))
				{
					return source.Concat(new ElementContainer[]
					{
						this.owner
					}).Select((ElementContainer definition) => new ReferenceEntry(definition, definition.Name));
				}
				return source.Select((ElementContainer definition) => new ReferenceEntry(definition, definition.Name));
			}
			else
			{
				return Enumerable.Empty<ReferenceEntry>();
			}
		}

		/// <summary>
		/// Returns the collection's list only when dim exists, dim.at() is false, dim.aT() is this
		/// owner and edM is set. A null result means "no contexts" to every caller.
		/// </summary>
		private List<ArchiveContext> GetContexts()
		{
			if (this.owner.dim != null && !this.owner.dim.at() && this.owner.dim.aT() == this.owner && this.owner.dim.edM != null)
			{
				return this.owner.dim.edM.bva;
			}
			return null;
		}

		private ArchiveContext FindContext(string name)
		{
			this.RefreshContextCollection();
			if (!this.contextsIndexed)
			{
				this.IndexContexts();
			}
			ArchiveContext result;
			if (this.contextsByName.TryGetValue(name, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Clears and rebuilds the index. When GetContexts is null the index stays empty but is
		/// still marked current.
		/// </summary>
		private void IndexContexts()
		{
			this.contextsByName.Clear();
			if (this.GetContexts() != null)
			{
				mT.hnn<ArchiveContext>.hno enumerator = mT.A<ArchiveContext>(this.GetContexts()).A();
				try
				{
					while (enumerator.MoveNext())
					{
						ArchiveContext current = enumerator.Current;
						this.contextsByName[current.aT().Name] = current;
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}
			this.contextsIndexed = true;
		}

		/// <summary>
		/// The context handlers only invalidate the index; the rebuild waits for the next
		/// FindContext.
		/// </summary>
		private void OnContextRemoved(ArchiveContext context)
		{
			this.contextsIndexed = false;
		}

		/// <summary>
		/// Also passes the context's definition and the new name to owner.b before invalidating.
		/// </summary>
		private void OnContextRenamed(ArchiveContext context, string name)
		{
			this.owner?.b(context.aT(), name);
			this.contextsIndexed = false;
		}

		private void OnContextAdded(ArchiveContext context)
		{
			this.contextsIndexed = false;
		}

		private void OnCollectionChanged(object sender, ObjectEventArgs e)
		{
			this.contextsIndexed = false;
		}

		/// <summary>
		/// Returns a listed definition for which H holds against the argument, if there is one.
		/// Otherwise, if a built-in matches, a base-class definition made from it is added and
		/// returned instead of the argument. Otherwise the argument itself is added, and a
		/// same-named entry is removed right after. Null input returns null. The owner is not
		/// notified of these additions.
		/// </summary>
		public ElementContainer GetOrAddDefinition(ElementContainer definition)
		{
			if (definition == null)
			{
				return null;
			}
			ElementContainer result = null;
			ReferenceEntry match = null;
			foreach (ReferenceEntry current in this.definitions)
			{
				if (current.Definition().H(definition))
				{
					match = current;
					break;
				}
			}
			if (match != null)
			{
				result = match.Definition();
			}
			if (result == null)
			{
				ElementContainer builtIn = this.EnumerateDefinitions().FirstOrDefault((ElementContainer candidate) => candidate.H(definition));
				if (builtIn != null)
				{
					ElementContainer baseDefinition = builtIn.CreateNewBaseClassDefinition();
					// When no base-class definition is produced and the built-in is exactly
					// ElementContainer (not a subclass), a plain container is built on the
					// built-in's store.
					if (baseDefinition == null && builtIn.GetType() == typeof(ElementContainer))
					{
						baseDefinition = new ElementContainer(null, builtIn.eeu);
					}
					this.AddDefinition(baseDefinition, null, false);
					result = baseDefinition;
				}
				else
				{
					ElementContainer sameNamed = null;
					// Plain string equality, so it is case-sensitive, unlike the index comparer.
					ReferenceEntry sameNamedEntry = this.definitions.Find((ReferenceEntry entry) => entry.Name() == definition.Name);
					if (sameNamedEntry != null)
					{
						sameNamed = sameNamedEntry.Definition();
					}
					// The removal is prepared here but runs inside AddDefinition after the new
					// entry is in the list. If the argument is already listed, AddDefinition
					// returns early and the removal never runs.
					Action onAdded = this.CreateDeferredRemoval(sameNamed);
					this.AddDefinition(definition, onAdded, false);
					result = definition;
				}
			}
			return result;
		}

		/// <summary>
		/// Finds or creates the associated entry matching the reference under h. A new entry takes
		/// reference.Name. The referencing container's name is recorded in a set created on first
		/// use, and a given name overrides the entry name. Last, a primary entry for the same
		/// definition is dropped unless G holds for it against the owner, so in the usual case the
		/// definition stays in the associated list only.
		/// </summary>
		public void AddAssociatedReference(xH reference, ElementContainer referencing, string name = null)
		{
			ElementContainer existing = null;
			ReferenceEntry entry = null;
			entry = this.associatedDefinitions.Find((ReferenceEntry candidate) => candidate.Definition().h((ElementContainer)reference));
			if (entry != null)
			{
				existing = entry.Definition();
			}
			if (existing == null)
			{
				entry = new ReferenceEntry(reference, reference.Name);
				this.associatedDefinitions.Add(entry);
				this.associatedIndexed = false;
			}
			if (referencing != null)
			{
				if (entry.ReferencingNames() == null)
				{
					entry.SetReferencingNames(new HashSet<string>());
				}
				entry.ReferencingNames().Add(referencing.Name);
			}
			if (name != null)
			{
				entry.SetName(name);
				this.associatedIndexed = false;
			}
			entry = this.definitions.Find((ReferenceEntry candidate) => candidate.Definition().h((ElementContainer)reference));
			if (entry != null && !entry.Definition().G(this.owner))
			{
				this.definitions.Remove(entry);
				this.definitionsIndexed = false;
			}
		}

		/// <summary>
		/// Returns null when there is nothing to remove or when G holds for the definition against
		/// the owner. The delegate sets removingDeferred around RemoveDefinition, so any
		/// GetDefinitionByName made meanwhile returns only direct matches.
		/// </summary>
		private Action CreateDeferredRemoval(ElementContainer definition)
		{
			Action result = null;
			if (definition != null && !definition.G(this.owner))
			{
				result = delegate()
				{
					this.removingDeferred = true;
					this.RemoveDefinition(definition);
					this.removingDeferred = false;
				};
			}
			return result;
		}

		/// <summary>
		/// The duplicate check is by reference. The rename and release handlers are attached before
		/// onAdded runs, and the owner is told last, only when notifyOwner is set.
		/// </summary>
		private void AddDefinition(ElementContainer definition, Action onAdded, bool notifyOwner = true)
		{
			if (this.definitions.Any((ReferenceEntry entry) => entry.Definition() == definition))
			{
				return;
			}
			this.definitions.Add(new ReferenceEntry(definition, definition.Name));
			this.definitionsIndexed = false;
			definition.A(new EventHandler<ElementContainer.fqm>(this.OnDefinitionRenamed));
			definition.A(new EventHandler(this.OnDefinitionReleased));
			if (onAdded != null)
			{
				onAdded();
			}
			if (this.owner != null & notifyOwner)
			{
				this.owner.b(definition);
			}
		}

		/// <summary>
		/// Snapshots the matches with ToArray, because removing from a List while enumerating it
		/// throws InvalidOperationException. Every entry pointing at this instance goes, and the
		/// owner is told through B.
		/// </summary>
		private void RemoveDefinition(ElementContainer definition)
		{
			definition.a(new EventHandler<ElementContainer.fqm>(this.OnDefinitionRenamed));
			definition.a(new EventHandler(this.OnDefinitionReleased));
			foreach (ReferenceEntry current in (from entry in this.definitions
			where entry.Definition() == definition
			select entry).ToArray<ReferenceEntry>())
			{
				this.definitions.Remove(current);
			}
			this.definitionsIndexed = false;
			if (this.owner != null)
			{
				this.owner.B(definition);
			}
		}

		/// <summary>
		/// Sets the entry name to the definition's new Name, which replaces any custom reference
		/// name. The owner receives the definition and e.Eab.
		/// </summary>
		private void OnDefinitionRenamed(object sender, ElementContainer.fqm e)
		{
			ReferenceEntry entry = this.definitions.Find((ReferenceEntry candidate) => candidate.Definition() == e.EaB);
			if (entry != null)
			{
				entry.SetName(e.EaB.Name);
				this.definitionsIndexed = false;
			}
			if (this.owner != null)
			{
				this.owner.a(e.EaB, e.Eab);
			}
		}

		/// <summary>
		/// Keeps the definition while any of owner.dID has it as eff, or while owner.e(definition)
		/// is true. Otherwise it is removed along with its handlers.
		/// </summary>
		private void OnDefinitionReleased(object sender, EventArgs e)
		{
			ElementContainer definition = sender as ElementContainer;
			if (definition != null)
			{
				if (this.owner.dID.Any((sV reference) => reference.eff == definition))
				{
					return;
				}
				if (this.owner.e(definition))
				{
					return;
				}
				this.RemoveDefinition(definition);
			}
		}

		/// <summary>
		/// Unknown names return null. The key must match exactly, since the dictionary uses its
		/// default comparer.
		/// </summary>
		public static ElementContainer CreateDefinition(string name, CacheStore store)
		{
			Func<CacheStore, ElementContainer> factory = null;
			ReferenceIndex.definitionFactories.TryGetValue(name, out factory);
			if (factory != null)
			{
				return factory(store);
			}
			return null;
		}

		/// <summary>
		/// One item per registered factory, in dictionary order; an item is null where the factory
		/// is null.
		/// </summary>
		public static List<ElementContainer> CreateAllDefinitions(CacheStore store)
		{
			List<ElementContainer> list = new List<ElementContainer>();
			foreach (KeyValuePair<string, Func<CacheStore, ElementContainer>> current in ReferenceIndex.definitionFactories)
			{
				list.Add(current.Value?.Invoke(store));
			}
			return list;
		}

		/// <summary>
		/// Order: ExpressionIdentifier when Du() holds, then a primary entry with the same ca(),
		/// then an associated entry under h, then the definition's own Name. Example: "Valve"
		/// listed under the reference name "Valve2" returns "Valve2".
		/// </summary>
		public string GetReferenceNameForDefinition(ElementContainer definition)
		{
			if (definition.Du())
			{
				return definition.ExpressionIdentifier;
			}
			ReferenceEntry entry = this.definitions.Find((ReferenceEntry candidate) => candidate.Definition().ca() == definition.ca());
			if (entry != null)
			{
				return entry.Name();
			}
			ReferenceEntry associated = this.associatedDefinitions.Find((ReferenceEntry candidate) => candidate.Definition().h(definition));
			if (associated != null)
			{
				return associated.Name();
			}
			return definition.Name;
		}

		/// <summary>
		/// Built-in names come first, so a name such as "Object" always gives a newly built
		/// built-in. Next the owner, when its name matches under ExtensionMatcher.a.
		/// </summary>
		public ElementContainer GetDefinitionByName(string name)
		{
			ElementContainer builtIn = ReferenceIndex.CreateDefinition(name, this.GetStore());
			if (builtIn != null)
			{
				return builtIn;
			}
			if (this.owner != null && ExtensionMatcher.a(this.owner.Name, name))
			{
				return this.owner;
			}
			ElementContainer contextDefinition = null;
			ReferenceEntry contextEntry = null;
			// The context result is kept aside; primary and then associated entries are looked up
			// before deciding between them.
			ArchiveContext context = this.FindContext(name);
			if (context != null)
			{
				contextEntry = new ReferenceEntry(context.aT(), context.aT().Name);
			}
			if (contextEntry != null)
			{
				contextDefinition = contextEntry.Definition();
			}
			ElementContainer referenced = null;
			ReferenceEntry entry = this.FindDefinitionEntry(name);
			if (entry != null)
			{
				referenced = entry.Definition();
			}
			if (referenced == null)
			{
				entry = this.FindAssociatedEntry(name);
				if (entry != null)
				{
					referenced = entry.Definition();
				}
			}
			if (this.removingDeferred)
			{
				return referenced;
			}
			// A context definition wins unless the direct match satisfies G against the owner. It
			// goes through GetOrAddDefinition, so an equivalent listed definition may be returned
			// instead.
			if (contextDefinition != null && (referenced == null || (referenced != null && !referenced.G(this.owner))))
			{
				return this.GetOrAddDefinition(contextDefinition);
			}
			// A null dIB gives null here, not false, so the inherited lookup is skipped.
			if (this.owner.dIB?.Du() == false)
			{
				ElementContainer inherited = this.owner.dIB?.cL()?.GetDefinitionByName(name);
				if (inherited != null)
				{
					return this.GetOrAddDefinition(inherited);
				}
			}
			return referenced;
		}

		/// <summary>
		/// Checks the primary list only, using H rather than reference equality.
		/// </summary>
		public bool HasDefinition(ElementContainer definition)
		{
			foreach (ReferenceEntry current in this.definitions)
			{
				if (current.Definition().H(definition))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Always invalidates the context index. A matched entry whose definition satisfies G
		/// against the owner is left alone. Otherwise the match, if any, is removed, and the owner
		/// is told through B even when nothing matched.
		/// </summary>
		internal void DetachDefinition(ElementContainer definition)
		{
			this.contextsIndexed = false;
			int index = this.definitions.FindIndex((ReferenceEntry entry) => entry.Definition().H(definition));
			if (index == -1 || !this.definitions[index].Definition().G(this.owner))
			{
				if (index != -1)
				{
					this.definitions.RemoveAt(index);
					this.definitionsIndexed = false;
				}
				if (this.owner != null)
				{
					this.owner.B(definition);
				}
			}
		}

		/// <summary>
		/// First primary entry whose definition's ca() equals id; associated entries are not
		/// searched.
		/// </summary>
		private ElementContainer FindDefinitionById(Guid id)
		{
			ReferenceEntry entry = this.definitions.FirstOrDefault((ReferenceEntry candidate) => candidate.Definition().ca() == id);
			if (entry != null)
			{
				return entry.Definition();
			}
			return null;
		}

		private ElementContainer FindDefinitionByIdentity(ElementContainer definition)
		{
			return this.FindDefinitionById(definition.ca());
		}

		/// <summary>
		/// False for null input or when no listed definition shares its ca(). Otherwise existing.A
		/// decides for the given format.
		/// </summary>
		public bool CanUpdateDefinition(ElementContainer definition, ArchiveFormat format = ArchiveFormat.app)
		{
			if (definition == null)
			{
				return false;
			}
			ElementContainer existing = this.FindDefinitionByIdentity(definition);
			return existing != null && existing.A(definition, format);
		}

		public ElementContainer FindSameIdentity(ElementContainer definition)
		{
			return this.FindDefinitionByGuidAndVersion(definition.ca(), definition.cJ(), ArchiveFormat.app);
		}

		/// <summary>
		/// The listed definition is returned only when its A accepts the id, version and format.
		/// </summary>
		public ElementContainer FindDefinitionByGuidAndVersion(Guid id, int version, ArchiveFormat format = ArchiveFormat.app)
		{
			ElementContainer existing = this.FindDefinitionById(id);
			if (existing != null && existing.A(id, version, format))
			{
				return existing;
			}
			return null;
		}

		/// <summary>
		/// Does nothing when no definition with the same ca() is listed or when it is this very
		/// instance; throws when CanUpdateDefinition refuses. The instances are copied before any
		/// change, so the list stays fixed while they are retargeted.
		/// </summary>
		public void UpdateDefinition(ElementContainer definition, ArchiveFormat format = ArchiveFormat.app)
		{
			ElementContainer existing = this.FindDefinitionByIdentity(definition);
			if (existing != null && existing != definition)
			{
				if (!this.CanUpdateDefinition(definition, format))
				{
					throw new ArgumentException("The definition passed in cannot be updated to");
				}
				List<ElementInstance> instances = new List<ElementInstance>(existing.Bv());
				ReferenceEntry entry = this.definitions.FirstOrDefault((ReferenceEntry candidate) => candidate.Definition().ca() == definition.ca());
				if (entry != null)
				{
					// The entry follows the new name only when it had no custom name. The old
					// definition is renamed too, which raises its rename handler.
					if (entry.Name() == entry.Definition().Name && entry.Definition().Name != definition.Name)
					{
						entry.SetName(definition.Name);
						this.definitionsIndexed = false;
						entry.Definition().Name = definition.Name;
					}
					entry.SetDefinition(definition);
				}
				// Each selected instance must be a LinkedElement, since foreach casts explicitly.
				// existing.dIb is skipped, and the owner is told last.
				foreach (LinkedElement current in instances.Where(this.ReferencesOwner))
				{
					if (!object.ReferenceEquals(current, existing.dIb))
					{
						current.B(definition);
					}
				}
				this.owner.A(existing, definition, true);
			}
		}

		/// <summary>
		/// A plain instance counts when its eeV is the owner. An ExtraReference without Euk counts
		/// on the same test. With Euk set and eeV not the owner, Euk.eeV decides. With Euk set and
		/// eeV already the owner, the result is false.
		/// </summary>
		private bool ReferencesOwner(ElementInstance instance)
		{
			ExtraReference extra = instance as ExtraReference;
			if (extra == null && object.ReferenceEquals(instance.eeV, this.owner))
			{
				return true;
			}
			if (extra != null)
			{
				if (extra.Euk == null && object.ReferenceEquals(extra.eeV, this.owner))
				{
					return true;
				}
				if (extra.Euk != null && !object.ReferenceEquals(extra.eeV, this.owner))
				{
					return object.ReferenceEquals(extra.Euk.eeV, this.owner);
				}
			}
			return false;
		}

		private HashSet<Tuple<ElementContainer, ElementContainer>> PendingReplacements()
		{
			return this.pendingReplacements;
		}

		private nb ReplacementScope()
		{
			return this.replacementScope;
		}

		public nb.hpk DeferredScope()
		{
			return this.ReplacementScope().b();
		}

		/// <summary>
		/// Queues the pair while the scope's A() is true. Otherwise only xH definitions found in
		/// the associated list are handled; anything else is ignored.
		/// </summary>
		internal void ReplaceReference(ElementContainer oldDefinition, ElementContainer newDefinition)
		{
			if (this.ReplacementScope().A())
			{
				this.PendingReplacements().Add(Tuple.Create<ElementContainer, ElementContainer>(oldDefinition, newDefinition));
				return;
			}
			if (oldDefinition is xH)
			{
				ReferenceEntry entry = this.associatedDefinitions.FirstOrDefault((ReferenceEntry candidate) => candidate.Definition().h(oldDefinition));
				if (entry != null)
				{
					// When f holds against the owner, the new definition is added as a further
					// associated reference under the same name and the old entry is kept.
					// Otherwise the entry is retargeted and any other associated entry matching
					// the new definition is removed, leaving one entry for it.
					if (entry.Definition().f(this.owner))
					{
						this.AddAssociatedReference(newDefinition as xH, null, entry.Name());
					}
					else
					{
						entry.SetDefinition(newDefinition);
						this.associatedDefinitions.RemoveAll((ReferenceEntry candidate) => candidate.Definition().h(newDefinition) && candidate != entry);
						this.associatedIndexed = false;
					}
					this.owner.A(oldDefinition, newDefinition, false);
				}
			}
		}

		/// <summary>
		/// Replays the queue in set order, then clears it.
		/// </summary>
		private void ApplyPendingReplacements()
		{
			foreach (Tuple<ElementContainer, ElementContainer> current in this.PendingReplacements())
			{
				this.ReplaceReference(current.Item1, current.Item2);
			}
			this.PendingReplacements().Clear();
		}

		/// <summary>
		/// Seven built-ins, the same types the factories cover. They are created lazily and again
		/// on each enumeration.
		/// </summary>
		internal IEnumerable<ElementContainer> EnumerateDefinitions()
		{
			yield return ElementContainer.a(this.GetStore());
			yield return Xo.B(this.GetStore());
			yield return xE.B(this.GetStore());
			yield return xi.B(this.GetStore());
			yield return LockedParameter.B(this.GetStore());
			yield return XQ.B(this.GetStore());
			yield return xH.B(this.GetStore());
			yield break;
		}

		/// <summary>
		/// Primary list only; null when the id is not listed.
		/// </summary>
		public string GetReferenceNameById(Guid id)
		{
			ReferenceEntry entry = this.definitions.Find((ReferenceEntry candidate) => candidate.Definition().ca() == id);
			if (entry != null)
			{
				return entry.Name();
			}
			return null;
		}

		/// <summary>
		/// Rejects blank names and ids owned by a context entry. Renames every primary and
		/// associated entry with this id and version, and tells the owner the old name. Every other
		/// entry already called newName under ExtensionMatcher.a is then passed to owner.j. Returns
		/// true when at least one entry was renamed.
		/// </summary>
		public bool RenameDefinition(Guid id, int version, string newName)
		{
			if (string.IsNullOrWhiteSpace(newName))
			{
				return false;
			}
			if (this.ResolvedEntries().Any((ReferenceEntry entry) => entry.Definition().ca() == id))
			{
				return false;
			}
			IEnumerable<ReferenceEntry> entries = this.definitions.Concat(this.associatedDefinitions);
			bool result = false;
			ReferenceEntry[] matches = (from entry in entries
			where entry.Definition().ca() == id && entry.Definition().cJ() == version
			select entry).ToArray<ReferenceEntry>();
			for (int i = 0; i < matches.Length; i++)
			{
				ReferenceEntry renamed = matches[i];
				string oldName = renamed.Name();
				renamed.SetName(newName);
				result = true;
				this.definitionsIndexed = false;
				this.associatedIndexed = false;
				if (this.owner != null)
				{
					this.owner.B(renamed.Definition(), oldName);
				}
				foreach (ReferenceEntry current in from entry in entries
				where entry != renamed && ExtensionMatcher.a(entry.Name(), newName)
				select entry)
				{
					if (this.owner != null)
					{
						this.owner.j(current.Definition());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Zero stands for "not listed".
		/// </summary>
		public int GetVersionById(Guid id)
		{
			ReferenceEntry entry = this.definitions.Find((ReferenceEntry candidate) => candidate.Definition().ca() == id);
			if (entry != null)
			{
				return entry.Definition().cJ();
			}
			return 0;
		}

		/// <summary>
		/// Skips entries whose definition a context entry matches under h, so context-backed
		/// definitions keep their version.
		/// </summary>
		public void SetVersionById(Guid id, int version)
		{
			ReferenceEntry entry = this.definitions.Find((ReferenceEntry candidate) => candidate.Definition().ca() == id && !this.ResolvedEntries().Any((ReferenceEntry resolved) => resolved.Definition().h(candidate.Definition())));
			if (entry != null)
			{
				entry.Definition().D(version);
			}
		}

		/// <summary>
		/// For each context entry, passes are repeated over a snapshot of the list. An entry
		/// equivalent under H, with cJ no higher than the context's and a different instance, is
		/// pointed at the context definition and takes its name.
		/// </summary>
		public void UnifyDefinitions()
		{
			using (IEnumerator<ReferenceEntry> enumerator = this.ResolvedEntries().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ReferenceEntry resolved = enumerator.Current;
					ReferenceEntry[] snapshot = Array.Empty<ReferenceEntry>();
					// Runs until a pass ends with the list equal, item by item, to its starting
					// snapshot. ReferenceEntry has no Equals override, so retargeting an entry in
					// place does not count as a change, while additions or removals made during
					// notification force another pass. An empty list skips the loop.
					while (!Enumerable.SequenceEqual<ReferenceEntry>(this.definitions, snapshot))
					{
						snapshot = this.definitions.ToArray();
						ReferenceEntry[] entries = snapshot;
						foreach (ReferenceEntry entry in entries)
						{
							if (resolved.Definition().H(entry.Definition()) && resolved.Definition().cJ() >= entry.Definition().cJ() && resolved.Definition() != entry.Definition())
							{
								ElementContainer previous = entry.Definition();
								entry.SetDefinition(resolved.Definition());
								entry.SetName(resolved.Name());
								this.definitionsIndexed = false;
								this.owner.A(previous, entry.Definition(), true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Null when no context is named after the instance's definition. Resolving the context
		/// name may add definitions. A message is produced only when the resolution is not the
		/// context's own definition but is the instance's Ctu.
		/// </summary>
		public string FormatInstanceReference(LinkedElement instance)
		{
			ElementContainer definition = instance.Ctu as ElementContainer;
			ArchiveContext context = this.FindContext(definition.Name);
			if (context == null)
			{
				return null;
			}
			ElementContainer resolved = this.GetDefinitionByName(context.Name);
			if (resolved != context.aT() && object.ReferenceEquals(instance.Ctu, resolved))
			{
				return string.Format(ErrorMessages.aya(), instance.InstanceName, definition.Name);
			}
			return null;
		}

		/// <summary>
		/// Only entries whose reference name differs from their definition's Name are written. Tag
		/// 0 marks primary entries and 1 marks associated entries, which also get Type. Example:
		/// "Valve" listed as "Valve2" writes its Id and the Name "Valve2". Nothing is written when
		/// no entry differs.
		/// </summary>
		public void WriteReferences(XmlWriter writer, ItemWriterBase itemWriter)
		{
			IEnumerable<ReferenceEntry> renamedDefinitions = from entry in this.definitions
			where entry.Name() != entry.Definition().Name
			select entry;
			IEnumerable<ReferenceEntry> renamedAssociated = from entry in this.associatedDefinitions
			where entry.Name() != entry.Definition().Name
			select entry;
			IEnumerable<egy<ReferenceEntry, int>> references = renamedDefinitions.Select((ReferenceEntry entry) => new egy<ReferenceEntry, int>(entry, 0)).Concat(renamedAssociated.Select((ReferenceEntry entry) => new egy<ReferenceEntry, int>(entry, 1)));
			if (references.Any())
			{
				writer.WriteStartElement(InternalReferencesElement);
				foreach (egy<ReferenceEntry, int> current in references)
				{
					writer.WriteStartElement(InternalReferenceElement);
					XmlHelper.B(writer, "Id", itemWriter.A(current.CR.Definition()));
					XmlHelper.B(writer, "Name", current.CR.Name());
					if (current.Type == 1)
					{
						XmlHelper.B(writer, "Type", "AssociatedReference");
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Skips references with a blank Id or Name, or whose Id itemReader cannot resolve. Entries
		/// are appended without a duplicate check and without the handlers AddDefinition attaches.
		/// Returns XmlHelper.A's result.
		/// </summary>
		public bool ReadReferences(XmlReader reader, ItemReaderBase itemReader)
		{
			return XmlHelper.A(reader, InternalReferencesElement, null, new XmlHelper.ElementHandler(delegate(XmlReader referencesReader)
			{
				return XmlHelper.A(referencesReader, InternalReferenceElement, new XmlHelper.ElementReadAction(delegate(XmlReader referenceReader)
				{
					string id = null;
					string name = null;
					string type = null;
					XmlHelper.A(reader, "Id", new Action<string>(delegate(string value)
					{
						id = value;
					}));
					XmlHelper.A(reader, "Name", new Action<string>(delegate(string value)
					{
						name = value;
					}));
					XmlHelper.A(reader, "Type", new Action<string>(delegate(string value)
					{
						type = value;
					}));
					if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(name))
					{
						return;
					}
					ElementContainer definition = itemReader.A(id, itemReader, (this.owner.dim != null) ? this.owner.dim.edM : null, false, false);
					if (definition == null)
					{
						return;
					}
					if (type == "AssociatedReference")
					{
						this.associatedDefinitions.Add(new ReferenceEntry(definition, name));
						this.associatedIndexed = false;
						return;
					}
					this.definitions.Add(new ReferenceEntry(definition, name));
					this.definitionsIndexed = false;
				}), null);
			}));
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, which would make the type fail to initialize.
		/// </summary>
		static ReferenceIndex()
		{
			Dictionary<string, Func<CacheStore, ElementContainer>> factories = new Dictionary<string, Func<CacheStore, ElementContainer>>();
			factories.Add("Object", (CacheStore store) => ElementContainer.a(store));
			factories.Add(Xo.dzF, (CacheStore store) => Xo.B(store));
			factories.Add(xE.ESs, (CacheStore store) => xE.B(store));
			factories.Add(XQ.EAh, (CacheStore store) => XQ.B(store));
			factories.Add(LockedParameter.Etk, (CacheStore store) => LockedParameter.B(store));
			factories.Add(xH.EuG, (CacheStore store) => xH.B(store));
			factories.Add(xi.eaV, (CacheStore store) => xi.B(store));
			ReferenceIndex.definitionFactories = factories;
		}

		/// <summary>
		/// Mutable pair of a reference name and its definition. The name can differ from the
		/// definition's Name. referencingNames stays null until AddAssociatedReference creates it.
		/// </summary>
		public class ReferenceEntry
		{
			private string name;
			private ElementContainer definition;
			private HashSet<string> referencingNames;

			public ReferenceEntry(ElementContainer definition, string name)
			{
				this.definition = definition;
				this.name = name;
			}

			public string Name()
			{
				return this.name;
			}

			public void SetName(string name)
			{
				this.name = name;
			}

			public ElementContainer Definition()
			{
				return this.definition;
			}

			public void SetDefinition(ElementContainer definition)
			{
				this.definition = definition;
			}

			public HashSet<string> ReferencingNames()
			{
				return this.referencingNames;
			}

			public void SetReferencingNames(HashSet<string> names)
			{
				this.referencingNames = names;
			}
		}
	}
}
