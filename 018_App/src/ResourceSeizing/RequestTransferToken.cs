/*
 * RouteSearch takes a list of route options, runs each through routing-policy, host and gate
 * checks, and ranks the ones that pass. It then reserves one destination or, if none can be taken,
 * registers a resume ticket so it can be retried. RouteSearchPool recycles instances through a
 * singly linked free list threaded through poolNext. The call sequence is pool Acquire, then
 * Initialize (which may collect candidates at once), then RecheckCandidates or TryAcquire as often
 * as needed, then success or Release, which schedules the completion token. OnCompleted then calls
 * Dispose, and Reset clears the instance before it goes back on the free list. The reserved and
 * cancelled flags together make IsBusy, which stops any further collection or acquisition once a
 * destination is taken or the search is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using NodeSelectionGoal=Dorvetec.DorvetecEnums.NodeSelectionGoal;
using BlockedRoutingRule=Dorvetec.DorvetecEnums.BlockedRoutingRule;
using ConstraintType=Dorvetec.DorvetecEnums.ConstraintType;
using SMath=System.Math;
using Agents;
using AddInDefinitions;
using App.Processing;
using ExpressionBindings;
using Extensibility;
using Grids;
using Notifications;
using Pooling;
using Properties;
using ReplicationResolution;
using Rules;
using AssociatedObject = App.Facility.ObjectRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;
using IEventToken = AgentStatistics.ScheduledItem;
using ReferenceBase = App.Properties.RepeatGroup;

namespace ResourceSeizing
{
    /// <summary>
    /// Instances are reused through RouteSearchPool, so every field set in Initialize must be
    /// cleared or overwritten in Reset or Initialize. The handlers are the exception: they are
    /// built once in the constructor and kept.
    /// </summary>
    public class RouteSearch:ITokenContext,IDisposable {
        private SearchContext context;
        private AllocationHost host;
        private DestinationToken destinationToken;
        private IRoutingGate routingGate;
        private readonly List<RouteCandidate> candidates=new List<RouteCandidate>();
        /// <summary>
        /// One handle is cached per node, so repeated GetOrCreateHandle calls for the same node
        /// return the same object.
        /// </summary>
        private readonly Dictionary<u.ModelNode,RouteHandle<RouteSearch>> handles=new Dictionary<u.ModelNode,RouteHandle<RouteSearch>>();
        /// <summary>
        /// Stays null until a TryAcquire call fails to find a destination. After that it is reused
        /// by later calls and passed to the policy and to newly created handles.
        /// </summary>
        private ResumeTicket<RouteSearch> resumeTicket;
        /// <summary>
        /// The three handlers are stored so that Initialize and Reset pass the same delegate
        /// instances to the gate and the event tokens.
        /// </summary>
        private readonly EventHandler<ConstraintEventArgs> constraintChangedHandler;
        private IEventToken recheckToken;
        private readonly RowChangedHandler recheckHandler;
        /// <summary>
        /// gateChecked and checkedOptions record which gate checks have already run, so OnRecheck
        /// runs only the ones CollectCandidates skipped. checkedOptions holds option indexes into
        /// context.C().
        /// </summary>
        private bool gateChecked;
        private readonly HashSet<int> checkedOptions=new HashSet<int>();
        /// <summary>
        /// Either flag set makes IsBusy true. Reset does not clear them, so Initialize must reset
        /// both.
        /// </summary>
        private bool reserved,cancelled;
        private readonly RowChangedHandler completionHandler;
        private IEventToken completionToken;
        /// <summary>
        /// Link to the next free instance while this one sits in RouteSearchPool. It is null while
        /// the instance is in use.
        /// </summary>
        private RouteSearch poolNext;
        /// <summary>
        /// Runs only when the pool has no free instance. Reused instances keep these delegates.
        /// </summary>
        internal RouteSearch() {
            this.constraintChangedHandler=new EventHandler<ConstraintEventArgs>(this.OnConstraintChanged);
            this.recheckHandler=new RowChangedHandler(this.OnRecheck);
            this.completionHandler=new RowChangedHandler(this.OnCompleted);
        }
        /// <summary>
        /// context is assigned first because every accessor below reads through it, and host is
        /// derived from the associated element. The flags are cleared because a pooled instance may
        /// still carry reserved or cancelled from its last use.
        /// </summary>
        internal void Initialize(SearchContext searchContext,ReferenceBase first,ReferenceBase second) {
            this.context=searchContext;
            this.host=((global::App.Elements.ElementRunSpace)this.GetAssociatedElement()).aS();
            this.completionToken=this.host.Z().A();
            this.completionToken.A(this.completionHandler);
            this.SetReserved(false);
            this.SetCancelled(false);
            // If the element's BB() is already set, this only writes a trace line and leaves the
            // element's policy as it is.
            if(this.GetAssociatedElement().BB()!=null) {
                TraceLog.A((IObjectRunContext)this.GetExecutionSpace(),String.Format(StringResources.MR(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.GetAssociatedElement().BB().HierarchicalName));
            }
            else {
                this.GetAssociatedElement().A(this.GetRoutingPolicy());
            }
            // The gate is built with the two references in the order second, first.
            this.SetRoutingGate(IRoutingGate.A(this.GetExecutionSpace(),(AssociatedObject)this.GetAssociatedElement(),second,first));
            this.GetExecutionSpace().ao()?.l();
            // The destination token is created only when host.W() is true. The label falls back
            // from context.b().D() to E() when D() is null or whitespace.
            if(this.host.W()) {
                this.destinationToken=this.host.A((AssociatedObject)this.GetAssociatedElement(),this.GetExecutionSpace().ao()?.C()??0,"Destination Availability",searchContext.b().b(),this.context.b().C(),!String.IsNullOrWhiteSpace(this.context.b().D())?this.context.b().D():this.context.b().E());
                // The gate is subscribed to, and a first recheck scheduled, only when its B() list
                // is non-empty and host.w() holds.
                if(this.GetRoutingGate()?.B().Count>0&&this.host.w()) {
                    this.GetRoutingGate().A(this.constraintChangedHandler);
                    this.ScheduleRecheck();
                }
            }
            // Clearing dyH here makes the null-conditional call on the next line a no-op.
            if(this.host.bK()) {
                this.GetAssociatedElement().dyH=(u.ModelNode)null;
            }
            this.GetAssociatedElement().dyH?.D(this.GetAssociatedElement());
            // Candidates are collected right away only when host.bl() is true. Otherwise a later
            // RecheckCandidates call does it.
            if(this.host.bl()) {
                this.CollectCandidates();
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal App.Tokens.TokenRunSpace GetExecutionSpace() {
            return this.context.A();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public u.AgentMember GetAssociatedElement() {
            return this.context.a();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public RoutingPolicy GetRoutingPolicy() {
            return this.context.B();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public BlockedRoutingRule GetBlockedRule() {
            return this.context.E();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public IRoutingGate GetRoutingGate() {
            return this.routingGate;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetRoutingGate(IRoutingGate gate) {
            this.routingGate=gate;
        }
        /// <summary>
        /// Returns false when busy, when the gate's overall check fails, or when no option
        /// survives. Otherwise it returns true with candidates filled, scored and sorted. Both
        /// lists are rebuilt from scratch on each call.
        /// </summary>
        private bool CollectCandidates() {
            if(this.IsBusy()) {
                return false;
            }
            this.candidates.Clear();
            this.checkedOptions.Clear();
            // The gate-wide check runs only when the gate's b() list is non-empty. A failure stops
            // the search before any option is looked at.
            if(this.GetRoutingGate()?.b().Count>0) {
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.ata(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                Boolean passed=this.GetRoutingGate().c();
                this.gateChecked=true;
                if(!passed) {
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.atC(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    return false;
                }
            }
            if(this.GetExecutionSpace().TraceFlag) {
                String message=String.Format(StringResources.aTz(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.context.C().Count.ToString(),(object)this.context.b().b());
                this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
            }
            for(Int32 index=0;index<this.context.C().Count;index++) {
                RouteOption option=this.context.C()[index];
                Boolean blocked;
                if(this.EvaluateOption(option, index, out blocked)) {
                    // New candidates start with score -1. Each accepted option's node is
                    // registered with the current resumeTicket, which is null on the first pass.
                    this.candidates.Add(new RouteCandidate(option, -1, blocked, index));
                    this.GetRoutingPolicy().A(option.a(), this.resumeTicket);
                }
            }
            // Busy is checked again after the loop. If the search became reserved or cancelled by
            // then, it returns true without tracing, scoring or sorting.
            if(this.IsBusy()) {
                return true;
            }
            if(this.GetExecutionSpace().TraceFlag) {
                String message=String.Format(StringResources.atb(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.candidates.Count.ToString(),(object)this.context.b().b());
                this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
            }
            // Scoring and sorting are skipped for zero or one candidate, so a lone candidate keeps
            // score -1. For example, with three candidates, a Cyclic goal and context.e() = 2,
            // each candidate is scored by context.A(option, its option index, 2). Under any other
            // goal the last argument is -1.
            if(this.candidates.Count>1) {
                Int32 lastIndex=this.context.c()==NodeSelectionGoal.Cyclic?this.context.e():-1;
                for(Int32 i=0;i<this.candidates.Count;i++) {
                    Double score=this.context.A(this.candidates[i].A(),this.candidates[i].b(),lastIndex);
                    this.candidates[i]=new RouteCandidate(this.candidates[i].A(),score,this.candidates[i].B(),this.candidates[i].b());
                }
                // PreferAvailable uses a different comparer from the other rules, so blocked
                // options, which are kept unless the rule is SelectAvailableOnly, can be ordered
                // separately.
                if(this.context.E()==BlockedRoutingRule.PreferAvailable) {
                    this.candidates.Sort(RouteCandidate.c());
                }
                else {
                    this.candidates.Sort(RouteCandidate.C());
                }
            }
            return this.candidates.Count>0;
        }
        /// <summary>
        /// Applies the filters in a fixed order and returns false at the first rejection, tracing
        /// the reason. blocked is set only after the first policy test. It stays false for options
        /// rejected there.
        /// </summary>
        private Boolean EvaluateOption(RouteOption option,Int32 index,out Boolean blocked) {
            u.ModelNode node=option.a();
            blocked=false;
            if(this.GetExecutionSpace().TraceFlag) {
                String message=String.Format(StringResources.aTu(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
            }
            if(this.GetRoutingPolicy().a(this.GetAssociatedElement(), node)) {
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.aTw(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                return false;
            }
            blocked=this.GetRoutingPolicy().A(this.GetAssociatedElement(), node);
            // Only SelectAvailableOnly drops blocked options. Under the other rules they pass on
            // with blocked = true.
            if(this.context.E()==BlockedRoutingRule.SelectAvailableOnly) {
                if(blocked) {
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.aTX(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    return false;
                }
            }
            if(!this.context.A(option)) {
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.aTv(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                return false;
            }
            if(this.host.Cm()) {
                if(!this.host.a(((global::App.Elements.ElementRunSpace)this.GetAssociatedElement()).@as(),this.context.b().b(),this.context.B().HierarchicalName)) {
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.aTZ(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    return false;
                }
            }
            if(this.host.Cn()) {
                if(!this.host.b(((global::App.Elements.ElementRunSpace)this.GetAssociatedElement()).@as(),this.context.b().b(),((global::App.Elements.ElementRunSpace)node).@as(),this.context.B().HierarchicalName)) {
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.aTy(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    return false;
                }
            }
            if(this.GetRoutingGate()?.C().Count>0) {
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.aTV(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                // The index is recorded whether or not the gate accepts, so OnRecheck does not
                // repeat this check for the option.
                Boolean accepted=this.GetRoutingGate().A((AssociatedObject)node, option);
                this.checkedOptions.Add(index);
                if(!accepted) {
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.aTY(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    return false;
                }
            }
            if(this.GetRoutingPolicy().aD()) {
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.aTW(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                if(!this.GetRoutingPolicy().A(this.GetAssociatedElement(), option)) {
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.aTx(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    return false;
                }
            }
            if(this.GetExecutionSpace().TraceFlag) {
                String message=String.Format(StringResources.atB(),(object)this.GetAssociatedElement().HierarchicalName,(object)node.HierarchicalName,(object)this.context.b().b());
                this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
            }
            return true;
        }
        /// <summary>
        /// spec and runContext are used only when the handle is first created for a node. Later
        /// calls ignore them. The handle receives the resumeTicket value current at creation, which
        /// may still be null.
        /// </summary>
        internal RouteHandle<RouteSearch> GetOrCreateHandle(u.ModelNode node,RouteSpec spec,IObjectRunContext runContext) {
            RouteHandle<RouteSearch> handle;
            if(!this.handles.TryGetValue(node,out handle)) {
                handle=new RouteHandle<RouteSearch>(runContext,(global::App.Elements.ElementRunSpace)this.GetRoutingPolicy(),(AssociatedObject)this.GetAssociatedElement(),spec.a(),this.resumeTicket);
                this.handles.Add(node,handle);
            }
            return handle;
        }
        /// <summary>
        /// Orders two nodes by which appears first in the sorted candidates list. Example: with
        /// candidates [B, A, C], CompareCandidate(A, B) meets B first and returns 1. If neither
        /// node is present it returns 0. If first and second are the same present node it returns
        /// -1.
        /// </summary>
        internal Int32 CompareCandidate(u.ModelNode first,u.ModelNode second) {
            foreach(RouteCandidate candidate in this.candidates) {
                if((Object)candidate.A().a()==(Object)first) {
                    return -1;
                }
                if((Object)candidate.A().a()==(Object)second) {
                    return 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// With no destination given, it takes the first candidate in sorted order. When the
        /// policy's ad() is true, each candidate must also pass policy.a, and failures move on to
        /// the next one. An empty candidate list leaves destination null. A given destination is
        /// checked through the option that context.A finds for it.
        /// </summary>
        public Boolean TryAcquire(u.ModelNode destination=null) {
            if(this.IsBusy()) {
                return false;
            }
            if(destination==null) {
                Int32 index=0;
                while(destination==null&&index<this.candidates.Count) {
                    destination=this.candidates[index].A().a();
                    if(this.GetRoutingPolicy().ad()) {
                        if(this.GetExecutionSpace().TraceFlag) {
                            String message=String.Format(StringResources.atc(),(object)this.GetAssociatedElement().HierarchicalName,(object)destination.HierarchicalName,(object)this.context.b().b());
                            this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                        }
                        if(!this.GetRoutingPolicy().a(this.GetAssociatedElement(), this.candidates[index].A())) {
                            if(this.GetExecutionSpace().TraceFlag) {
                                String message=String.Format(StringResources.atD(),(object)this.GetAssociatedElement().HierarchicalName,(object)destination.HierarchicalName,(object)this.context.b().b());
                                this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                            }
                            destination=null;
                            index++;
                        }
                    }
                }
            }
            else if(this.GetRoutingPolicy().ad()) {
                RouteOption option;
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.atc(),(object)this.GetAssociatedElement().HierarchicalName,(object)destination.HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                this.context.A(destination,out option);
                if(!this.GetRoutingPolicy().a(this.GetAssociatedElement(), option)) {
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.atD(),(object)this.GetAssociatedElement().HierarchicalName,(object)destination.HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    destination=null;
                }
            }
            // Busy is checked again before anything is committed.
            if(this.IsBusy()) {
                return false;
            }
            // On success the search is marked reserved first, so any later call sees it as busy.
            // The policy and gate are then told of the choice, the destination token is handed
            // back to the host, and the completion token is scheduled.
            if(destination!=null) {
                this.SetReserved(true);
                this.GetAssociatedElement().A((RoutingPolicy)null);
                this.GetAssociatedElement().dyH?.c(this.GetAssociatedElement());
                if(this.resumeTicket!=null) {
                    this.GetRoutingPolicy().a(this.resumeTicket);
                }
                else {
                    this.GetRoutingPolicy().aa().an();
                }
                this.GetRoutingPolicy().A(this.GetExecutionSpace(), this.GetAssociatedElement(), destination, this.context.b());
                if(this.GetRoutingGate()!=null) {
                    RouteOption option;
                    if(this.GetExecutionSpace().TraceFlag) {
                        String message=String.Format(StringResources.atA(),(object)this.GetAssociatedElement().HierarchicalName,(object)destination.HierarchicalName,(object)this.context.b().b());
                        this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                    }
                    this.context.A(destination,out option);
                    this.GetRoutingGate()?.a((AssociatedObject)destination, option);
                }
                this.GetExecutionSpace().ao()?.M();
                this.host.A(this.destinationToken);
                this.host.o().c(this.completionToken);
                return true;
            }
            // On failure the resume ticket is created and registered only once. Later failed
            // attempts reuse it and simply return false.
            if(this.resumeTicket==null) {
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.atd(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                this.resumeTicket=this.host.bou.A(this);
                this.GetRoutingPolicy().A(this.resumeTicket);
            }
            return false;
        }
        /// <summary>
        /// Re-runs the whole collection. It returns false when busy, when the gate rejects, or when
        /// nothing survives.
        /// </summary>
        internal Boolean RecheckCandidates() {
            return this.CollectCandidates();
        }
        /// <summary>
        /// The result of TryAcquire is discarded, so a failed attempt only leaves the resume ticket
        /// registered.
        /// </summary>
        internal void AcquireFor(u.ModelNode destination) {
            this.TryAcquire(destination);
        }
        /// <summary>
        /// cancelled is set first so that IsBusy blocks any further collection or acquisition, and
        /// OnCompleted takes its cancelled branch. The remaining steps mirror the success path of
        /// TryAcquire. The resume ticket passed here may be null if no attempt ever failed.
        /// </summary>
        internal void Release() {
            this.SetCancelled(true);
            if(this.GetExecutionSpace().TraceFlag) {
                String message=String.Format(StringResources.aTU(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.context.b().b());
                this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
            }
            this.GetExecutionSpace().ao()?.M();
            this.host.A(this.destinationToken);
            this.GetAssociatedElement().A((RoutingPolicy)null);
            this.GetAssociatedElement().dyH?.c(this.GetAssociatedElement());
            this.GetRoutingPolicy().a(this.resumeTicket);
            this.GetRoutingGate()?.D();
            this.host.o().c(this.completionToken);
        }
        /// <summary>
        /// Clears the record of completed gate checks so that the next recheck repeats them. No
        /// recheck is scheduled when the change type is Removed, although the record is still
        /// cleared.
        /// </summary>
        private void OnConstraintChanged(Object sender,ConstraintEventArgs e) {
            this.gateChecked=false;
            this.checkedOptions.Clear();
            if(e.A().R()!=ConstraintType.Removed) {
                this.ScheduleRecheck();
            }
        }
        /// <summary>
        /// At most one recheck is pending at a time. A non-null recheckToken marks it, and
        /// OnRecheck clears it.
        /// </summary>
        private void ScheduleRecheck() {
            if(this.recheckToken==null) {
                this.recheckToken=this.host.o().a().A();
                this.recheckToken.A(this.recheckHandler);
                this.host.o().E(this.recheckToken);
            }
        }
        /// <summary>
        /// The token is cleared first, so a constraint change raised during the checks below can
        /// schedule a new recheck. Results of the gate calls are not used here. Example: with four
        /// options, where only 0 and 2 reached the gate stage, checkedOptions is {0, 2}, so the
        /// gate is asked about options 1 and 3.
        /// </summary>
        private void OnRecheck(IEventToken token) {
            this.recheckToken=null;
            if(this.GetRoutingGate().b().Count>0&&!this.gateChecked) {
                if(this.GetExecutionSpace().TraceFlag) {
                    String message=String.Format(StringResources.ata(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.context.b().b());
                    this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                }
                this.GetRoutingGate().c();
                this.gateChecked=true;
            }
            if(this.GetRoutingGate().C().Count>0&&this.checkedOptions.Count<this.context.C().Count) {
                for(Int32 index=0;index<this.context.C().Count;index++) {
                    if(!this.checkedOptions.Contains(index)) {
                        if(this.GetExecutionSpace().TraceFlag) {
                            String message=String.Format(StringResources.aTV(),(object)this.GetAssociatedElement().HierarchicalName,(object)this.context.C()[index].a().HierarchicalName,(object)this.context.b().b());
                            this.GetExecutionSpace().traceMethod(this.GetExecutionSpace(),ReportKind.Item0,message);
                        }
                        this.GetRoutingGate().A((AssociatedObject)this.context.C()[index].a(),this.context.C()[index]);
                        this.checkedOptions.Add(index);
                    }
                }
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Boolean IsReserved() {
            return this.reserved;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetReserved(Boolean value) {
            this.reserved=value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Boolean IsCancelled() {
            return this.cancelled;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetCancelled(Boolean value) {
            this.cancelled=value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Boolean IsBusy() {
            return this.IsReserved()||this.IsCancelled();
        }
        /// <summary>
        /// completionToken is nulled first so Reset does not try to cancel or return a token that
        /// has already fired. The cancelled flag then decides which execution-space call runs.
        /// </summary>
        private void OnCompleted(IEventToken token) {
            this.completionToken=null;
            if(this.IsCancelled()) {
                this.GetExecutionSpace().aO().d(this.GetExecutionSpace());
            }
            else {
                this.GetExecutionSpace().daS.DCe.A(this.GetExecutionSpace(), true);
            }
            this.Dispose();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public RouteSearch GetPoolNext() {
            return this.poolNext;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPoolNext(RouteSearch next) {
            this.poolNext=next;
        }
        /// <summary>
        /// The gate and both tokens are handled before host is set to null, since each step goes
        /// through host. reserved and cancelled are left as they are for Initialize to reset.
        /// </summary>
        internal void Reset() {
            if(this.GetRoutingGate()!=null) {
                this.GetRoutingGate().a(this.constraintChangedHandler);
                this.gateChecked=false;
                this.checkedOptions.Clear();
                if(this.recheckToken!=null) {
                    this.host.o().F(this.recheckToken);
                    this.host.Z().A(this.recheckToken);
                    this.recheckToken=null;
                }
                this.GetRoutingGate().A().aq().A(this.GetRoutingGate());
                this.SetRoutingGate((IRoutingGate)null);
            }
            // This token is still set only when the completion event never fired.
            if(this.completionToken!=null) {
                this.host.o().F(this.completionToken);
                this.host.Z().A(this.completionToken);
                this.completionToken=null;
            }
            this.context.Dispose();
            this.context=null;
            this.destinationToken=null;
            this.candidates.Clear();
            this.handles.Clear();
            this.resumeTicket=null;
            this.host=null;
            this.SetPoolNext((RouteSearch)null);
        }
        App.Tokens.TokenRunSpace ITokenContext.TokenRunSpace {
            get {
                return this.GetExecutionSpace();
            }
        }
        AssociatedObject ITokenContext.AssociatedObjectRunSpace {
            get {
                return this.GetAssociatedElement();
            }
        }
        /// <summary>
        /// Needs host, so it can only be called between Initialize and Reset.
        /// </summary>
        public void Dispose() {
            this.host.af().A(this);
        }
    }
}

namespace Pooling {
    using ResourceSeizing;
    using Rules;

    /// <summary>
    /// A LIFO stack of free instances linked through their poolNext fields, with no limit on its
    /// size.
    /// </summary>
    public class RouteSearchPool {
        private RouteSearch pooledHead;
        public RouteSearchPool() {
        }
        /// <summary>
        /// Pops the most recently returned instance, or builds a new one when the stack is empty.
        /// The link is cleared before Initialize runs.
        /// </summary>
        internal RouteSearch Acquire(SearchContext context,ReferenceBase first,ReferenceBase second) {
            RouteSearch search;
            if(this.pooledHead==null) {
                search=new RouteSearch();
            }
            else {
                search=this.pooledHead;
                this.pooledHead=search.GetPoolNext();
                search.SetPoolNext((RouteSearch)null);
            }
            search.Initialize(context,first,second);
            return search;
        }
        /// <summary>
        /// Reset runs before the push, so pooled instances hold no context, host or tokens. An
        /// instance must be returned only once per Acquire, because a second Reset would dispose a
        /// null context.
        /// </summary>
        public void Return(RouteSearch search) {
            search.Reset();
            search.SetPoolNext(this.pooledHead);
            this.pooledHead=search;
        }
    }
    /// <summary>
    /// An immutable pair of scores. The constructor takes the primary score first.
    /// </summary>
    public class RouteScoreEventArgs:EventArgs {
        private readonly Double secondaryScore;
        private readonly Double primaryScore;
        public RouteScoreEventArgs(Double primary,Double secondary) {
            this.primaryScore=primary;
            this.secondaryScore=secondary;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Double PrimaryScore() {
            return this.primaryScore;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Double SecondaryScore() {
            return this.secondaryScore;
        }
    }
}
