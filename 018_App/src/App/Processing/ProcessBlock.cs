/*
 * Runs tokens through the steps of a process definition. Each block keeps its live tokens in a
 * doubly linked list and builds a per-step routing table on first use. A token either runs at once
 * through ExecuteCore, or starts later through a scheduled event whose handler OnTokenStart calls
 * ResumeToken; ResumeToken runs one step and hands over to ProcessToken, which loops ExecuteStep
 * until the token's next-step index goes negative or the token moves to another block. ShouldStop
 * and CheckBreakpoint can halt that loop, and long loops are split into scheduled continuations.
 * ArgumentQuoter strips spaces outside quoted runs, and NullableFlagPair holds a current flag and
 * a pending one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AddInDefinitions;
using Agents;
using Allocation;
using App.Utilities;
using Extensibility;
using ExpressionBindings;
using Grids;
using Libraries;
using Notifications;
using Outflow;
using PooledBuffers;
using Publishing;
using Q;
using Rules;
using Dorvetec.Replication;
using Statistics;
using U;
using Token = App.Tokens.TokenRunSpace;
using AssociatedObject = App.Facility.ObjectRunSpace;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;
using ExpressionElementProperty = App.Storage.ExpressionProperty;
using StateVariableHolder = App.Facility.StateReference;
using ProcessNode = App.Tables.StepBase;
using IEventToken = AgentStatistics.ScheduledItem;
using Jv = App.Expressions3.BooleanStateVariable;
using JS = App.Expressions3.DoubleState;
using fw = Logs.LotAllocation;
using ExpressionResult = Engine.ExpressionValue;
namespace App.Processing {
  internal class ProcessBlock: ElementRunSpaceBase, IEnumerable<Token>, IEnumerable {
    readonly ElementDefinition definition;
    /// <summary>
    /// Indexed by each step's DCg. An entry stays null when the host's be() is false or creation
    /// threw, and ExecuteStep then calls the step itself.
    /// </summary>
    StepRunSpace[] stepRunSpaces;
    /// <summary>
    /// Per-step exits, indexed by DCg. The array stays null until BuildRouting runs, which is how
    /// EnsureRoutingBuilt tells whether the table exists.
    /// </summary>
    ExitRouting[] exitRoutings;
    readonly ProcessNode beginNode;
    readonly ProcessNode endNode;
    readonly RowChangedHandler tokenStartHandler;
    /// <summary>
    /// Length, head and tail of the token list. On a token, at() follows the next link and aU() the
    /// previous one, while C() sets next and c() sets previous.
    /// </summary>
    int tokenCount;
    Token firstToken;
    Token lastToken;
    /// <summary>
    /// Supplied by Initialize; while it is null, CreateTokenAtStep logs and returns null.
    /// </summary>
    RunSpacePool runSpacePool;
    /// <summary>
    /// Nesting count for Suspend and Resume; only the moves from 0 to 1 and from 1 to 0 touch the
    /// tokens.
    /// </summary>
    int suspendDepth;
    bool isPaused;
    Dorvetec.DorvetecEnums.TokenProcessingAction entryAction;
    Dorvetec.DorvetecEnums.TokenProcessingAction exitAction;
    /// <summary>
    /// Cumulative step count, carried across scheduled continuations, above which ProcessToken
    /// raises the loopback warning.
    /// </summary>
    const int MaxLoopbackSteps = 200000;
    /// <summary>
    /// Each time the host's executed-step counter reaches a multiple of this, r().P() is called.
    /// </summary>
    const int YieldInterval = 100;
    readonly EventHandler<EntityLeftArgs> entityLeftHandler;
    /// <summary>
    /// Set in Initialize when bA().A returns 1; while it is false, IsEntryConditionMet accepts
    /// every entity.
    /// </summary>
    bool evaluatesEntryCondition;
    /// <summary>
    /// Recomputed by BuildRouting; false with two or fewer steps, or when the begin node's primary
    /// exit leads straight to the begin or end node.
    /// </summary>
    bool hasStepsToRun = true;
    /// <summary>
    /// Registrations made through RegisterEventCore, kept so UnregisterAllEvents can detach each of
    /// them.
    /// </summary>
    readonly List<EventRegistration> eventRegistrations = new List<EventRegistration>();
    /// <summary>
    /// Both handlers are built once here and the same instances are reused for every scheduled
    /// token start and every event registration.
    /// </summary>
    public ProcessBlock(AssociatedObject associatedObject, AllocationHost host, ElementDefinition elementDefinition): base(associatedObject, host, elementDefinition){
      definition = elementDefinition;
      beginNode = definition.bi();
      endNode = definition.bJ();
      tokenStartHandler = new RowChangedHandler(OnTokenStart);
      entityLeftHandler = new EventHandler<EntityLeftArgs>(OnEntityLeft);
    }
    /// <summary>
    /// Reads slot 1 of csS. ExecuteCore and CreateTokenCore run tokens only when its N() is true,
    /// and Initialize sets it from bD().
    /// </summary>
    public Jv TraceState() {
      return (Jv) csS[1];
    }
    /// <summary>
    /// Slot 2 of csS; its N() is what ExecuteCore returns when no token is given and none runs.
    /// </summary>
    public JS TimeStatistic() {
      return (JS) csS[2];
    }
    void EnsureRoutingBuilt() {
      if (exitRoutings == null) {
        BuildRouting();
      }
    }
    /// <summary>
    /// Builds the routing in three passes: step run spaces, raw exit targets, then static shortcuts
    /// that bypass steps whose exit is fixed.
    /// </summary>
    void BuildRouting() {
      int stepCount = definition.bF().Count;
      exitRoutings = new ExitRouting[stepCount];
      stepRunSpaces = new StepRunSpace[stepCount];
      int stepIndex;
      StepRunSpace stepRunSpace;
      CallbackGate.guf gate;
      for (stepIndex = 0; stepIndex < definition.bF().Count; stepIndex++) {
        // Run spaces are created only while the host's be() is true; otherwise every entry stays
        // null.
        if (base.aS().be()) {
          stepRunSpace = null;
          // The gate from BK() is disposed in finally, so it is released even when creation
          // throws.
          gate = base.aS().BK();
          try {
            stepRunSpace = definition.bF()[stepIndex].CreateStepRunSpace(this);
            if (stepRunSpace != null) {
              AllocationHost host = base.aS();
              // Counts each run space created on the host.
              int createdCount = host.CR();
              host.F(createdCount + 1);
            }
          } catch (GalteZa.DorvetecRuntimeException) {
            stepRunSpace = null;
          } finally {
            gate.Dispose();
          }
          stepRunSpaces[stepIndex] = stepRunSpace;
        }
      }
      for (int index = 0; index < stepCount; index++) {
        ProcessNode step = definition.bF()[index];
        // DCg becomes the step's index, which GetExit, ProcessToken and ResumeToken use to find
        // its exitRoutings and stepRunSpaces entries.
        step.DCg = index;
        if (step.DCG != definition) {
          step.DCG = definition;
        }
        // Steps of type d.dl keep null exits in the table.
        if (step is d.dl) {
          continue;
        }
        if (step.DCe != null) {
          Qz primaryTarget = step.DCe.Bo();
          if (primaryTarget != null) {
            exitRoutings[index].primaryRoute = primaryTarget.cTr;
          }
        }
        if (step.DCF != null) {
          Qz alternateTarget = step.DCF.Bo();
          if (alternateTarget != null) {
            exitRoutings[index].alternateRoute = alternateTarget.cTr;
          }
        }
      }
      for (int index = 0; index < stepCount; index++) {
        ProcessNode step = definition.bF()[index];
        // None2 stays in place when dxS is null or evaluation throws, and it leads to
        // usesAlternate being set.
        ExitRouteKind routeKind = ExitRouteKind.None2;
        gate = base.aS().BK();
        try {
          if (dxS != null) {
            routeKind = step.GetStaticExitRoutingFor(dxS);
          }
        } catch (ExpressionException) {
        } catch (GalteZa.DorvetecRuntimeException) {
        } finally {
          gate.Dispose();
        }
        exitRoutings[index].usesAlternate = false;
        // A step whose exit is statically known is bypassed: every route that pointed at it now
        // points at its chosen target. For steps 0→1→2 where step 1 resolves to Primary with
        // primary route 2, step 0's primary route becomes 2.
        switch (routeKind) {
          case ExitRouteKind.Primary: {
            RedirectRoutes(step, exitRoutings[index].primaryRoute);
            continue;
          }
          case ExitRouteKind.Alternate: {
            RedirectRoutes(step, exitRoutings[index].alternateRoute);
            continue;
          }
          case ExitRouteKind.None2: {
            exitRoutings[index].usesAlternate = true;
            continue;
          }
          default: {
            continue;
          }
        }
      }

      // With two or fewer steps, hasStepsToRun is false without checking routes. Otherwise the
      // begin node's primary exit, after redirects, must be neither the begin nor the end node.
      if (stepCount > 2) {
        ProcessNode firstStep = GetExit(definition.bi(), Dorvetec.ExitLocation.PrimaryExit);
        hasStepsToRun = (firstStep != definition.bi()) && (firstStep != definition.bJ());
      } else {
        hasStepsToRun = false;
      }
    }
    /// <summary>
    /// Each struct entry is copied, edited and written back, because editing the local copy alone
    /// would leave the array unchanged. Every entry is rescanned, so chains of bypassed steps
    /// collapse in whatever order they are processed.
    /// </summary>
    void RedirectRoutes(ProcessNode step, ProcessNode target) {
      for (int index = 0; index < exitRoutings.Length; index++) {
        ExitRouting routing = exitRoutings[index];
        if (routing.primaryRoute == step) {
          routing.primaryRoute = target;
        }
        if (routing.alternateRoute == step) {
          routing.alternateRoute = target;
        }
        exitRoutings[index] = routing;
      }
    }
    /// <summary>
    /// Builds routing on first use, then reads the entry at the step's DCg. Only PrimaryExit and
    /// FirstAlternate are accepted; any other location throws ArgumentException.
    /// </summary>
    internal ProcessNode GetExit(ProcessNode step, Dorvetec.ExitLocation exitLocation) {
      EnsureRoutingBuilt();
      ExitRouting routing = exitRoutings[step.DCg];
      if (exitLocation == Dorvetec.ExitLocation.PrimaryExit) {
        return routing.primaryRoute;
      }
      if (exitLocation == Dorvetec.ExitLocation.FirstAlternate) {
        return routing.alternateRoute;
      }
      throw new System.ArgumentException("exitLocation must be either PrimaryExit or FirstAlternate but was " + exitLocation.ToString());
    }
    /// <summary>
    /// Returns the begin node taken from bi() at construction; FirstAlternateExit returns the end
    /// node from bJ().
    /// </summary>
    public ProcessNode PrimaryExit() {
      return beginNode;
    }
    public ProcessNode FirstAlternateExit() {
      return endNode;
    }
    /// <summary>
    /// Returns hasStepsToRun, building the routing first so the value has been computed.
    /// </summary>
    public bool HasAlternateExit() {
      EnsureRoutingBuilt();
      return hasStepsToRun;
    }
    public double Execute(Token token) {
      return ExecuteCore(token, null, null, null, null, null, default, false, false);
    }
    public double ExecuteEntity(AssociatedObject entity, AssociatedObject other = null, ObjectReference reference = null, fw allocation = null, TableRowReferences rows = null, RouteOption route = default, bool firstOption = false, bool secondOption = false) {
      return ExecuteCore(null, entity, other, reference, allocation, rows, route, firstOption, secondOption);
    }
    /// <summary>
    /// Runs a token synchronously from the begin node until it leaves the block or stops, and
    /// returns the token's aM().N(). When there is nothing to run or TraceState is off, a supplied
    /// token is disposed after its aM().N() is read; with no token, TimeStatistic's value is
    /// returned.
    /// </summary>
    double ExecuteCore(Token token, AssociatedObject entity, AssociatedObject other, ObjectReference reference, fw allocation, TableRowReferences rows, RouteOption route, bool firstOption, bool secondOption) {
      double result = TimeStatistic().N();
      if (HasAlternateExit() && TraceState().N()) {
        if (token == null) {
          // A new token falls back to dxS when no other object is given.
          token = CreateTokenAtStep(null, PrimaryExit(), entity, other ?? dxS, reference, allocation, rows);
          token.C(firstOption);
          token.f(secondOption);
          if (route.B() != null) {
            token.csu.A(route.B().A(), route.B().a(), jq.A(route.b()), token);
          }
        } else {
          token.daS = PrimaryExit();
        }
        // Setting das to the begin node's index lets ResumeToken start; with a negative das it
        // would return at once.
        token.das = PrimaryExit().DCg;
        ResumeToken(token, false);
        result = token.aM().N();
      } else {
        // This branch is reached with steps present only when TraceState is off, and that case is
        // traced.
        if (HasAlternateExit() && TraceFlag) {
          string message = string.Format(StringResources.aSz(), HierarchicalName);
          traceMethod(null, ReportKind.Item0, message);
        }
        if (token is not null) {
          result = token.aM().N();
          DisposeToken(token);
        }
      }

      return result;
    }
    public Token RouteToken(Token token) {
      return CreateTokenCore(token, null, null);
    }
    public Token CreateToken(AssociatedObject entity) {
      return CreateTokenCore(null, entity, null);
    }
    public Token CreateTokenAt(AssociatedObject entity, AssociatedObject other) {
      return CreateTokenCore(null, entity, other);
    }
    /// <summary>
    /// Unlike ExecuteCore, this does not run the token. An event item from the host's Z() carries
    /// the token to OnTokenStart, and token.A keeps a link to that item. Returns null, disposing
    /// any supplied token, when the block cannot run.
    /// </summary>
    Token CreateTokenCore(Token token, AssociatedObject entity, AssociatedObject other) {
      if (HasAlternateExit() && TraceState().N()) {
        if (token == null) {
          token = CreateTokenAtStep(null, (ProcessNode)definition.bi(), entity, other ?? dxS, null, null, null);
        }
        IEventToken eventToken = base.aS().Z().A();
        eventToken.A(tokenStartHandler);
        eventToken.A(token);
        token.A(eventToken);
        r().c(eventToken);
        return token;
      }
      if (HasAlternateExit() && TraceFlag) {
        string message = string.Format(StringResources.asA(), HierarchicalName);
        traceMethod(null, ReportKind.Item0, message);
      }
      if (token is not null) {
        DisposeToken(token);
      }
      return null;
    }
    /// <summary>
    /// Detaches the event item from the token first. If aw() reports true the token is disposed
    /// without running; otherwise it runs from the begin node.
    /// </summary>
    void OnTokenStart(IEventToken eventToken) {
      Token token = eventToken.C() as Token;
      token.a(eventToken);
      if (token.aw()) {
        DisposeToken(token);
        return;
      }
      token.daS = PrimaryExit();
      token.das = PrimaryExit().DCg;
      ResumeToken(token, false);
    }
    /// <summary>
    /// A null process admits everything. Otherwise the entity is run through the block with
    /// secondOption set, and with firstOption cleared when r().A() equals gq.fbd.CJC; entry
    /// succeeds when the returned value is positive.
    /// </summary>
    public static bool TryEnter(ProcessBlock process, AssociatedObject entity, AssociatedObject other, TableRowReferences rows = null, RouteOption route = default) {
      if (process == null) {
        return true;
      }
      bool firstOption = true;
      if (process.r().A() == gq.fbd.CJC) {
        firstOption = false;
      }
      bool result = process.ExecuteEntity(entity, other, null, null, rows, route, firstOption, true) > 0;
      // If tokens are still alive afterwards and the host's u() is true, the first token's daW
      // chain is followed through element 0 down to its last token, whose name, step and owner are
      // logged.
      if (process.TokenCount() > 0 && ((ElementRunSpaceBase)process).aS().u()) {
        Token token = process.FirstTokenNode();
        while (token.daW.Count > 0) {
          token = token.daW[0].axb;
        }

        AssociatedObject associatedObject = process.dxS;
        string format = StringResources.kl();
        TraceLog.A(associatedObject, string.Format(format, process.HierarchicalName, token.Name, token.daS.TraceName, token.aO().HierarchicalName));
      }

      return result;
    }
    /// <summary>
    /// Links the token at the tail; into an empty list it goes in as both head and tail. Example:
    /// appending C to A⇄B sets C's previous to B and its next to null, B's next to C, and the tail
    /// to C, for a count of 3.
    /// </summary>
    void AppendToken(Token token) {
      int count = TokenCount();
      SetTokenCount(count + 1);
      if (FirstTokenNode() == null) {
        SetFirstTokenNode(token);
        SetLastTokenNode(token);
        return;
      }
      token.c(LastTokenNode());
      token.C((Token)null);
      LastTokenNode().C(token);
      SetLastTokenNode(token);
    }
    /// <summary>
    /// Head and tail go through the dedicated removers so the list ends are updated. A middle
    /// token's neighbours are joined to each other and its own links cleared. The token must belong
    /// to this list.
    /// </summary>
    void RemoveToken(Token token) {
      if (token == FirstTokenNode()) {
        RemoveFirstToken();
        return;
      }
      if (token == LastTokenNode()) {
        RemoveLastToken();
        return;
      }
      token.aU().C(token.at());
      token.at().c(token.aU());
      token.c((Token)null);
      token.C((Token)null);
      int count = TokenCount();
      SetTokenCount(count - 1);
    }
    /// <summary>
    /// Returns null on an empty list. When the last token goes, the tail is cleared too, so head
    /// and tail are both null.
    /// </summary>
    Token RemoveFirstToken() {
      if (FirstTokenNode() == null) {
        return null;
      }
      Token removed = FirstTokenNode();
      SetFirstTokenNode(FirstTokenNode().at());
      if (FirstTokenNode() != null) {
        FirstTokenNode().c((Token)null);
      } else {
        SetLastTokenNode((Token)null);
      }
      removed.c((Token)null);
      removed.C((Token)null);
      int count = TokenCount();
      SetTokenCount(count - 1);
      return removed;
    }
    /// <summary>
    /// Mirror of RemoveFirstToken working from the tail; when the list empties, the head is cleared
    /// as well.
    /// </summary>
    Token RemoveLastToken() {
      if (LastTokenNode() == null) {
        return null;
      }
      Token removed = LastTokenNode();
      SetLastTokenNode(LastTokenNode().aU());
      if (LastTokenNode() != null) {
        LastTokenNode().C((Token)null);
      } else {
        SetFirstTokenNode((Token)null);
      }
      removed.c((Token)null);
      removed.C((Token)null);
      int count = TokenCount();
      SetTokenCount(count - 1);
      return removed;
    }
    /// <summary>
    /// Linear search from the head; returns -1 when the token is not in the list.
    /// </summary>
    internal int IndexOfToken(Token token) {
      int index = 0;
      Token current = FirstTokenNode();
      while (current != null) {
        if (current == token) {
          return index;
        }
        index++;
        current = current.at();
      }

      return -1;
    }
    public int TokenCount() {
      return tokenCount;
    }
    void SetTokenCount(int count) {
      tokenCount = count;
    }
    internal Token FirstTokenNode() {
      return firstToken;
    }
    void SetFirstTokenNode(Token token) {
      firstToken = token;
    }
    internal Token LastTokenNode() {
      return lastToken;
    }
    void SetLastTokenNode(Token token) {
      lastToken = token;
    }
    /// <summary>
    /// Walks from whichever end is nearer. With 10 tokens, index 7 exceeds 10/2, so it walks back
    /// from the tail 9→8→7; index 5 does not, so it walks forward five links from the head.
    /// Out-of-range indices give null.
    /// </summary>
    internal Token TokenAt(int index) {
      if (index < 0 || index > TokenCount() - 1) {
        return null;
      }
      Token result;
      if (index > TokenCount() / 2) {
        result = LastTokenNode();
        for (int position = TokenCount() - 1; position > index; position--) {
          result = result.aU();
        }

        return result;
      }
      result = FirstTokenNode();
      for (int position = 0; position < index; position++) {
        result = result.at();
      }

      return result;
    }
    IEnumerator<Token> IEnumerable<Token>.GetEnumerator() {
      return new TokenEnumerator(this);
    }
    IEnumerator IEnumerable.GetEnumerator() {
      return new TokenEnumerator(this);
    }
    public TokenEnumerator GetTokenEnumerator() {
      return new TokenEnumerator(this);
    }
    /// <summary>
    /// Takes a token from the pool, appends it and places it at step without running it. The host's
    /// BF() here is matched by Bf() in DisposeToken.
    /// </summary>
    public Token CreateTokenAtStep(Token parent, ProcessNode step, AssociatedObject entity, AssociatedObject other, ObjectReference reference = null, fw allocation = null, TableRowReferences rows = null) {
      if (runSpacePool == null) {
        TraceLog.A(parent, string.Format(StringResources.NK(), HierarchicalName, dxS.HierarchicalName));
        return null;
      }
      Token token = runSpacePool.Acquire(parent, this, entity, other, reference, allocation, rows);
      AppendToken(token);
      token.daS = step;
      base.aS().BF();
      return token;
    }
    public void DisposeToken(Token token) {
      token.@as();
      RemoveToken(token);
      base.aS().Bf();
      runSpacePool.Release(token);
    }
    public int SuspendDepth() {
      return suspendDepth;
    }
    void SetSuspendDepth(int depth) {
      suspendDepth = depth;
    }
    public bool IsSuspended() {
      return SuspendDepth() > 0;
    }
    /// <summary>
    /// Only the outermost call acts: for each token whose aR() is false, G() is called on each of
    /// its dau event items, and k() on ao() when present. Nested calls only raise the depth.
    /// </summary>
    public void Suspend() {
      int depth = SuspendDepth();
      SetSuspendDepth(depth + 1);
      if (SuspendDepth() == 1) {
        using TokenEnumerator enumerator = GetTokenEnumerator();
        while (enumerator.MoveNext()) {
          Token current = enumerator.Current;
          if (!current.aR()) {
            using (lo<IEventToken>.gua events = current.dau.A()) {
              while (events.MoveNext()) {
                IEventToken eventToken = events.dxa;
                eventToken.G();
              }
            }
            current.ao()?.k();
          }
        }
      }
    }
    /// <summary>
    /// Mirrors Suspend with H() and L(), acting only when the depth drops from 1 to 0; a call at
    /// depth 0 does nothing.
    /// </summary>
    public void Resume() {
      if (SuspendDepth() > 0) {
        int depth = SuspendDepth();
        SetSuspendDepth(depth - 1);
        if (SuspendDepth() == 0) {
          using TokenEnumerator enumerator = GetTokenEnumerator();
          while (enumerator.MoveNext()) {
            Token current = enumerator.Current;
            if (!current.aR()) {
              using (lo<IEventToken>.gua events = current.dau.A()) {
                while (events.MoveNext()) {
                  IEventToken eventToken = events.dxa;
                  eventToken.H();
                }
              }
              current.ao()?.L();
            }
          }
        }
      }
    }
    public bool IsPaused() {
      return isPaused;
    }
    void SetPaused(bool paused) {
      isPaused = paused;
    }
    public Dorvetec.DorvetecEnums.TokenProcessingAction EntryAction() {
      return entryAction;
    }
    void SetEntryAction(Dorvetec.DorvetecEnums.TokenProcessingAction action) {
      entryAction = action;
    }
    public Dorvetec.DorvetecEnums.TokenProcessingAction ExitAction() {
      return exitAction;
    }
    void SetExitAction(Dorvetec.DorvetecEnums.TokenProcessingAction action) {
      exitAction = action;
    }
    /// <summary>
    /// For each row of bB().czX, column 0 gives a name and column 2 a state. When the token's
    /// reference to that state has B() equal to 0, the first attribute whose arT matches the name
    /// has its art written through JH.A, and later matches are ignored.
    /// </summary>
    public void ApplyAttributes(Token token, Cg[] attributes) {
      for (int index = 0; index < definition.bB().czX.Count; index++) {
        OS row = definition.bB().czX[index];
        string name = row[0].dXG;
        StateVariableHolder state = row[2] as StateVariableHolder;
        jb stateReference = Jf.A(token, state, Jf.StateValueDataType.Any);
        if (stateReference.B() == 0) {
          foreach (Cg attribute in attributes) {
            if (attribute.arT == name) {
              JH.A(token, new global::App.Bindings.ResolvedSlot<StateVariableHolder>(state), stateReference, attribute.art);
              break;
            }
          }
        }
      }
    }
    /// <summary>
    /// Returns null when no routes are defined. Otherwise it evaluates column 2 of each route row
    /// for the token, giving one result per route in order.
    /// </summary>
    public ExpressionResult[] GetRoutingTargets(Token token) {
      OO routes = definition.bb().dXK;
      if (routes.Count == 0) {
        return null;
      }
      ExpressionResult[] results = new ExpressionResult[routes.Count];
      for (int index = 0; index < results.Length; index++) {
        Attachment.fzi value = routes[index][2].F(token, token.dxS);
        results[index] = value.cxt;
      }

      return results;
    }
    /// <summary>
    /// Executes steps while das is non-negative and the token still belongs to this block, so a
    /// step passes control on by setting das or by moving the token. Every return calls Bu() on the
    /// host, matching the A() call made here or, when notifyStart is false, by ResumeToken.
    /// </summary>
    internal void ProcessToken(Token token, int stepsSoFar = 0, bool notifyStart = true, ProcessNode resumingFromStep = null) {
      if (notifyStart) {
        base.aS().A(token, this, resumingFromStep);
      }
      EnsureRoutingBuilt();
      int steps = 0;
      while (token.das >= 0 && token.aO() == this) {
        // Once this call has passed 1000 steps, every further iteration checks the cumulative
        // count. Example: stepsSoFar 199500 with steps 1002 gives 200502, which is above
        // MaxLoopbackSteps, so the warning fires; if the handler throws DorvetecRuntimeException,
        // the token is disposed.
        if (steps++ > 1000) {
          if (stepsSoFar + steps > MaxLoopbackSteps) {
            try {
              runtimeWarningHandler(dxS, new Ct("Process_Loopback_" + csT.InstanceName), token, StringResources.ayA(), string.Format(StringResources.aYz(), HierarchicalName, MaxLoopbackSteps), null);
            } catch (GalteZa.DorvetecRuntimeException) {
              base.aS().Bu();
              DisposeToken(token);
              return;
            }
          }
          // When aV() is false, the rest of the run is scheduled as a continuation that carries
          // the cumulative count, and this call returns.
          if (!token.aV()) {
            ScheduleContinuation(token, stepsSoFar + steps);
            base.aS().Bu();
            return;
          }
        }
        ProcessNode step = definition.bF()[token.das];
        StepRunSpace stepRunSpace = stepRunSpaces[token.das];
        // ShouldStop receives the step about to run, so a breakpoint on that step applies before
        // it executes.
        if (ShouldStop(token, step)) {
          base.aS().Bu();
          return;
        }
        ExecuteStep(token, step, stepRunSpace);
        AllocationHost host;
        int executedSteps = (host = base.aS()).BV();
        host.c(executedSteps + 1);
        // The counter lives on the host, so the call to r().P() follows the host's total, not this
        // call's step count.
        if (base.aS().BV() % YieldInterval == 0) {
          r().P();
        }
      }
      // At the end, in mode cLc with o().S() true and BU() positive, ShouldStop is called once
      // more with no next step.
      if (base.aS().By() == AllocationHost.elf.cLc && base.aS().o().S() && base.aS().BU() > 0) {
        ShouldStop(token, null);
      }
      base.aS().Bu();
    }
    /// <summary>
    /// das is reset to -1 first, so a step that picks no next step ends ProcessToken's loop. D()
    /// gets the step's DCI before it runs, and afterwards d() gets the next step's DCI, or 0 when
    /// there is none.
    /// </summary>
    void ExecuteStep(Token token, ProcessNode step, StepRunSpace stepRunSpace) {
      token.das = -1;
      base.aS().D(step.DCI);
      ProcessNode nextStep;
      lJ.gtt profileScope;
      // Profiling wraps the step only when the host's CK() exists and the step is worth profiling.
      // The label is the display name, prefixed with dxS's type name when dxS's aU() is false,
      // followed by the step's InstanceName and dXm in brackets.
      if (base.aS().CK() == null || !step.IsWorthProfiling) {
        if (stepRunSpace != null) {
          stepRunSpace.Execute(token);
        } else {
          step.Execute(token);
        }
      } else {
        string displayName = DisplayName;
        if (!((ElementRunSpaceBase)dxS).aU()) {
          displayName = dxS.csT.Cou.Name + "." + displayName;
        }
        profileScope = base.aS().CK().a(displayName + "." + step.InstanceName + " [" + step.dXm + "]", step);
        using (profileScope) {
          if (stepRunSpace != null) {
            stepRunSpace.Execute(token);
          } else {
            step.Execute(token);
          }
        }
      }
      if (token.das >= 0) {
        nextStep = definition.bF()[token.das];
        base.aS().d(nextStep.DCI);
      } else {
        base.aS().d(0);
      }
    }
    /// <summary>
    /// Carries the token and the cumulative step count in a tuple, so OnContinuation resumes
    /// ProcessToken with the loopback count intact.
    /// </summary>
    void ScheduleContinuation(Token token, int stepsSoFar) {
      IEventToken eventToken = base.aS().Z().A();
      eventToken.A(new RowChangedHandler(OnContinuation));
      eventToken.A(Tuple.Create(token, stepsSoFar));
      r().C(eventToken);
    }
    void OnContinuation(IEventToken eventToken) {
      Tuple<Token, int> continuation = eventToken.C() as Tuple<Token, int>;
      ProcessToken(continuation.Item1, continuation.Item2, true, null);
    }
    /// <summary>
    /// Called back after a break. If the host's A() accepts the token, an item carrying the host is
    /// scheduled so that OnResumeBreak picks the token up later.
    /// </summary>
    void ContinueAfterBreak(Token token) {
      if (base.aS().A(token)) {
        IEventToken eventToken = base.aS().Z().A();
        eventToken.A(new RowChangedHandler(OnResumeBreak));
        eventToken.A((object) base.aS());
        r().C(eventToken);
      }
    }
    /// <summary>
    /// Reads the token from the host's BZ() within the scope of host.bA(), and resumes it without a
    /// breakpoint check on whichever block aO() now reports as its owner.
    /// </summary>
    static void OnResumeBreak(IEventToken eventToken) {
      AllocationHost host = eventToken.C() as AllocationHost;
      using (host.bA()) {
        Token token = host.BZ();
        token.aO().ResumeToken(token, false);
      }
    }
    /// <summary>
    /// Does nothing when das is negative. The current step runs here before ProcessToken takes
    /// over, so ShouldStop is not consulted for it, and a breakpoint on it is checked only when
    /// checkBreakpoint is set. ProcessToken is told not to call the host's A() a second time.
    /// </summary>
    internal void ResumeToken(Token token, bool checkBreakpoint) {
      if (token.das >= 0) {
        EnsureRoutingBuilt();
        ProcessNode step = definition.bF()[token.das];
        StepRunSpace stepRunSpace = stepRunSpaces[token.das];
        if (checkBreakpoint && CheckBreakpoint(token, step)) {
          return;
        }
        base.aS().A(token, this, null);
        ExecuteStep(token, step, stepRunSpace);
        AllocationHost host;
        int executedSteps = (host = base.aS()).BV();
        host.c(executedSteps + 1);
        if (base.aS().BV() % YieldInterval == 0) {
          r().P();
        }
        ProcessToken(token, 0, false, null);
      }
    }
    /// <summary>
    /// Breaking is refused for DvP 3 on Object, Transporter and Link definitions and for DvP 4 on
    /// Object; every other combination allows it.
    /// </summary>
    bool CanBreak() {
      ElementDefinition elementDefinition = csT as ElementDefinition;
      switch (elementDefinition.Dvo) {
        case Dorvetec.ObjectClass.Object: {
          if (elementDefinition.DvP == 3) {
            return false;
          }
          if (elementDefinition.DvP == 4) {
            return false;
          }
          break;
        }
        case Dorvetec.ObjectClass.Transporter: {
          if (elementDefinition.DvP == 3) {
            return false;
          }
          break;
        }
        case Dorvetec.ObjectClass.Link: {
          if (elementDefinition.DvP == 3) {
            return false;
          }
          break;
        }
      }
      return true;
    }
    /// <summary>
    /// Gives r().A() an action that calls ContinueAfterBreak with this token, and returns whatever
    /// r().A() returns.
    /// </summary>
    bool TryBreak(Token token, object breakSource) {
      ProcessCallback callback = new ProcessCallback();
      callback.owner = this;
      callback.token = token;
      return r().A(new Action(callback.Invoke), breakSource);
    }
    /// <summary>
    /// Returns true to halt the loop, which happens at once when the host's u() is false. In mode
    /// cLc, or in mode cLD when n() is set and its aV() is true, a token whose aV() is false on a
    /// breakable definition goes to TryBreak: acceptance lets the loop continue, while refusal
    /// calls r().a(null) and halts. Any other case is decided by CheckBreakpoint.
    /// </summary>
    bool ShouldStop(Token token, ProcessNode nextStep) {
      if (!base.aS().u()) {
        return true;
      }
      if (base.aS().By() == AllocationHost.elf.cLc && !token.aV() && CanBreak()) {
        if (TryBreak(token, null)) {
          return false;
        }
        r().a(null);
        return true;
      }
      if (base.aS().By() == AllocationHost.elf.cLD && base.aS().n() != null && base.aS().n().aV() && !token.aV() && CanBreak()) {
        if (TryBreak(token, null)) {
          return false;
        }
        r().a(null);
        if (TraceFlag && !string.IsNullOrEmpty(base.aS().n().dWE)) {
          base.aS().n().aW();
        }
        return true;
      }
      return CheckBreakpoint(token, nextStep);
    }
    /// <summary>
    /// Acts only in interactive mode when the host's V() is false. If r().s() is true, TryBreak
    /// decides. Otherwise an enabled breakpoint on nextStep whose A() holds for the token triggers,
    /// with the trace message chosen by comparing dWD values. A refused TryBreak returns true.
    /// </summary>
    bool CheckBreakpoint(Token token, ProcessNode nextStep) {
      if (((ElementRunSpaceBase)token).aS().Bl() == ModelRecord.RunMode.InteractiveMode && !((ElementRunSpaceBase)token).aS().V()) {
        if (r().s()) {
          if (TryBreak(token, null)) {
            return false;
          }
          return true;
        }
        if (nextStep?.Breakpoint != null && nextStep.Breakpoint.Enabled && (CanBreak() || base.aS().o().A() == gq.fbd.CJC) && nextStep.Breakpoint.A(token, token.dxS, null)) {
          if (TraceFlag) {
            string message = StringResources.cj();
            if (base.aS().n().dWD != nextStep.Breakpoint.dwJ.a().dWD) {
              message = StringResources.cI();
            }
            traceMethod(r().d(), token, ReportKind.Item1, message);
          }
          if (TryBreak(token, nextStep.Breakpoint)) {
            return false;
          }
          return true;
        }
      }
      return false;
    }
    public void RegisterEvent(EventRegistration registration) {
      RegisterEventCore(registration, global::App.Bindings.ResolvedSlot<ExpressionElementProperty>.Empty, null, jY.Bwi, -1);
    }
    public void RegisterEventWithPriority(EventRegistration registration, jY priority, int order) {
      RegisterEventCore(registration, global::App.Bindings.ResolvedSlot<ExpressionElementProperty>.Empty, null, priority, order);
    }
    /// <summary>
    /// Null is ignored. A registration is detached and removed before being attached with
    /// entityLeftHandler, so registering it twice leaves a single entry.
    /// </summary>
    public void RegisterEventCore(EventRegistration registration, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> eventConditionPropertyInstance, AssociatedObject entity, jY priority, int order) {
      if (registration != null) {
        UnregisterEvent(registration);
        registration.A(this, eventConditionPropertyInstance, entity, priority, order, entityLeftHandler, false);
        eventRegistrations.Add(registration);
      }
    }
    public void UnregisterEvent(EventRegistration registration) {
      if (registration != null) {
        registration.A(this);
        eventRegistrations.Remove(registration);
      }
    }
    /// <summary>
    /// Detaches every registration during the loop and clears the list only afterwards, so the list
    /// is not changed while it is being enumerated.
    /// </summary>
    public void UnregisterAllEvents() {
      foreach (EventRegistration registration in eventRegistrations) {
        registration.A(this);
      }

      eventRegistrations.Clear();
    }
    /// <summary>
    /// When the entry condition holds, creates a token for the entity; that token starts later
    /// through the scheduled event. The items from args are added to the token's csu when
    /// args.a().B().C() is true and when args.C() is non-null.
    /// </summary>
    void OnEntityLeft(object sender, EntityLeftArgs args) {
      if (IsEntryConditionMet(args.B(), args.b())) {
        Token token = CreateTokenAt(args.B(), args.b());
        if (token != null) {
          if (args.a().B().C()) {
            token.csu.A(args.a().B(), args.a().B().BwH, (jq) args.a().b(), token);
          }
          if (args.C() != null) {
            token.csu.A(args.C(), args.c(), (jq) args.D(), token);
          }
        }
      }
    }
    /// <summary>
    /// The row from an() is disposed when the using scope ends; a positive bA().F result means the
    /// condition holds.
    /// </summary>
    bool IsEntryConditionMet(AssociatedObject entity, AssociatedObject other) {
      if (evaluatesEntryCondition) {
        using RY row = base.aS().an().A(entity, other, dxS, csu);
        return definition.bA().F(row, dxS) > 0;
      }
      return true;
    }
    /// <summary>
    /// With init set, the token pool is created first from the token type. The pause flag,
    /// entry-condition flag, event registration, entry and exit actions and TraceState are then
    /// read from the definition for dxS.
    /// </summary>
    public override void Initialize(bool init, bool onlySetNeedToRun) {
      base.Initialize(init, onlySetNeedToRun);
      if (init) {
        TokenReferenceType tokenType = Jf.A(this, definition.ba());
        runSpacePool = base.aS().z().A(tokenType);
        SetPaused(definition.Bz().A(this, dxS));
        evaluatesEntryCondition = definition.bA().A(this, dxS) == 1;
        RegisterEvent(definition.bd().A(this, dxS));
        SetEntryAction((Dorvetec.DorvetecEnums.TokenProcessingAction) definition.bC().A(this, dxS));
        SetExitAction((Dorvetec.DorvetecEnums.TokenProcessingAction) definition.bc().A(this, dxS));
        ((ParameterRegistryBase<bool, JV>) TraceState()).A(definition.bD().F(this, dxS).A() > 0);
      }
    }
    /// <summary>
    /// A zero option only clears the base. Any other option also detaches events, resets the
    /// suspend depth, and disposes tokens from the head until the list is empty, with each
    /// DisposeToken unlinking the current head.
    /// </summary>
    public override void Clear(SeizeState eClearStatisticsOption) {
      if (eClearStatisticsOption != 0) {
        UnregisterAllEvents();
        SetSuspendDepth(0);
        while (FirstTokenNode() != null) {
          DisposeToken(FirstTokenNode());
        }
      }

      base.Clear(eClearStatisticsOption);
    }
    /// <summary>
    /// Walks the live links, not a snapshot. Current starts at null, the first MoveNext moves to
    /// the head, and enumeration stops once Current is the tail, so an empty list yields nothing. A
    /// disposed token loses its links, so tokens must not be removed while enumerating.
    /// </summary>
    public struct TokenEnumerator: IEnumerator<Token>, IEnumerator, IDisposable {
      readonly ProcessBlock owner;
      Token current;
      public TokenEnumerator(ProcessBlock process){
        owner = process;
        current = null;
        SetCurrent(null);
      }
      public readonly Token Current {
        get {
          return current;
        }
      }
      void SetCurrent(Token token) {
        current = token;
      }
      object IEnumerator.Current {
        get {
          return Current;
        }
      }
      public bool MoveNext() {
        if (Current == owner.LastTokenNode()) {
          return false;
        }
        if (Current == null) {
          SetCurrent(owner.FirstTokenNode());
        } else {
          SetCurrent(Current.at());
        }
        return true;
      }
      public void Reset() {
        SetCurrent(null);
      }
      public void Dispose() {
      }
    }
    /// <summary>
    /// Captures the block and the token so TryBreak can pass r().A() a parameterless Action.
    /// </summary>
    sealed class ProcessCallback {
      public ProcessBlock owner;
      public Token token;
      public ProcessCallback(){
      }
      internal void Invoke() {
        owner.ContinueAfterBreak(token);
      }
    }
    /// <summary>
    /// One entry per step. The routes hold exit targets after bypassing, and usesAlternate is set
    /// when no static exit kind was found.
    /// </summary>
    struct ExitRouting {
      public ProcessNode primaryRoute;
      public ProcessNode alternateRoute;
      public bool usesAlternate;
    }
  }
}


namespace App.Utilities {
    internal class ArgumentQuoter {
        /// <summary>
        /// Null or empty input gives an empty string, and input without spaces comes back
        /// unchanged. Otherwise spaces outside quoted runs are dropped; for example, a b "c d"
        /// becomes ab"c d".
        /// </summary>
        public static string Quote(string path) {
            if (string.IsNullOrEmpty(path)) {
                return string.Empty;
            }

            if (path.IndexOf(' ') == -1) {
                return path;
            }

            return RemoveUnquotedSpaces(path);
        }

        /// <summary>
        /// Output is compacted into a copy of the characters. A quote or backtick that ScanQuoted
        /// closes is copied together with its whole run. An unclosed one is copied as a plain
        /// character and scanning goes on, so a "b c gives a"bc.
        /// </summary>
        static string RemoveUnquotedSpaces(string path) {
            var chars = path.ToCharArray();
            var outIndex = 0;

            for (var i = 0; i < path.Length; i++) {
                var character = path[i];
                var isHandled = false;

                if (character == '"' || character == '`') {
                    var quoteResult = ScanQuoted(path, i, character);
                    if (quoteResult.ErrorMessage == null) {
                        for (int j = i; j <= quoteResult.EndIndex; j++) {
                            chars[outIndex++] = path[j];
                        }

                        i = quoteResult.EndIndex;
                        isHandled = true;
                    }
                }

                if (!isHandled && character != ' ') {
                    chars[outIndex++] = character;
                }
            }

            return new string(chars, 0, outIndex);
        }

        /// <summary>
        /// Finds the closing quote of the run that starts at index, treating a doubled quote inside
        /// the run as one character. For "a""b", the pair at 2–3 is skipped and 5 is returned. A
        /// quote at the end of the string, or a run with no closing quote, gives an error message
        /// from StringResources picked by quote kind.
        /// </summary>
        public static QuoteScanResult ScanQuoted(string path, int index, char quote) {
            var lastIndex = path.Length - 1;

            if (index == lastIndex) {
                return new QuoteScanResult(quote == '"' ? StringResources.nj() : StringResources.nd());
            }

            var i = index + 1;
            for (; i <= lastIndex; i++) {
                if (path[i] == quote) {
                    if (((i + 1) > lastIndex) || path[i + 1] != quote) {
                        break;
                    }
                    i++;
                }
            }

            // The loop goes past the last index when no closing quote was found.
            if ((i > lastIndex) || path[i] != quote) {
                return new QuoteScanResult(quote == '"' ? StringResources.nj() : StringResources.nd());
            }

            return new QuoteScanResult(i);
        }

        /// <summary>
        /// Either ErrorMessage is set and EndIndex is -1, or ErrorMessage is null and EndIndex is
        /// the position of the closing quote.
        /// </summary>
        public struct QuoteScanResult {

            public QuoteScanResult(string errorMessage) {
                ErrorMessage = errorMessage;
                EndIndex = -1;
            }
            public QuoteScanResult(int endIndex) {
                ErrorMessage = null;
                EndIndex = endIndex;
            }

            public readonly string ErrorMessage;
            public readonly int EndIndex;
        }
    }
}


namespace App.Utilities {
  /// <summary>
  /// Holds a current flag and a pending one; SetSecondValue stores the pending value and Advance
  /// promotes it.
  /// </summary>
  internal class NullableFlagPair {
    System.Nullable<bool> first;
    System.Nullable<bool> second;
    public NullableFlagPair(System.Nullable<bool> firstValue, System.Nullable<bool> secondValue){
      SetFirst(firstValue);
      SetSecond(secondValue);
    }
    internal System.Nullable<bool> First() {
      return first;
    }
    void SetFirst(System.Nullable<bool> value) {
      first = value;
    }
    internal System.Nullable<bool> Second() {
      return second;
    }
    void SetSecond(System.Nullable<bool> value) {
      second = value;
    }
    /// <summary>
    /// Only a pending value with HasValue moves into first, after which second is cleared. Example:
    /// (true, false) becomes (false, null), and a second Advance leaves that unchanged.
    /// </summary>
    internal void Advance() {
      System.Nullable<bool> pending = Second();
      if (pending.HasValue) {
        SetFirst(Second());
        pending = null;
        SetSecond(pending);
      }
    }
    internal void SetSecondValue(bool value) {
      SetSecond(new System.Nullable<bool>(value));
    }
  }
}
