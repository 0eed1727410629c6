/*
 * Recycles AllocationGroup instances on a stack. Acquire pops a group or creates a new one and
 * binds it with Begin, while Return clears it with Release before pushing it back, so a returned
 * group must not be used by its former owner.
 */
using AllocationRequest = Allocation.AllocationLine;

namespace Logs;

internal sealed class AllocationGroupPool
{
    private readonly System.Collections.Generic.Stack<AllocationGroup> _recyclableComponentQuantity = new System.Collections.Generic.Stack<AllocationGroup>();

    internal AllocationGroup Acquire(AllocationRequest request, string label)
    {
        AllocationGroup group;
        if (_recyclableComponentQuantity.Count == 0)
        {
            group = new AllocationGroup();
        }
        else
        {
            group = _recyclableComponentQuantity.Pop();
        }

        group.Begin(request, label);

        return group;
    }

    internal void Return(AllocationGroup group)
    {
        group.Release();

        _recyclableComponentQuantity.Push(group);
    }
}
