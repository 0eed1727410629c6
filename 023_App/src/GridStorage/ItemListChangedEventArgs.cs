using System.ComponentModel;

namespace GridStorage
{
    internal class ItemListChangedEventArgs :
        ListChangedEventArgs
    {
        private readonly object expandedRow;

        public ItemListChangedEventArgs(
            object expandedRow,
            int rowIndex)
            :
            base(
                (ListChangedType)100,
                rowIndex)
        {
            this.expandedRow = expandedRow;
        }

        public object GetItem()
        {
            return this.expandedRow;
        }
    }
}
