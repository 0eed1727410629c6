/*
 * Supplies the current UTC time through one read-only property.
 */
using System;

namespace Licensing
{
    public interface IUtcClock
    {
        DateTime RightNowUTC { get; }
    }
}
