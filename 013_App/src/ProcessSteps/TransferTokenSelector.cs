/*
 * When a token runs this step, it finds the traveling entity tied to that token and checks that
 * the entity is settled at a location with an outgoing node. It then reads the transporter source
 * (one named transporter or a list), the reservation method, the selection goal and the wait
 * action. After that it queues a pickup visit request at the entity's outgoing node and gathers
 * every eligible transporter as a Candidate. The candidates are sorted by the reservation method's
 * comparer, and the best one is handed to the request; if there are none, the request subscribes
 * to the queue. BindToPropertyInstances must run before Execute, because every property accessor
 * reads a field that only binding assigns.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using ListProperty = App.Definitions.ListProperty;
using App.Storage;
using App.Tokens;
using App.Transporters;
using Csv;
using Resources;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
    /// <summary>
    /// Holds typed handles to this step's eight properties and carries out the transporter
    /// selection for a RideStep definition.
    /// </summary>
    internal class TransferTokenSelector : DefinitionBase<RideStep>
    {
        /// <summary>
        /// Each field stays null until BindToPropertyInstances assigns it, and the accessor methods
        /// below return these fields as they are.
        /// </summary>
        private EnumPropertyItem transporterTypeProperty;
        private ObjectNameProperty transporterNameProperty;
        private ListProperty transporterListNameProperty;
        private EnumPropertyItem reservationMethodProperty;
        private EnumPropertyItem selectionGoalProperty;
        private ExpressionProperty selectionValueExpressionProperty;
        private ExpressionProperty selectionConditionProperty;
        private EnumPropertyItem tokenWaitActionProperty;

        public TransferTokenSelector(string name, ModelContext context) : base(name, context)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // Each lookup matches one exact property name. The `as` cast leaves the field null if
            // the property found has a different type, so a mismatch shows up later as a null
            // reference and not here.
            transporterTypeProperty = propertyGroup.A(p => p.Name == "TransporterType", RuleOrigin.Cod) as EnumPropertyItem;
            transporterNameProperty = propertyGroup.A(p => p.Name == "TransporterName", RuleOrigin.Cod) as ObjectNameProperty;
            transporterListNameProperty = propertyGroup.A(p => p.Name == "TransporterListName", RuleOrigin.Cod) as ListProperty;
            reservationMethodProperty = propertyGroup.A(p => p.Name == "ReservationMethod", RuleOrigin.Cod) as EnumPropertyItem;
            selectionGoalProperty = propertyGroup.A(p => p.Name == "SelectionGoal", RuleOrigin.Cod) as EnumPropertyItem;
            selectionValueExpressionProperty = propertyGroup.A(p => p.Name == "SelectionValueExpression", RuleOrigin.Cod) as ExpressionProperty;
            selectionConditionProperty = propertyGroup.A(p => p.Name == "SelectionCondition", RuleOrigin.Cod) as ExpressionProperty;
            tokenWaitActionProperty = propertyGroup.A(p => p.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem;

            base.BindToPropertyInstances();
        }

        public EnumPropertyItem TransporterTypeProperty()
        {
            return transporterTypeProperty;
        }

        public ObjectNameProperty TransporterNameProperty()
        {
            return transporterNameProperty;
        }

        public ListProperty TransporterListNameProperty()
        {
            return transporterListNameProperty;
        }

        public EnumPropertyItem ReservationMethodProperty()
        {
            return reservationMethodProperty;
        }

        public EnumPropertyItem SelectionGoalProperty()
        {
            return selectionGoalProperty;
        }

        public ExpressionProperty SelectionValueExpressionProperty()
        {
            return selectionValueExpressionProperty;
        }

        public ExpressionProperty SelectionConditionProperty()
        {
            return selectionConditionProperty;
        }

        public EnumPropertyItem TokenWaitActionProperty()
        {
            return tokenWaitActionProperty;
        }

        /// <summary>
        /// One eligible transporter together with its sort keys. All three comparers put preferred
        /// transporters first and use Index as the last key, so no two candidates in one list ever
        /// compare equal.
        /// </summary>
        private struct Candidate
        {
            public readonly TransporterRunSpace Node;
            public readonly double SelectionValue;
            public readonly double Distance;
            public readonly bool IsPreferred;
            public readonly int Index; // just in case the comparer gets here, we'll use the input order to make the sort stable and consistent

            public Candidate(TransporterRunSpace pv, double sgv, double dtv, bool av, int si)
            {
                Node = pv;
                SelectionValue = sgv;
                Distance = dtv;
                IsPreferred = av;
                Index = si;
            }

            public static Comparer<Candidate> DistanceComparer()
            {
                return DistanceFirst;
            }

            public static Comparer<Candidate> ValueComparer()
            {
                return SelectionFirst;
            }

            public static Comparer<Candidate> PreferenceComparer()
            {
                return AssociatedFirst;
            }

            /// <summary>
            /// Each comparer is built once and shared by every sort, so no new delegate is created
            /// on each Execute.
            /// </summary>
            private static readonly Comparer<Candidate> DistanceFirst = Comparer<Candidate>.Create(CompareByDistance);
            private static readonly Comparer<Candidate> SelectionFirst = Comparer<Candidate>.Create(CompareByValue);
            private static readonly Comparer<Candidate> AssociatedFirst = Comparer<Candidate>.Create(CompareByPreference);

            /// <summary>
            /// Key order is preference, then shorter distance, then smaller selection value, then
            /// input order. Example: A (not preferred, distance 10) versus B (preferred, distance
            /// 50) puts B first, because preference is checked before distance.
            /// </summary>
            private static int CompareByDistance(Candidate x, Candidate y)
            {
                // Comparing y to x reverses the bool order, so true comes first. With x preferred
                // and y not, false.CompareTo(true) gives -1 and x sorts ahead.
                int result = y.IsPreferred.CompareTo(x.IsPreferred);
                if (result != 0)
                {
                    return result;
                }
                result = x.Distance.CompareTo(y.Distance);
                if (result != 0)
                {
                    return result;
                }
                result = x.SelectionValue.CompareTo(y.SelectionValue);
                if (result != 0)
                {
                    return result;
                }
                return x.Index.CompareTo(y.Index);
            }

            /// <summary>
            /// Same keys as CompareByDistance, but the selection value is checked before distance.
            /// Example: values 2 and 5 at distances 80 and 10 put the value-2 candidate first.
            /// </summary>
            private static int CompareByValue(Candidate x, Candidate y)
            {
                int result = y.IsPreferred.CompareTo(x.IsPreferred);
                if (result != 0)
                {
                    return result;
                }
                result = x.SelectionValue.CompareTo(y.SelectionValue);
                if (result != 0)
                {
                    return result;
                }
                result = x.Distance.CompareTo(y.Distance);
                if (result != 0)
                {
                    return result;
                }
                return x.Index.CompareTo(y.Index);
            }

            /// <summary>
            /// Distance is never checked here. Under the PreferredOrder goal SelectionValue equals
            /// the order in which candidates were added, so this keeps discovery order within each
            /// preference group.
            /// </summary>
            private static int CompareByPreference(Candidate x, Candidate y)
            {
                int result = y.IsPreferred.CompareTo(x.IsPreferred);
                if (result != 0)
                {
                    return result;
                }
                result = x.SelectionValue.CompareTo(y.SelectionValue);
                if (result != 0)
                {
                    return result;
                }
                return x.Index.CompareTo(y.Index);
            }
        }

        /// <summary>
        /// Every early return happens before EnqueueEntity, so a rejected token leaves the entity's
        /// queue state, destination and location state unchanged.
        /// </summary>
        public override void Execute(TokenRunSpace iet)
        {
            TravelingEntity et = ElementResolver.ResolveElement<TravelingEntity>(iet, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            // Both checks report an error and complete the token at once, so OutgoingNode is
            // never null further down.
            if (et.LocationState() != 0)
            {
                ErrorReporter.Report(iet, String.Format(ResourceStrings.MQ(), et.HierarchicalName, et.LocationState().ToString()));
                PrimaryExit.A(iet, false);
                return;
            }
            else if (et.OutgoingNode == null)
            {
                ErrorReporter.Report(iet, String.Format(ResourceStrings.Mq(), et.HierarchicalName, et.CurrentLocationDescriptionString));
                PrimaryExit.A(iet, false);
                return;
            }

            // All three enums are read once for this execution, using the token and its parent
            // object.
            TransporterType transporterType = (TransporterType)TransporterTypeProperty().GetEnumValue(iet, iet.ParentObjectRunSpace2);
            ReservationMethod reservationMethod = (ReservationMethod)ReservationMethodProperty().GetEnumValue(iet, iet.ParentObjectRunSpace2);
            ExtendedSelectionGoal extendedSelectionGoal = (ExtendedSelectionGoal)SelectionGoalProperty().GetEnumValue(iet, iet.ParentObjectRunSpace2);

            TransporterRunSpace transferContext = null;
            ListReference2 transferList = ListReference2.Empty;

            // Only Specific and FromList assign a target; any other value leaves transferContext
            // null and transferList Empty.
            switch (transporterType)
            {
                case TransporterType.Specific:
                    transferContext = ElementResolver.ResolveSpecificElement<TransporterRunSpace>(iet, TransporterNameProperty(), true, false);
                    // A Specific transporter that does not resolve ends the step with false and
                    // reports nothing here.
                    if (transferContext == null)
                    {
                        PrimaryExit.A(iet, false);
                        return;
                    }

                    break;

                case TransporterType.FromList:
                    transferList = ElementResolver.ResolveList(iet, TransporterListNameProperty(), Dorvetec.ListType.Transporter);
                    if (transferList.IsUnbound())
                    {
                        PrimaryExit.A(iet, false);
                        return;
                    }

                    // An empty list is treated like a failed lookup. The step traces, if tracing
                    // is on, and ends with false before the entity is queued.
                    if (transferList.CountRows(iet, iet.ParentObjectRunSpace2) == 0)
                    {
                        if (iet.TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.aTt(), et.HierarchicalName, transferList.Name());
                            iet.traceMethod(iet, ExperimentPhase.Member0, message);
                        }

                        PrimaryExit.A(iet, false);
                        return;
                    }

                    break;
            }

            // From this point the entity is committed to waiting: it is enqueued, its state is set
            // and a visit request is queued at its outgoing node.
            et.EnqueueEntity(iet);

            // The destination is cleared only when the entity's auto-clear setting is on;
            // otherwise it stays as it was.
            if (et.GetAutoClearDestination())
            {
                et.DestinationNode = null;
            }

            TransferTokenWaitAction waitAction = (TransferTokenWaitAction)TokenWaitActionProperty().GetEnumValue(iet, iet.ParentObjectRunSpace2);
            // The wait action decides how the token completes. WaitUntilTransferring and
            // WaitUntilTransferred hand over a context object. NoWait completes the token with false
            // only at the very end, after a transporter has been reserved or queued.
            if (waitAction == TransferTokenWaitAction.WaitUntilTransferring)
            {
                PrimaryExit.A(iet, et.GetRunSpaceContext());
            }
            else if (waitAction == TransferTokenWaitAction.WaitUntilTransferred)
            {
                PrimaryExit.A(iet, et.GetHierarchicalDisplayName());
            }

            // This runs after any WaitUntil exit value has been passed, so the state change
            // happens in both wait modes and in NoWait.
            et.SetLocationState(Dorvetec.EntityLocationTransitionState.WaitingToTransferToStation);

            if (iet.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aTs(), et.HierarchicalName, et.OutgoingNode.HierarchicalName);
                iet.traceMethod(iet, ExperimentPhase.Member0, message);
            }

            // The request is taken from the run-space pool. Its target is the single transporter
            // for Specific and the list in every other case. It also carries the selection
            // condition and the reservation method.
            NodeRidePickupVisit pr = ((ElementRunSpace)iet).GetRunSpaceContext().GetRidePickupVisitPool().Get(
                iet, waitAction, et,
                transporterType == TransporterType.Specific ? new VisitTarget(transferContext) : new VisitTarget(transferList),
                SelectionConditionProperty(),
                reservationMethod
                );
            // The request is placed in the outgoing node's queue before any candidate search, so
            // it is already queued when NotifyVisitRequestAccepted or SubscribeToQueue is called
            // below.
            et.OutgoingNode.GetRunSpaceContext().InsertItem(((ElementRunSpace)iet).GetRunSpaceContext().QueueSet.A(pr), iet.GetTimeSource().d());

            // One list is shared by every transporter that is searched. Its Count gives each new
            // Candidate's Index and the PreferredOrder selection value.
            List<Candidate> ssv = new List<Candidate>();
            switch (transporterType)
            {
                case TransporterType.Specific:
                    FindCandidates(iet,
                                   pr,
                                   transferContext,
                                   extendedSelectionGoal,
                                   ssv,
                                   ConstraintFilter.CNp
                                   );
                    break;

                case TransporterType.FromList:
                    // Columns are enumerated in the list's own scope. An entry that does not yield
                    // a TransporterRunSpace is skipped, and each one that does is passed on
                    // together with its own filter entry.
                    using (ListReference2.ColumnEnumerator candidates = transferList.EnumerateColumns(iet, transferList.Scope()).A())
                    {
                        while (candidates.MoveNext())
                        {
                            ConstraintFilter candidate = candidates.Current;
                            if (candidate.A() is TransporterRunSpace po)
                                FindCandidates(iet,
                                               pr,
                                               po,
                                               extendedSelectionGoal,
                                               ssv,
                                               candidate
                                               );
                        }
                    }
                    break;
            }

            // With no eligible transporter the request stays in the outgoing node's queue and
            // subscribes, rather than ending the step.
            if (ssv.Count == 0)
            {
                if (iet.TraceFlag)
                {
                    string message = String.Format(ResourceStrings.aTT(), et.HierarchicalName, et.CurrentFacilityRunSpace.HierarchicalName);
                    iet.traceMethod(iet, ExperimentPhase.Member0, message);
                }

                pr.SubscribeToQueue();
            }
            else
            {
                // Any reservation method not listed leaves the list unsorted, so ssv[0] is then
                // the first eligible candidate found.
                switch (reservationMethod)
                {
                    case ReservationMethod.FirstAvailableAtLocation:
                        ssv.Sort(Candidate.PreferenceComparer());
                        break;
                    case ReservationMethod.ReserveBest:
                        ssv.Sort(Candidate.ValueComparer());
                        break;
                    case ReservationMethod.ReserveClosest:
                        ssv.Sort(Candidate.DistanceComparer());
                        break;
                }

                // Only the top candidate is notified; the others are dropped when the method
                // returns.
                Candidate cbelm = ssv[0];
                pr.NotifyVisitRequestAccepted(iet, cbelm.Node);
            }

            if (waitAction == TransferTokenWaitAction.NoWait)
            {
                PrimaryExit.A(iet, false);
            }
        }

        /// <summary>
        /// Expands a population parent into its members; any other transporter is passed to
        /// AddCandidate as it is. Each member shares the same filter entry.
        /// </summary>
        private void FindCandidates(TokenRunSpace iet,
                                    NodeRidePickupVisit pr,
                                    TransporterRunSpace pv,
                                    ExtendedSelectionGoal sg,
                                    List<Candidate> ssv,
                                    ConstraintFilter pwc
                                    )
        {
            if (pv.IsAgentPopulationStaticParent)
            {
                using (ReadOnlyList<Agent2>.ItemEnumerator members = ((Agent2)pv).GetHierarchicalDisplayName().Cjv.A())
                {
                    while (members.MoveNext())
                    {
                        // The member is cast through object because Agent2 and TransporterRunSpace
                        // are unrelated at compile time.
                        AddCandidate(iet, pr, (TransporterRunSpace)(object)members.Hyi, sg, ssv, pwc);
                    }
                }
            }
            else
            {
                AddCandidate(iet, pr, pv, sg, ssv, pwc);
            }
        }

        /// <summary>
        /// Adds pv only if the request finds it eligible under the given filter entry and both of
        /// its sort keys are numbers.
        /// </summary>
        private void AddCandidate(TokenRunSpace iet,
                                  NodeRidePickupVisit pr,
                                  TransporterRunSpace pv,
                                  ExtendedSelectionGoal sg,
                                  List<Candidate> ssv,
                                  ConstraintFilter pve
                                  )
        {
            if (pr.IsEligibleForPlanVisitSelection(iet, pv, pve))
            {
                // Distance is measured to the outgoing node of the entity the request visits,
                // which is the node where pickup happens.
                double pdtv = pv.GetShortestPathDistanceToNode(pr.GetVisitedObject().OutgoingNode);
                double ssgv = FindSelectionGoalValue(iet, (ObjectRunSpace)pv, sg, ssv, pve);
                bool av = false;
                // A transporter with no resource state is never preferred. With a resource state,
                // it is preferred when it holds a reservation index of zero or more for the
                // visited entity.
                if (((ObjectRunSpace)pv).GetResourceState() != null)
                {
                    av = ((ObjectRunSpace)pv).GetResourceState().GetReservationIndex((ObjectRunSpace)pr.GetVisitedObject()) >= 0;
                }
                // A NaN in either key leaves the candidate out, and ssv.Count stays the same, so
                // the next candidate takes the same Index and PreferredOrder value.
                if (!(Double.IsNaN(pdtv) || Double.IsNaN(ssgv)))
                {
                    ssv.Add(new Candidate(pv, ssgv, pdtv, av, ssv.Count));
                }
            }
        }

        /// <summary>
        /// Returns a key where smaller is better, to match the ascending comparers.
        /// </summary>
        private double FindSelectionGoalValue(TokenRunSpace iet, ObjectRunSpace pv, ExtendedSelectionGoal sg, List<Candidate> ssv, ConstraintFilter pve)
        {
            if (sg == ExtendedSelectionGoal.PreferredOrder)
            {
                // Because ssv is shared across all transporters, the first eligible transporter
                // gets 0, the next 1 and so on, so earlier list entries rank higher.
                return ssv.Count;
            }

            // The value expression is evaluated once per candidate, against that candidate's
            // element and its filter entry.
            double sslcv = (double)SelectionValueExpressionProperty().GetFirst(iet, iet.ParentObjectRunSpace2, (ElementRunSpace)pv, pve, false, -1);
            if (sg == ExtendedSelectionGoal.LargestValue)
            {
                // Negating turns largest-first into smallest-first. Values 3 and 7 become -3 and
                // -7, and -7 sorts first, so 7 wins.
                sslcv = -sslcv;
            }

            return sslcv;
        }

        #region Deprecated - only used to upgrade old models
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext iv)
        {
            // Models older than format 114 get NoWait as the wait action default.
            if (iv.L() < 114)
            {
                TokenWaitActionProperty().HXJ = TransferTokenWaitAction.NoWait.ToString();
            }

            base.LoadOldDefaultValuesForLoadFrom(iv);
        }

        public override PropertyInstance GetPropertyForLoad(string pn, LoadContext iv)
        {
            // Files in formats below 233 use the property name SelectionExpression. It is loaded
            // into SelectionValueExpression, and all other names go to the base lookup.
            if (iv.L() < 233 && NameComparer.a(pn, "SelectionExpression"))
            {
                return SelectionValueExpressionProperty();
            }

            return base.GetPropertyForLoad(pn, iv);
        }
        #endregion
    }
}
