using SQLitePCL;

namespace Querying
{
    /// <summary>
    /// Local struct to bind a given sqlite object to a given statement, at then end of the day, just a delegate.
    /// </summary>
    internal readonly struct ColumnBinder
    {
        /// <summary>
        /// The statement is null, so Bind on this instance never calls the delegate. Index -1 marks
        /// it as not tied to any column.
        /// </summary>
        public static readonly ColumnBinder Unbound = new(static (stmt, ndx, value) =>
        {
            //Do nothing.
        }, null, -1);

        private readonly System.Action<sqlite3_stmt, int, object> _binder;


        private readonly sqlite3_stmt _statement;
        private readonly int _index;


        public ColumnBinder(System.Action<sqlite3_stmt, int, object> binder, sqlite3_stmt statement, int index)
        {
            _binder = binder;
            _statement = statement;
            _index = index;
        }

        private System.Action<sqlite3_stmt, int, object> Binder => _binder;

        private sqlite3_stmt Statement => _statement;

        public int ColumnIndex => _index;

        public void Bind(object value)
        {
            // A binder without a statement ignores values, which is how Unbound does nothing.
            if (this.Statement != null)
            {
                this.Binder(this.Statement, this.ColumnIndex, value);
            }
        }
    }
}
