/*
 * Indexable, enumerable list of day patterns with a settable Count and entries that can be set by
 * index.
 */
using System.Collections.Generic;

namespace GalteZa
{
    public interface IDayPatternReferences : IDorvetecCollection<IDayPattern>, System.Collections.Generic.IEnumerable<IDayPattern>
    {
        int Count { get; set; }
        IDayPattern this[int index] { get; set; }
    }
}
