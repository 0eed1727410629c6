namespace App.Interop
{
    /// <summary>
    /// Marks a timeline row whose data comes from a parent row (a sub-row under a resource). The
    /// Gantt sorts such rows ahead of the others, and the log marks their entries as derived.
    /// </summary>
    interface DerivedDataSource
    {
    }
}
