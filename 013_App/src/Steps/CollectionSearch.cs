/*
 * Builds a list of candidates from one of several simulation collections, searches it for members
 * that meet an optional condition, and keeps up to a limit of matches. Matches are kept in scan
 * order, or sorted by a computed return value. Initialize reads the step's properties from the
 * owning token and fills the candidate list through BuildCollection. Execute resolves the limit
 * and index range, scans, sorts and trims, then writes the found index, count and summed value
 * into states. CreateMatchToken then makes one new token per kept match. Instances are pooled
 * through NextInPool, and Reset clears them for reuse.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AgentModel;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Inventory;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using Engine;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ReferenceResolver = App.Definitions.ReferenceResolver;
using ListProperty = App.Definitions.ListProperty;

namespace Steps
{
    /// <summary>
    /// Holds per-use state for one search: the collection that was built, the resolved range and
    /// limit, and the kept matches. Because of this, one instance serves one token between
    /// Initialize and Reset. Positions in the collection are 1-based everywhere except the 0-based
    /// positions into the kept matches.
    /// </summary>
    internal class CollectionSearch
    {
        /// <summary>
        /// These constants name SearchCollectionType values by their integer codes, so each must
        /// keep the same number as the enum member that the switch statements below test for.
        /// </summary>
        private const SearchCollectionType CollectionEntityPopulation = (SearchCollectionType)0;
        private const SearchCollectionType CollectionQueueState = (SearchCollectionType)1;
        private const SearchCollectionType CollectionTableRows = (SearchCollectionType)2;
        private const SearchCollectionType CollectionObjectList = (SearchCollectionType)3;
        private const SearchCollectionType CollectionNodeList = (SearchCollectionType)4;
        private const SearchCollectionType CollectionTransporterList = (SearchCollectionType)5;
        private const SearchCollectionType CollectionSeizedResources = (SearchCollectionType)6;
        private const SearchCollectionType CollectionResourceOwners = (SearchCollectionType)7;
        private const SearchCollectionType CollectionResourceRequests = (SearchCollectionType)8;
        private const SearchCollectionType CollectionNetworkLinks = (SearchCollectionType)9;
        private const SearchCollectionType CollectionNodeInboundLinks = (SearchCollectionType)10;
        private const SearchCollectionType CollectionNodeOutboundLinks = (SearchCollectionType)11;
        private const SearchCollectionType CollectionObjectInstance = (SearchCollectionType)12;

        /// <summary>
        /// Search kinds by integer code: the two plain directions, the two ranked kinds (minimize
        /// and maximize), and the two directions that also compute a return value.
        /// </summary>
        private const SearchType SearchForward = (SearchType)0;
        private const SearchType SearchBackward = (SearchType)1;
        private const SearchType SearchMinimizeReturnValue = (SearchType)2;
        private const SearchType SearchMaximizeReturnValue = (SearchType)3;
        private const SearchType SearchForwardReturnValue = (SearchType)4;
        private const SearchType SearchBackwardReturnValue = (SearchType)5;

        /// <summary>
        /// Only this resolution value is tested; any other value leaves a conflicting row in place
        /// on the copy (see CreateMatchToken).
        /// </summary>
        private const SetTableRowConflictResolution ConflictReplace = (SetTableRowConflictResolution)1;

        /// <summary>
        /// This structure holds a member of consideration list during member search operation.<para/>
        /// Every member of consideration list gets a value of objective function <see cref="Rank"/>
        /// when its position <see cref="Index"/> is identified in the consideration list.<para/>
        /// For Table Rows collection type, <see cref="Entity"/> is always null as the structure fields are used for row index and value.
        /// </summary>
        private struct SearchMatch
        {
            /// <summary>
            /// Index is the 1-based position in the searched collection, Entity is the matched
            /// candidate, and Rank is the computed return value. Rank is 0 for plain forward and
            /// backward searches.
            /// </summary>
            public SearchMatch(int index, ObjectRunSpace entity, double rank)
            {
                Index = index;
                Entity = entity;
                Rank = rank;
            }

            /// <summary>
            /// Used as the out value whenever a TryMatch method rejects a position; its index -1
            /// and NaN rank never reach the matches list.
            /// </summary>
            public static readonly SearchMatch NoMatch = new SearchMatch(-1, null, double.NaN);
            public readonly int Index;
            public readonly ObjectRunSpace Entity;
            public readonly double Rank;

            /// <summary>
            /// Sorts by rank from low to high, and breaks ties by lower index first. List.Sort is
            /// not stable, so this tie-break keeps equal ranks in a fixed order. Example: ranks
            /// idx2=5, idx4=3, idx5=3 sort as 4, 5, 2.
            /// </summary>
            private static readonly Comparer<SearchMatch> ascendingRankComparer =
                Comparer<SearchMatch>.Create(
                    (first, second) =>
                    {
                        int result = first.Rank.CompareTo(second.Rank);
                        return result != 0 ? result : first.Index.CompareTo(second.Index);
                    });

            public static Comparer<SearchMatch> AscendingRankComparer()
            {
                return ascendingRankComparer;
            }

            /// <summary>
            /// Sorts by rank from high to low, and breaks ties by lower index first. Example: ranks
            /// idx3=7, idx1=7, idx6=9 sort as 6, 1, 3.
            /// </summary>
            private static readonly Comparer<SearchMatch> descendingRankComparer =
                Comparer<SearchMatch>.Create(
                    (first, second) =>
                    {
                        int result = second.Rank.CompareTo(first.Rank);
                        return result != 0 ? result : first.Index.CompareTo(second.Index);
                    });

            public static Comparer<SearchMatch> DescendingRankComparer()
            {
                return descendingRankComparer;
            }

            /// <summary>
            /// Sorts by rank from low to high, but breaks ties by higher index first. It is used
            /// when a ranked search scans backward, so among equal ranks the position met first in
            /// that scan stays ahead.
            /// </summary>
            private static readonly Comparer<SearchMatch> ascendingRankReverseIndexComparer =
                Comparer<SearchMatch>.Create(
                    (first, second) =>
                    {
                        int result = first.Rank.CompareTo(second.Rank);
                        return result != 0 ? result : second.Index.CompareTo(first.Index);
                    });

            public static Comparer<SearchMatch> AscendingRankReverseIndexComparer()
            {
                return ascendingRankReverseIndexComparer;
            }

            /// <summary>
            /// Sorts by rank from high to low, and breaks ties by higher index first. It is the
            /// backward-scan counterpart of DescendingRankComparer. Example: idx5=7, idx3=7, idx2=9
            /// sort as 2, 5, 3.
            /// </summary>
            private static readonly Comparer<SearchMatch> descendingRankReverseIndexComparer =
                Comparer<SearchMatch>.Create(
                    (first, second) =>
                    {
                        int result = second.Rank.CompareTo(first.Rank);
                        return result != 0 ? result : second.Index.CompareTo(first.Index);
                    });

            public static Comparer<SearchMatch> DescendingRankReverseIndexComparer()
            {
                return descendingRankReverseIndexComparer;
            }
        }

        private SearchCollectionType collectionType;
        /// <summary>
        /// Text used only in the trace message that Execute writes at its start.
        /// </summary>
        private string collectionDescription;
        /// <summary>
        /// When non-null, maps a 1-based search position p to the 0-based table row
        /// rowIndices[p-1]. When null, position p is table row p-1, and every row of the table is
        /// searched.
        /// </summary>
        private int[] rowIndices;
        /// <summary>
        /// Set to Token only when row references are saved for a table search; otherwise it stays
        /// null. It is passed into the condition and return value evaluations for rows.
        /// </summary>
        private ElementRunSpace tableRowSource;
        /// <summary>
        /// The number of searchable positions. Start and end indices must fall in
        /// 1..collectionCount, and a count of 0 skips the scan entirely.
        /// </summary>
        private int collectionCount;
        private SearchType searchType;
        private ExpressionProperty returnValueExpression;
        private StateReference returnValueState;
        private ExpressionProperty limitExpression;
        /// <summary>
        /// Resolved again on each Execute. Any value below 1 means nothing is searched.
        /// </summary>
        private int limit;
        private StateReference foundIndexState;
        private StateReference foundCountState;
        /// <summary>
        /// True when the found index state lives on Token itself. In that case each created copy
        /// gets its own match index instead of sharing the last one.
        /// </summary>
        private bool assignIndexToCopies;
        /// <summary>
        /// Same as assignIndexToCopies, but for the return value state: each copy gets its own
        /// rank.
        /// </summary>
        private bool assignValueToCopies;
        private ExpressionProperty startIndexExpression;
        private int startIndex;
        private ExpressionProperty endIndexExpression;
        private int endIndex;
        /// <summary>
        /// A helper token created for table searches. Each row is loaded into its TableRows in
        /// turn, so the condition and return value expressions are evaluated against that row.
        /// Reset disposes it.
        /// </summary>
        private TokenRunSpace rowEvaluationToken;
        private ExpressionProperty matchConditionExpression;
        /// <summary>
        /// When false, MeetsCondition accepts every position without evaluating the condition
        /// expression.
        /// </summary>
        private bool hasMatchCondition;
        /// <summary>
        /// Read from the step property, then forced to false for a table search when the token
        /// already holds the table. When true, copies start from Token's table rows.
        /// </summary>
        private bool saveRowReferences;
        private SetTableRowConflictResolution rowConflictResolution;

        /// <summary>
        /// Non-table collections only: candidates[p-1] is the member at 1-based position p.
        /// BuildCollection only appends to this list, so it must be empty beforehand, which Reset
        /// ensures.
        /// </summary>
        private List<ObjectRunSpace> candidates = new List<ObjectRunSpace>(0);

        /// <summary>
        /// The table connection for a table-rows search; TableSource.Empty otherwise and after
        /// Reset.
        /// </summary>
        private TableSource tableSource = TableSource.Empty;

        /// <summary>
        /// This list holds all the qualified members of consideration list sorted appropriately during
        /// Search Execution.
        /// </summary>
        private readonly List<SearchMatch> matches = new List<SearchMatch>(0);

        /// <summary>
        /// The token running the step. All evaluations, traces and state writes are done in its
        /// context, and it is null while the instance sits in the pool.
        /// </summary>
        public TokenRunSpace Token { get; private set; }

        /// <summary>
        /// Result of BuildCollection. When false, Perform reports that the search cannot run.
        /// </summary>
        public bool IsCollectionResolved { get; private set; }

        public int MatchCount => matches.Count;

        /// <summary>
        /// Links free instances in a pool. Reset clears it when the instance is reused.
        /// </summary>
        internal CollectionSearch NextInPool { get; set; }

        internal void Initialize(TokenRunSpace token, EnumPropertyItem collectionTypeProperty, EnumPropertyItem searchTypeProperty, ExpressionProperty matchCondition, ExpressionProperty returnValue, StateReference returnValueStateReference, ExpressionProperty startIndexValue, ExpressionProperty endIndexValue, ExpressionProperty limitValue, StateReference foundIndexStateReference, StateReference foundCountStateReference, BooleanProperty saveRowReferencesProperty, EntityTypeProperty entityTypeProperty, ObjectNameProperty objectNameProperty, ViewBinding objectListBinding, EnumPropertyItem seizingObjectTypeProperty, ObjectReferenceProperty seizingObjectProperty, StateReference queueStateReference, CellReferenceEvaluator tableReference, EnumPropertyItem restrictToReferencedRowsProperty, EnumPropertyItem rowConflictResolutionProperty, DocumentView nodeListView, ListProperty transporterListProperty, NodeNameProperty nodeNameProperty, ObjectReferenceProperty networkObjectProperty, EnumPropertyItem ownerObjectTypeProperty, ObjectReferenceProperty ownerObjectProperty)
        {
            // Token must be set first, because BuildCollection and every later evaluation read it.
            Token = token;
            collectionType = (SearchCollectionType)collectionTypeProperty.GetEnumValue(token, token.ParentObjectRunSpace2);
            searchType = (SearchType)searchTypeProperty.GetEnumValue(token, token.ParentObjectRunSpace2);
            matchConditionExpression = matchCondition;
            // The condition counts as present when A on the expression returns anything other than
            // 0. The expression itself is only evaluated per position, in MeetsCondition.
            hasMatchCondition = !(matchCondition.A(token, token.ParentObjectRunSpace2) == 0d);
            returnValueExpression = returnValue;
            returnValueState = returnValueStateReference;
            startIndexExpression = startIndexValue;
            endIndexExpression = endIndexValue;
            limitExpression = limitValue;
            foundIndexState = foundIndexStateReference;
            foundCountState = foundCountStateReference;
            // Any value above 0 turns saving on. BuildCollection may still turn it off for table
            // searches.
            saveRowReferences = saveRowReferencesProperty.F(token, token.ParentObjectRunSpace2) > 0d;
            // Built once per Initialize. Execute reuses the same candidates or row mapping, and
            // changes to the simulation afterwards are not seen until the next Initialize.
            IsCollectionResolved = BuildCollection(entityTypeProperty, objectNameProperty, objectListBinding, seizingObjectTypeProperty, seizingObjectProperty, queueStateReference, tableReference, restrictToReferencedRowsProperty, rowConflictResolutionProperty, nodeListView, transporterListProperty, nodeNameProperty, networkObjectProperty, ownerObjectTypeProperty, ownerObjectProperty);
        }

        /// <summary>
        /// Fills candidates (or, for tables, tableSource and rowIndices) according to
        /// collectionType, records a description for tracing, and sets collectionCount. It returns
        /// false only when the source element, list, state, connection or network cannot be
        /// resolved. A resolved source with no members returns true with a count of 0.
        /// </summary>
        private bool BuildCollection(EntityTypeProperty entityTypeProperty, ObjectNameProperty objectNameProperty, ViewBinding objectListBinding, EnumPropertyItem seizingObjectTypeProperty, ObjectReferenceProperty seizingObjectProperty, StateReference queueStateReference, CellReferenceEvaluator tableReference, EnumPropertyItem restrictToReferencedRowsProperty, EnumPropertyItem rowConflictResolutionProperty, DocumentView nodeListView, ListProperty transporterListProperty, NodeNameProperty nodeNameProperty, ObjectReferenceProperty networkObjectProperty, EnumPropertyItem ownerObjectTypeProperty, ObjectReferenceProperty ownerObjectProperty)
        {
            switch (collectionType)
            {
                case CollectionEntityPopulation:
                    {
                        Agent2 agent = ElementResolver.ResolveSpecificElement<Agent2>(Token, entityTypeProperty, true, false);
                        if (agent == null)
                        {
                            return false;
                        }

                        // For a population parent, its members from Cjv are searched rather than
                        // the parent itself; otherwise the single agent is the only candidate.
                        if (agent.IsAgentPopulationStaticParent)
                        {
                            candidates.AddRange(agent.GetHierarchicalDisplayName().Cjv);
                        }
                        else
                        {
                            candidates.Add(agent);
                        }

                        collectionDescription = $"[{collectionType}] {agent.HierarchicalName}";
                        break;
                    }
                case CollectionObjectInstance:
                    {
                        ObjectRunSpace element = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(Token, objectNameProperty, true, false);
                        if (element == null)
                        {
                            return false;
                        }

                        // Same expansion as for an entity population: a population parent is cast
                        // to Agent2 and its Cjv members are added instead of the parent.
                        if (element.IsAgentPopulationStaticParent)
                        {
                            candidates.AddRange((element as Agent2).GetHierarchicalDisplayName().Cjv);
                        }
                        else
                        {
                            candidates.Add(element);
                        }

                        collectionDescription = $"[{collectionType}] {element.HierarchicalName}";
                        break;
                    }
                case CollectionObjectList:
                    {
                        ListReference2 objectList = ElementResolver.ResolveList(Token, objectListBinding, ListType.Object);
                        if (objectList.IsUnbound())
                        {
                            return false;
                        }

                        // Rows are enumerated in the list's own scope. Rows whose reference
                        // resolves to null are skipped, so the count can be smaller than the list
                        // length.
                        var objectRows = objectList.EnumerateRows<ObjectNameProperty>(Token.ParentObjectRunSpace2, objectList.Scope());
                        var objectEnumerator = objectRows.A();
                        try
                        {
                            while (objectEnumerator.MoveNext())
                            {
                                ObjectRunSpace listedObject = objectEnumerator.Current.GetReferenceRunSpaceProperty(Token, objectList.Scope(), -1, (ElementRunSpace)null);
                                if (listedObject != null)
                                {
                                    if (listedObject.IsAgentPopulationStaticParent)
                                    {
                                        candidates.AddRange((listedObject as Agent2).GetHierarchicalDisplayName().Cjv);
                                    }
                                    else
                                    {
                                        candidates.Add(listedObject);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Disposal is in finally, so the enumerator is released even if
                            // resolving a row throws.
                            objectEnumerator.Dispose();
                        }

                        collectionDescription = $"[{collectionType}] {objectList.Name()}";
                        break;
                    }
                case CollectionSeizedResources:
                    {
                        ObjectRunSpace seizingObject = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(Token, seizingObjectTypeProperty, seizingObjectProperty, false, false);
                        if (seizingObject == null)
                        {
                            return false;
                        }

                        // An object without seize records still counts as resolved; the search
                        // then has zero positions.
                        if (seizingObject.SeizeRecordsView != null)
                        {
                            var seizureEnumerator = seizingObject.SeizeRecordsView.A();
                            try
                            {
                                while (seizureEnumerator.MoveNext())
                                {
                                    var seizure = seizureEnumerator.Hyi;
                                    // Each seizure record contributes its target resource, in the
                                    // order the records view yields them.
                                    candidates.Add(seizure.TargetResource());
                                }
                            }
                            finally
                            {
                                seizureEnumerator.Dispose();
                            }
                        }

                        collectionDescription = $"[{collectionType}] {seizingObject.HierarchicalName}";
                        break;
                    }
                case CollectionQueueState:
                    {
                        Entity2 queue = ElementResolver.ResolveStateReference(Token, queueStateReference);
                        if (queue == null)
                        {
                            return false;
                        }

                        // The queue appends its current contents directly to candidates, so the
                        // queue decides the order of positions.
                        queue.AddInsertedObjectsToList(candidates);
                        collectionDescription = $"[{collectionType}] {queue.GetHierarchicalName()}";
                        break;
                    }
                case CollectionTableRows:
                    {
                        tableSource = ElementResolver.ResolveConnection(Token, tableReference, null);
                        // A connection that does not pass IsOwned counts as unresolved, and the
                        // step then performs no search.
                        if (!tableSource.IsOwned())
                        {
                            return false;
                        }

                        // When restricted, only rows referenced from the token's context are
                        // searched. If Resolve returns null, rowIndices stays null and all rows
                        // are searched.
                        if (restrictToReferencedRowsProperty.F(Token, Token.ParentObjectRunSpace2) > 0d)
                        {
                            RefSetCache references = ReferenceResolver.Resolve(tableSource.Table, tableSource.RunSpace, Token, null, ((ElementRunSpace)Token.ParentObjectRunSpace2)?.GetRunSpaceContext(), ((ElementRunSpace)Token).GetRunSpaceContext().IsBestForeignKeySearched() ? (DefinitionFlags)2 : default, "Search Execution Check Collection");
                            rowIndices = references?.GetRowIndices(tableSource.Table, tableSource.RunSpace);
                        }

                        // Created even when the table is empty, so Reset always has this token to
                        // dispose after a table search.
                        rowEvaluationToken = Token.GetProcessFlow().A(Token, Token.simulationHost, Token.ParentLink, Token.Parent, Token.GetEntity(), Token.ActiveResource, (RefSetCache)null);

                        // For an explicit copy search step, the helper token is marked held.
                        // saveRowReferences keeps its property value and tableRowSource stays
                        // null, so rows are evaluated without Token as the row source.
                        if (((ElementRunSpace)Token).GetRunSpaceContext().IsExplicitCopySearchStep())
                        {
                            rowEvaluationToken.SetHeld(true);
                        }
                        else
                        {
                            // Chooses which option ContainsTable checks with, depending on
                            // IsCopySearchTableRef. If Token already holds this table under that
                            // option, its row references are not saved, and tableRowSource stays
                            // null.
                            DefinitionFlags option = DefinitionFlags.CRb;
                            if (!((ElementRunSpace)Token).GetRunSpaceContext().IsCopySearchTableRef())
                            {
                                option = DefinitionFlags.CRB;
                            }

                            if (Token.TableRows.ContainsTable(tableSource.Table, tableSource.RunSpace, option))
                            {
                                saveRowReferences = false;
                            }

                            if (saveRowReferences)
                            {
                                tableRowSource = Token;
                            }
                        }

                        // Only read for table searches, in CreateMatchToken, when a copy already
                        // holds a conflicting row.
                        rowConflictResolution = (SetTableRowConflictResolution)rowConflictResolutionProperty.GetEnumValue(Token, Token.ParentObjectRunSpace2);
                        collectionDescription = $"[{collectionType}] {tableSource.QualifiedName}";
                        break;
                    }
                case CollectionNodeList:
                    {
                        ListReference2 nodeList = ElementResolver.ResolveList(Token, nodeListView, ListType.Node);
                        if (nodeList.IsUnbound())
                        {
                            return false;
                        }

                        // Unlike the object lists, node rows are enumerated with Token as context.
                        // Rows whose Invoke returns null are skipped.
                        var nodeEnumerator = nodeList.EnumerateRows<NodeNameProperty>(Token, nodeList.Scope()).A();
                        try
                        {
                            while (nodeEnumerator.MoveNext())
                            {
                                TransferNode node = nodeEnumerator.Current.Invoke(Token, nodeList.Scope());
                                if (node != null)
                                {
                                    candidates.Add(node);
                                }
                            }
                        }
                        finally
                        {
                            nodeEnumerator.Dispose();
                        }

                        collectionDescription = $"[{collectionType}] {nodeList.Name()}";
                        break;
                    }
                case CollectionTransporterList:
                    {
                        ListReference2 transporterList = ElementResolver.ResolveList(Token, transporterListProperty, ListType.Transporter);
                        if (transporterList.IsUnbound())
                        {
                            return false;
                        }

                        var transporterRows = transporterList.EnumerateRows<ObjectNameProperty>(Token.ParentObjectRunSpace2, transporterList.Scope());
                        var transporterEnumerator = transporterRows.A();
                        try
                        {
                            while (transporterEnumerator.MoveNext())
                            {
                                ObjectRunSpace transporter = transporterEnumerator.Current.GetReferenceRunSpaceProperty(Token, transporterList.Scope(), -1, (ElementRunSpace)null);
                                if (transporter != null)
                                {
                                    if (transporter.IsAgentPopulationStaticParent)
                                    {
                                        // Transporter lists expand population parents the same way
                                        // object lists do.
                                        candidates.AddRange((transporter as Agent2).GetHierarchicalDisplayName().Cjv);
                                    }
                                    else
                                    {
                                        candidates.Add(transporter);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            transporterEnumerator.Dispose();
                        }

                        collectionDescription = $"[{collectionType}] {transporterList.Name()}";
                        break;
                    }
                case CollectionNodeInboundLinks:
                case CollectionNodeOutboundLinks:
                    {
                        TransferNode node = ElementResolver.ResolveSpecificElement<TransferNode>(Token, nodeNameProperty, false, false);
                        if (node == null)
                        {
                            return false;
                        }

                        // When the node has no shortest-path node in its current facility, the
                        // node still counts as resolved, but there are no links to search.
                        var pathNode = node.GetShortestPathNode(node.CurrentFacilityRunSpace.@as());
                        if (pathNode != null)
                        {
                            if (collectionType == CollectionNodeInboundLinks)
                            {
                                candidates.AddRange(pathNode.GetInboundLinks());
                            }
                            else
                            {
                                candidates.AddRange(pathNode.GetOutboundLinks());
                            }
                        }

                        collectionDescription = $"[{collectionType}] {node.HierarchicalName}";
                        break;
                    }
                case CollectionNetworkLinks:
                    {
                        NetworkRunSpace network = ElementResolver.ResolveSpecificElement<NetworkRunSpace>(Token, networkObjectProperty, false, false);
                        if (network == null)
                        {
                            return false;
                        }

                        // Every link in the network's LinksView becomes a candidate, in view
                        // order.
                        candidates.AddRange(network.LinksView);

                        collectionDescription = $"[{collectionType}] {network.HierarchicalName}";
                        break;
                    }
                case CollectionResourceOwners:
                case CollectionResourceRequests:
                    {
                        ObjectRunSpace resource = ElementResolver.ResolveObjectFromProperty<ObjectRunSpace>(Token, ownerObjectTypeProperty, ownerObjectProperty, false);
                        if (resource == null)
                        {
                            return false;
                        }

                        if (collectionType == CollectionResourceOwners)
                        {
                            // Owners come from the resource state's U view. Each record
                            // contributes its SeizedResource, so the candidates are the objects
                            // listed there.
                            var ownerEnumerator = resource.GetResourceState().U().A();
                            try
                            {
                                while (ownerEnumerator.MoveNext())
                                {
                                    var seizure = ownerEnumerator.Hyi;
                                    candidates.Add(seizure.SeizedResource());
                                }
                            }
                            finally
                            {
                                ownerEnumerator.Dispose();
                            }
                        }
                        else
                        {
                            // Requests come from the resource state's aA view, and each request
                            // contributes its Origin.
                            var requestEnumerator = resource.GetResourceState().aA().A();
                            try
                            {
                                while (requestEnumerator.MoveNext())
                                {
                                    var request = requestEnumerator.Hyi;
                                    candidates.Add(request.Origin);
                                }
                            }
                            finally
                            {
                                requestEnumerator.Dispose();
                            }
                        }

                        collectionDescription = $"[{collectionType}] {resource.HierarchicalName}";
                        break;
                    }
            }

            if (collectionType == CollectionTableRows)
            {
                // A restricted table counts only the referenced rows. Otherwise it counts every
                // row, so positions map one-to-one onto rows.
                collectionCount = (rowIndices == null) ? tableSource.CountRows() : rowIndices.Length;
            }
            else
            {
                collectionCount = candidates.Count;
            }

            return true;
        }

        /// <summary>
        /// Runs one search over the collection built by Initialize and publishes the results into
        /// states. It is called each time results are applied. It always starts from an empty
        /// matches list, so tokens created later see only this run's matches.
        /// </summary>
        public void Execute()
        {
            if (Token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.atn(), collectionDescription, collectionCount.ToString());
                Token.traceMethod(Token, ExperimentPhase.Member0, message);
            }

            matches.Clear();
            // With an empty collection no scan happens, but the code below still writes the found
            // index 0, count 0 and value 0.
            if (collectionCount > 0)
            {
                // The limit expression is used only when its A returns 1; otherwise there is no
                // limit. The value is floored and clamped to the int range. Example: 2.7 becomes
                // 2, and -0.5 floors to -1, which later disables the scan.
                if (limitExpression.A(Token, Token.ParentObjectRunSpace2) == 1d)
                {
                    double limitValue = Math.Floor(limitExpression.F(Token, Token.ParentObjectRunSpace2));
                    if (limitValue > int.MaxValue)
                    {
                        limit = int.MaxValue;
                    }
                    else if (limitValue < int.MinValue)
                    {
                        limit = int.MinValue;
                    }
                    else
                    {
                        limit = (int)limitValue;
                    }
                }
                else
                {
                    limit = int.MaxValue;
                }

                // An out-of-range start or end reports an error and returns at once. The found
                // index, count and value states are then left untouched for this run, and matches
                // stays empty.
                if (!ResolveStartIndex() || !ResolveEndIndex())
                {
                    return;
                }

                if (Token.TraceFlag)
                {
                    switch (searchType)
                    {
                        case SearchForward:
                            Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atP(), limit.ToString()));
                            break;
                        case SearchBackward:
                            Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atO(), limit.ToString()));
                            break;
                        case SearchMinimizeReturnValue:
                            Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atq(), limit.ToString(), collectionType == CollectionTableRows ? returnValueExpression.HXJ : returnValueExpression.e(Token, Token.ParentObjectRunSpace2)));
                            break;
                        case SearchMaximizeReturnValue:
                            Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atQ(), limit.ToString(), collectionType == CollectionTableRows ? returnValueExpression.HXJ : returnValueExpression.e(Token, Token.ParentObjectRunSpace2)));
                            break;
                        case SearchForwardReturnValue:
                            Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atp(), limit.ToString(), collectionType == CollectionTableRows ? returnValueExpression.HXJ : returnValueExpression.e(Token, Token.ParentObjectRunSpace2)));
                            break;
                        case SearchBackwardReturnValue:
                            Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.ato(), limit.ToString(), collectionType == CollectionTableRows ? returnValueExpression.HXJ : returnValueExpression.e(Token, Token.ParentObjectRunSpace2)));
                            break;
                    }

                    Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atj(), startIndex.ToString(), endIndex.ToString()));
                }

                // A limit of 0 or less searches nothing, but the states are still written below
                // with an empty result.
                if (limit >= 1)
                {
                    switch (searchType)
                    {
                        case SearchForward:
                        case SearchForwardReturnValue:
                            // Forward scans need start <= end; when start > end the loop body
                            // never runs and no match is found. The && and || bind as (table &&
                            // TryMatchRow) || (not table && TryMatchCandidate), so
                            // candidates[index-1] is only read for non-table collections.
                            for (int index = startIndex; index <= endIndex; index++)
                            {
                                SearchMatch match;
                                if (collectionType == CollectionTableRows && TryMatchRow(index, out match) || collectionType != CollectionTableRows && TryMatchCandidate(index, candidates[index - 1], out match))
                                {
                                    matches.Add(match);
                                }

                                // The check runs after each position, so with limit L the scan
                                // stops at the L-th match. Example: with limit 2 and matches at 3,
                                // 5 and 8, the scan stops at 5.
                                if (matches.Count == limit)
                                {
                                    break;
                                }
                            }
                            break;
                        case SearchBackward:
                        case SearchBackwardReturnValue:
                            // Backward scans need start >= end; defaults make start the count and
                            // end 1. Matches are kept in the order met, from higher indices to
                            // lower ones.
                            for (int index = startIndex; index >= endIndex; index--)
                            {
                                SearchMatch match;
                                if (collectionType == CollectionTableRows && TryMatchRow(index, out match) || collectionType != CollectionTableRows && TryMatchCandidate(index, candidates[index - 1], out match))
                                {
                                    matches.Add(match);
                                }

                                if (matches.Count == limit)
                                {
                                    break;
                                }
                            }
                            break;
                        case SearchMinimizeReturnValue:
                        case SearchMaximizeReturnValue:
                            // Ranked searches scan in whatever direction the resolved indices
                            // give, collect every match without stopping at the limit, and then
                            // sort. The direction decides only how equal ranks are ordered.
                            if (endIndex >= startIndex)
                            {
                                for (int index = startIndex; index <= endIndex; index++)
                                {
                                    SearchMatch match;
                                    if (collectionType == CollectionTableRows && TryMatchRow(index, out match) || collectionType != CollectionTableRows && TryMatchCandidate(index, candidates[index - 1], out match))
                                    {
                                        matches.Add(match);
                                    }
                                }

                                if (searchType == SearchMinimizeReturnValue)
                                {
                                    matches.Sort(SearchMatch.AscendingRankComparer());
                                }
                                else
                                {
                                    matches.Sort(SearchMatch.DescendingRankComparer());
                                }
                            }
                            else
                            {
                                // A backward range uses the reverse-index comparers, so among
                                // equal ranks the higher index, met first, stays ahead.
                                for (int index = startIndex; index >= endIndex; index--)
                                {
                                    SearchMatch match;
                                    if (collectionType == CollectionTableRows && TryMatchRow(index, out match) || collectionType != CollectionTableRows && TryMatchCandidate(index, candidates[index - 1], out match))
                                    {
                                        matches.Add(match);
                                    }
                                }

                                if (searchType == SearchMinimizeReturnValue)
                                {
                                    matches.Sort(SearchMatch.AscendingRankReverseIndexComparer());
                                }
                                else
                                {
                                    matches.Sort(SearchMatch.DescendingRankReverseIndexComparer());
                                }
                            }

                            // Trimming happens after sorting, so the best L ranks survive.
                            // Example: with ranks idx2=9, idx5=7, idx3=7 under maximize over 5..2
                            // and limit 2, positions 2 and 5 are kept.
                            if (matches.Count > limit)
                            {
                                matches.RemoveRange(limit, matches.Count - limit);
                            }
                            break;
                    }
                }
            }

            if (Token.TraceFlag)
            {
                foreach (SearchMatch match in matches)
                {
                    Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atK(), MatchName(match), match.Index.ToString()));
                }

                Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atk(), matches.Count.ToString()));
            }

            // Cleared before each run so that a state resolved in an earlier run cannot make
            // copies take per-match values.
            assignIndexToCopies = false;
            var indexState = ElementResolver.ResolveStateOfType(Token, foundIndexState, ElementResolver.StateValueDataType.UnitlessNumber);
            // The state is written only when Kind is the default value. Otherwise it is neither
            // traced nor assigned, and copies get no per-match index.
            if (indexState.Kind == default)
            {
                if (Token.TraceFlag)
                {
                    Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atl(), indexState.QualifiedName(Token)));
                }

                assignIndexToCopies = ReferenceEquals(indexState.Variable.Q(), Token);
                // The published index is that of the last kept match. For ranked searches this is
                // the worst rank kept; for scans it is the match met last. With no matches it is
                // 0.
                int lastIndex = matches.Count > 0 ? matches[matches.Count - 1].Index : 0;
                StateVariableAssigner.Assign(Token, new ResolvedSlot<StateReference>(foundIndexState), indexState, (ExpressionValue)(double)lastIndex);
            }

            var countState = ElementResolver.ResolveStateOfType(Token, foundCountState, ElementResolver.StateValueDataType.UnitlessNumber);
            if (countState.Kind == default)
            {
                if (Token.TraceFlag)
                {
                    Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atM(), countState.QualifiedName(Token)));
                }

                StateVariableAssigner.Assign(Token, new ResolvedSlot<StateReference>(foundCountState), countState, (ExpressionValue)(double)matches.Count);
            }

            assignValueToCopies = false;
            // Only the four kinds that compute a return value write the value state; plain forward
            // and backward searches leave it unchanged.
            if (searchType == SearchMinimizeReturnValue || searchType == SearchMaximizeReturnValue || searchType == SearchForwardReturnValue || searchType == SearchBackwardReturnValue)
            {
                var valueState = ElementResolver.ResolveStateOfType(Token, returnValueState, ElementResolver.StateValueDataType.Number);
                if (valueState.Kind == default)
                {
                    if (Token.TraceFlag)
                    {
                        Token.traceMethod(Token, ExperimentPhase.Member0, string.Format(ResourceStrings.atm(), valueState.QualifiedName(Token)));
                    }

                    assignValueToCopies = ReferenceEquals(valueState.Variable.Q(), Token);
                    // The value written is the sum of all kept ranks. Example: ranks 9 and 7 give
                    // 16. Directional value searches keep NaN ranks, so one NaN rank makes the
                    // total NaN.
                    double total = 0d;
                    foreach (SearchMatch match in matches)
                    {
                        total += match.Rank;
                    }

                    StateVariableAssigner.Assign(Token, new ResolvedSlot<StateReference>(returnValueState), valueState, (ExpressionValue)total);
                }
            }
        }

        /// <summary>
        /// Sets startIndex from the start expression when its A returns 1, floored and clamped to
        /// int. Otherwise it defaults to the count for backward kinds and to 1 for the rest,
        /// including the ranked kinds, which therefore scan forward by default.
        /// </summary>
        private bool ResolveStartIndex()
        {
            if (startIndexExpression.A(Token, Token.ParentObjectRunSpace2) == 1d)
            {
                double value = Math.Floor(startIndexExpression.F(Token, Token.ParentObjectRunSpace2));
                if (value > int.MaxValue)
                {
                    startIndex = int.MaxValue;
                }
                else if (value < int.MinValue)
                {
                    startIndex = int.MinValue;
                }
                else
                {
                    startIndex = (int)value;
                }
            }
            else if (searchType == SearchBackward || searchType == SearchBackwardReturnValue)
            {
                startIndex = collectionCount;
            }
            else
            {
                startIndex = 1;
            }

            // The start must lie in 1..collectionCount. Example: with 10 members, 0.9 floors to 0
            // and 11 is too high, and either case reports an error against the start expression.
            if (startIndex < 1 || startIndex > collectionCount)
            {
                ErrorReporter.Report(Token, startIndexExpression, string.Format(ResourceStrings.mE(), collectionCount.ToString()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors ResolveStartIndex. The end index defaults to 1 for backward kinds and to the
        /// count otherwise, and any value outside 1..collectionCount reports an error against the
        /// end expression.
        /// </summary>
        private bool ResolveEndIndex()
        {
            if (endIndexExpression.A(Token, Token.ParentObjectRunSpace2) == 1d)
            {
                double value = Math.Floor(endIndexExpression.F(Token, Token.ParentObjectRunSpace2));
                if (value > int.MaxValue)
                {
                    endIndex = int.MaxValue;
                }
                else if (value < int.MinValue)
                {
                    endIndex = int.MinValue;
                }
                else
                {
                    endIndex = (int)value;
                }
            }
            else if (searchType == SearchBackward || searchType == SearchBackwardReturnValue)
            {
                endIndex = 1;
            }
            else
            {
                endIndex = collectionCount;
            }

            if (endIndex < 1 || endIndex > collectionCount)
            {
                ErrorReporter.Report(Token, endIndexExpression, string.Format(ResourceStrings.md(), collectionCount.ToString()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads one table row into the helper token and tests it. index is the 1-based search
        /// position, converted to a 0-based row either directly (index-1) or through rowIndices.
        /// </summary>
        private bool TryMatchRow(int index, out SearchMatch match)
        {
            // The helper token's rows are cleared first, so only this row is visible to the
            // evaluations that follow.
            rowEvaluationToken.TableRows.Clear();
            rowEvaluationToken.TableRows.FormatFenceByLink(tableSource, tableSource.RunSpace, (FenceSpec)(rowIndices == null ? index - 1 : rowIndices[index - 1]), rowEvaluationToken);
            if (IsRowMatch(rowEvaluationToken))
            {
                // Plain forward and backward searches need no value, so the rank is 0 and the
                // return value expression is not evaluated.
                double value = searchType == SearchForward || searchType == SearchBackward ? 0d : returnValueExpression.A(rowEvaluationToken, rowEvaluationToken.ParentObjectRunSpace2, tableRowSource, (ElementRunSpace)null);
                if (double.IsNaN(value))
                {
                    // A NaN value rejects the row only for minimize and maximize, where it could
                    // not be ranked. Directional value searches keep the row with a NaN rank.
                    if (searchType == SearchMinimizeReturnValue || searchType == SearchMaximizeReturnValue)
                    {
                        match = SearchMatch.NoMatch;
                        return false;
                    }
                }

                // Table matches carry no entity; MatchName and CreateMatchToken rebuild the row
                // from Index.
                match = new SearchMatch(index, null, value);
                return true;
            }

            match = SearchMatch.NoMatch;
            return false;
        }

        /// <summary>
        /// Tests one non-table candidate in Token's context, passing the candidate itself to the
        /// condition and value expressions. NaN handling is the same as for rows.
        /// </summary>
        private bool TryMatchCandidate(int index, ObjectRunSpace candidate, out SearchMatch match)
        {
            if (IsCandidateMatch(candidate))
            {
                double value = searchType == SearchForward || searchType == SearchBackward ? 0d : returnValueExpression.A(Token, Token.ParentObjectRunSpace2, (ElementRunSpace)null, candidate);
                if (double.IsNaN(value))
                {
                    if (searchType == SearchMinimizeReturnValue || searchType == SearchMaximizeReturnValue)
                    {
                        match = SearchMatch.NoMatch;
                        return false;
                    }
                }

                match = new SearchMatch(index, candidate, value);
                return true;
            }

            match = SearchMatch.NoMatch;
            return false;
        }

        /// <summary>
        /// The row is seen through the helper token, with tableRowSource as the row source; there
        /// is no candidate object.
        /// </summary>
        private bool IsRowMatch(TokenRunSpace token)
        {
            return MeetsCondition(token, tableRowSource, null);
        }

        private bool IsCandidateMatch(ObjectRunSpace candidate)
        {
            return MeetsCondition(Token, null, candidate);
        }

        /// <summary>
        /// Without a condition every position matches. With one, only a result strictly above 0
        /// matches, so 0, negative and NaN results are rejected.
        /// </summary>
        private bool MeetsCondition(TokenRunSpace token, ElementRunSpace rowSource, ObjectRunSpace candidate)
        {
            if (!hasMatchCondition)
            {
                return true;
            }

            return matchConditionExpression.A(token, token.ParentObjectRunSpace2, rowSource, candidate) > 0d;
        }

        /// <summary>
        /// position is 0-based into the kept matches, from 0 to MatchCount-1, and it must come
        /// after Execute. Each call creates a new token from Token's process flow. When
        /// saveRowReferences is true, the new token is given Token's table rows.
        /// </summary>
        public TokenRunSpace CreateMatchToken(int position)
        {
            TokenRunSpace copy;
            SearchMatch match;
            match = matches[position];
            if (collectionType == CollectionTableRows)
            {
                copy = Token.GetProcessFlow().A(Token, Token.simulationHost, Token.ParentLink, Token.Parent, Token.GetEntity(), Token.ActiveResource, saveRowReferences ? Token.TableRows : null);
                if (Token.TraceFlag)
                {
                    Token.traceMethod(Token, ExperimentPhase.Member0,
                        string.Format(ResourceStrings.atJ(), copy.HierarchicalName, MatchName(match), match.Index.ToString()));
                }

                // Converts the 1-based match index back to the 0-based row the same way
                // TryMatchRow does, so the copy gets the exact row that matched.
                FenceSpec row = FenceSpec.FromFence(rowIndices == null ? match.Index - 1 : rowIndices[match.Index - 1]);
                // When FormatFenceByLink returns non-null, the copy already had a conflicting row.
                // Only ConflictReplace clears the copy's rows and sets the row again, which drops
                // any rows it inherited.
                if (copy.TableRows.FormatFenceByLink(tableSource, tableSource.RunSpace, row, copy) != null)
                {
                    if (Token.TraceFlag)
                    {
                        Token.traceMethod(Token, ExperimentPhase.Member0,
                            string.Format(ResourceStrings.atL(), copy.HierarchicalName, MatchName(match), rowConflictResolution.ToString()));
                    }

                    if (rowConflictResolution == ConflictReplace)
                    {
                        copy.TableRows.Clear();
                        copy.TableRows.FormatFenceByLink(tableSource, tableSource.RunSpace, row, copy);
                    }
                }
            }
            else
            {
                // For collection members, the matched entity is passed into the new token's
                // creation in place of the parent link used for table copies.
                copy = Token.GetProcessFlow().A(Token, Token.simulationHost, match.Entity, Token.ParentLink, Token.GetEntity(), Token.ActiveResource, saveRowReferences ? Token.TableRows : null);
                if (Token.TraceFlag)
                {
                    Token.traceMethod(Token, ExperimentPhase.Member0,
                        string.Format(ResourceStrings.atJ(), copy.HierarchicalName, MatchName(match), match.Index.ToString()));
                }
            }

            // Only when the found index state belongs to Token itself does each copy get its own
            // match's 1-based index, overriding the shared last-match value.
            if (assignIndexToCopies)
            {
                var indexState = ElementResolver.ResolveStateOfType(copy, foundIndexState, ElementResolver.StateValueDataType.UnitlessNumber);
                indexState.SetExpressionValue((ExpressionValue)(double)match.Index);
            }

            // Likewise, each copy gets its own rank when the value state belongs to Token.
            if (assignValueToCopies)
            {
                ElementResolver.ResolveStateOfType(copy, returnValueState, ElementResolver.StateValueDataType.Number).SetExpressionValue((ExpressionValue)match.Rank);
            }

            return copy;
        }

        /// <summary>False when the collection to search could not be resolved: the step then searches nothing and applies no results.</summary>
        public bool Perform() => IsCollectionResolved;

        /// <summary>Runs the search and writes the found index, count and value states (Execute).</summary>
        public void ApplyResults() => Execute();

        /// <summary>The number of matches kept, one token per match.</summary>
        public int GetTokenCount() => MatchCount;

        /// <summary>A new token for the match at the given position (CreateMatchToken).</summary>
        public TokenRunSpace GetToken(int position) => CreateMatchToken(position);

        /// <summary>The name of the match at the given position, as the trace shows it.</summary>
        public string GetItemDescription(int position) => GetMatchName(position);

        /// <summary>
        /// position is 0-based into the kept matches, the same as in CreateMatchToken.
        /// </summary>
        public string GetMatchName(int position)
        {
            return MatchName(matches[position]);
        }

        /// <summary>
        /// Members are named by their hierarchical name. Table rows are named by the table and a
        /// 1-based row number: position 2 with rowIndices {4, 9} gives row 9+1, shown as [10], and
        /// without rowIndices gives [2].
        /// </summary>
        private string MatchName(SearchMatch match)
        {
            if (collectionType != CollectionTableRows)
            {
                return match.Entity.HierarchicalName;
            }
            else
            {
                return (rowIndices is null)
                    ? $"{tableSource.QualifiedName}[{match.Index.ToString()}]"
                    : $"{tableSource.QualifiedName}[{(rowIndices[match.Index - 1] + 1).ToString()}]";
            }
        }

        /// <summary>
        /// Returns the instance to a reusable state before it goes back to the pool. Type, search
        /// kind, limit and indices are not cleared, because Initialize and Execute set them again
        /// on the next use.
        /// </summary>
        internal void Reset()
        {
            collectionDescription = string.Empty;
            matchConditionExpression = null;
            returnValueExpression = null;
            startIndexExpression = null;
            endIndexExpression = null;
            limitExpression = null;

            // Candidates must be cleared, because BuildCollection only appends to this list.
            candidates.Clear();
            collectionCount = 0;
            tableSource = TableSource.Empty;
            rowIndices = null;
            tableRowSource = null;

            // The helper token is disposed through Token's process flow, so this must run before
            // Token is set to null below.
            if (rowEvaluationToken != null)
            {
                Token.GetProcessFlow().DisposeToken(rowEvaluationToken);
                rowEvaluationToken = null;
            }

            matches.Clear();

            // Clearing Token and NextInPool drops the links to the finished token and to the pool
            // chain.
            Token = null;
            NextInPool = null;
        }
    }
}
