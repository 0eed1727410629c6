/*
 * Holds the working lists for one lookup, guarded by a reference count that Acquire raises and
 * Release lowers. When the count falls back to zero, the lists are cleared and the object goes
 * back to the ContextPool that made it.
 */
using System.Collections.Generic;
using App.Expressions3;
using App.Tables;
namespace App.Definitions
{
    internal class LookupContext
    {
        /// <summary>
        /// Starts at zero, and Rent does not raise it, so holders must call Acquire. For example,
        /// two Acquire calls and one Release leave 1, and only the second Release clears and
        /// returns the context.
        /// </summary>
        private int referenceCount;
        private readonly ContextPool pool;
        public readonly List<SortKey> sortKeys;
        public readonly List<Table2> elements;
        public readonly List<TablePair> dependencies;
        public readonly HashSet<Table2> visited;
        public LookupContext(ContextPool p_par)
        {
            pool = p_par;
            this.sortKeys = new List<SortKey>(10);
            this.elements = new List<Table2>(10);
            this.dependencies = new List<TablePair>(10);
            this.visited = new HashSet<Table2>();
        }
        public void Acquire()
        {
            this.referenceCount++;
        }
        public void Release()
        {
            this.referenceCount--;
            if (this.referenceCount == 0)
            {
                // Clearing happens before Return, so a context rented again from the pool starts
                // with empty lists.
                this.Reset();
                if (this.pool != null)
                {
                    this.pool.Return(this);
                }
            }
        }
        private void Reset()
        {
            this.sortKeys.Clear();
            this.elements.Clear();
            this.dependencies.Clear();
            this.visited.Clear();
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        public int ReferenceCount()
        {
            return referenceCount;
        }
    }
}
