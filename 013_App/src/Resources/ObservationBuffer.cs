using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// Values kept in the order they were added; a statistic adds each observation here and
    /// reads the count and the values back.
    /// </summary>
    internal class ObservationBuffer<T> : List<T>
    {
    }
}
