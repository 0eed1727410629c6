using App.Inventory;

namespace App.Storage
{
    /// <summary>
    /// One stock location chosen for a put-away or removal, with the quantity to put into it or
    /// take from it.
    /// </summary>
    internal class StockQuantSelection
    {
        private readonly StockQuant2 stockQuant;
        private readonly double quantity;

        public StockQuantSelection(StockQuant2 stockQuant, double quantity)
        {
            this.stockQuant = stockQuant;
            this.quantity = quantity;
        }

        public StockQuant2 GetStockQuant() => stockQuant;

        public double GetQuantity() => quantity;
    }
}
