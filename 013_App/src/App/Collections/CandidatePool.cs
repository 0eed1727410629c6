/*
 * Recycles StockSelector objects through a stack. Acquire pops one, or creates one when the stack
 * is empty, then configures it for the given reserver, phase and area. Release clears its rules
 * and pushes it back.
 */
using System.Collections.Generic;

using App.Storage;

using Logs;

namespace App.Collections;

/// <summary>
/// Pool of <see cref="StockSelector"/> objects.
/// </summary>
internal class CandidatePool
{
    internal StockSelector Acquire(StockReserver reserver, int phaseNumber, StorageGroup startingStorageArea)
    {
        StockSelector selector;
        if (_available.Count == 0)
        {
            selector = new StockSelector();
        }
        else
        {
            selector = _available.Pop();
        }
 
        selector.Configure(reserver, phaseNumber, startingStorageArea);
        return selector;
    }
 
    internal void Release(StockSelector selector)
    {
        // Rules are cleared before the push, so a reused selector starts empty when Acquire
        // configures it again.
        selector.ClearRules();
        _available.Push(selector);
    }
 
    private readonly Stack<StockSelector> _available = new();
}
