using System;
using System.Collections.Generic;
using ScriptHost;

namespace Querying
{
    /// <summary>
    /// The start times kept for log groups, so sorting does not read each group's first column
    /// again; a group without an entry sorts by the time of its first column.
    /// </summary>
    internal class TimestampCache
    {
        public Dictionary<LogGroup, DateTime> Timestamps { get; } = new Dictionary<LogGroup, DateTime>();
    }
}
