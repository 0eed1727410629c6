/*
 * Tracks one request to seize a set of resources for a token. Start loads the requirements, and
 * Finish then either attaches resume tickets as reservations on resources still needed, or ends
 * the request as stopped or cancelled and tears everything down. CanSeizeAll collects and ranks
 * the resources that pass IsResourceAvailable into a shared candidate list, which
 * TrySeizeCandidates then consumes through Seize. CanResume and Release are reached through a
 * ResumeTicket and choose between the context's own path, the candidate path and a single-resource
 * path. Constraint changes collapse into a single scheduled refresh.
 */
using System;
using System.Collections.Generic;

namespace ResourceSeizing;

public class ResourceRequest : Pooling.ITokenContext
{
    /// <summary>
    /// Outstanding requirements. Start fills this list through the request state, passing it by ref
    /// so the list itself may be replaced. Each successful Seize removes one entry, and Finish
    /// clears the rest.
    /// </summary>
    private List<Pooling.Fd> myRequirements = new List<Pooling.Fd>();

    /// <summary>
    /// Candidates built by CanSeizeAll, in ranked order when there is more than one.
    /// IsResourceAvailable also reads this list to count units already promised to earlier
    /// candidates of the same resource.
    /// </summary>
    private readonly List<Pooling.Fd> myAvailable = new List<Pooling.Fd>();

    private readonly Pooling.Fi myContext;

    private Pooling.FG myRequestState;

    private global::AddInRegistry.SimulationRun myHost;

    private DestinationToken myAvailabilityToken;

    /// <summary>
    /// RouteHandles created on demand by GetAllocation, one per resource. An entry is dropped
    /// together with its reservation when that resource is seized.
    /// </summary>
    private readonly Dictionary<global::App.Facility.ObjectRunSpace, RouteHandle<ResourceRequest>> myAllocations = new Dictionary<global::App.Facility.ObjectRunSpace, RouteHandle<ResourceRequest>>();

    /// <summary>
    /// Total units seized per resource since Start, summed over repeated seizes of the same
    /// resource.
    /// </summary>
    private readonly Dictionary<global::App.Facility.ObjectRunSpace, int> mySeizedAmounts = new Dictionary<global::App.Facility.ObjectRunSpace, int>();

    /// <summary>
    /// Holds at most one resume ticket per resource. Each ticket is either handed back to its
    /// resource in Seize or returned by Finish.
    /// </summary>
    private readonly Dictionary<global::App.Facility.ObjectRunSpace, ResumeTicket<ResourceRequest>> myReservations = new Dictionary<global::App.Facility.ObjectRunSpace, ResumeTicket<ResourceRequest>>();

    /// <summary>
    /// Counts successful Seize calls, not units. GetRemainingCapacity subtracts it from the request
    /// state's e() value.
    /// </summary>
    private int mySeizeDepth;

    /// <summary>
    /// Set by RequestRelease so that Finish ends the request even while capacity remains; Start
    /// resets it.
    /// </summary>
    private bool myReleaseRequested;

    private readonly EventHandler<Agents.ConstraintEventArgs> myConstraintChangedHandler;

    /// <summary>
    /// Pending constraint refresh. It is non-null only between ScheduleConstraintRefresh and either
    /// the event firing or Finish removing it.
    /// </summary>
    private global::AgentStatistics.ScheduledItem myRefreshEvent;

    private readonly Agents.RowChangedHandler myRefreshHandler;

    /// <summary>
    /// Requirement indexes whose constraints were evaluated since the last change.
    /// IsResourceAvailable adds its index argument, which is -1 when called from CheckAvailability.
    /// </summary>
    private readonly HashSet<int> myCheckedConstraints = new HashSet<int>();

    /// <summary>
    /// Stopped and cancelled are the two ending outcomes. IsDone is true for either, and Start
    /// clears both.
    /// </summary>
    private bool myIsStopped;

    private bool myIsCancelled;

    /// <summary>
    /// These explicit interface members expose the context's TokenRunSpace and associated object
    /// run space, which the rest of the class reaches through GetContext().A() and
    /// GetContext().a().
    /// </summary>
    App.Tokens.TokenRunSpace Pooling.ITokenContext.TokenRunSpace => GetContext().A();

    global::App.Facility.ObjectRunSpace Pooling.ITokenContext.AssociatedObjectRunSpace => GetContext().a();

