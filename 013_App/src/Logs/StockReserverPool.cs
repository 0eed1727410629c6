using System.Collections.Generic;

using App.Containers;
using App.Properties;
using App.Tokens;

namespace Logs;

/// <summary>
/// Pool of <see cref="StockReserver"/> objects.
/// </summary>
internal class StockReserverPool
{
    private readonly Stack<StockReserver> _available = new();

    /// <summary>
    /// Gets an initialized object; the caller owns it until it is returned.
    /// </summary>
    /// <returns>The (new or recycled) object.</returns>
    internal StockReserver Rent(TravelingEntity storage, TokenRunSpace entity, RepeatGroup rules)
    {
        StockReserver reserver;
        if (_available.Count == 0)
        {
            reserver = new StockReserver();
        }
        else
        {
            reserver = _available.Pop();
        }

        reserver.Initialize(storage, entity, rules);
        return reserver;
    }

    /// <summary>
    /// Indicates that the <see cref="StockReserver"/> obtained with <see cref="Rent(TravelingEntity, TokenRunSpace, RepeatGroup)"/> is no longer in use.
    /// </summary>
    /// <param name="reserver">The <see cref="StockReserver"/> being given back.</param>
    internal void Return(StockReserver reserver)
    {
        reserver.Reset();
        _available.Push(reserver);
    }

}
