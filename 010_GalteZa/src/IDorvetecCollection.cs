/*
 * Read-only collection contract that adds a count and a positional indexer to plain enumeration.
 */
using System.Collections.Generic;

namespace GalteZa
{
  public interface IDorvetecCollection<T> : IEnumerable<T>
  {
    int Count { get; }
    T this[int index] { get; }
  }
}
