/*
 * Wraps an arbitrary row object and its index in a ListChangedEventArgs whose change type is the
 * fixed cast value 100, so handlers can fetch the object through GetItem.
 */
using System.ComponentModel;

namespace App.Support2
{
    internal class ListItemChangedArgs :
        ListChangedEventArgs
    {
        private readonly object expandedRow;

        public ListItemChangedArgs(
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
