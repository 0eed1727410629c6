/*
 * Aggregates storage figures over a tree of storage groups and storage items, so that each group
 * holds the sum of everything beneath it. A group registers itself as an observer of each child.
 * Every running-sum update, placement, marker and link applied to a group is then repeated on each
 * of its observers, so one change climbs to every ancestor. Attaching a child copies its current
 * sums, queued placements, per-type amounts and markers upward, and detaching subtracts the same
 * amounts. Initialize reads the children from the location's table rows, and the capacity checks
 * compare requests against the available and pending figures that result.
 */
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Support2;
using Resources;
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace App.Storage
{
    /// <summary>
    /// Maintains running sums for various flow-related metrics (like inventory) 
    /// and provides a set of projected calculations accounting for recent changes.
    /// </summary>
    internal class StorageGroup : ElementRunSpace {

     /// <summary>
     /// Groups that hold this one as a child. Each of them receives every delta, placement, marker
     /// and link applied here, which is how totals reach ancestors.
     /// </summary>
     private readonly List<StorageGroup> observers = new();

     /// <summary>
     /// Queue of stock placements from this group and everything beneath it.
     /// </summary>
     private readonly LinkedQueue<StockQuant2> transfers;
     /// <summary>
     /// Read-only wrappers, built once in the constructor, that the accessor methods return.
     /// </summary>
     private readonly ReadOnlyList<Marker> markersView;

     private readonly List<StorageGroup> childGroups = new();
     private readonly ReadOnlyList<StorageGroup> childGroupsView;
     private readonly List<StorageRunSpaceBase> childItems = new();
     private readonly ReadOnlyList<StorageRunSpaceBase> childItemsView;

     private readonly List<StorageGroup> connectedGroups = new();
     private readonly ReadOnlyList<StorageGroup> connectedGroupsView;
     private readonly List<StorageRunSpaceBase> connectedItems = new();
     private readonly ReadOnlyList<StorageRunSpaceBase> connectedItemsView;

     /// <summary>
     /// These hash sets mirror the lists, so the Has and IsLinked checks and the duplicate
     /// detection in LinkGroup and LinkItem need no scan. The lists keep insertion order for the
     /// views.
     /// </summary>
     private readonly HashSet<StorageGroup> childGroupSet = new();
     private readonly HashSet<StorageRunSpaceBase> childItemSet = new();

     private readonly HashSet<StorageGroup> connectedGroupSet = new();
     private readonly HashSet<StorageRunSpaceBase> connectedItemSet = new();

     /// <summary>
     /// Per-type sums. Pending is kept as received minus shipped, and adjusted is tracked
     /// separately without entering pending.
     /// </summary>
     private readonly Dictionary<InventoryElementRunSpace, Double> received = new();
     private readonly Dictionary<InventoryElementRunSpace, Double> shipped = new();

     private readonly Dictionary<InventoryElementRunSpace, Double> pending = new();
     private readonly Dictionary<InventoryElementRunSpace, Double> adjusted = new();

     /// <summary>
     /// Maps each quant to the queue node created for it, so RemovePlacement can find and release
     /// that exact node.
     /// </summary>
     private readonly Dictionary<StockQuant2, QueueItem<StockQuant2>> placementEntries = new();

     /// <summary>
     /// Cache that GetLevelColors rebuilds only when levelsDirty is set.
     /// </summary>
     private readonly List<(Double Level, Color Color)> levelColors = new();

     private readonly List<Marker> markers = new();

     private readonly ChildStorageLocation location;

     /// <summary>
     /// Running sums. The available figures are total minus used minus reserved, separately for
     /// quantity, weight and volume.
     /// </summary>
     private Double totalQuantity = default;
     private Double totalWeight = default;
     private Double totalVolume = default;
     private Double usedQuantity = default;
     private Double usedWeight = default;
     private Double usedVolume = default;
     private Double reservedQuantity = default;
     private Double reservedWeight = default;
     private Double reservedVolume = default;
     /// <summary>
     /// Set by AddReceived and cleared by GetLevelColors after a rebuild.
     /// </summary>
     private Boolean levelsDirty = default;

     public StorageGroup(ObjectRunSpace parent, SimulationRun run, Element element) : base(parent, run, element) {

      // The cast throws InvalidCastException if the element is not a ChildStorageLocation.
      location = (ChildStorageLocation)element;

      // The queue uses the run space's SiteSet, the same source that AddPlacement acquires nodes
      // from and RemovePlacement releases them to.
      transfers = new LinkedQueue<StockQuant2>(GetRunSpaceContext().SiteSet);
      markersView = ItemSetFactory.Create(markers);
      childGroupsView = ItemSetFactory.Create(childGroups);
      childItemsView = ItemSetFactory.Create(childItems);
      connectedGroupsView = ItemSetFactory.Create(connectedGroups);
      connectedItemsView = ItemSetFactory.Create(connectedItems);

     }

        /// <summary>
        /// Resets all running totals and the placement queue to zero, then links the storage
        /// groups and storage points configured for this location.
        /// </summary>
        public override void Initialize(Boolean resetState, Boolean resetStatistics) {

      base.Initialize(resetState, resetStatistics);

      // When resetState is false, the sums, queue and children are left as they are and no table
      // rows are read.
      if (resetState) {

       totalQuantity = 0;
       totalWeight = 0;
       totalVolume = 0;
       usedQuantity = 0;
       usedWeight = 0;
       usedVolume = 0;
       reservedQuantity = 0;
       reservedWeight = 0;
       reservedVolume = 0;

       // Empties the placement queue, draining it in first-in-first-out order.
       Transfers().Drain(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut);

       // The row count is read once before the loop. Each row describes one child: either an area,
       // which is a nested group, or a bin, which is a storage item.
       for (Int32 rowCount = location.GetStorageLocation().GetRowCount(this, ParentObjectRunSpace2, this), row = 0; row < rowCount; row++) {

        // The using block disposes the cursor at the end of each row.
        using (TableCellCursor cursor = location.GetStorageLocation().OpenRow(row, this, ParentObjectRunSpace2, this, DefinitionKind.Runtime)) {

         // Slot 0 holds the location type, slot 1 the group reference used for areas, and slot 2
         // the item reference used for bins. Any other type adds nothing.
         switch ((Dorvetec.DorvetecEnums.StorageLocationType)cursor.GetSlot<EnumPropertyItem>(0).EvaluateEnum(this, ParentObjectRunSpace2, row)) {


          case Dorvetec.DorvetecEnums.StorageLocationType.Area: {

           StorageGroup group = ElementResolver.ResolveSpecificElementProperty<StorageGroup, ObjectReferenceProperty>(this, cursor.GetSlot<ObjectReferenceProperty>(1), row, false, false);
           // An unresolved reference is skipped without reporting.
           if (group != null) {

            AddChildGroup(group);

           }

           break;

          }

          case Dorvetec.DorvetecEnums.StorageLocationType.Bin: {

           StorageRunSpaceBase item = ElementResolver.ResolveSpecificElementProperty<StorageRunSpaceBase, ObjectReferenceProperty>(this, cursor.GetSlot<ObjectReferenceProperty>(2), row, false, false);
           if (item != null) {

            AddChildItem(item);

           }

           break;

          }

         }

        }

       }

      }

     }

     /// <summary>
     /// NaN is ignored so that one bad value cannot poison this sum and every ancestor's sum.
     /// Otherwise the delta is added here, and the same delta, not the new total, is passed to each
     /// observer, which passes it further up. Example: with this group a child of P and P a child
     /// of R, adding 5 raises all three by 5.
     /// </summary>
     internal void AddTotalQuantity(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      totalQuantity = FloatComparer.Snap(totalQuantity + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddTotalQuantity(amount);

      }
     }

     internal void AddTotalWeight(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      totalWeight = FloatComparer.Snap(totalWeight + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddTotalWeight(amount);

      }
     }

     internal void AddTotalVolume(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      totalVolume = FloatComparer.Snap(totalVolume + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddTotalVolume(amount);

      }
     }

     /// <summary>
     /// Used amounts follow the same delta pattern, and each one lowers the matching Available
     /// figure.
     /// </summary>
     internal void AddUsedQuantity(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      usedQuantity = FloatComparer.Snap(usedQuantity + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddUsedQuantity(amount);

      }
     }

     internal void AddUsedWeight(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      usedWeight = FloatComparer.Snap(usedWeight + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddUsedWeight(amount);

      }
     }

     internal void AddUsedVolume(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      usedVolume = FloatComparer.Snap(usedVolume + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddUsedVolume(amount);

      }
     }

     /// <summary>
     /// Reserved amounts also lower the matching Available figure, alongside the used amounts.
     /// </summary>
     internal void AddReservedQuantity(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      reservedQuantity = FloatComparer.Snap(reservedQuantity + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddReservedQuantity(amount);

      }
     }

     internal void AddReservedWeight(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      reservedWeight = FloatComparer.Snap(reservedWeight + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddReservedWeight(amount);

      }
     }

     internal void AddReservedVolume(Double amount) {
      if (Double.IsNaN(amount)) {

       return;

      }
      reservedVolume = FloatComparer.Snap(reservedVolume + amount, 1e-08);
      foreach (StorageGroup observer in observers) {

       observer.AddReservedVolume(amount);

      }
     }

     /// <summary>
     /// The first amount for a type is stored as given, and later ones are summed and snapped.
     /// Receiving marks the level colors stale and raises pending by the same amount. Each observer
     /// runs its own AddReceived, so every level updates its own pending exactly once.
     /// </summary>
     internal void AddReceived(InventoryElementRunSpace type, Double amount) {

      if (type == null || Double.IsNaN(amount)) {

       return;

      }

      if (received.TryGetValue(type, out Double current)) {

       received[type] = FloatComparer.Snap(current + amount, 1e-08);

      }
      else {

       received.Add(type, amount);

      }

      levelsDirty = true;

      AddPending(type, amount);

      foreach (StorageGroup observer in observers) {

       observer.AddReceived(type, amount);

      }

     }

     /// <summary>
     /// Shipping lowers pending. For example, receiving 10 and then shipping 4 leaves pending at 6,
     /// which CanTake reports as the capacity for that type. Shipping does not mark the level
     /// colors stale.
     /// </summary>
     internal void AddShipped(InventoryElementRunSpace type, Double amount) {

      if (type == null || Double.IsNaN(amount)) {

       return;

      }

      if (shipped.TryGetValue(type, out Double current)) {

       shipped[type] = FloatComparer.Snap(current + amount, 1e-08);

      }
      else {

       shipped.Add(type, amount);

      }

      AddPending(type, -amount);

      foreach (StorageGroup observer in observers) {

       observer.AddShipped(type, amount);

      }

     }

     /// <summary>
     /// Adjusted amounts are summed and passed to observers, but they change neither pending nor
     /// the level colors.
     /// </summary>
     internal void AddAdjusted(InventoryElementRunSpace type, Double amount) {

      if (type == null || Double.IsNaN(amount)) {

       return;

      }

      if (adjusted.TryGetValue(type, out Double current)) {

       adjusted[type] = FloatComparer.Snap(current + amount, 1e-08);

      }
      else {

       adjusted.Add(type, amount);

      }

      foreach (StorageGroup observer in observers) {

       observer.AddAdjusted(type, amount);

      }

     }

     /// <summary>
     /// Determines whether the given quantity of the type fits within the available quantity,
     /// weight and volume, each reduced by the given allowance.
     /// </summary>
     public Boolean CanTakeWithLimits(InventoryElementRunSpace type, Double quantity, out Double capacity, Double quantityAllowance = 0, Double weightAllowance = 0, Double volumeAllowance = 0) {

      // Each axis gives how many units fit: the available amount minus the allowance, divided by
      // the type's per-unit level. A level of zero or less makes that axis unlimited.
      Double byQuantity = type.GetReorderLevel() > 0 ? (AvailableQuantity() - quantityAllowance) / type.GetReorderLevel() : Double.PositiveInfinity;

      Double byWeight = type.GetSafetyStockLevel() > 0 ? (AvailableWeight() - weightAllowance) / type.GetSafetyStockLevel() : Double.PositiveInfinity;

      Double byVolume = type.GetMaximumStockLevel() > 0 ? (AvailableVolume() - volumeAllowance) / type.GetMaximumStockLevel() : Double.PositiveInfinity;

      // The tightest axis decides. Example: available quantity 100 with allowance 10 and reorder
      // level 3 gives 30; a safety stock level of 0 gives infinity; available volume 40 with
      // maximum level 2 gives 20. Capacity is therefore 20.
      capacity = Math.Min(Math.Min(byQuantity, byWeight), byVolume);

      // Zero always fits, even when capacity is negative. Otherwise capacity must be positive and
      // the quantity must be below it or close to it per FloatComparer.AreClose, so 20 fits a
      // capacity of 20 while 25 does not. If every level is zero or less, capacity is infinite and
      // any finite quantity fits.
      return quantity == 0 || (capacity > 0 && (quantity < capacity || FloatComparer.AreClose(quantity, capacity, 1e-09, 1e-12)));

     }

     /// <summary>
     /// Determines whether the given quantity fits within the pending quantity of the type.
     /// </summary>
     public Boolean CanTake(InventoryElementRunSpace type, Double quantity, out Double capacity) {
      // Capacity is the pending amount, which is zero for a null or unseen type, so such a type
      // accepts only a zero request.
      capacity = GetPending(type);

      return quantity == 0 || (capacity > 0 && (quantity < capacity || FloatComparer.AreClose(quantity, capacity, 1e-09, 1e-12)));
     }

     /// <summary>
     /// Called on a child with its new parent. The parent is recorded first, then linked to this
     /// child and to every group and item already linked to it, so the parent's connected sets
     /// cover the whole subtree. Returns false at the first link the parent rejects as a duplicate;
     /// AddChildGroup then returns without recording the child or copying its sums.
     /// </summary>
     internal Boolean AddObserver(StorageGroup observer) {

      observers.Add(observer);

      if (!observer.LinkGroup(this)) {

       return false;

      }

      foreach (StorageGroup group in connectedGroups) {

       if (!observer.LinkGroup(group)) {

        return false;

       }

      }

      foreach (StorageRunSpaceBase item in connectedItems) {

       if (!observer.LinkItem(item)) {

        return false;

       }

      }

      return true;

     }

     /// <summary>
     /// Mirrors AddObserver: unlinks this group and everything linked to it from the parent, and
     /// the parent passes each unlink on to its own observers.
     /// </summary>
     internal void RemoveObserver(StorageGroup observer) {

      observers.Remove(observer);

      observer.UnlinkGroup(this);

      foreach (StorageGroup group in connectedGroups) {

       observer.UnlinkGroup(group);

      }

      foreach (StorageRunSpaceBase item in connectedItems) {

       observer.UnlinkItem(item);

      }

     }

     /// <summary>
     /// Registers as the child's observer, then copies the child's current sums, queued placements,
     /// per-type amounts and markers into this group. Each copy is passed on to this group's
     /// observers, so ancestors receive the child's contents too.
     /// </summary>
     internal void AddChildGroup(StorageGroup group) {

      if (!group.AddObserver(this)) {

       return;

      }


      childGroups.Add(group);
      childGroupSet.Add(group);

      // The child's totals already include its own descendants, so adding them once covers the
      // whole subtree.
      AddTotalQuantity(group.TotalQuantity());
      AddTotalWeight(group.TotalWeight());
      AddTotalVolume(group.TotalVolume());
      AddUsedQuantity(group.UsedQuantity());
      AddUsedWeight(group.UsedWeight());
      AddUsedVolume(group.UsedVolume());
      AddReservedQuantity(group.ReservedQuantity());
      AddReservedWeight(group.ReservedWeight());
      AddReservedVolume(group.ReservedVolume());

      using (LinkedQueue<StockQuant2>.QueueEnumerator quants = group.Transfers().Enumerate()) {

       while (quants.MoveNext()) {

        StockQuant2 quant = quants.Current.GetItem();

        // Each placement gets its own queue node here. The per-type amounts come from the quant's
        // received, shipped and adjusted figures, which also rebuild pending.
        AddPlacement(quant);

        AddReceived(quant.InventoryElement(), quant.ReceivedQuantity());
        AddShipped(quant.InventoryElement(), quant.ShippedQuantity());
        AddAdjusted(quant.InventoryElement(), quant.AdjustedQuantity());

       }

      }

      using (ReadOnlyList<Marker>.ItemEnumerator markerItems = group.Markers().Enumerate()) {

       while (markerItems.MoveNext()) {

        Marker marker = markerItems.Current;

        AddMarker(marker);

       }

      }

     }

     /// <summary>
     /// Mirrors AddChildGroup with every amount negated. The subtraction uses the child's current
     /// figures, so it cancels exactly what was added only if the child's later changes also
     /// reached this group while it was attached.
     /// </summary>
     internal void RemoveChildGroup(StorageGroup group) {

      group.RemoveObserver(this);

      childGroups.Remove(group);
      childGroupSet.Remove(group);

      AddTotalQuantity(-group.TotalQuantity());
      AddTotalWeight(-group.TotalWeight());
      AddTotalVolume(-group.TotalVolume());
      AddUsedQuantity(-group.UsedQuantity());
      AddUsedWeight(-group.UsedWeight());
      AddUsedVolume(-group.UsedVolume());
      AddReservedQuantity(-group.ReservedQuantity());
      AddReservedWeight(-group.ReservedWeight());
      AddReservedVolume(-group.ReservedVolume());

      using (LinkedQueue<StockQuant2>.QueueEnumerator quants = group.Transfers().Enumerate()) {

       while (quants.MoveNext()) {

        StockQuant2 quant = quants.Current.GetItem();

        RemovePlacement(quant);

        // Negated received and shipped amounts reverse pending too: received of minus r lowers
        // pending by r, and shipped of minus s raises it by s.
        AddReceived(quant.InventoryElement(), -quant.ReceivedQuantity());
        AddShipped(quant.InventoryElement(), -quant.ShippedQuantity());
        AddAdjusted(quant.InventoryElement(), -quant.AdjustedQuantity());

       }

      }

      using (ReadOnlyList<Marker>.ItemEnumerator markerItems = group.Markers().Enumerate()) {

       while (markerItems.MoveNext()) {

        Marker marker = markerItems.Current;

        RemoveMarker(marker);

       }

      }

     }

     internal Boolean HasChildGroup(StorageGroup group) =>
      childGroupSet.Contains(group);

     /// <summary>
     /// Follows the same steps as AddChildGroup for a storage item. The item's quants become
     /// placements here and its allocations become markers.
     /// </summary>
     internal void AddChildItem(StorageRunSpaceBase item) {

      if (!item.AddObserver(this)) {

       return;

      }

      childItems.Add(item);
      childItemSet.Add(item);

      // The on-hand, on-order and in-transit levels feed total quantity, weight and volume. The
      // reserved values feed used, and the outbound values feed reserved.
      AddTotalQuantity(item.OnHandLevel.ToDouble());
      AddTotalWeight(item.OnOrderLevel.ToDouble());
      AddTotalVolume(item.InTransitLevel.ToDouble());
      AddUsedQuantity(item.ReservedOnHand);
      AddUsedWeight(item.ReservedOnOrder);
      AddUsedVolume(item.ReservedInTransit);
      AddReservedQuantity(item.OutboundOnHand);
      AddReservedWeight(item.OutboundOnOrder);
      AddReservedVolume(item.OutboundInTransit);

      using (LinkedQueue<StockQuant2>.QueueEnumerator quants = item.Quants.Enumerate()) {

       while (quants.MoveNext()) {

        StockQuant2 quant = quants.Current.GetItem();

        AddPlacement(quant);

        AddReceived(quant.InventoryElement(), quant.ReceivedQuantity());
        AddShipped(quant.InventoryElement(), quant.ShippedQuantity());
        AddAdjusted(quant.InventoryElement(), quant.AdjustedQuantity());

       }

      }

      using (ReadOnlyList<Marker>.ItemEnumerator markerItems = item.Allocations.Enumerate()) {

       while (markerItems.MoveNext()) {

        Marker marker = markerItems.Current;

        AddMarker(marker);

       }

      }

     }

     /// <summary>
     /// Subtracts the item's current figures, releases the queue node of each of its quants and
     /// removes its allocations as markers. Each step is passed on to observers.
     /// </summary>
     internal void RemoveChildItem(StorageRunSpaceBase item) {

      item.RemoveObserver(this);

      childItems.Remove(item);
      childItemSet.Remove(item);

      AddTotalQuantity(-item.OnHandLevel.ToDouble());
      AddTotalWeight(-item.OnOrderLevel.ToDouble());
      AddTotalVolume(-item.InTransitLevel.ToDouble());
      AddUsedQuantity(-item.ReservedOnHand);
      AddUsedWeight(-item.ReservedOnOrder);
      AddUsedVolume(-item.ReservedInTransit);
      AddReservedQuantity(-item.OutboundOnHand);
      AddReservedWeight(-item.OutboundOnOrder);
      AddReservedVolume(-item.OutboundInTransit);

      using (LinkedQueue<StockQuant2>.QueueEnumerator quants = item.Quants.Enumerate()) {

       while (quants.MoveNext()) {

        StockQuant2 quant = quants.Current.GetItem();

        // RemovePlacement throws KeyNotFoundException for a quant that has no entry here.
        RemovePlacement(quant);


        AddReceived(quant.InventoryElement(), -quant.ReceivedQuantity());
        AddShipped(quant.InventoryElement(), -quant.ShippedQuantity());
        AddAdjusted(quant.InventoryElement(), -quant.AdjustedQuantity());

       }

      }

      using (ReadOnlyList<Marker>.ItemEnumerator markerItems = item.Allocations.Enumerate()) {

       while (markerItems.MoveNext()) {

        Marker marker = markerItems.Current;

        RemoveMarker(marker);

       }

      }

     }

     internal Boolean HasChildItem(StorageRunSpaceBase item) =>
      childItemSet.Contains(item);

     /// <summary>
     /// Rejects a group that is already linked and reports an error naming both groups, which
     /// catches a group reached twice in the hierarchy. On success the link is passed to each
     /// observer, and false from any observer skips the remaining ones.
     /// </summary>
     internal Boolean LinkGroup(StorageGroup group) {

      if (connectedGroupSet.Contains(group)) {

       ErrorReporter.Report(this, string.Format(ResourceStrings.GroupAlreadyLinked(), group.HierarchicalName, HierarchicalName));

       return false;

      }

      connectedGroups.Add(group);
      connectedGroupSet.Add(group);

      foreach (StorageGroup observer in observers) {

       if (!observer.LinkGroup(group)) {

        return false;

       }

      }

      return true;

     }

     /// <summary>
     /// Removing a group that is not linked leaves the list and set unchanged, but the unlink is
     /// still passed on.
     /// </summary>
     internal void UnlinkGroup(StorageGroup group) {

      connectedGroups.Remove(group);
      connectedGroupSet.Remove(group);

      foreach (StorageGroup observer in observers) {

       observer.UnlinkGroup(group);

      }

     }

     internal Boolean IsLinkedGroup(StorageGroup group) =>
      connectedGroupSet.Contains(group);


     /// <summary>
     /// Applies the same duplicate check and upward passing as LinkGroup, for storage items.
     /// </summary>
     internal Boolean LinkItem(StorageRunSpaceBase item) {

      if (connectedItemSet.Contains(item)) {

       ErrorReporter.Report(this, string.Format(ResourceStrings.ItemAlreadyLinked(), item.HierarchicalName, HierarchicalName));

       return false;

      }

      connectedItems.Add(item);
      connectedItemSet.Add(item);

      foreach (StorageGroup observer in observers) {

       if (!observer.LinkItem(item)) {

        return false;

       }

      }

      return true;

     }

     internal void UnlinkItem(StorageRunSpaceBase item) {

      connectedItems.Remove(item);
      connectedItemSet.Remove(item);

      foreach (StorageGroup observer in observers) {

       observer.UnlinkItem(item);

      }

     }

     internal Boolean IsLinkedItem(StorageRunSpaceBase item) =>
      connectedItemSet.Contains(item);


     /// <summary>
     /// Acquires a queue node for the quant from the shared SiteSet and enqueues it stamped with
     /// the time source's current time. Dictionary.Add throws ArgumentException if the quant is
     /// already placed here. Each observer acquires its own node, so every ancestor holds a
     /// separate entry.
     /// </summary>
     internal void AddPlacement(StockQuant2 quant) {

      QueueItem<StockQuant2> entry = GetRunSpaceContext().SiteSet.Acquire(quant);

      Transfers().Enqueue(entry, GetTimeSource().CurrentTime());

      placementEntries.Add(quant, entry);

      foreach (StorageGroup observer in observers) {

       observer.AddPlacement(quant);

      }

     }

     /// <summary>
     /// Removes the node from the queue before releasing it to the SiteSet, then drops the mapping.
     /// The indexer throws KeyNotFoundException if the quant was never placed here.
     /// </summary>
     internal void RemovePlacement(StockQuant2 quant) {

      QueueItem<StockQuant2> entry = placementEntries[quant];

      Transfers().Remove(entry);

      GetRunSpaceContext().SiteSet.Release(entry);

      placementEntries.Remove(quant);

      foreach (StorageGroup observer in observers) {

       observer.RemovePlacement(quant);

      }

     }

     internal Boolean HasPlacement(StockQuant2 quant) =>
      placementEntries.ContainsKey(quant);


     /// <summary>
     /// Duplicates are allowed, and RemoveMarker removes only the first matching occurrence per
     /// call.
     /// </summary>
     internal void AddMarker(Marker marker) {

      markers.Add(marker);

      foreach (StorageGroup observer in observers) {

       observer.AddMarker(marker);

      }

     }

     internal void RemoveMarker(Marker marker) {

      markers.Remove(marker);

      foreach (StorageGroup observer in observers) {

       observer.RemoveMarker(marker);

      }

     }

     /// <summary>
     /// Returns the fill level and color of each placement, rebuilt only after received amounts changed.
     /// </summary>
     public List<(Double Level, Color Color)> GetLevelColors() {

      // The cached list is returned as is. Callers hold the same instance that the next rebuild
      // clears and refills.
      if (!levelsDirty) {

       return levelColors;

      }

      levelColors.Clear();

      using (LinkedQueue<StockQuant2>.QueueEnumerator quants = Transfers().Enumerate()) {

       while (quants.MoveNext()) {

        StockQuant2 quant = quants.Current.GetItem();

        // The level is the quant's received quantity times its type's reorder level; for example,
        // 4 received with a reorder level of 2.5 gives 10.
        levelColors.Add((quant.ReceivedQuantity() * quant.InventoryElement().GetReorderLevel(), quant.InventoryElement().GetStatusColor()));

       }

      }

      // Only AddReceived sets this flag again.
      levelsDirty = false;

      return levelColors;

     }

        /// <summary>
        /// Clears all tracked data; for the two detaching kinds it first removes this group from every observer.
        /// </summary>
        public override void Clear(ResultKind kind) {

      // For Member1 and Member2, parents are detached while the totals, queue and markers still
      // hold values, since RemoveChildGroup reads them to subtract this group from each parent.
      // Each RemoveChildGroup call drops that parent from observers through RemoveObserver, so the
      // loop ends.
      switch (kind) {

       case ResultKind.Member1: 
       case ResultKind.Member2: {

        while (observers.Count > 0) {

         observers[0].RemoveChildGroup(this);

        }

        break;

       }

      }

      // The numeric sums and the transfers queue are not reset here; Initialize resets them when
      // resetState is true.
      observers.Clear();
      childGroups.Clear();
      childItems.Clear();
      connectedGroups.Clear();
      connectedItems.Clear();
      childGroupSet.Clear();
      childItemSet.Clear();
      connectedGroupSet.Clear();
      connectedItemSet.Clear();

      received.Clear();
      shipped.Clear();
      pending.Clear();
      adjusted.Clear();

      placementEntries.Clear();
      markers.Clear();
      levelColors.Clear();
      levelsDirty = false;

      base.Clear(kind);
     }

     /// <summary>
     /// Pending changes only through AddReceived and AddShipped. Nothing is passed to observers
     /// here, because each observer's own AddReceived or AddShipped updates its pending.
     /// </summary>
     private void AddPending(InventoryElementRunSpace type, Double amount) {

      if (type == null || Double.IsNaN(amount)) {

       return;
      }

      if (pending.TryGetValue(type, out Double current)) {

       pending[type] = FloatComparer.Snap(current + amount, 1e-08);

      }
      else {

       pending.Add(type, amount);

      }

     }

     /// <summary>
     /// Gets the total quantity.
     /// </summary>
     public Double TotalQuantity() =>
      totalQuantity;

     /// <summary>
     /// Gets the total weight.
     /// </summary>
     public Double TotalWeight() =>
      totalWeight;

     /// <summary>
     /// Gets the total volume.
     /// </summary>
     public Double TotalVolume() =>
      totalVolume;

     /// <summary>
     /// Gets the total quantity less the used and reserved quantity.
     /// </summary>
     public Double AvailableQuantity() =>
      totalQuantity - usedQuantity - reservedQuantity;

     /// <summary>
     /// Gets the total weight less the used and reserved weight.
     /// </summary>
     public Double AvailableWeight() =>
      totalWeight - usedWeight - reservedWeight;

     /// <summary>
     /// Gets the total volume less the used and reserved volume.
     /// </summary>
     public Double AvailableVolume() =>
      totalVolume - usedVolume - reservedVolume;

     /// <summary>
     /// Stock placements held by this group and its children.
     /// </summary>
     public LinkedQueue<StockQuant2> Transfers() =>
      transfers;

     /// <summary>
     /// Gets the used quantity.
     /// </summary>
     public Double UsedQuantity() =>
      usedQuantity;

     /// <summary>
     /// Gets the used weight.
     /// </summary>
     public Double UsedWeight() =>
      usedWeight;

     /// <summary>
     /// Gets the used volume.
     /// </summary>
     public Double UsedVolume() =>
      usedVolume;

     /// <summary>
     /// Gets the reserved quantity.
     /// </summary>
     public Double ReservedQuantity() =>
      reservedQuantity;

     /// <summary>
     /// Gets the reserved weight.
     /// </summary>
     public Double ReservedWeight() =>
      reservedWeight;

     /// <summary>
     /// Gets the reserved volume.
     /// </summary>
     public Double ReservedVolume() =>
      reservedVolume;

     /// <summary>
     /// Markers held by this group and its children.
     /// </summary>
     public ReadOnlyList<Marker> Markers() =>
      markersView;

     public ReadOnlyList<StorageGroup> ChildGroups() =>
      childGroupsView;

     public ReadOnlyList<StorageRunSpaceBase> Items() =>
      childItemsView;

     /// <summary>
     /// Groups linked to this one, including every group below it in the hierarchy and every group
     /// that was already linked to a child when that child was attached.
     /// </summary>
     public ReadOnlyList<StorageGroup> ConnectedGroups() =>
      connectedGroupsView;

     /// <summary>
     /// Items linked through LinkItem, including every item that was already linked to a child
     /// group when that group was attached.
     /// </summary>
     public ReadOnlyList<StorageRunSpaceBase> ConnectedItems() =>
      connectedItemsView;

     /// <summary>
     /// Gets the received amount of the specified type (zero when type is null).
     /// </summary>
     public Double GetReceived(InventoryElementRunSpace type) {
      if (type == null) {

       return 0;
      }

      // An unseen type reads as zero because TryGetValue leaves the out value at its default.
      received.TryGetValue(type, out Double amount);

      return amount;

     }

     /// <summary>
     /// Gets the shipped amount of the specified type (zero when type is null).
     /// </summary>
     public Double GetShipped(InventoryElementRunSpace type) {

      if (type == null) {

       return 0;

      }

      shipped.TryGetValue(type, out Double amount);

      return amount;

     }

     /// <summary>
     /// Gets the received less shipped amount of the specified type (zero when type is null).
     /// </summary>
     public Double GetPending(InventoryElementRunSpace type) {

      if (type == null) {

       return 0;

      }

      // Pending goes negative when shipments exceed receipts, and CanTake then rejects every
      // nonzero quantity.
      pending.TryGetValue(type, out Double amount);

      return amount;
     }

     /// <summary>
     /// Gets the adjusted amount of the specified type (zero when type is null).
     /// </summary>
     public Double GetAdjusted(InventoryElementRunSpace type) {

      if (type == null) {

       return 0;

      }

      adjusted.TryGetValue(type, out Double amount);

      return amount;

     }

    }

}
