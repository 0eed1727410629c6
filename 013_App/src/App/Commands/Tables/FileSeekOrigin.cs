namespace App.Commands.Tables
{
    /// <summary>
    /// Which of the three table-reference counts an ObjectCountNode or
    /// ObjectCountItem shows: table references, explicit selections, or table rows.
    /// </summary>
    internal enum FileSeekOrigin
    {
        Begin,
        Current,
        End
    }
}
