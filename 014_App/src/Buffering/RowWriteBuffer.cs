/*
 * Buffers cell values for one 200-row block of a table and writes the block to the store through
 * AddOrUpdateRows when a value lands outside it, or on Dispose. The store pulls rows back through
 * TryCopyRow, wrapped in a RowMatcher, starting at the block's first row. The buffer must be
 * disposed, or the last block is never written.
 */
using System;

namespace Buffering
{
    internal class RowWriteBuffer : IDisposable
    {
        /// <summary>The number of rows that will be cached before transferring them to the cache table.</summary>
        private const int RowsPerChunk = 200;

        private readonly App.Batching.ITempTableStore store;
        private readonly string tableName;
        private readonly App.Batching.ColumnDefinition[] columns;
        private int firstRowIndex;
        /// <summary>
        /// Row-major block of RowsPerChunk × column-count slots; row r, column c sits at (r −
        /// firstRowIndex) × column count + c.
        /// </summary>
        private object[] values;
        /// <summary>
        /// Highest row index set in the current block, or -1 when nothing has been set, in which
        /// case Flush does nothing.
        /// </summary>
        private int lastRowIndex = -1;

        public RowWriteBuffer(App.Batching.ITempTableStore store, string tableName, App.Batching.ColumnDefinition[] columns)
        {
            this.store = store;
            this.tableName = tableName;
            this.columns = columns;
            this.values = new object[RowsPerChunk * this.GetColumns().Length];
        }
        private App.Batching.ITempTableStore GetStore() => this.store;
        private string GetTableName() => this.tableName;
        private App.Batching.ColumnDefinition[] GetColumns() => this.columns;

        private void Flush()
        {
            if (this.lastRowIndex == -1)
            {
                return;
            }

            this.GetStore().AddOrUpdateRows(this.GetTableName(), this.GetColumns(), this.firstRowIndex, new App.Batching.RowMatcher(this.TryCopyRow));
        }

        public void SetValue(int rowIndex, int columnIndex, object value)
        {
            if (rowIndex < this.firstRowIndex || rowIndex >= this.firstRowIndex + RowsPerChunk)
            {
                this.Flush();
                // Leaving the block flushes it first, then realigns to a multiple of 200 and
                // clears the array so old cells are not sent again. Row 437 starts a block at 400
                // covering rows 400–599.
                this.firstRowIndex = rowIndex / RowsPerChunk * RowsPerChunk;
                this.lastRowIndex = -1;
                Array.Clear(this.values, 0, this.values.Length);
            }

            var position = (rowIndex - this.firstRowIndex) * this.GetColumns().Length + columnIndex;
            this.values[position] = value;
            this.lastRowIndex = Math.Max(this.lastRowIndex, rowIndex);
        }

        public void Dispose()
        {
            this.Flush();
        }

        private bool TryCopyRow(int rowIndex, object[] row)
        {
            // Rows past the highest set row return false. Rows inside the block that were never
            // set come back as nulls from the cleared array.
            if (rowIndex > this.lastRowIndex)
            {
                return false;
            }

            Array.Copy(this.values, (rowIndex - this.firstRowIndex) * this.GetColumns().Length, row, 0, this.GetColumns().Length);
            return true;
        }
    }
}
