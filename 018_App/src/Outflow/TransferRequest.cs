/*
 * Carries the data for one transfer: the token, the agent member, the target type and data,
 * routing and output settings, the output connector and an amount. TransferRequestPool fills a
 * request through Initialize and clears it through ResetState. ReturnToPool finds that pool
 * through the member. The token and member are also exposed through ITokenContext.
 */
using App.EnumCache;
using App.Processing;
using Extensibility;
using Pooling;
using Q;
using u;
using U;
using Token = App.Tokens.TokenRunSpace;
using AssociatedObject = App.Facility.ObjectRunSpace;
using AgentMember = App.Containers.TravelingEntity;

namespace Outflow;

public class TransferRequest : ITokenContext
{
  Token token;
  AgentMember agentMember;
  Dorvetec.DorvetecEnums.TransferToType transferType;
  object transferData;
  Ch.b routingRule;
  Dorvetec.DorvetecEnums.NodeOutputFlowStrategy outputFlowStrategy;
  Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule;
  Hp outputTarget;
  OutputFlowConnector outputConnector;
  double transferAmount;

  Token ITokenContext.TokenRunSpace => GetTokenRunSpace();

  AssociatedObject ITokenContext.AssociatedObjectRunSpace => agentMember;

  public TransferRequest()
  {
  }

  internal void Initialize(Token ab, AgentMember ac, Dorvetec.DorvetecEnums.TransferToType ad, object ae, Ch.b af,
    Dorvetec.DorvetecEnums.NodeOutputFlowStrategy ag, Dorvetec.DorvetecEnums.NodeSplitAllocationRule ah,
    Hp ai)
  {
    token = ab;
    agentMember = ac;
    transferType = ad;
    transferData = ae;
    routingRule = af;
    outputFlowStrategy = ag;
    splitAllocationRule = ah;
    outputTarget = ai;
  }

  public Token GetTokenRunSpace()
  {
    return token;
  }

  public AgentMember GetAgentMember()
  {
    return agentMember;
  }

  public Dorvetec.DorvetecEnums.TransferToType GetTransferType()
  {
    return transferType;
  }

  public object GetTransferData()
  {
    return transferData;
  }

  public void SetTransferData(object ab)
  {
    transferData = ab;
  }

  public Ch.b GetRoutingRule()
  {
    return routingRule;
  }

  public Dorvetec.DorvetecEnums.NodeOutputFlowStrategy GetOutputFlowStrategy()
  {
    return outputFlowStrategy;
  }

  public Dorvetec.DorvetecEnums.NodeSplitAllocationRule GetSplitAllocationRule()
  {
    return splitAllocationRule;
  }

  public Hp GetOutputTarget()
  {
    return outputTarget;
  }

  public OutputFlowConnector GetOutputConnector()
  {
    return outputConnector;
  }

  public void SetOutputConnector(OutputFlowConnector ab)
  {
    outputConnector = ab;
  }

  public double GetTransferAmount()
  {
    return transferAmount;
  }

  public void SetTransferAmount(double ab)
  {
    transferAmount = ab;
  }

  /// <summary>
  /// Reaches the pool through the member, so it needs agentMember to be set; the pool's Release
  /// then clears that field.
  /// </summary>
  public void ReturnToPool()
  {
    ((ElementRunSpaceBase)agentMember).aS().al().Release(this);
  }

  /// <summary>
  /// Clears the references and the amount; the enum fields, routing rule and output target stay
  /// until the next Initialize overwrites them.
  /// </summary>
  internal void ResetState()
  {
    token = null;
    agentMember = null;
    transferData = null;
    outputConnector = null;
    transferAmount = 0.0;
  }

  public bool CanAcceptTransfer()
  {
    // Returns false only when the transfer data is a tB whose dxS.ay() is true; null data or any
    // other type returns true.
    if (GetTransferData() is tB target && target.dxS.ay())
    {
      return false;
    }
    return true;
  }
}
