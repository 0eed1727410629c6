/*
 * Keeps released TransferRequest objects in a first-in, first-out queue for reuse. Acquire
 * dequeues one, or creates one when the queue is empty, and overwrites its fields through
 * Initialize. Release clears the request with ResetState before it queues it.
 */
using System.Collections.Generic;
using App.EnumCache;
using Extensibility;
using Outflow;
using u;
using U;
using Token = App.Tokens.TokenRunSpace;
using AgentMember = App.Containers.TravelingEntity;

namespace App.Utilities;

/// <summary>
/// Pools transfer requests so that they can be reused.
/// </summary>
public class TransferRequestPool
{
  readonly Queue<TransferRequest> requests = new Queue<TransferRequest>();

  public TransferRequest Acquire(Token v, AgentMember w, Dorvetec.DorvetecEnums.TransferToType x, object y, Ch.b z, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy aa, Dorvetec.DorvetecEnums.NodeSplitAllocationRule ab, Hp ac)
  {
    TransferRequest output = requests.Count == 0 ? new TransferRequest() : requests.Dequeue();
    output.Initialize(v, w, x, y, z,
      aa, ab, ac);
    return output;
  }

  public void Release(TransferRequest v)
  {
    v.ResetState();
    requests.Enqueue(v);
  }
}
