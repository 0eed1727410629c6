using System.Threading;
using AddInRegistry;
using App.Collections;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using Dorvetec.Engine.Materials.Storage;

namespace App.Inventory
{
    /// <summary>
    /// One stock location in a storage: the stock of one stock type held there, with what is
    /// reserved from it and what is on its way to it. Records come from the run's StockQuantPool,
    /// which calls Initialize on each hand-out and Reset on each return.
    /// </summary>
    internal class StockQuant2 : ElementRunSpace
    {
        private static int lastIdNumber;

        private StorageRunSpaceBase storage;
        private InventoryElementRunSpace stockType;
        private int idNumber;
        private double quantity;
        private double reservedQuantity;
        private double receivedQuantity;
        private double shippedQuantity;
        private double adjustedQuantity;

        public StockQuant2(ObjectRunSpace parent, SimulationRun run, Element definition) : base(parent, run, definition)
        {
        }

        /// <summary>
        /// Places the record in a storage for one stock type, empty, under a new id number.
        /// </summary>
        internal void Initialize(StorageRunSpaceBase storage, InventoryElementRunSpace stockType)
        {
            this.storage = storage;
            this.stockType = stockType;
            idNumber = Interlocked.Increment(ref lastIdNumber);
            quantity = 0d;
            reservedQuantity = 0d;
            receivedQuantity = 0d;
            shippedQuantity = 0d;
            adjustedQuantity = 0d;
        }

        internal void Reset()
        {
            storage = null;
            stockType = null;
            idNumber = 0;
            quantity = 0d;
            reservedQuantity = 0d;
            receivedQuantity = 0d;
            shippedQuantity = 0d;
            adjustedQuantity = 0d;
        }

        public int aa() => idNumber;

        public int GetIdNumber() => idNumber;

        public string GetName() => idNumber.ToString();

        /// <summary>
        /// The storage that holds this location.
        /// </summary>
        public StorageRunSpaceBase aB() => storage;

        public StorageRunSpaceBase GetStorageBin() => storage;

        /// <summary>
        /// The stock type held here.
        /// </summary>
        public InventoryElementRunSpace ab() => stockType;

        public InventoryElementRunSpace StockType() => stockType;

        public InventoryElementRunSpace InventoryElement() => stockType;

        public InventoryElementRunSpace GetAssociatedMaterial() => stockType;

        public double Quantity() => quantity;

        public double GetQuantityInStock() => quantity;

        /// <summary>
        /// Sets the quantity in stock; a rise counts as received and a fall as shipped.
        /// </summary>
        public void SetQuantity(double value)
        {
            double change = value - quantity;
            if (change > 0d)
            {
                receivedQuantity += change;
            }
            else if (change < 0d)
            {
                shippedQuantity -= change;
            }
            quantity = value;
        }

        public double ReceivedQuantity() => receivedQuantity;

        public double ShippedQuantity() => shippedQuantity;

        public double AdjustedQuantity() => adjustedQuantity;

        public double ReservedQuantity() => reservedQuantity;

        public void SetReservedQuantity(double value)
        {
            reservedQuantity = value;
        }

        /// <summary>
        /// Reserved quantity, counting both what is set aside here and what the storage's removal
        /// reservations hold on this location.
        /// </summary>
        public double GetQuantityReserved() => reservedQuantity + MarkedQuantity(StockReservationType.Removal);

        /// <summary>
        /// The quantity the storage's put-away reservations are bringing to this location.
        /// </summary>
        public double PendingQuantity() => MarkedQuantity(StockReservationType.Putaway);

        public double GetIncomingQuantity() => PendingQuantity();

        /// <summary>
        /// The quantity in stock that nothing has reserved yet.
        /// </summary>
        public double AvailableQuantity() => quantity - GetQuantityReserved();

        public double aD() => AvailableQuantity();

        public double GetQuantityAvailable() => AvailableQuantity();

        private double MarkedQuantity(StockReservationType reservationType)
        {
            double total = 0d;
            if (storage == null)
            {
                return total;
            }
            foreach (Marker marker in storage.Allocations)
            {
                if (ReferenceEquals(marker.GetStockQuant(), this) && marker.GetReservationType() == reservationType)
                {
                    total += marker.GetQuantity();
                }
            }
            return total;
        }
    }
}
