/*
 * Keeps scheduled items in six lists indexed by the priority each item reports through b(), plus a
 * running total. Dequeue serves the highest index first and takes the last element of that list,
 * sorting it first if appends left it unordered.
 */
using IEventToken = AgentStatistics.ScheduledItem;
namespace Agents;

internal class EventQueue
{
	private const int InitialCapacity = 16;

	private int count;

	private readonly System.Collections.Generic.List<IEventToken>[] queues = new System.Collections.Generic.List<IEventToken>[6];

	private readonly bool[] needsSort = new bool[6];

	public EventQueue()
	{
		queues[0] = new System.Collections.Generic.List<IEventToken>(InitialCapacity);
		queues[1] = new System.Collections.Generic.List<IEventToken>(InitialCapacity);
		queues[2] = new System.Collections.Generic.List<IEventToken>(InitialCapacity);
		queues[3] = new System.Collections.Generic.List<IEventToken>(InitialCapacity);
		queues[4] = new System.Collections.Generic.List<IEventToken>(InitialCapacity);
		queues[5] = new System.Collections.Generic.List<IEventToken>(InitialCapacity);
	}

	/// <summary>
	/// A priority outside 0 to 5 throws. Appending to a non-empty list flags it for sorting;
	/// inserting at the front does not, so that item sits where Dequeue reaches it last until a
	/// sort.
	/// </summary>
	public void Enqueue(IEventToken token, bool append)
	{
		int priority = token.b();
		System.Collections.Generic.List<IEventToken> list = queues[priority];
		if (append)
		{
			list.Add(token);
			if (list.Count > 1)
			{
				needsSort[priority] = true;
			}
		}
		else
		{
			list.Insert(0, token);
		}
		count++;
	}

	public IEventToken Dequeue()
	{
		for (int priority = queues.Length - 1; priority >= 0; priority--)
		{
			System.Collections.Generic.List<IEventToken> list = queues[priority];
			if (list.Count > 0)
			{
				if (needsSort[priority])
				{
					list.Sort();
					needsSort[priority] = false;
				}
				IEventToken result = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				count--;
				return result;
			}
		}
		return null;
	}

	public void Remove2(IEventToken token)
	{
		queues[token.b()].Remove(token);
		count--;
	}

	public int GetCount()
	{
		return count;
	}

	public void Clear()
	{
		foreach (System.Collections.Generic.List<IEventToken> list in queues)
		{
			list.Clear();
		}
		count = 0;
	}

	internal void AssignSequenceNumbers(ref ulong sequence)
	{
		foreach (System.Collections.Generic.List<IEventToken> list in queues)
		{
			// Numbering runs from priority 0 upward and through each list from its end; with
			// sequence 10 and a list [a, b, c], c gets 10, b 11, a 12, leaving 13.
			int index = list.Count - 1;
			while (index >= 0)
			{
				list[index].A(sequence++);
				index--;
			}
		}
	}
}