    /// <summary>
    /// The handler delegates are created once and stored, so Start and Finish pass the same
    /// instances to subscribe and unsubscribe.
    /// </summary>
    public ResourceRequest(Pooling.Fi context)
    {
        myContext = context;
        myConstraintChangedHandler = OnConstraintChanged;
        myRefreshHandler = OnConstraintRefresh;
    }

    public Pooling.Fi GetContext()
    {
        return myContext;
    }

    public Pooling.FG GetRequestState()
    {
        return myRequestState;
    }

    private void SetRequestState(Pooling.FG requestState)
    {
        myRequestState = requestState;
    }

    /// <summary>
    /// Resets all per-run state so the object can be reused. It then may obtain an availability
    /// token from the host and subscribe to constraint changes. Finally it lets the request state
    /// fill myRequirements and notifies each required resource.
    /// </summary>
    internal void Start(Pooling.FG requestState)
    {
        SetRequestState(requestState);
        myHost = GetContext().a().aS();
        myReleaseRequested = false;
        SetSeizeDepth(0);
        mySeizedAmounts.Clear();
        SetStopped(value: false);
        SetCancelled(value: false);
        GetContext().A().ao()?.l();
        if (myHost.W())
        {
            // The token is kept until Finish passes it back to myHost.A and clears the field.
            myAvailabilityToken = myHost.A(GetContext().a(), GetContext().A().ao()?.C() ?? 0, "Resource Availability", requestState.k(), requestState.L(), requestState.l());
            // A null constraint source makes this comparison false, so no subscription happens.
            // Subscribing also needs myHost.w(). The initial refresh lets requirements that
            // IsResourceAvailable has not checked get their constraints evaluated.
            if (GetContext().G()?.C().Count > 0 && myHost.w())
            {
                GetContext().G().A(myConstraintChangedHandler);
                ScheduleConstraintRefresh();
            }
        }

        // Because the list is passed by ref, the state may fill it or swap in another list.
        GetRequestState().A(ref myRequirements);
        for (int i = 0; i < myRequirements.Count; i++)
        {
            // Each requirement's resource is called through BE().aF(), skipped when that returns
            // null, with the context's object run space and no other data.
            myRequirements[i].A().BE().aF()?.A(GetContext().a(), null, null, null, null, default(Notifications.RouteOption), traceTransferHierarchy: false, traceTransferBlockedDelay: false);
        }
    }

    /// <summary>
    /// Gives each outstanding requirement whose resource has no ticket yet a new ResumeTicket from
    /// the host, records it, and registers it on the resource. Finish calls this while the request
    /// is still open, so repeated calls add tickets only where one is missing. A second requirement
    /// on the same resource shares the first ticket.
    /// </summary>
    internal void AttachReservations()
    {
        if (IsDone())
        {
            return;
        }

        if (GetContext().A().get_TraceFlag())
        {
            string format = Extensibility.StringResources.aTn();
            string message = string.Format(format, GetContext().a().get_HierarchicalName(), GetRemainingCapacity().ToString(), GetRequestState().B().ToString(), GetRequestState().D());
            GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
        }

        // Example: two requirements on one resource end with one ticket. The count check then
        // never skips the loop, but the loop adds nothing.
        if (myReservations.Count >= myRequirements.Count)
        {
            return;
        }

        for (int i = 0; i < myRequirements.Count; i++)
        {
            ResumeTicket<ResourceRequest> value;
            if (!myReservations.TryGetValue(myRequirements[i].A(), out value))
            {
                ResumeTicket<ResourceRequest> ticket = myHost.boq.A(this);
                myReservations.Add(myRequirements[i].A(), ticket);
                myRequirements[i].A().BE().A(ticket);
            }
        }
    }

    internal bool HasReservation(global::App.Facility.ObjectRunSpace resource)
    {
        return myReservations.ContainsKey(resource);
    }

