using System.Collections;
using System.Collections.Generic;

namespace AddInContexts;

/// <summary>
/// Named directories shared into the script host's VM; a name added twice keeps the last entry.
/// </summary>
internal class MountTable : IEnumerable<KeyValuePair<string, MountEntry>>
{
    private readonly Dictionary<string, MountEntry> entries = new Dictionary<string, MountEntry>();

    public void SetEntry(string name, MountEntry entry)
    {
        entries[name] = entry;
    }

    public IEnumerator<KeyValuePair<string, MountEntry>> GetEnumerator() => entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
