/*
 * Supplies the pieces that a shortest-path search and its network triggers reuse from one search
 * to the next. PathPriority orders candidates by Estimate and then by Tiebreaker, and
 * PathPriorityQueue plugs that ordering into a heap base whose entries store their own heap index.
 * HeapEntry objects and whole NodeSearchState bundles, each holding visited flags, entry slots and
 * a queue, are rented from stack-based pools and reinitialized on every rent. TriggerSubscription
 * links a network to an element event and is recycled through an intrusive free list. The file
 * also holds a transit event payload and neural-trainer settings.
 */
namespace App.Collections {
	internal readonly struct PathPriority : System.IComparable<PathPriority> {
		public readonly LinkPair Endpoints;
		public readonly double Distance;
		public readonly double Estimate;
		public readonly double Tiebreaker;

		public PathPriority(App.Containers.LinkRuntime first, App.Containers.LinkRuntime second, double distance, double estimate, double tiebreaker) {
			Endpoints = new LinkPair(first, second);
			Distance = distance;
			Estimate = estimate;
			Tiebreaker = tiebreaker;
		}

		public static PathPriority Infinity() {
			return infinityValue;
		}
		/// <summary>
		/// Distance is never compared. Two priorities with Estimate 5 are ranked by Tiebreaker
		/// alone, so tiebreakers 1 and 2 give -1, while unequal estimates such as 4 against 5 are
		/// decided by Estimate.
		/// </summary>
		public int CompareTo(PathPriority other) {
			if (Estimate == other.Estimate) {
				return Tiebreaker.CompareTo(other.Tiebreaker);
			}
			return Estimate.CompareTo(other.Estimate);
		}
		/// <summary>
		/// One shared instance with null endpoints and every number infinite; it ranks after any
		/// priority whose Estimate is finite.
		/// </summary>
		static readonly PathPriority infinityValue = new PathPriority(null, null, double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
	}
}
namespace App.Collections {
	internal class PathPriorityQueue : Csv.PriorityHeapBase<HeapEntry, PathPriority> {
		protected override void AssignHeapIndex(HeapEntry entry, int index) {
			entry.SetHeapIndex(index);
		}
		protected override int GetHeapIndex(HeapEntry entry) {
			return entry.GetHeapIndex();
		}
		protected override PathPriority GetPriorityOf(HeapEntry entry) {
			return entry.priority;
		}
		protected override PathPriority UnknownPriority {
			get {
				return PathPriority.Infinity();
			}
		}
		/// <summary>
		/// Ties go to the first argument, because a CompareTo result of 0 takes the first branch.
		/// </summary>
		protected override PathPriority MinimumOf(PathPriority first, PathPriority second) {
			if (first.CompareTo(second) <= 0) {
				return first;
			}
			return second;
		}
		protected override int Compare(HeapEntry first, HeapEntry second) {
			return first.priority.CompareTo(second.priority);
		}

		// The path search adds, counts, pops and re-sorts entries under these names.
		public void A(HeapEntry entry) => Add(entry);

		public int a() => Count;

		public HeapEntry C() => Pop();

		/// <summary>Puts an entry whose priority was lowered in place back in order.</summary>
		public void a(HeapEntry entry) => Refresh(entry);
	}
}
namespace App.Collections {
	internal class HeapEntry {
		int nodeId;
		int heapIndex;

		internal PathPriority priority;

		internal HeapEntry() {
		}

		/// <summary>
		/// The heap index goes back to 0, so a pooled entry carries no position from its previous
		/// use.
		/// </summary>
		public void Initialize(int id, PathPriority value) {
			SetNodeId(id);
			priority = value;
			SetHeapIndex(0);
		}
		public int GetNodeId() {
			return nodeId;
		}
		void SetNodeId(int id) {
			nodeId = id;
		}
		public int GetHeapIndex() {
			return heapIndex;
		}
		internal void SetHeapIndex(int index) {
			heapIndex = index;
		}
	}
	internal class HeapEntryPool {
		readonly System.Collections.Generic.Stack<HeapEntry> pool = [];
		/// <summary>
		/// Popped entries are reinitialized here, so the node id and priority left behind by Return
		/// never reach a caller; the stack has no size limit.
		/// </summary>
		public HeapEntry Rent(int id, PathPriority value) {
			HeapEntry entry;
			if (pool.Count == 0) {
				entry = new HeapEntry();
			} else {
				entry = pool.Pop();
			}
			entry.Initialize(id, value);
			return entry;
		}
		public void Return(HeapEntry entry) {
			pool.Push(entry);
		}
	}
	internal class NodeSearchState {
		/// <summary>
		/// This runs on every rent, so each reused state has both arrays passed through
		/// ResizeAndClear with the new size, and its queue's b called, before the search uses it.
		/// </summary>
		public void Resize(int size) {
			Csv.ArrayGrowth.ResizeAndClear<bool>(ref visited, size);
			Csv.ArrayGrowth.ResizeAndClear<HeapEntry>(ref entries, size);
			GetQueue().b();
		}
		public bool[] GetVisited() {
			return visited;
		}
		public HeapEntry[] GetEntries() {
			return entries;
		}
		public PathPriorityQueue GetQueue() {
			return queue;
		}
		/// <summary>
		/// The queue object is created once per state and kept across rentals.
		/// </summary>
		readonly PathPriorityQueue queue = new PathPriorityQueue();
		bool[] visited = System.Array.Empty<bool>();
		HeapEntry[] entries = System.Array.Empty<HeapEntry>();
	}
	internal class NodeSearchStatePool {

