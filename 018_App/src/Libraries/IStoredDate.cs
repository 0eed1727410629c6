/*
 * Settable nullable date; null means no date is stored.
 */
using System;

namespace Libraries
{
    public interface IStoredDate
    {
        DateTime? StoredDate { get; set; }
    }
}