    /// <summary>
    /// Rebuilds myAvailable from the requirements that pass IsResourceAvailable and ranks them when
    /// there are several. It passes the first candidates, up to GetRemainingCapacity, to the
    /// context with their required amounts. Example: with remaining capacity 2 and three
    /// candidates, it passes two and returns true; with one candidate, it passes that one and
    /// returns false.
    /// </summary>
    internal bool CanSeizeAll()
    {
        if (IsDone())
        {
            return true;
        }

        // Optional scope object from the host, disposed in finally on every return path.
        Publishing.lJ.gtt? recorder = myHost?.o().dVN?.A("Checking availability of all necessary resources to complete resource requirement");
        try
        {
            if (GetContext().A().get_TraceFlag())
            {
                string format = Extensibility.StringResources.aTj();
                string message = string.Format(format, GetContext().a().get_HierarchicalName(), GetRemainingCapacity().ToString(), GetRequestState().B().ToString(), GetRequestState().D());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }

            // A request that needs nothing more counts as satisfied.
            if (GetRemainingCapacity() <= 0)
            {
                return true;
            }

            // Both are cleared first because IsResourceAvailable reads myAvailable for pending
            // units and adds indexes to myCheckedConstraints.
            myAvailable.Clear();
            myCheckedConstraints.Clear();
            for (int i = 0; i < myRequirements.Count; i++)
            {
                global::App.Facility.ObjectRunSpace resource = myRequirements[i].A();
                Notifications.RouteOption option = myRequirements[i].a();
                if (IsResourceAvailable(resource, option, i))
                {
                    // Ranking fields start at -1.0 and false, and i is stored in the entry. The
                    // ranking fields are filled only when there are several candidates to sort.
                    myAvailable.Add(new Pooling.Fd(resource, option, -1.0, false, false, i, 0));
                }
            }

            if (IsDone())
            {
                return true;
            }

            if (GetContext().A().get_TraceFlag())
            {
                string format = Extensibility.StringResources.aTM();
                string message = string.Format(format, GetContext().a().get_HierarchicalName(), myAvailable.Count.ToString(), GetRequestState().B().ToString(), GetRequestState().D());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }

            // For sorting, each candidate is rebuilt with a value from the request state and a
            // flag for whether the resource has units for the context's object. Only when it has
            // units does it also get a flag for whether its capacity state equals the state's C().
            // The entry's c() value goes back into the position that first held i, and Fd.d()
            // supplies the comparer.
            if (myAvailable.Count > 1)
            {
                for (int j = 0; j < myAvailable.Count; j++)
                {
                    global::App.Facility.ObjectRunSpace resource = myAvailable[j].A();
                    Notifications.RouteOption option = myAvailable[j].a();
                    bool hasUnits = resource.BE().B(GetContext().a()) > 0.0;
                    bool isCurrentState = false;
                    if (hasUnits)
                    {
                        resource.BE().A(GetContext().a(), out Pooling.Fh capacityState);
                        isCurrentState = capacityState.B().Equals(GetRequestState().C());
                    }

                    myAvailable[j] = new Pooling.Fd(resource, option, GetRequestState().B(resource, option), hasUnits, isCurrentState, myAvailable[j].c(), 0);
                }

                myAvailable.Sort(Pooling.Fd.d());
            }

            // The loop stops at the smaller of the candidate count and the remaining capacity, so
            // only the needed number of candidates reach the context.
            for (int k = 0; k < myAvailable.Count && k < GetRemainingCapacity(); k++)
            {
                global::App.Facility.ObjectRunSpace resource = myAvailable[k].A();
                Notifications.RouteOption state = myAvailable[k].a();
                GetContext().A(resource, GetRequestState().A(resource, state));
            }

            // Callers such as CanResume may still act on a partial list when this returns false.
            return myAvailable.Count >= GetRemainingCapacity();
        }
        finally
        {
            recorder?.Dispose();
        }
    }

    /// <summary>
    /// Single-resource check used by CanResume. The state supplies this resource's option, and the
    /// index -1 is what gets recorded if constraints are evaluated.
    /// </summary>
    private bool CheckAvailability(global::App.Facility.ObjectRunSpace resource)
    {
        GetRequestState().A(resource, out Notifications.RouteOption option);
        return IsResourceAvailable(resource, option, -1);
    }

