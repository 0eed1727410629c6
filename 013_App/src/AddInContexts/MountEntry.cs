namespace AddInContexts;

/// <summary>
/// A directory of this machine shared into the script host's VM, at the same path, read-only
/// unless writable is set.
/// </summary>
internal record MountEntry(string Path, bool Writable);
