/*
 * Event data that carries two ResourceAutoState values, set once by the constructor and returned
 * unchanged by the two getters; which one is first or second depends only on the order the caller
 * passes them.
 */
using System;

namespace Pooling;

public class ResourceAutoStateEventArgs : EventArgs
{
    private readonly Dorvetec.Engine.Resources.ResourceAutoState _firstState;

    private readonly Dorvetec.Engine.Resources.ResourceAutoState _secondState;

    public ResourceAutoStateEventArgs(Dorvetec.Engine.Resources.ResourceAutoState firstState, Dorvetec.Engine.Resources.ResourceAutoState secondState)
    {
        _firstState = firstState;
        _secondState = secondState;
    }

    public Dorvetec.Engine.Resources.ResourceAutoState GetFirstState()
    {
        return _firstState;
    }

    public Dorvetec.Engine.Resources.ResourceAutoState GetSecondState()
    {
        return _secondState;
    }
}