    /// <summary>
    /// Runs ordered checks and returns false at the first failure, tracing the reason when tracing
    /// is on. In order, it checks capacity, a positive required amount, units free after pending
    /// amounts, state permission, two optional host checks, context constraints, and a final
    /// resource check.
    /// </summary>
    private bool IsResourceAvailable(global::App.Facility.ObjectRunSpace resource, Notifications.RouteOption option, int index)
    {
        Publishing.lJ.gtt? recorder = resource?.r().dVN?.a("Checking resource availability (" + resource.get_HierarchicalName() + ")", resource.csT);
        try
        {
            int required = GetRequestState().A(resource, option);
            if (GetContext().A().get_TraceFlag())
            {
                string message = string.Format(Extensibility.StringResources.aTE(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }

            if (GetRemainingCapacity() <= 0)
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTG(), GetContext().a().get_HierarchicalName(), resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                return false;
            }

            if (required <= 0)
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTg(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                return false;
            }

            // Pending starts with the context's figure for this resource and adds the required
            // amount once per candidate already listed for it. Example: a context figure of 1,
            // required 2, and one earlier candidate for the same resource give pending 3. If
            // BE().C() returns 4, only 1 is available and the check fails.
            double pending = GetContext().A(resource);
            for (int i = 0; i < myAvailable.Count; i++)
            {
                if (myAvailable[i].A() == resource)
                {
                    pending += (double)required;
                }
            }

            bool isStateAllowed = GetRequestState().a(resource, option);
            // This short path applies only when the resource is the context's own object run
            // space, and it skips all later checks. When the state is not allowed, control falls
            // through and the later state check rejects the resource anyway.
            if (resource == GetContext().a() && resource.BE().l() - pending >= (double)required)
            {
                if (isStateAllowed)
                    return true;
            }

            double available = resource.BE().C(GetContext().a()) - pending;
            if (available < (double)required)
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTf(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                return false;
            }

            if (GetContext().A().get_TraceFlag())
            {
                string message = string.Format(Extensibility.StringResources.aTl(), GetContext().a().get_HierarchicalName(), available.ToString(), resource.get_HierarchicalName());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }

            if (!isStateAllowed)
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTh(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                return false;
            }

            // Each host check is enabled by its own flag. When the state's C().c() holds, the
            // first check uses the resource's @as() in place of C().b(), and the second check is
            // skipped.
            if (myHost.Ck())
            {
                if (!myHost.A(GetContext().a().@as(), GetRequestState().C().c() ? resource.@as() : GetRequestState().C().b(), GetContext().a().get_CurrentLocationParent()?.get_HierarchicalName()))
                {
                    if (GetContext().A().get_TraceFlag())
                    {
                        string message = string.Format(Extensibility.StringResources.aTi(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                        GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                    }

                    return false;
                }
            }

            if (myHost.Cl() && !GetRequestState().C().c() && !myHost.a(GetContext().a().@as(), GetRequestState().C().b(), resource.@as(), GetContext().a().get_CurrentLocationParent()?.get_HierarchicalName()))
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTJ(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                return false;
            }

            // The index is recorded even when the constraint check fails, so OnConstraintRefresh
            // skips that index until the next change clears the set.
            if (GetContext().G()?.C().Count > 0)
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTe(), GetContext().a().get_HierarchicalName(), resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                bool isValid = GetContext().G().A(resource, option);
                myCheckedConstraints.Add(index);
                if (!isValid)
                {
                    if (GetContext().A().get_TraceFlag())
                    {
                        string message = string.Format(Extensibility.StringResources.aTI(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                        GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                    }

                    return false;
                }
            }

            // This final check applies only when the resource's BE().t() holds.
            if (resource.BE().t())
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTF(), GetContext().a().get_HierarchicalName(), resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                if (!resource.BE().A(GetContext().a(), option))
                {
                    if (GetContext().A().get_TraceFlag())
                    {
                        string message = string.Format(Extensibility.StringResources.aTH(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                        GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                    }

                    return false;
                }
            }

            return true;
        }
        finally
        {
            recorder?.Dispose();
        }
    }

    /// <summary>
    /// Returns the cached RouteHandle for the resource or creates one. If no reservation exists,
    /// the ticket passed in is null because TryGetValue sets its out value to default. The handle
    /// lasts until the resource is seized or Finish clears the cache.
    /// </summary>
    internal RouteHandle<ResourceRequest> GetAllocation(global::App.Facility.ObjectRunSpace resource, AddInDefinitions.RouteSpec route, ReplicationResolution.IObjectRunContext runContext)
    {
        if (!myAllocations.TryGetValue(resource, out var value))
        {
            myReservations.TryGetValue(resource, out var ticket);
            value = new RouteHandle<ResourceRequest>(runContext, resource, GetContext().a(), route.a(), ticket);
            myAllocations.Add(resource, value);
        }

        return value;
    }

    /// <summary>
    /// Seizes the candidates left by CanSeizeAll in ranked order, unless the context's k() holds.
    /// It stops once a successful seize leaves no capacity, and failed seizes are skipped. The
    /// candidate list is always emptied and Finish runs, so the result tells whether the request
    /// ended.
    /// </summary>
    internal bool TrySeizeCandidates()
    {
        if (IsDone())
        {
            return true;
        }

        if (myAvailable.Count > 0 && !GetContext().k())
        {
            for (int i = 0; i < myAvailable.Count; i++)
            {
                if (Seize(myAvailable[i].A(), myAvailable[i].a()) && GetRemainingCapacity() <= 0)
                {
                    break;
                }
            }
        }

        myAvailable.Clear();
        Finish();
        return IsDone();
    }

    internal bool TrySeize(global::App.Facility.ObjectRunSpace resource)
    {
        GetRequestState().A(resource, out Notifications.RouteOption option);
        return Seize(resource, option);
    }

    /// <summary>
    /// Takes one resource only when the request is open, capacity remains, and the required amount
    /// is positive and no larger than the resource's BE().l(). On success it updates the counters,
    /// drops the reservation, removes one matching requirement, and informs the context and its
    /// constraints. On failure it only traces which condition failed.
    /// </summary>
    internal bool Seize(global::App.Facility.ObjectRunSpace resource, Notifications.RouteOption option)
    {
        if (IsDone())
        {
            return false;
        }

        int required = GetRequestState().A(resource, option);
        if (GetRemainingCapacity() > 0 && required > 0 && required <= resource.BE().l())
        {
            int depth = GetSeizeDepth();
            // Depth counts seizes, not units. Example: with e() equal to 3 and two seizes done,
            // GetRemainingCapacity is 1 whatever amounts were taken.
            SetSeizeDepth(depth + 1);
            if (mySeizedAmounts.TryGetValue(resource, out var value))
            {
                mySeizedAmounts[resource] = value + required;
            }
            else
            {
                mySeizedAmounts.Add(resource, required);
            }

            // Removing both entries keeps GetAllocation from returning a handle that still holds
            // this ticket. When there is no ticket, resource.aU().an() is called instead.
            if (myReservations.TryGetValue(resource, out var ticket))
            {
                myReservations.Remove(resource);
                myAllocations.Remove(resource);
                resource.BE().a(ticket);
            }
            else
            {
                resource.aU().an();
            }

            // Only the first requirement matching both resource and option is removed, so
            // duplicate requirements need one seize each.
            for (int i = 0; i < myRequirements.Count; i++)
            {
                if (myRequirements[i].A() == resource && myRequirements[i].a().Equals(option))
                {
                    myRequirements.RemoveAt(i);
                    break;
                }
            }

            GetContext().a().A(GetContext().A(), resource, required, GetRequestState().b(resource, option), GetContext().F(), GetContext().f(), GetRequestState().H(), GetRequestState().J(), GetRequestState().j(), GetRequestState().C(), GetRequestState().i(), GetRequestState().K());
            if (GetContext().G() != null)
            {
                if (GetContext().A().get_TraceFlag())
                {
                    string message = string.Format(Extensibility.StringResources.aTd(), GetContext().a().get_HierarchicalName(), resource.get_HierarchicalName());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }

                GetContext().G().a(resource, option);
            }

            GetContext().A(resource, option, GetRequestState());
            return true;
        }

        if (GetContext().A().get_TraceFlag())
        {
            if (GetRemainingCapacity() <= 0)
            {
                string message = string.Format(Extensibility.StringResources.aTG(), GetContext().a().get_HierarchicalName(), resource.get_HierarchicalName());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }
            else if (required <= 0)
            {
                string message = string.Format(Extensibility.StringResources.aTg(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }
            else
            {
                string message = string.Format(Extensibility.StringResources.aTf(), GetContext().a().get_HierarchicalName(), required, resource.get_HierarchicalName());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }
        }

        return false;
    }

    public int GetSeizeDepth()
    {
        return mySeizeDepth;
    }

    private void SetSeizeDepth(int value)
    {
        mySeizeDepth = value;
    }

    /// <summary>
    /// Example: e() of 2 with depth 0 gives 2, and the value reaches 0 after two seizes. Callers
    /// test with &lt;= 0 rather than == 0.
    /// </summary>
    public int GetRemainingCapacity()
    {
        return GetRequestState().e() - GetSeizeDepth();
    }

    /// <summary>
    /// Refreshes the request state through F() and traces the new values. Finish then decides
    /// whether the request ends or gets more reservations.
    /// </summary>
    internal void Update()
    {
        GetRequestState().F();
        if (GetContext().A().get_TraceFlag())
        {
            string format = Extensibility.StringResources.aTD();
            string message = string.Format(format, GetContext().a().get_HierarchicalName(), GetRequestState().B().ToString(), GetRequestState().D(), GetRemainingCapacity().ToString());
            GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
        }

        Finish();
    }

    internal int GetSeizedAmount(global::App.Facility.ObjectRunSpace resource)
    {
        if (mySeizedAmounts.TryGetValue(resource, out var value))
        {
            return value;
        }

        return 0;
    }

    /// <summary>
    /// Decides whether the ticket's waiting token may proceed. A done request always may; otherwise
    /// the context's K() must hold. If the context's B() holds, the context decides through h()
    /// after F() runs on each of its items. Otherwise, when myHost.bs() holds or the context's b()
    /// does not, the full CanSeizeAll runs and even a partial candidate list is accepted; in the
    /// remaining case only the ticket's queue resource is checked.
    /// </summary>
    internal bool CanResume(ResumeTicket<ResourceRequest> ticket)
    {
        if (IsDone())
        {
            return true;
        }

        if (!GetContext().K())
        {
            return false;
        }

        GetContext().I();
        if (GetContext().B())
        {
            for (int i = 0; i < GetContext().c(); i++)
            {
                GetContext().C().get_Item(i).u().F();
            }

            if (GetContext().A().get_TraceFlag())
            {
                string message = string.Format(Extensibility.StringResources.aTK(), GetContext().a().get_HierarchicalName());
                GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
            }

            return GetContext().h();
        }

        // The state is refreshed before checking, so the amounts used reflect F().
        GetRequestState().F();
        if (myHost.bs() || !GetContext().b())
        {
            return CanSeizeAll() || myAvailable.Count > 0;
        }

        return CheckAvailability(ticket.get_ParentQueueStateRunSpace().Q() as global::App.Facility.ObjectRunSpace);
    }

    /// <summary>
    /// Follows the same three branches as CanResume: the context handles it, the candidates are
    /// seized, or only the ticket's resource is seized. Only the last branch calls Finish here,
    /// because TrySeizeCandidates already calls it.
    /// </summary>
    internal void Release(ResumeTicket<ResourceRequest> ticket)
    {
        if (GetContext().B())
        {
            GetContext().i();
        }
        else if (myHost.bs() || !GetContext().b())
        {
            TrySeizeCandidates();
        }
        else
        {
            TrySeize(ticket.get_ParentQueueStateRunSpace().Q() as global::App.Facility.ObjectRunSpace);
            Finish();
        }
    }

    /// <summary>
    /// Makes Finish end the request: stopped if anything was seized or capacity is used up,
    /// otherwise cancelled.
    /// </summary>
    internal void RequestRelease()
    {
        myReleaseRequested = true;
        Finish();
    }

    /// <summary>
    /// Ends the request when capacity is used up and the context's k() is false, or when release
    /// was requested; otherwise it only tops up reservations. Ending returns the availability token
    /// and remaining tickets and clears every collection. It then removes the constraint
    /// subscription and pending refresh and tells the context through D() for stopped or E() for
    /// cancelled. The IsDone guard makes repeated calls do nothing.
    /// </summary>
    internal void Finish()
    {
        if (IsDone())
        {
            return;
        }

        // Because && binds tighter than ||, a release request ends the request regardless of k()
        // and remaining capacity.
        if (!GetContext().k() && GetRemainingCapacity() <= 0 || myReleaseRequested)
        {
            if (GetSeizeDepth() > 0 || GetRemainingCapacity() <= 0)
            {
                SetStopped(value: true);
            }
            else
            {
                SetCancelled(value: true);
            }

            if (GetContext().A().get_TraceFlag())
            {
                if (IsStopped())
                {
                    string format = Extensibility.StringResources.aTL();
                    string message = string.Format(format, GetContext().a().get_HierarchicalName(), GetSeizeDepth().ToString(), GetRequestState().B().ToString(), GetRequestState().D());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }
                else
                {
                    string format = Extensibility.StringResources.aTc();
                    string message = string.Format(format, GetContext().a().get_HierarchicalName(), GetRemainingCapacity().ToString(), GetRequestState().B().ToString(), GetRequestState().D());
                    GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                }
            }

            GetContext().A().ao()?.M();
            myHost.A(myAvailabilityToken);
            myAvailabilityToken = null;
            // Tickets still held here belong to resources that were never seized, since Seize
            // removed the others.
            foreach (KeyValuePair<global::App.Facility.ObjectRunSpace, ResumeTicket<ResourceRequest>> item in myReservations)
            {
                item.Key.BE().a(item.Value);
            }

            myReservations.Clear();
            myAllocations.Clear();
            myRequirements.Clear();
            myAvailable.Clear();
            if (GetContext().G()?.C().Count > 0)
            {
                GetContext().G().a(myConstraintChangedHandler);
                myCheckedConstraints.Clear();
                // A pending refresh event is passed to myHost.o().F and myHost.Z().A and then
                // forgotten. It was obtained from myHost.o() in ScheduleConstraintRefresh.
                if (myRefreshEvent != null)
                {
                    myHost.o().F(myRefreshEvent);
                    myHost.Z().A(myRefreshEvent);
                    myRefreshEvent = null;
                }
            }

            if (IsStopped())
            {
                GetContext().D();
            }
            else
            {
                GetContext().E();
            }
        }
        else
        {
            AttachReservations();
        }
    }

    /// <summary>
    /// Any change invalidates all recorded checks. A refresh is scheduled unless the constraint's
    /// R() equals the enum value 2.
    /// </summary>
    private void OnConstraintChanged(object sender, Agents.ConstraintEventArgs args)
    {
        myCheckedConstraints.Clear();
        if (args.A().R() != (Dorvetec.DorvetecEnums.ConstraintType)2)
        {
            ScheduleConstraintRefresh();
        }
    }

    /// <summary>
    /// Only one refresh is pending at a time. The field stays set until the event fires or Finish
    /// removes it, so repeated changes collapse into one event.
    /// </summary>
    private void ScheduleConstraintRefresh()
    {
        if (myRefreshEvent == null)
        {
            myRefreshEvent = myHost.o().a().A();
            myRefreshEvent.A(myRefreshHandler);
            myHost.o().E(myRefreshEvent);
        }
    }

    /// <summary>
    /// Clears the field first so later changes can schedule again. It then evaluates constraints
    /// for each requirement index not checked since the last change and marks it. Nothing is
    /// evaluated when there are no constraints or every index is already marked.
    /// </summary>
    private void OnConstraintRefresh(global::AgentStatistics.ScheduledItem token)
    {
        myRefreshEvent = null;
        if (GetContext().G().C().Count > 0 && myCheckedConstraints.Count < myRequirements.Count)
        {
            for (int i = 0; i < myRequirements.Count; i++)
            {
                if (!myCheckedConstraints.Contains(i))
                {
                    if (GetContext().A().get_TraceFlag())
                    {
                        string message = string.Format(Extensibility.StringResources.aTe(), GetContext().a().get_HierarchicalName(), myRequirements[i].A().get_HierarchicalName());
                        GetContext().A().traceMethod(GetContext().A(), Extensibility.ReportKind.Item0, message);
                    }

                    GetContext().G().A(myRequirements[i].A(), myRequirements[i].a());
                    myCheckedConstraints.Add(i);
                }
            }
        }
    }

    public bool IsStopped()
    {
        return myIsStopped;
    }

    private void SetStopped(bool value)
    {
        myIsStopped = value;
    }

    public bool IsCancelled()
    {
        return myIsCancelled;
    }

    private void SetCancelled(bool value)
    {
        myIsCancelled = value;
    }

    /// <summary>
    /// True once Finish has settled on either outcome; Start clears both flags.
    /// </summary>
    public bool IsDone()
    {
        if (!IsStopped())
        {
            return IsCancelled();
        }

        return true;
    }
}
