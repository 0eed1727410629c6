using System;
using App.Facility;
using App.Model;

namespace App.Bindings
{
    /// <summary>
    /// The row a reference resolves to: its property values (A), the object run space they are
    /// read in (a) and the row index (B, -1 when the reference names no row).
    /// </summary>
    internal partial class ElementResolver : IDisposable
    {
        private TableRow row;
        private ObjectRunSpace objectRunSpace;
        private readonly int rowIndex;

        public ElementResolver(TableRow row, ObjectRunSpace objectRunSpace, int rowIndex = -1)
        {
            this.row = row;
            this.objectRunSpace = objectRunSpace;
            this.rowIndex = rowIndex;
        }

        public TableRow A() => row;

        public ObjectRunSpace a() => objectRunSpace;

        public int B() => rowIndex;

        public void Dispose()
        {
            row = null;
            objectRunSpace = null;
        }
    }
}
