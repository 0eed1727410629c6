/*
 * Tracks the capacity, reservations and stock of one storage element during a simulation run.
 * Three double states hold the capacity levels, and each Available value subtracts the matching
 * reserved and outbound totals from its level. ReserveStock and ReleaseStock validate the
 * quantity, check room with CanReserveOnHand or CanReserveWithin, choose stock quants through
 * TrySelectLocations, and then PutawayStock or ConsumeStock change the quant quantity, the three
 * reserved totals and the per-stock-type dictionaries. Each change is also forwarded to every
 * registered StorageGroup observer. Quants sit in the Quants queue and in a quant-to-queue-item
 * dictionary, which CreateQuant and RemoveQuant keep in step.
 */
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Model;
using App.Support2;
using App.Tokens;
using ProcessSteps;
using Resources;
using Dorvetec.Engine.Materials.Storage;
using Dorvetec.DorvetecEnums;
using StepDefinitions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace App.Storage
{
	/// <summary>
	/// Base run space for storage elements.
	/// </summary>
	class StorageRunSpaceBase : ElementRunSpace
	{
		/// <summary>
		/// Stock quants held here; TrySelectLocations and GetRankingSnapshot walk it in the queue's
		/// own order, so that order decides which quant is chosen first.
		/// </summary>
		private readonly LinkedQueue<StockQuant2> _stockLocationsInUse;

		/// <summary>
		/// Read-only view over _allocations, handed out through Allocations so callers cannot
		/// change the list directly.
		/// </summary>
		private readonly ReadOnlyList<Marker> _allocationsView;

		/// <summary>
		/// The element cast to StorageBinInstance; Initialize reads the three capacity properties
		/// from it.
		/// </summary>
		private readonly StorageBinInstance _storageBin;

		/// <summary>
		/// Last seen values of the three capacity states; the Occupancy handlers push only the
		/// change since these values to observers.
		/// </summary>
		private double _lastOnHandLevel;
		private double _lastOnOrderLevel;
		private double _lastInTransitLevel;
		/// <summary>
		/// Running totals of capacity used by stored stock, changed by PutawayStock and
		/// ConsumeStock through the Adjust methods and rounded to 1e-08 on each change.
		/// </summary>
		private double _reservedOnHand;
		private double _reservedOnOrder;
		private double _reservedInTransit;
		private double _outboundOnHand;
		private double _outboundOnOrder;
		private double _outboundInTransit;
		/// <summary>
		/// Raised by AddOnHandQuantity so GetRankingSnapshot rebuilds its cached list only after
		/// on-hand stock has changed.
		/// </summary>
		private bool _rankingSnapshotOutdated;

		/// <summary>
		/// Observers; every Adjust, Add, quant and allocation change is repeated to each of them in
		/// list order.
		/// </summary>
		private readonly List<StorageGroup> _storageEvents = new List<StorageGroup>();
		/// <summary>
		/// Per-stock-type totals; a type with no entry reads as 0 through the getters.
		/// </summary>
		private readonly Dictionary<InventoryElementRunSpace, double> _onHandPerStockType = new Dictionary<InventoryElementRunSpace, double>();
		private readonly Dictionary<InventoryElementRunSpace, double> _onOrderPerStockType = new Dictionary<InventoryElementRunSpace, double>();
		private readonly Dictionary<InventoryElementRunSpace, double> _reservedPerStockType = new Dictionary<InventoryElementRunSpace, double>();
		private readonly Dictionary<InventoryElementRunSpace, double> _outboundPerStockType = new Dictionary<InventoryElementRunSpace, double>();
		/// <summary>
		/// Maps each quant held here to its queue item, so RemoveQuant can take it out of Quants
		/// and ContainsQuant can test membership without walking the queue.
		/// </summary>
		private readonly Dictionary<StockQuant2, QueueItem<StockQuant2>> _queueItemsByStockQuant = new Dictionary<StockQuant2, QueueItem<StockQuant2>>();
		private readonly List<(double, Color)> _utilizedLocationsAreaList = new List<(double, Color)>();
		private readonly List<Marker> _allocations = new List<Marker>();

		public StorageRunSpaceBase(ObjectRunSpace objectRunSpace, SimulationRun simulationRun, Element element) : base(objectRunSpace, simulationRun, element)
		{
			// The element must be a StorageBinInstance, or this cast throws InvalidCastException.
			_storageBin = (StorageBinInstance)element;

			// OnHandLevel, OnOrderLevel and InTransitLevel are tied to the volume, weight and
			// location handlers respectively; each handler turns a state change into a delta for
			// the observers.
			OnHandLevel.SubscribeStateChange(new ContextAction(OccupancyVolumeChanged), null);
			OnOrderLevel.SubscribeStateChange(new ContextAction(OccupancyWeightChanged), null);
			InTransitLevel.SubscribeStateChange(new ContextAction(OccupancyLocationChanged), null);

			// The queue is built on the context's SiteSet, the same pool CreateQuant takes queue
			// items from and RemoveQuant returns them to.
			_stockLocationsInUse = new LinkedQueue<StockQuant2>(GetRunSpaceContext().SiteSet);
			_allocationsView = ItemSetFactory.CreateReadOnly<Marker>(_allocations);
		}

		public override void Initialize(bool initByDorvetec, bool initInRunTime)
		{
			base.Initialize(initByDorvetec, initInRunTime);

			// Only when initByDorvetec is true are the capacities evaluated from the bin's
			// properties in this run space, the reserved totals reset to 0 and the quant queue
			// drained.
			if (initByDorvetec)
			{
				OnHandLevel.SetValue((double)_storageBin.GetVolumeCapacityProperty().EvaluateDouble(this, ParentObjectRunSpace2));
				OnOrderLevel.SetValue((double)_storageBin.GetWeightCapacityProperty().EvaluateDouble(this, ParentObjectRunSpace2));
				InTransitLevel.SetValue((double)_storageBin.GetTotalCapacityProperty().EvaluateDouble(this, ParentObjectRunSpace2));

				_reservedOnHand = 0;
				_reservedOnOrder = 0;
				_reservedInTransit = 0;

				Quants.Drain(QueueRanking.FirstInFirstOut);
			}
		}

		/// <summary>
		/// The states are found by position, so the element's state list must hold these three
		/// double states at indexes 0, 1 and 2.
		/// </summary>
		public DoubleState OnHandLevel => (DoubleState)StateRunSpaces[0];
		public DoubleState OnOrderLevel => (DoubleState)StateRunSpaces[1];
		public DoubleState InTransitLevel => (DoubleState)StateRunSpaces[2];

		/// <summary>
		/// No clamping is applied: with level 100, reserved 30 and outbound 10 the result is 60,
		/// and it turns negative once reserved plus outbound exceed the level.
		/// </summary>
		public double AvailableOnHand => OnHandLevel.GetValue() - ReservedOnHand - OutboundOnHand;

		public double AvailableOnOrder => OnOrderLevel.GetValue() - ReservedOnOrder - OutboundOnOrder;

		public double AvailableInTransit => InTransitLevel.GetValue() - ReservedInTransit - OutboundInTransit;

		public LinkedQueue<StockQuant2> Quants => _stockLocationsInUse;

		public double ReservedOnHand
		{
			get => _reservedOnHand;
		}

		/// <summary>
		/// NaN is ignored; any other value, negative included, is added and the sum rounded to
		/// 1e-08 so repeated add and subtract pairs return to exact totals, while the unrounded
		/// delta goes to each observer as used quantity.
		/// </summary>
		internal void AdjustReservedOnHand(double value)
		{
			if (double.IsNaN(value))
			{
				return;
			}

			_reservedOnHand = FloatComparer.Round(_reservedOnHand + value, 1e-08);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddUsedQuantity(value);
			}
		}

		public double ReservedOnOrder
		{
			get => _reservedOnOrder;
		}

		/// <summary>
		/// Same pattern as AdjustReservedOnHand for the second dimension; observers receive the
		/// delta as used weight.
		/// </summary>
		internal void AdjustReservedOnOrder(double value)
		{
			if (double.IsNaN(value))
			{
				return;
			}

			_reservedOnOrder = FloatComparer.Round(_reservedOnOrder + value, 1e-08);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddUsedWeight(value);
			}
		}

		public double ReservedInTransit
		{
			get => _reservedInTransit;
		}

		/// <summary>
		/// Same pattern for the third dimension; observers receive the delta as used volume.
		/// </summary>
		internal void AdjustReservedInTransit(double value)
		{
			if (double.IsNaN(value))
			{
				return;
			}

			_reservedInTransit = FloatComparer.Round(_reservedInTransit + value, 1e-08);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddUsedVolume(value);
			}
		}

		public ReadOnlyList<Marker> Allocations => _allocationsView;

		public double OutboundOnHand
		{
			get => _outboundOnHand;
		}

		/// <summary>
		/// Outbound totals change only through these three methods; NaN is ignored and observers
		/// receive the delta as reserved quantity.
		/// </summary>
		internal void AdjustOutboundOnHand(double value)
		{
			if (double.IsNaN(value))
			{
				return;
			}

			_outboundOnHand = FloatComparer.Round(_outboundOnHand + value, 1e-08);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddReservedQuantity(value);
			}
		}

		public double OutboundOnOrder
		{
			get => _outboundOnOrder;
		}

		/// <summary>
		/// Observers receive this delta as reserved weight.
		/// </summary>
		internal void AdjustOutboundOnOrder(double value)
		{
			if (double.IsNaN(value))
			{
				return;
			}

			_outboundOnOrder = FloatComparer.Round(_outboundOnOrder + value, 1e-08);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddReservedWeight(value);
			}
		}

		public double OutboundInTransit
		{
			get => _outboundInTransit;
		}

		/// <summary>
		/// Observers receive this delta as reserved volume.
		/// </summary>
		internal void AdjustOutboundInTransit(double value)
		{
			if (double.IsNaN(value))
			{
				return;
			}

			_outboundInTransit = FloatComparer.Round(_outboundInTransit + value, 1e-08);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddReservedVolume(value);
			}
		}

		/// <summary>
		/// Returns the on-hand quantity for a particular stock type.
		/// </summary>
		/// <param name="stockType"></param>
		/// <returns></returns>
		public double GetOnHandQuantity(InventoryElementRunSpace stockType)
		{
			// A null type yields 0, and for an unknown type TryGetValue leaves result at its
			// default of 0.
			if (stockType == null)
			{
				return 0.0;
			}

			_onHandPerStockType.TryGetValue(stockType, out var result);

			return result;
		}

		/// <summary>
		/// The first value for a type is stored as given; later sums are rounded to 1e-08.
		/// </summary>
		internal void AddOnHandQuantity(InventoryElementRunSpace stockType, double value)
		{
			if (stockType == null || double.IsNaN(value))
			{
				return;
			}

			if (_onHandPerStockType.TryGetValue(stockType, out var result))
			{
				_onHandPerStockType[stockType] = FloatComparer.Round(result + value, 1e-08);
			}
			else
			{
				_onHandPerStockType.Add(stockType, value);
			}

			// The same delta also moves the per-type reserved total, so that total equals
			// everything added here minus everything added through AddOnOrderQuantity.
			_rankingSnapshotOutdated = true;
			ReservedVolume(stockType, value);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddReceived(stockType, value);
			}
		}

		/// <summary>
		/// Returns the on-order quantity for a particular stock type.
		/// </summary>
		/// <param name="stockType"></param>
		/// <returns></returns>
		public double GetOnOrderQuantity(InventoryElementRunSpace stockType)
		{
			if (stockType == null)
			{
				return 0.0;
			}

			_onOrderPerStockType.TryGetValue(stockType, out var result);

			return result;
		}

		internal void AddOnOrderQuantity(InventoryElementRunSpace stockType, double value)
		{
			if (stockType == null || double.IsNaN(value))
			{
				return;
			}

			if (_onOrderPerStockType.TryGetValue(stockType, out var result))
			{
				_onOrderPerStockType[stockType] = FloatComparer.Round(result + value, 1e-08);
			}
			else
			{
				_onOrderPerStockType.Add(stockType, value);
			}

			// Subtracts the value from the per-type reserved total, so a positive on-order amount
			// lowers what CanReserveWithin will allow for that type.
			ReservedVolume(stockType, -value);
			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddShipped(stockType, value);
			}
		}

		/// <summary>
		/// Returns the reserved quantity for a particular stock type.
		/// </summary>
		/// <param name="stockType"></param>
		/// <returns></returns>
		public double GetReservedQuantity(InventoryElementRunSpace stockType)
		{
			if (stockType == null)
			{
				return 0.0;
			}

			_reservedPerStockType.TryGetValue(stockType, out var result);

			return result;
		}

		/// <summary>
		/// Returns the outbound quantity for a particular stock type.
		/// </summary>
		/// <param name="stockType"></param>
		/// <returns></returns>
		public double GetOutboundQuantity(InventoryElementRunSpace stockType)
		{
			if (stockType == null)
			{
				return 0.0;
			}

			_outboundPerStockType.TryGetValue(stockType, out var result);

			return result;
		}

		/// <summary>
		/// Unlike the on-hand and on-order adders, this leaves the per-type reserved total and the
		/// snapshot flag untouched.
		/// </summary>
		internal void AddOutboundQuantity(InventoryElementRunSpace stockType, double value)
		{
			if (stockType == null || double.IsNaN(value))
			{
				return;
			}

			if (_outboundPerStockType.TryGetValue(stockType, out var result))
			{
				_outboundPerStockType[stockType] = FloatComparer.Round(result + value, 1e-08);
			}
			else
			{
				_outboundPerStockType.Add(stockType, value);
			}

			foreach (StorageGroup storageEvent in _storageEvents)
			{
				storageEvent.AddAdjusted(stockType, value);
			}
		}

		/// <summary>
		/// Checks if the storage can accommodate the desired quantity for a particular stock type.
		/// </summary>
		/// <param name="stockType"></param>
		/// <param name="desiredVolume"></param>
		/// <param name="selectableVolume"></param>
		/// <param name="stockAreaReserved"></param>
		/// <param name="stockWeightReserved"></param>
		/// <param name="stockLocationReserved"></param>
		/// <returns></returns>
		public bool CanReserveOnHand(InventoryElementRunSpace stockType, double desiredVolume, out double selectableVolume,
			double stockAreaReserved = 0, double stockWeightReserved = 0, double stockLocationReserved = 0)
		{
			// For each dimension, the number of units that fit is the available capacity, minus
			// extra already earmarked by the caller, divided by the stock type's per-unit factor;
			// a factor of 0 or less gives infinity so that dimension sets no limit. Example:
			// AvailableOnHand 50 with factor 2 gives 25, AvailableOnOrder 100 with factor 10 gives
			// 10, a zero third factor gives infinity, so selectableVolume is 10.
			var stockAreaQuantity = stockType.GetReorderLevel() > 0d
				? (AvailableOnHand - stockAreaReserved) / stockType.GetReorderLevel()
				: double.PositiveInfinity;
			var weightQuantity = stockType.GetSafetyStockLevel() > 0d
				? (AvailableOnOrder - stockWeightReserved) / stockType.GetSafetyStockLevel()
				: double.PositiveInfinity;
			var stockLocationQuantity = stockType.GetMaximumStockLevel() > 0d
				? (AvailableInTransit - stockLocationReserved) / stockType.GetMaximumStockLevel()
				: double.PositiveInfinity;

			selectableVolume = Math.Min(Math.Min(stockAreaQuantity, weightQuantity), stockLocationQuantity);

			// A desired 0 always passes; otherwise the limit must be positive and the desired
			// amount below it or equal within tolerance, so with limit 10 a request of 10 passes
			// and 10.5 fails.
			return desiredVolume == 0 || (selectableVolume > 0 && (desiredVolume < selectableVolume || FloatComparer.AreEqual(desiredVolume, selectableVolume, 1e-09, 1e-12)));
		}

		/// <summary>
		/// Checks if the desired quantity lies within the reserved quantity of a particular stock type.
		/// </summary>
		/// <param name="stockType"></param>
		/// <param name="desiredVolume"></param>
		/// <param name="selectableVolume"></param>
		/// <returns></returns>
		public bool CanReserveWithin(InventoryElementRunSpace stockType, double desiredVolume, out double selectableVolume)
		{
			// The limit is the per-type reserved total, so for a type never stored here only a
			// desired 0 passes.
			selectableVolume = GetReservedQuantity(stockType);

			return desiredVolume == 0 || (selectableVolume > 0 && (desiredVolume < selectableVolume || FloatComparer.AreEqual(desiredVolume, selectableVolume, 1e-09, 1e-12)));
		}

		internal void ReserveStock(TokenRunSpace tokenRunSpace, InventoryElementRunSpace stockType, double quantity, ResolvedSlot<ExpressionProperty> stockQuantSelectionConditionPropertyInstance, int newStockRank)
		{
			// NaN, zero and negative quantities change nothing and are only traced.
			if (double.IsNaN(quantity) || quantity <= 0)
			{
				if (tokenRunSpace.TraceFlag)
				{
					var msg = string.Format(ResourceStrings._1_is_an_invalid_Material_Volume_for_Storage_2, quantity, stockType.HierarchicalName, HierarchicalName);
					tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
				}

				return;
			}

			if (CanReserveOnHand(stockType, quantity, out _))
			{
				StockQuant2 dest;
				// In putaway mode TrySelectLocations gives the whole quantity to the first
				// matching quant, so the selection holds at most one entry; the pooled sample is
				// released once its quant has been read.
				if (TrySelectLocations(StockReservationType.Putaway, tokenRunSpace, stockType, quantity, stockQuantSelectionConditionPropertyInstance, newStockRank, out var selection)
					&& selection != null)
				{
					dest = selection.First().GetStockQuant();
					GetRunSpaceContext().GetSamplePool().Release(selection);
				}
				else
				{
					// Without a matching existing quant, a fresh quant is acquired for the type.
					dest = CreateQuant(tokenRunSpace, stockType);
				}

				PutawayStock(tokenRunSpace, quantity, dest);
			}
			else if (tokenRunSpace.TraceFlag)
			{
				// When capacity is short nothing is stored; the refusal is only traced.
				var msg = string.Format(ResourceStrings._1_is_too_large_a_unit_of_Material_Volume_for_Storage_2, quantity, stockType.HierarchicalName, HierarchicalName);
				tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
			}
		}

		internal void ConsumeAllocation(TokenRunSpace tokenRunSpace, Marker allocation)
		{
			// Quantity and quant are read from the marker before Detach, then added to that quant
			// as a putaway.
			var quantity = allocation.GetQuantity();
			var dest = allocation.GetStockQuant();
			allocation.Detach(tokenRunSpace);
			PutawayStock(tokenRunSpace, quantity, dest);
		}

		internal void ReleaseStock(TokenRunSpace tokenRunSpace, InventoryElementRunSpace stockType, double quantity, ResolvedSlot<ExpressionProperty> stockQuantSelectionConditionPropertyInstance, int newStockRank)
		{
			if (double.IsNaN(quantity) || quantity <= 0)
			{
				if (tokenRunSpace.TraceFlag)
				{
					var msg = string.Format(ResourceStrings._1_is_an_invalid_Material_Volume_to_release_from_Storage_2, quantity, stockType.HierarchicalName, HierarchicalName);
					tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
				}

				return;
			}

			// Both checks must pass: the per-type reserved total must cover the quantity, and
			// removal-mode selection must find enough available quantity across quants of the
			// type.
			if (!CanReserveWithin(stockType, quantity, out _) || !TrySelectLocations(StockReservationType.Removal, tokenRunSpace, stockType, quantity, stockQuantSelectionConditionPropertyInstance, newStockRank, out var selection))
			{
				if (tokenRunSpace.TraceFlag)
				{
					var msg = string.Format(ResourceStrings._1_is_too_large_a_unit_of_Material_Volume_to_release_from_Storage_2, quantity, stockType.HierarchicalName, HierarchicalName);
					tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
				}

				return;
			}

			// Each portion is first marked reserved on its quant and counted on order, then the
			// second loop undoes both and consumes it. Example: 5 stored, release 3 from one
			// quant: the per-type reserved total goes 5, then 2 after the first loop, back to 5,
			// then 2 after ConsumeStock.
			if (selection != null)
			{
				foreach (var selectable in selection)
				{
					var location = selectable.GetStockQuant();
					location.SetReservedQuantity(location.ReservedQuantity() + selectable.GetQuantity());
					AddOnOrderQuantity(stockType, selectable.GetQuantity());
				}

				foreach (var selectable in selection)
				{
					selectable.GetStockQuant().SetReservedQuantity(FloatComparer.Round(selectable.GetStockQuant().ReservedQuantity() - selectable.GetQuantity(), 1e-08));
					AddOnOrderQuantity(stockType, -selectable.GetQuantity());
					ConsumeStock(tokenRunSpace, selectable.GetQuantity(), selectable.GetStockQuant());

					// If the pooled selection's owner is not this run space, only the first
					// portion is consumed.
					if (selection.GetOwner() != this)
					{
						break;
					}
				}

				GetRunSpaceContext().GetSamplePool().Release(selection);
			}
		}

		/// <summary>
		/// Takes the marker's quantity out of its quant after detaching the marker, following the
		/// same path as a release.
		/// </summary>
		internal void ReturnAllocation(TokenRunSpace tokenRunSpace, Marker allocation)
		{
			var quantity = allocation.GetQuantity();
			var source = allocation.GetStockQuant();
			allocation.Detach(tokenRunSpace);
			ConsumeStock(tokenRunSpace, quantity, source);
		}

		internal StockQuant2 CreateQuant(TokenRunSpace tokenRunSpace, InventoryElementRunSpace stockType)
		{
			// Trace output follows the token's flag, or this storage's own flag when no token is
			// given.
			var bin = GetRunSpaceContext().GetStockQuantPool().Acquire(this, stockType);

			if (tokenRunSpace?.TraceFlag ?? (TraceFlag))
			{
				var msg = string.Format(ResourceStrings.Acquired_new_location_for_stock_type_0_stock_location_1_Storage_2, bin.GetName(), bin.StockType().HierarchicalName, HierarchicalName);
				traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
			}

			// The quant is wrapped in a queue item, enqueued with the current time and recorded in
			// the dictionary; Add throws if the quant is already held here.
			var queueItem = GetRunSpaceContext().SiteSet.Acquire(bin);
			Quants.Enqueue(queueItem, GetTimeSource().GetCurrentTime());
			_queueItemsByStockQuant.Add(bin, queueItem);

			foreach (var storageEvent in _storageEvents)
			{
				storageEvent.AddPlacement(bin);
			}

			// Called after the queue and observers are updated, pairing with
			// NotifyReferenceRemoved in RemoveQuant or ConsumeStock.
			bin.NotifyReferenceAdded();

			return bin;
		}

		internal bool RemoveQuant(TokenRunSpace tokenRunSpace, StockQuant2 stockLocation, bool allowNotify = true)
		{
			// A quant is released only when both its quantity and pending quantity are 0 or less
			// and it belongs here; otherwise nothing changes and false is returned.
			if (stockLocation.Quantity() <= 0 && stockLocation.PendingQuantity() <= 0 && _queueItemsByStockQuant.TryGetValue(stockLocation, out var resource))
			{
				if (tokenRunSpace?.TraceFlag ?? (TraceFlag))
				{
					var msg = string.Format(ResourceStrings.Released_stock_location_0_of_Storage_1, stockLocation.GetName(), stockLocation.StockType().HierarchicalName, HierarchicalName);
					traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
				}

				Quants.Remove(resource);
				GetRunSpaceContext().SiteSet.Release(resource);
				_queueItemsByStockQuant.Remove(stockLocation);

				foreach (var storageEvent in _storageEvents)
				{
					storageEvent.RemovePlacement(stockLocation);
				}

				// With allowNotify false the caller must call NotifyReferenceRemoved itself;
				// ConsumeStock does so after the host has used the quant.
				if (allowNotify)
				{
					stockLocation.NotifyReferenceRemoved();
				}

				return true;
			}

			return false;
		}

		internal bool ContainsQuant(StockQuant2 stockLocation)
		{
			return _queueItemsByStockQuant.ContainsKey(stockLocation);
		}

		internal void AddAllocation(Marker allocation)
		{
			// Duplicates are not checked; a marker added twice is listed twice and removing it
			// takes out only one entry.
			_allocations.Add(allocation);

			foreach (var storageEvent in _storageEvents)
			{
				storageEvent.AddMarker(allocation);
			}
		}

		internal void RemoveAllocation(Marker allocation)
		{
			_allocations.Remove(allocation);

			foreach (var storageEvent in _storageEvents)
			{
				storageEvent.RemoveMarker(allocation);
			}
		}

		/// <summary>
		/// Returns the quantity and color of each stock quant in storage.
		/// </summary>
		/// <returns></returns>
		public List<(double, Color)> GetRankingSnapshot()
		{
			// Each entry pairs a quant's quantity times its type's reorder level, the on-hand
			// capacity it uses, with the type's status colour; the same cached list instance is
			// returned every time and is cleared and refilled on rebuild.
			if (_rankingSnapshotOutdated)
			{
				_utilizedLocationsAreaList.Clear();
				using var stockLocations = Quants.Enumerate();
				while (stockLocations.MoveNext())
				{
					var stockLocation = stockLocations.Current.GetItem();
					_utilizedLocationsAreaList.Add((stockLocation.Quantity() * stockLocation.StockType().GetReorderLevel(), stockLocation.StockType().GetStatusColor()));
				}

				_rankingSnapshotOutdated = false;
			}

			return _utilizedLocationsAreaList;
		}

		internal bool AddObserver(StorageGroup stockRankChangeListener)
		{
			// The listener is added before LinkItem and stays in the list even when LinkItem
			// returns false.
			_storageEvents.Add(stockRankChangeListener);

			if (!stockRankChangeListener.LinkItem(this))
			{
				return false;
			}

			return true;
		}

		internal void RemoveObserver(StorageGroup stockRankChangeListener)
		{
			// Unlinks after removing from the list, so the listener gets no further deltas from
			// this run space.
			_storageEvents.Remove(stockRankChangeListener);
			stockRankChangeListener.UnlinkItem(this);
		}

		public override void Clear(ResultKind clearPurpose)
		{
			// For these purposes each observer detaches itself; RemoveChildItem must take it out
			// of _storageEvents, or this loop never ends.
			if (clearPurpose == ResultKind.Member1 || clearPurpose == ResultKind.Member2)
			{
				while (_storageEvents.Count > 0)
				{
					_storageEvents[0].RemoveChildItem(this);
				}
			}

			// The per-type totals, quant map and snapshot are emptied before the base class clears
			// its own state.
			_storageEvents.Clear();
			_onHandPerStockType.Clear();
			_onOrderPerStockType.Clear();
			_reservedPerStockType.Clear();
			_outboundPerStockType.Clear();
			_queueItemsByStockQuant.Clear();
			_utilizedLocationsAreaList.Clear();
			_rankingSnapshotOutdated = false;

			base.Clear(clearPurpose);
		}

		private void PutawayStock(TokenRunSpace tokenRunSpace, double quantity, StockQuant2 dest)
		{
			if (tokenRunSpace.TraceFlag)
			{
				var msg = string.Format(ResourceStrings._0_of_Material_Volume_added_to_stock_in_1_of_Storage_2, quantity, dest.StockType().HierarchicalName, dest.GetName(), HierarchicalName);
				tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
			}

			// Each dimension grows by quantity times the type's per-unit factor; with quantity 4
			// and factors 2, 10 and 1 the three reserved totals rise by 8, 40 and 4.
			dest.SetQuantity(dest.Quantity() + quantity);
			AdjustReservedOnHand(quantity * dest.StockType().GetReorderLevel());
			AdjustReservedOnOrder(quantity * dest.StockType().GetSafetyStockLevel());
			AdjustReservedInTransit(quantity * dest.StockType().GetMaximumStockLevel());
			AddOnHandQuantity(dest.StockType(), quantity);

			((AddStockStep)tokenRunSpace.simulationHost).ApplyStockAdditionState(tokenRunSpace, dest);
		}

		private void ConsumeStock(TokenRunSpace tokenRunSpace, double minQuant, StockQuant2 source)
		{
			if (tokenRunSpace.TraceFlag)
			{
				var msg = string.Format(ResourceStrings._0_of_Material_Volume_taken_from_stock_in_1_of_Storage_2, minQuant, source.StockType().HierarchicalName, source.GetName(), HierarchicalName);
				tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
			}

			// The quant quantity is rounded so a full removal lands on exactly 0, which
			// RemoveQuant needs before it releases the quant.
			source.SetQuantity(FloatComparer.Round(source.Quantity() - minQuant, 1e-08));
			AdjustReservedOnHand(-minQuant * source.StockType().GetReorderLevel());
			AdjustReservedOnOrder(-minQuant * source.StockType().GetSafetyStockLevel());
			AdjustReservedInTransit(-minQuant * source.StockType().GetMaximumStockLevel());
			AddOnHandQuantity(source.StockType(), -minQuant);

			// RemoveQuant is told not to notify so the host, which must be a RemoveStockLogic,
			// still sees the quant; the reference is dropped only afterwards and only if it was
			// removed here.
			var hasOwnership = RemoveQuant(tokenRunSpace, source, false);
			((RemoveStockLogic)tokenRunSpace.simulationHost).ContinueWithStockReference(tokenRunSpace, source);

			if (hasOwnership)
			{
				source.NotifyReferenceRemoved();
			}
		}

		private bool TrySelectLocations(StockReservationType stockReservationType, TokenRunSpace tokenRunSpace, InventoryElementRunSpace stockType, double quantity, ResolvedSlot<ExpressionProperty> stockQuantSelectionConditionPropertyInstance, int newStockRank, out PooledSample selection)
		{
			selection = null;
			// A non-positive quantity fails at once with a null selection.
			if (quantity <= 0)
			{
				return false;
			}

			// The condition is tested once; only when it applies is the expression evaluated for
			// each quant, and quants giving 0 or less are skipped.
			var useStocksCondition = stockQuantSelectionConditionPropertyInstance.TestCondition(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, newStockRank);
			selection = GetRunSpaceContext().GetSamplePool().Acquire(this);
			var leftQuant = quantity;
			using (var stockLocationsUsed = Quants.Enumerate())
			{
				while (stockLocationsUsed.MoveNext())
				{
					var area = stockLocationsUsed.Current.GetItem();
					// Putaway accepts any quant of the type; removal also needs available quantity
					// above 0.
					if (area.StockType() == stockType && (stockReservationType == StockReservationType.Putaway || area.AvailableQuantity() > 0))
					{
						if (useStocksCondition && (double)stockQuantSelectionConditionPropertyInstance.Evaluate(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, (ElementRunSpace)area, newStockRank) <= 0)
						{
							continue;
						}

						// Putaway puts all that is left on the first match, ending the walk;
						// removal takes what each quant can give. Example: need 7 with available 3
						// and 5 gives portions 3 and 4.
						var quant = stockReservationType == StockReservationType.Putaway ? leftQuant : Math.Min(leftQuant, area.AvailableQuantity());
						selection.Add(new StockQuantSelection(area, quant));
						leftQuant = FloatComparer.Round(leftQuant - quant, 1e-08);
						if (leftQuant == 0)
						{
							break;
						}
					}
				}
			}

			// Not enough was found, so the partial selection goes back to the pool and false is
			// returned with a null selection.
			if (leftQuant > 0)
			{
				GetRunSpaceContext().GetSamplePool().Release(selection);
				selection = null;

				return false;
			}

			if (tokenRunSpace.TraceFlag)
			{
				foreach (var condition in selection)
				{
					var message = stockReservationType == StockReservationType.Putaway
						? ResourceStrings.Selected_existing_stock_in_0_of_Storage_1_for_addition_of_Material_Volume_2_for_stock_type_3
						: ResourceStrings.Selected_existing_stock_in_0_of_Storage_1_for_removal_of_Material_Volume_2_for_stock_type_3;
					var msg = string.Format(message, condition.GetStockQuant().GetName(), HierarchicalName, condition.GetQuantity(), stockType.HierarchicalName);
					tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, msg);
				}
			}

			return true;
		}

		private void OccupancyVolumeChanged(StateRunSpace valueList)
		{
			// A NaN or negative capacity is reported but still processed below.
			if (double.IsNaN(OnHandLevel.GetValue()) || OnHandLevel.GetValue() < 0)
			{
				ErrorReporter.Report(this, string.Format(ResourceStrings.Capacity_expression_0_evaluated_to_1, OnHandLevel.GetHierarchicalName(), OnHandLevel.GetValue()));
			}

			// The last value starts at 0, so the first set pushes the full capacity; a change from
			// 100 to 120 pushes 20 to each observer.
			var difference = OnHandLevel.GetValue() - _lastOnHandLevel;
			if (difference != 0)
			{
				_lastOnHandLevel = OnHandLevel.GetValue();
				foreach (var storageEvent in _storageEvents)
				{
					storageEvent.AddTotalQuantity(difference);
				}
			}
		}

		private void OccupancyWeightChanged(StateRunSpace valueList)
		{
			if (double.IsNaN(OnOrderLevel.GetValue()) || OnOrderLevel.GetValue() < 0)
			{
				ErrorReporter.Report(this, string.Format(ResourceStrings.Capacity_expression_0_evaluated_to_1, OnOrderLevel.GetHierarchicalName(), OnOrderLevel.GetValue()));
			}

			// Same delta logic for the weight capacity, pushed as total weight.
			var difference = OnOrderLevel.GetValue() - _lastOnOrderLevel;
			if (difference != 0)
			{
				_lastOnOrderLevel = OnOrderLevel.GetValue();
				foreach (var storageEvent in _storageEvents)
				{
					storageEvent.AddTotalWeight(difference);
				}
			}
		}

		private void OccupancyLocationChanged(StateRunSpace valueList)
		{
			if (double.IsNaN(InTransitLevel.GetValue()) || InTransitLevel.GetValue() < 0)
			{
				ErrorReporter.Report(this, string.Format(ResourceStrings.Capacity_expression_0_evaluated_to_1, InTransitLevel.GetHierarchicalName(), InTransitLevel.GetValue()));
			}

			// Same delta logic for the location capacity, pushed as total volume.
			var difference = InTransitLevel.GetValue() - _lastInTransitLevel;
			if (difference != 0)
			{
				_lastInTransitLevel = InTransitLevel.GetValue();
				foreach (var storageEvent in _storageEvents)
				{
					storageEvent.AddTotalVolume(difference);
				}
			}
		}

		private void ReservedVolume(InventoryElementRunSpace stockType, double value)
		{
			// Like the other per-type adders, the first value for a type is stored unrounded and
			// later sums are rounded to 1e-08.
			if (stockType == null || double.IsNaN(value))
			{
				return;
			}

			if (_reservedPerStockType.TryGetValue(stockType, out var result))
			{
				_reservedPerStockType[stockType] = FloatComparer.Round(result + value, 1e-08);
				return;
			}

			_reservedPerStockType.Add(stockType, value);
		}
	}
}