		readonly System.Collections.Generic.Stack<NodeSearchState> pool = [];

		public NodeSearchState Rent(int size) {
			NodeSearchState state;
			if (pool.Count == 0) {
				state = new NodeSearchState();
			} else {
				state = pool.Pop();
			}
			state.Resize(size);
			return state;
		}

		public void Return(NodeSearchState state) {
			pool.Push(state);
		}

		// The path search rents and returns its state under these names.
		public NodeSearchState A(int size) => Rent(size);

		public void A(NodeSearchState state) => Return(state);
	}
	internal class TriggerSubscription {
		App.Inventory.NetworkRunSpace route;
		Constraints.ElementEvent triggerSource;
		Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType updateType;
		TriggerSubscription? nextInPool;
		Constraints.EventTrigger? subscription;
		/// <summary>
		/// Created once in the constructor, so the same delegate instance is passed to every
		/// Subscribe across pooled reuse.
		/// </summary>
		readonly System.EventHandler<Constraints.EventFiredArgs> triggerHandler;

		public TriggerSubscription() {
			triggerHandler = OnTriggerFired;
		}

		public void Subscribe(App.Inventory.NetworkRunSpace network, Constraints.ElementEvent trigger, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> triggerConditionPropertyInstance, Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType type, App.Definitions.TableSource tableSource, int index) {
			SetRoute(network);
			SetTriggerSource(trigger);
			SetUpdateType(type);
			// Route and update type are stored before subscribing, because OnTriggerFired reads
			// both.
			subscription = trigger.Subscribe(network, triggerConditionPropertyInstance, tableSource, index, triggerHandler, false);
		}

		public App.Inventory.NetworkRunSpace GetRoute() {
			return route;
		}
		void SetRoute(App.Inventory.NetworkRunSpace network) {
			route = network;
		}
		public Constraints.ElementEvent GetTriggerSource() {
			return triggerSource;
		}
		void SetTriggerSource(Constraints.ElementEvent trigger) {
			triggerSource = trigger;
		}
		public Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType GetUpdateType() {
			return updateType;
		}
		void SetUpdateType(Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType type) {
			updateType = type;
		}
		public TriggerSubscription? GetNextInPool() {
			return nextInPool;
		}
		public void SetNextInPool(TriggerSubscription? next) {
			nextInPool = next;
		}

		public void Unsubscribe() {
			// Route is cleared first, so a firing that reaches OnTriggerFired after this point
			// finds no route and does nothing.
			SetRoute(null);
			subscription?.GetTrigger().Unsubscribe(subscription);
			SetTriggerSource(null);
			subscription = null;
		}

		void OnTriggerFired(object? sender, Constraints.EventFiredArgs args) {
			GetRoute()?.Update(GetUpdateType(), true);
		}
	}
	internal class TriggerSubscriptionPool {
		TriggerSubscription? freeList;

		/// <summary>
		/// Pops the head of the free list, or makes a new subscription when the list is empty,
		/// clears its pool link and subscribes it. Release unsubscribes a subscription before
		/// pushing it back as the new head.
		/// </summary>
		public TriggerSubscription Acquire(App.Inventory.NetworkRunSpace network, Constraints.ElementEvent trigger, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> triggerConditionPropertyInstance, Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType type, App.Definitions.TableSource tableSource, int index) {
			TriggerSubscription subscription;
			if (freeList is null) {
				subscription = new TriggerSubscription();
			} else {
				subscription = freeList;
				freeList = subscription.GetNextInPool();
				subscription.SetNextInPool(null);
			}
			subscription.Subscribe(network, trigger, triggerConditionPropertyInstance, type, tableSource, index);
			return subscription;
		}

		public void Release(TriggerSubscription subscription) {
			subscription.Unsubscribe();
			subscription.SetNextInPool(freeList);
			freeList = subscription;
		}
	}
}
namespace App.Collections {
	using App.Containers;
	/// <summary>
	/// Immutable payload naming the node, the entity passing through it and an IsBlocked flag.
	/// </summary>
	internal class NodeTransitEventArgs : System.EventArgs {
		public readonly TransferNode Node;
		public readonly TravelingEntity Entity;
		public readonly bool IsBlocked;
		public NodeTransitEventArgs(TransferNode node, TravelingEntity entity, bool isBlocked) {
			Node = node;
			Entity = entity;
			IsBlocked = isBlocked;
		}
	}
}
namespace App.Collections {
	internal static class NeuralTrainerConstants {
		public const string TrainerExecutable = "DorvetecNeuralNetworkTrainer.exe";
		public const string TrainerName = "NeuralNetworkTrainer";
		public const int MaxIterations = 1000;
		/// <summary>
		/// Unlike the constants around it, this is a mutable static field, so it can be switched at
		/// run time and the change is seen process-wide.
		/// </summary>
		public static bool EnableTraining = true;

		public static class TrainingDefaults {
			public const int HiddenUnits = 15;
			public const int InputUnits = 15;
			public const int MaxEpochs = 1000;
			public const Dorvetec.Engine.NeuralNetworks.OptimizerType Optimizer = Dorvetec.Engine.NeuralNetworks.OptimizerType.Adam;
			public const double LearningRate = 0.01;
			public const double Beta1 = 0.9;
			public const double MomentumDecay = 0.9;
			public const double Beta2 = 0.999;
			public const double WeightDecay = 0.0001;
			public const int PatienceEpochs = 10;
			public const int WarmupEpochs = 0;
			public const int BatchSize = 32;
		}
	}
}
