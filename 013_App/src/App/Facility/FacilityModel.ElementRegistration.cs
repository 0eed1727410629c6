/*
 * Adds, replaces and registers elements, nodes, links and transporter instances in a facility
 * model, keeping its index lists, name registry and running run spaces in step. Each add path
 * checks CanPlace, resolves the definition through GetDefinitionRegistry().B, creates the
 * instance, registers it, then raises activation and insertion notices. ReplaceElement dispatches
 * by kind to CloneNode, CloneConnector or CloneElement. Each of these builds a replacement, moves
 * links and references onto it, removes the old object and returns a CleanupWrapper that
 * RestoreState can reverse, and RestoreState itself returns one that reverses the restore. Runtime
 * notices go through ForEachObject, which reaches this model and its child models only while their
 * runtime is active. Registration sets RunSpaceIndex to the object's list position, so lists are
 * renumbered after inserts, removals and moves.
 */
namespace App.Facility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dorvetec.DorvetecEnums;
    using AgentModel;
    using App.Containers;
    using App.Elements;
    using App.Inventory;
    using App.Model;
    using App.Properties;
    using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
    using Engine;
    using LinkElement = App.Links.LinkElement;

    internal partial class FacilityModel : global::App.Elements.ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        /// <summary>
        /// Uses mode gMD, so the definition's nodes are instantiated as well, and skips making
        /// default references.
        /// </summary>
        public AttachedObjectType AddElement(FacilityModel finalList, string name, ElementScope accessScope, AttachedObjectType parentObject = null)
        {
            return this.AddElementWithMode(finalList, name, accessScope, ElementAddMode.gMD, parentObject, false);
        }

        /// <summary>
        /// Mode 0 (gMD) also creates an instance of every node the definition holds. Each is named
        /// "node@element" and placed relative to the element. copyLocationAndSelection additionally
        /// makes the new element's default references at its location.
        /// </summary>
        public AttachedObjectType AddElementWithMode(FacilityModel finalList, string name, ElementScope accessScope, ElementAddMode childObjectPositioning, AttachedObjectType parentObject = null, bool copyLocationAndSelection = false)
        {
            // A definition that cannot be placed yields null, so callers must handle a null
            // result.
            if (!this.CanPlace(finalList))
                return null;
            // The registry's B result replaces the passed definition, and every later step works
            // on that result.
            finalList = this.GetDefinitionRegistry().B(finalList);
            var byReferenceList = finalList as NodeObject;
            // Node definitions branch to AddNode, which ignores childObjectPositioning and
            // copyLocationAndSelection and never creates child nodes or default references.
            if (byReferenceList != null)
                return this.AddNode(byReferenceList, name, accessScope, parentObject);
            // The cast throws InvalidCastException if the definition creates something that is not
            // an AttachedObjectType.
            var newElement = (AttachedObjectType) finalList.CreateInstance(name);
            newElement.SetAttachmentParent(parentObject);
            // Registration runs inside the disposable scope from Cu().b(), which is disposed
            // before the refresh and the notices below.
            using (newElement.Cu().b())
            {
                // Index -1 appends to Elements2, and true asks RegisterObject to run
                // propertyGroup.Bz() on the new element.
                this.RegisterObject(newElement, true, -1);
            }

            this.RefreshElement(newElement);
            this.RaiseElementActivated(newElement);
            // The insertion index is taken as the last position in GetElements(), e.g. 4 when it
            // holds five items after registration.
            this.NotifyElementInserted(newElement, GetElements().Count - 1);
            // Compares the mode with 0, which is gMD; in any other mode no child node instances
            // are made.
            if (childObjectPositioning == 0)
            {
                foreach (ExternalNode localProperty in finalList.Nodes)
                {
                    // Each node gets Public scope, is appended (index -1) and has no reference
                    // list for property values.
                    this.AddObjectInstance(localProperty, -1, newElement, (NodeObject) null);
                }
            }

            // The closure carries the new element so Unlink can run on the root run space of each
            // active runtime.
            var addClosure = new ElementAddClosure();
            addClosure.Source = newElement;
            this.ForEachObject(new Action<ObjectRunSpace>(addClosure.Unlink));
            // Scope is set only after registration, notices and node creation have already run.
            newElement.SetScope(accessScope);
            if (copyLocationAndSelection)
                this.InstantiateDefaults(finalList, accessScope, (Location2)newElement.Location, newElement);
            return newElement;
        }

        /// <summary>
        /// Same as AddScopedObjectInstance with Public scope.
        /// </summary>
        internal void AddObjectInstance(ExternalNode localProperty, int index, AttachedObjectType parentObject, NodeObject byReferenceListForPropertyValue)
        {
            AddScopedObjectInstance(localProperty, index, parentObject, byReferenceListForPropertyValue, ElementScope.Public);
        }

        /// <summary>
        /// For node "Input" on element "Server1" this gives "Input@Server1".
        /// </summary>
        private string BuildInstanceName(ExternalNode localProperty, AttachedObjectType parentObject)
        {
            return localProperty.InstanceName + "@" + parentObject.InstanceName.ToString();
        }

        internal void AddScopedObjectInstance(ExternalNode localProperty, int index, AttachedObjectType parentObject, NodeObject byReferenceListForPropertyValue, ElementScope accessScope)
        {
            // The built name becomes the new node's instance name.
            var key = BuildInstanceName(localProperty, parentObject);
            FacilityNode node = this.CreateNodeInstance(key, localProperty, index, accessScope, parentObject, byReferenceListForPropertyValue);
            // The position is the node's offset in the element's definition, plus the offset
            // QueryNodePosition reports, plus the element's GRb.
            Location2 local = parentObject.GRb + ((parentObject.definition as FacilityModel).GetNodeLocation(localProperty) - Location2.Zero) + this.QueryNodePosition(node);
            // The computed location is applied with ValueMode.Alternate.
            node.a(local, global::PropertyGrid.ValueMode.Alternate);
        }

        public FacilityNode AddNode(NodeObject finalList, string name, ElementScope accessScope, AttachedObjectType parentObject = null)
        {
            // As in AddElementWithMode, a definition that cannot be placed yields null.
            if (!this.CanPlace(finalList))
                return null;
            finalList = (NodeObject) this.GetDefinitionRegistry().B(finalList);
            var newTable = (FacilityNode)finalList.CreateInstance(name);
            // Unlike AddElementWithMode, scope and attachment parent are set before the node is
            // registered and announced.
            newTable.SetScope(accessScope);
            newTable.SetAttachmentParent(parentObject);
            // Appends to Connectors and runs propertyGroup.Bz() because updateSmartText is true.
            this.RegisterNode(newTable, true, -1);
            this.RefreshElement(newTable);
            this.RaiseElementActivated(newTable);
            // The index is taken as the last position in GetProcesses().
            this.NotifyNodeInserted(newTable, this.GetProcesses().Count - 1);
            return newTable;
        }

        /// <summary>
        /// Forwards to AddConnector with an explicit name.
        /// </summary>
        public NetworkLink CreateElement(LinkElement finalList, FacilityNode fromNode, FacilityNode toNode, ElementScope accessScope, string name) => this.AddConnector(finalList, fromNode, toNode, accessScope, name);

        public NetworkLink AddConnector(LinkElement finalList, FacilityNode fromNode, FacilityNode toNode, ElementScope accessScope, string name = null)
        {
            if (!this.CanPlace(finalList))
                return null;
            // Both end nodes must belong to this model; otherwise no link is made and null is
            // returned.
            if (fromNode.Parent != this || toNode.Parent != this)
                return null;
            finalList = (LinkElement)this.GetDefinitionRegistry().B(finalList);
            // With no name given, GetUniqueName is asked for one based on the definition name.
            var newLink = (NetworkLink) finalList.CreateInstance(name ?? GetUniqueName(finalList.Name));
            // Adds the link to Elements2 and Links and registers its name, but does not run Bz(),
            // which is why Bz() is called further down.
            RegisterConnector(newLink);
            newLink.SetScope(accessScope);
            newLink.BeginNode = fromNode;
            newLink.EndNode = toNode;
            // Records the link on both ends: outbound on the begin node, inbound on the end node.
            if (fromNode != null)
            {
                newLink.BeginNode = fromNode;
                newLink.EndNode = toNode;
                fromNode.OutboundLinkList.Add(newLink);
                toNode.InboundLinkList.Add(newLink);
            }

            // RegisterObject runs this step only when updateSmartText is set; RegisterConnector
            // never runs it, so it runs here.
            newLink.propertyGroup.Bz();
            newLink.A((LinkRuntime)null, true);
            // Both the connector-added and connector-removed broadcasts reach every active
            // runtime, in that order.
            this.NotifyConnectorAdded(newLink);
            this.NotifyConnectorRemoved(newLink);
            this.RefreshElement(newLink);
            this.RaiseElementActivated(newLink);
            // The insertion index is taken as the last position in GetElements().
            this.NotifyElementInserted(newLink, this.GetElements().Count - 1);
            return newLink;
        }

        /// <summary>
        /// Adds a transporter instance; unlike the other add paths it registers the name again
        /// explicitly and raises no insertion notice.
        /// </summary>
        public global::App.Transporters.TransporterInstance AddSupportElement(global::App.Transporters.TransporterDefinition finalList, string name, ElementScope accessScope)
        {
            if (!this.CanPlace(finalList))
                return null;
            finalList = (global::App.Transporters.TransporterDefinition)this.GetDefinitionRegistry().B(finalList);
            var newModelEventDefinition = (global::App.Transporters.TransporterInstance)finalList.CreateInstance(name);
            // Appended to Elements2 with updateSmartText set, before its scope is applied.
            this.RegisterObject(newModelEventDefinition, true, -1);
            newModelEventDefinition.SetScope(accessScope);
            newModelEventDefinition.propertyGroup.Bz();
            this.RefreshElement(newModelEventDefinition);
            this.RaiseElementActivated(newModelEventDefinition);
            this.RegisterName(newModelEventDefinition.InstanceName, newModelEventDefinition);
            return newModelEventDefinition;
        }

        /// <summary>
        /// Moves one link through nodeEditor while keeping the elements attached to it informed.
        /// Each one hears OnLinkRemoved before the edit and OnLinkAdded after it, followed by a
        /// runtime notice.
        /// </summary>
        private void RunConnectorHandlers(NetworkLink link, FacilityNode toDeleteToNode, ConnectorHandler nodeEditor)
        {
            // A copy is taken so the set of elements told about the change stays the same even if
            // the edit changes what the link reports.
            var bridges = new List<NetworkElementInstance>(link.LinkedElementsWithRunSpace(true));
            for (int i = 0; i < bridges.Count; i++)
            {
                var connector = bridges[i];
                connector.OnLinkRemoved(link);
            }

            // nodeEditor is the cached AttachEndNode or AttachBeginNode handler chosen by
            // DetachNodeConnectors, and it gets the link and the target node.
            nodeEditor.Invoke(link, toDeleteToNode);
            for (int i = 0; i < bridges.Count; i++)
            {
                var connector2 = bridges[i];
                connector2.OnLinkAdded(link);
                this.NotifyIntelligentObjectChanged(connector2);
            }
        }

        /// <summary>
        /// Moves every link on nodeArg over to toDeleteToNode: inbound links go through
        /// attachEndNodeHandler and outbound links through attachBeginNodeHandler. Afterwards
        /// nodeArg has no links listed. Each handler delegate is made on first use and kept in a
        /// DelegateCache static field.
        /// </summary>
        private void DetachNodeConnectors(FacilityNode nodeArg, FacilityNode toDeleteToNode)
        {
            foreach (NetworkLink link in nodeArg.InboundLinkList)
            {
                this.RunConnectorHandlers(link, toDeleteToNode, DelegateCache.attachEndNodeHandler ?? (DelegateCache.attachEndNodeHandler = new ConnectorHandler(DelegateCache.Instance.AttachEndNode)));
            }

            // Cleared only after the loop so the list is not changed while it is being enumerated.
            nodeArg.InboundLinkList.Clear();
            foreach (NetworkLink outboundLink in nodeArg.OutboundLinkList)
            {
                this.RunConnectorHandlers(outboundLink, toDeleteToNode, DelegateCache.attachBeginNodeHandler ?? (DelegateCache.attachBeginNodeHandler = new ConnectorHandler(DelegateCache.Instance.AttachBeginNode)));
            }

            nodeArg.OutboundLinkList.Clear();
        }

        /// <summary>
        /// Mirrors the dispatch in ReplaceElement but adds stricter checks. It returns false for a
        /// definition of the same model, and a node qualifies only while its HIX is null. A
        /// BreakpointElement or agent qualifies only when TryMatchAll can pair its nodes.
        /// </summary>
        public bool CanConnect(AttachedObjectType toClone, FacilityModel newElementList)
        {
            if (toClone != null && newElementList != null)
            {
                // Swapping an element for another definition of the same model is refused.
                if (((FacilityModel)toClone.definition).GetModelId() == newElementList.GetModelId())
                    return false;
                FacilityNode node = toClone as FacilityNode;
                if (node != null && newElementList is NodeObject && node.HIX == null)
                    return true;
                if (toClone is NetworkLink && newElementList is LinkElement)
                    return true;
                // The exact-type test excludes subclasses of BreakpointElement, while the is-test
                // accepts any AgentInstance subclass.
                if (toClone.GetType() == typeof(BreakpointElement) || toClone is AgentInstance)
                {
                    if (newElementList.GetType() == typeof(FixedDefinition) || newElementList is AgentDefinition)
                    {
                        Dictionary<FacilityNode, ExternalNode> dictionary;
                        // The pairing is built only to test whether one exists, and is then
                        // discarded.
                        if (TryMatchAll(toClone, newElementList, out dictionary))
                            return true;
                    }
                }
            }

            return false;
        }

        public ConnectorResult ReplaceElement(AttachedObjectType toClone, FacilityModel newElementList, bool cloneChildObject = false)
        {
            // Elements bound through GetCreatingProperty can be replaced only while that reference has an
            // unresolved definition. Otherwise the result is None.
            if (toClone.CZ() != null && !(toClone.CZ().Bv() as ObjectReferenceProperty).HasUnresolvedDefinition())
                return ConnectorResult.None;
            // The definition is resolved through the registry before it is compared and
            // dispatched.
            newElementList = this.GetDefinitionRegistry().B(newElementList);
            // Same definition already: the element itself is returned as its replacement, with no
            // undo record.
            if (ReferenceEquals(toClone.definition, newElementList))
            {
                return new ConnectorResult{Replacement = toClone};
            }

            var node = toClone as FacilityNode;
            if (node != null)
            {
                var nodeDefinition = newElementList as NodeObject;
                if (nodeDefinition != null)
                    return CloneNode(node, nodeDefinition);
            }

            var link = toClone as NetworkLink;
            if (link != null)
            {
                var linkDefinition = newElementList as LinkElement;
                if (linkDefinition != null)
                    return CloneConnector(link, linkDefinition);
            }

            // Fixed and agent pairs are the only ones that need node matching, which CloneElement
            // does.
            if ((toClone.GetType() == typeof(BreakpointElement)) || toClone is AgentInstance)
            {
                if (newElementList.GetType() == typeof(FixedDefinition) || newElementList is AgentDefinition)
                    return CloneElement(toClone, newElementList, cloneChildObject);
            }

            // Any other combination of instance kind and definition kind yields None and changes
            // nothing.
            return ConnectorResult.None;
        }

        /// <summary>
        /// Pairs local nodes with definition nodes, using each definition node at most once. Pass
        /// one matches the instance name of a local node's HIw against definition names. Pass two
        /// gives each leftover local node the first definition node accepted by filter.Matches,
        /// whose filter holds the dictionary of names still free. Example: HIw names Input and
        /// Output against Input and Exit pair Input by name and leave Output for pass two.
        /// </summary>
        private void MatchInstances(Dictionary<FacilityNode, ExternalNode> mapping, FacilityNode[] localTables, ExternalNode[] baseTables)
        {
            // With no local nodes the mapping is left untouched.
            if (localTables.Length == 0)
                return;
            var dictionary = new Dictionary<string, ExternalNode>();
            var filter = new ElementNameFilter();
            filter.Elements4 = dictionary;
            foreach (ExternalNode baseTable in baseTables)
            {
                // Duplicate instance names keep only the last definition node with that name.
                dictionary[baseTable.InstanceName] = baseTable;
            }

            foreach (var localTable in localTables)
            {
                ExternalNode matchedTable;
                if (dictionary.TryGetValue(localTable.HIw.InstanceName, out matchedTable))
                {
                    mapping[localTable] = matchedTable;
                    // Removing the used name stops a second local node from claiming it.
                    dictionary.Remove(matchedTable.InstanceName);
                }
            }

            foreach (var unmatchedTable in localTables)
            {
                if (!mapping.ContainsKey(unmatchedTable))
                {
                    // The predicate delegate is built once and kept on the filter.
                    var remainingTable = baseTables.FirstOrDefault(filter.Predicate ?? (filter.Predicate = new Func<ExternalNode, bool>(filter.Matches)));
                    if (remainingTable != null)
                    {
                        mapping[unmatchedTable] = remainingTable;
                        dictionary.Remove(remainingTable.InstanceName);
                    }
                }
            }
        }

        /// <summary>
        /// Restricts both sides to nodes that tableChecker accepts, and local nodes must also pass
        /// HasLinks. The result is false when the local side has more such nodes than the
        /// definition, e.g. three against two, and in that case the mapping is left unchanged. The
        /// mapping adds up across calls.
        /// </summary>
        private bool TryMatchInstances(Dictionary<FacilityNode, ExternalNode> mapping, Func<ExternalNode, bool> tableChecker, AttachedObjectType elementToClone, FacilityModel newElementList)
        {
            var matcher = new MatchPredicateClosure();
            matcher.Predicate = tableChecker;
            FacilityNode[] localTables = elementToClone.Gqx
                .Where(new Func<FacilityNode, bool>(matcher.Matches))
                .Where(DelegateCache.hasLinksFilter ?? (DelegateCache.hasLinksFilter = new Func<FacilityNode, bool>(DelegateCache.Instance.HasLinks)))
                .ToArray();
            ExternalNode[] baseTables = newElementList.Nodes
                .Where(matcher.Predicate)
                .ToArray();
            // More candidates than targets means at least one local node could not be paired.
            if (localTables.Length > baseTables.Length)
                return false;
            this.MatchInstances(mapping, localTables, baseTables);
            return true;
        }

        /// <summary>
        /// Runs the matching twice, once for nodes with input logic and once for nodes whose input
        /// logic is unset, into one map. Both passes must succeed; if the second fails, the map may
        /// still hold pairs from the first.
        /// </summary>
        private bool TryMatchAll(AttachedObjectType elementToClone, FacilityModel newElementList, out Dictionary<FacilityNode, ExternalNode> tableMap)
        {
            tableMap = new Dictionary<FacilityNode, ExternalNode>();
            if (!this.TryMatchInstances(tableMap, DelegateCache.hasInputLogicFilter ?? (DelegateCache.hasInputLogicFilter = new Func<ExternalNode, bool>(DelegateCache.Instance.HasInputLogic)), elementToClone, newElementList))
                return false;
            if (!this.TryMatchInstances(tableMap, DelegateCache.inputLogicUnsetFilter ?? (DelegateCache.inputLogicUnsetFilter = new Func<ExternalNode, bool>(DelegateCache.Instance.IsInputLogicUnset)), elementToClone, newElementList))
                return false;
            return true;
        }

        /// <summary>
        /// Carries references from srcElement over to newElement through InsertInstance, with
        /// LinkPairMatcher deciding which property pairs match. The matcher gets both definition
        /// names with a trailing dot, e.g. "Server.", and for nodes the name of their HIX
        /// definition.
        /// </summary>
        private void RenameReferences(AttachedObjectType srcElement, AttachedObjectType newElement)
        {
            var matcher = new LinkPairMatcher();
            matcher.Context = this;
            // Without a common ancestor the result of a(HXo) is used; if that is null too, the
            // index passed is -1.
            var targetClassDef = ((FacilityModel)srcElement.definition).FindCommonAncestor((FacilityModel)newElement.definition) ?? a(HXo);
            matcher.SecondName = newElement.definition.Name + ".";
            matcher.FirstName = srcElement.definition.Name + ".";
            // Null for a non-node or a node with no HIX or HIX definition.
            matcher.SecondType = (newElement as FacilityNode)?.HIX?.definition?.Name;
            matcher.FirstType = (srcElement as FacilityNode)?.HIX?.definition?.Name;
            srcElement.InsertInstance(newElement, targetClassDef == null ? -1 : targetClassDef.dVV.Count, true, new Func<PropertyInstance, PropertyInstance, bool>(matcher.Matches));
        }

        /// <summary>
        /// Returns false only when the source property's HXJ equals b(BW().dvo) and one of two
        /// cases holds. Either the target path matches the dependent names, or the target's HXJ
        /// also equals its own b(BW().dvo) and the source path matches the prefixes. In every other
        /// case it returns true.
        /// </summary>
        private bool ShouldKeepReference(PropertyInstance sourceProperty, PropertyInstance targetProperty, string sourceSmartTextPrefix, string targetSmartTextPrefix, string targetDependentName, string sourceDependentName)
        {
            // A source value other than b(BW().dvo) is always kept.
            if (sourceProperty.HXJ != sourceProperty.b(sourceProperty.BW().dvo))
                return true;
            bool notReferencingThisObject = this.MatchesPath(sourceProperty, sourceSmartTextPrefix, targetSmartTextPrefix);
            bool referencingOtherObject = this.MatchesPath(targetProperty, targetDependentName, sourceDependentName);
            if ((targetProperty.HXJ == targetProperty.b(targetProperty.BW().dvo) && !referencingOtherObject) && notReferencingThisObject)
                return false;
            if (referencingOtherObject)
                return false;
            return true;
        }

        /// <summary>
        /// True when HXJ contains sourceText. With a container name it is also true for "Name." or
        /// "Is.Name" anywhere in HXJ, e.g. "Is.Server" for Server.
        /// </summary>
        private bool MatchesPath(PropertyInstance property, string sourceText, string sourceContainerName)
        {
            if (property.HXJ.Contains(sourceText))
                return true;
            if (sourceContainerName != null)
            {
                if (property.HXJ.Contains(sourceContainerName + "."))
                    return true;
                if (property.HXJ.Contains("Is." + sourceContainerName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps an element for a new instance of another fixed or agent definition. Nodes are
        /// paired first; without a full pairing nothing changes and None is returned. The steps run
        /// in order: rewire matched nodes, carry their properties over, then extra pairs, then the
        /// element itself, then remove the old one. The returned CleanupWrapper holds what
        /// RestoreState needs to undo this.
        /// </summary>
        private ConnectorResult CloneElement(AttachedObjectType toClone, FacilityModel newElementList, bool cloneChildObject = false)
        {
            var storedHeapItemH = new CloneClosure();
            // Fails before anything is created, so a failed pairing leaves the model unchanged.
            if (!this.TryMatchAll(toClone, newElementList, out storedHeapItemH.Mapping))
                return ConnectorResult.None;
            // primaryKey is obtained from A with the old element's scope and GRb and becomes the
            // returned replacement.
            var primaryKey = this.A(newElementList, toClone.GetScope(), toClone.GRb, null);
            string text = null;
            // The old name is carried over unless NameValidator.IsNumberedVariant accepts it for
            // ParentName; an AutoCreated element always passes its name on.
            if (!global::Parsing.NameValidator.IsNumberedVariant(toClone.ParentName, toClone.InstanceName) || toClone.AutoCreated)
            {
                text = toClone.InstanceName;
            }

            primaryKey.Gqx.ToDictionary(DelegateCache.externalNodeSelector ?? (DelegateCache.externalNodeSelector = new Func<FacilityNode, ExternalNode>(DelegateCache.Instance.SelectExternalNode)));
            List<Tuple<FacilityNode, FacilityNode>> list = new List<Tuple<FacilityNode, FacilityNode>>();
            // For each paired node, the new element's matching node is found, links move onto it
            // and its references are carried over.
            foreach (KeyValuePair<FacilityNode, ExternalNode> keyValuePair in storedHeapItemH.Mapping)
            {
                var match = new CloneMatchClosure();
                match.Pair = keyValuePair;
                var result = keyValuePair.Key;
                var result3 = primaryKey.Gqx.FirstOrDefault(new Func<FacilityNode, bool>(match.Matches));
                if (result != null && result3 != null)
                {
                    this.DetachNodeConnectors(result, result3);
                    // These pairs become MovedLinks, which RestoreState uses to move the links
                    // back.
                    list.Add(Tuple.Create<FacilityNode, FacilityNode>(result, result3));
                    this.RenameReferences(result, result3);
                }
            }

            var dictionary2 = new Dictionary<FacilityNode, ExternalNode>();
            // Old nodes that were left unpaired are matched with the new element's nodes that were
            // not mapped. Only their references are carried over; their links are not moved.
            this.MatchInstances(dictionary2, toClone.Gqx.Where(new Func<FacilityNode, bool>(storedHeapItemH.IsUnmappedKey)).ToArray(), primaryKey.Gqx.Where(new Func<FacilityNode, bool>(storedHeapItemH.IsUnmappedValue)).Select(DelegateCache.linkExternalNodeSelector ?? (DelegateCache.linkExternalNodeSelector = new Func<FacilityNode, ExternalNode>(DelegateCache.Instance.SelectExternalNodeForLink))).ToArray());
            foreach (KeyValuePair<FacilityNode, ExternalNode> keyValuePair2 in dictionary2)
            {
                var fixMatch = new CloneFixClosure();
                fixMatch.Pair = keyValuePair2;
                var result2 = keyValuePair2.Key;
                var result4 = primaryKey.Gqx.FirstOrDefault(new Func<FacilityNode, bool>(fixMatch.Matches));
                if (result2 != null && result4 != null)
                {
                    this.RenameReferences(result2, result4);
                }
            }

            // Element-level references are carried over after all node-level ones.
            this.RenameReferences(toClone, primaryKey);
            this.RaiseElementConnected(toClone, primaryKey, cloneChildObject);
            // With cloneChildObject, the new element's size list is replaced by the old element's
            // entries, kept in the same order.
            if (cloneChildObject)
            {
                primaryKey.GetSizeList().Clear();
                foreach (ValueKey tlgtKey in toClone.GetSizeList())
                {
                    primaryKey.GetSizeList().Add(tlgtKey);
                }
            }

            // The removal record becomes Inner in the undo record, and removal happens before the
            // replacement takes the old name.
            var result5 = this.RemoveObjectInstance(toClone);
            if (text != null)
            {
                primaryKey.InstanceName = text;
            }

            // Anything bound through GetCreatingProperty is redirected to the new element.
            if (toClone.CZ() != null)
            {
                toClone.CZ().b(primaryKey);
            }

            return new ConnectorResult
            {
                Replacement = primaryKey,
                UndoRecord = new CleanupWrapper
                {
                    Inner = result5,
                    Replacement = primaryKey,
                    MovedLinks = list
                }
            };
        }

        private ConnectorResult CloneNode(FacilityNode toClone, NodeObject newElementList)
        {
            // A's result is cast to FacilityNode, so a node definition is expected to yield a
            // node.
            var eerMergedVec = (FacilityNode)this.A((FacilityModel)newElementList, toClone.GetScope(), toClone.GRb, null);
            string text = null;
            // Same name rule as CloneElement: a name that is not a numbered variant, or any
            // AutoCreated node's name, is carried over.
            if (!global::Parsing.NameValidator.IsNumberedVariant(toClone.ParentName, toClone.InstanceName) || toClone.AutoCreated)
            {
                text = toClone.InstanceName;
            }

            // All links are moved onto the new node before references are carried over and the old
            // node is removed.
            this.DetachNodeConnectors(toClone, eerMergedVec);
            // The common ancestor's dVV.Count is the insertion index, or -1 when there is none.
            var headB = ((FacilityModel)toClone.definition).FindCommonAncestor((FacilityModel)eerMergedVec.definition);
            toClone.InsertInstance(eerMergedVec, (headB == null ? -1 : headB.dVV.Count), false, null);
            var result = this.RemoveObjectInstance(toClone);
            if (text != null)
            {
                eerMergedVec.InstanceName = text;
            }

            if (toClone.GetCreatingProperty() != null)
            {
                toClone.GetCreatingProperty().OnObjectReplaced(eerMergedVec);
            }

            return new ConnectorResult
            {
                Replacement = eerMergedVec,
                UndoRecord = new CleanupWrapper
                {
                    Inner = result,
                    Replacement = eerMergedVec
                }
            };
        }

        private ConnectorResult CloneConnector(NetworkLink toClone, LinkElement newElementList)
        {
            // The replacement joins the same two nodes and gets a generated name, which may be
            // overwritten by the old one below.
            var eer2MergedVec = AddConnector(newElementList, toClone.BeginNode, toClone.EndNode, toClone.GetScope());
            string text = null;
            if (!global::Parsing.NameValidator.IsNumberedVariant(toClone.ParentName, toClone.InstanceName) || toClone.AutoCreated)
            {
                text = toClone.InstanceName;
            }

            // The old link's interior points go to the new link through A.
            eer2MergedVec.A(toClone.InteriorPoints);
            var linkDefinition = toClone.definition as LinkElement;
            // Size is copied only when the old link differs from its definition's defaults, or
            // when its definition is not a LinkElement. E.g. a default width of 2 with an actual
            // width of 4 copies both width and height.
            if (linkDefinition == null || toClone.GetSizeState().GetWidth() != linkDefinition.GetDefaultWidth() || toClone.GetSizeState().GetHeight() != linkDefinition.GetDefaultHeight())
            {
                eer2MergedVec.GetSizeState().SetWidth(toClone.GetSizeState().GetWidth());
                eer2MergedVec.GetSizeState().SetHeight(toClone.GetSizeState().GetHeight());
            }

            var heapC = ((FacilityModel)toClone.definition).FindCommonAncestor((FacilityModel)eer2MergedVec.definition);
            toClone.InsertInstance(eer2MergedVec, (heapC == null ? -1 : heapC.dVV.Count), false, null);
            // Elements attached to the old link are told about the new one while the old link is
            // still registered.
            foreach (var connector in new List<NetworkElementInstance>(toClone.LinkedElementsWithRunSpace(true)))
            {
                connector.OnLinkAdded(eer2MergedVec);
            }

            var result = this.RemoveObjectInstance(toClone);
            if (text != null)
            {
                eer2MergedVec.InstanceName = text;
            }

            if (toClone.GetCreatingProperty() != null)
            {
                toClone.GetCreatingProperty().OnObjectReplaced(eer2MergedVec);
            }

            return new ConnectorResult
            {
                Replacement = eer2MergedVec,
                UndoRecord = new CleanupWrapper
                {
                    Inner = result,
                    Replacement = eer2MergedVec
                }
            };
        }

        /// <summary>
        /// Undoes a replacement from its CleanupWrapper; a group of any other type leaves cleanup
        /// null and the call throws. It restores Inner, moves links back, then removes the
        /// replacement. The returned record reverses this restore in turn.
        /// </summary>
        public ConnectorResult RestoreState(object group)
        {
            var cleanup = group as CleanupWrapper;
            var restored = this.RestoreObjectInstance(cleanup.Inner);
            var list = new List<Tuple<FacilityNode, FacilityNode>>();
            // For a node replacement, every link on the replacement moves back to the restored
            // node.
            if (cleanup.Replacement is FacilityNode)
            {
                var node = cleanup.Replacement as FacilityNode;
                var restoredNode = restored as FacilityNode;
                this.DetachNodeConnectors(node, restoredNode);
            }
            else if ((cleanup.MovedLinks?.Count ?? 0) > 0)
            {
                // The stored pairs are walked with an explicit enumerator that is disposed in
                // finally.
                var enumerator = global::Csv.SequenceHelper.A<Tuple<FacilityNode, FacilityNode>>(cleanup.MovedLinks).A();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        var pair = enumerator.Current;
                        var item = pair.Item2;
                        var item2 = pair.Item1;
                        // Links move from the new node (Item2) back to the old one (Item1).
                        this.DetachNodeConnectors(item, item2);
                        // Pairs are stored swapped, so a later RestoreState moves the links
                        // forward again.
                        list.Add(Tuple.Create<FacilityNode, FacilityNode>(item, item2));
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
            }

            // The replacement is removed last, after its links have been moved off it.
            var result = this.RemoveObjectInstance(cleanup.Replacement);
            return new ConnectorResult
            {
                Replacement = restored,
                UndoRecord = new CleanupWrapper
                {
                    Inner = result,
                    Replacement = restored,
                    MovedLinks = list
                }
            };
        }

        public bool IsRuntimeActive()
        {
            // False whenever Runtime is null; otherwise the result of Runtime.Be().
            return this.Runtime != null && this.Runtime.Be();
        }

        /// <summary>
        /// Runs action on this model's root run space first, then on each child model's, skipping
        /// any model whose runtime is not active.
        /// </summary>
        private void ForEachObject(Action<ObjectRunSpace> action)
        {
            if (this.IsRuntimeActive())
            {
                action((ObjectRunSpace)this.Runtime.ActiveModel.GetRootRunSpace());
            }

            foreach (FacilityModel childObject in this.EnumerateChildModels())
            {
                if (childObject.IsRuntimeActive())
                {
                    action((ObjectRunSpace)childObject.Runtime.ActiveModel.GetRootRunSpace());
                }
            }
        }

        private void NotifyElementChanged(Element elementArg)
        {
            // Sends the element to each active run space through ElementRemover.Remove8.
            var remover = new ElementRemover();
            remover.Element = elementArg;
            this.ForEachObject(new Action<ObjectRunSpace>(remover.Remove8));
        }

        private void NotifyElementRemoved(Element elementArg)
        {
            // Sends the element to each active run space through ElementAdder.Add9.
            var adder = new ElementAdder();
            adder.Element = elementArg;
            this.ForEachObject(new Action<ObjectRunSpace>(adder.Add9));
        }

        private void NotifyConnectorAdded(NetworkLink linkArg)
        {
            // Sends the link to each active run space through LinkAdder.Add10.
            var adder = new LinkAdder();
            adder.Link = linkArg;
            this.ForEachObject(new Action<ObjectRunSpace>(adder.Add10));
        }

        private void NotifyIntelligentObjectChanged(NetworkElementInstance connector)
        {
            // Sends the attached element to each active run space through
            // NotifyIntelligentClosure.Remove9.
            var notifier = new NotifyIntelligentClosure();
            notifier.Type = connector;
            this.ForEachObject(new Action<ObjectRunSpace>(notifier.Remove9));
        }

        private void NotifyConnectorRemoved(NetworkLink linkArg)
        {
            // Sends the link to each active run space through LinkRemover.Remove10.
            var remover = new LinkRemover();
            remover.Link = linkArg;
            this.ForEachObject(new Action<ObjectRunSpace>(remover.Remove10));
        }

        private void NotifyElementMoved(AttachedObjectType objectArg)
        {
            // Sends the object to each active run space through
            // NotifyElementMovedClosure.Remove11.
            var notifier = new NotifyElementMovedClosure();
            notifier.Target = objectArg;
            this.ForEachObject(new Action<ObjectRunSpace>(notifier.Remove11));
        }

        private void NotifyImportedChanged(BreakpointElement sourceControlArg)
        {
            // Sends the breakpoint element to each active run space through
            // NotifyImportedClosure.Remove12.
            var notifier = new NotifyImportedClosure();
            notifier.State = sourceControlArg;
            this.ForEachObject(new Action<ObjectRunSpace>(notifier.Remove12));
        }

        /// <summary>
        /// Appends to Elements3, taking the count before the add as the index, so an element added
        /// to three others gets 3. A NetworkElementInstance is also kept in Attachments.
        /// </summary>
        private void RegisterElement(Element elementArg)
        {
            elementArg.RunSpaceIndex = this.Elements3.Count;
            elementArg.Parent = this;
            this.Elements3.Add(elementArg);
            var connector = elementArg as NetworkElementInstance;
            if (connector != null)
            {
                this.Attachments.Add(connector);
            }

            this.GetNameRegistry().Register(elementArg.InstanceName, elementArg);
            elementArg.propertyGroup.Bz();
            this.NotifyElementChanged(elementArg);
        }

        /// <summary>
        /// An experiment that is already listed is ignored, so registering it twice changes
        /// nothing.
        /// </summary>
        private void RegisterExperiment(ProcessElement objectTemplate)
        {
            if (this.Experiments2.Contains(objectTemplate))
                return;
            objectTemplate.RunSpaceIndex = this.Experiments2.Count;
            this.Experiments2.Add(objectTemplate);
            objectTemplate.ObjectClassKind = this.MyObjectClass;
            objectTemplate.Parent = this;
            this.GetNameRegistry().Register(objectTemplate.InstanceName, objectTemplate);
            objectTemplate.propertyGroup.Bz();
            this.NotifyElementChanged(objectTemplate);
        }

        /// <summary>
        /// Index -1 appends and sets only the new index. Any other index inserts and renumbers the
        /// whole list, e.g. inserting X at 1 into [A,B] gives A=0, X=1, B=2. A negative index other
        /// than -1 makes Insert throw.
        /// </summary>
        private void RegisterObject(AttachedObjectType objectTemplate, bool updateSmartText, int index = -1)
        {
            if (index == -1)
            {
                objectTemplate.RunSpaceIndex = this.Elements2.Count;
                this.Elements2.Add(objectTemplate);
            }
            else
            {
                this.Elements2.Insert(index, objectTemplate);
                int num = 0;
                foreach (var element in this.Elements2)
                {
                    element.RunSpaceIndex = num;
                    num++;
                }
            }

            objectTemplate.Parent = this;
            this.GetNameRegistry().Register(objectTemplate.InstanceName, objectTemplate);
            if (updateSmartText)
            {
                objectTemplate.propertyGroup.Bz();
            }

            this.NotifyElementChanged(objectTemplate);
        }

        /// <summary>
        /// Entries before index keep their positions, so only the ones from index onward are
        /// renumbered.
        /// </summary>
        private void InsertElement(AttachedObjectType objectArg, int index)
        {
            this.GetElements().Insert(index, objectArg);
            var link = objectArg as NetworkLink;
            if (link != null)
            {
                this.Links.Add(link);
            }

            for (int i = index; i < this.GetElements().Count; i++)
            {
                this.GetElements()[i].RunSpaceIndex = i;
            }

            this.NotifyElementInserted(objectArg, index);
        }

        /// <summary>
        /// AnnounceElement runs while the object is still listed, before it is removed and the rest
        /// renumbered.
        /// </summary>
        private void RemoveElement(AttachedObjectType objectArg)
        {
            this.AnnounceElement(objectArg);
            this.GetElements().Remove(objectArg);
            var link = objectArg as NetworkLink;
            if (link != null && this.Links.Contains(link))
                this.Links.Remove(link);
            for (int i = 0; i < this.GetElements().Count; i++)
            {
                this.GetElements()[i].RunSpaceIndex = i;
            }

            this.FinishElementRemoval(objectArg);
        }

        /// <summary>
        /// Puts newObject at index, moves the name registration across, and for link-to-link swaps
        /// lets attached elements call ReplaceLink. It then notifies listeners and runtimes.
        /// Putting the same object back does nothing.
        /// </summary>
        private void ReplaceElementAt(int index, AttachedObjectType newObject)
        {
            var changer = new MemberElementChanger();
            changer.Index5 = index;
            changer.Target = newObject;
            changer.Element = this.GetElements()[changer.Index5];
            if (changer.Element == changer.Target)
            {
                return;
            }

            this.GetElements()[changer.Index5] = changer.Target;
            this.UnregisterName(changer.Element.InstanceName, changer.Element);
            this.RegisterName(changer.Target.InstanceName, changer.Target);
            var link = changer.Target as NetworkLink;
            if (link != null)
            {
                var oldLink = changer.Element as NetworkLink;
                if (oldLink != null)
                {
                    foreach (var connector in oldLink.LinkedElementsWithRunSpace(true))
                    {
                        connector.ReplaceLink(oldLink, link);
                    }
                }
            }

            this.ProcessListeners(new Action<global::PropertyGrid.IParentObjectListener>(changer.Notify), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
            this.RequestUpdate();
            this.ForEachObject(new Action<FacilityModel>(changer.Replace));
        }

        /// <summary>
        /// Registers the element's name and passes the insert to active runtimes before asking for
        /// an update.
        /// </summary>
        private void NotifyElementInserted(AttachedObjectType objectArg, int index)
        {
            var inserter = new InsertElementClosure();
            inserter.Element = objectArg;
            inserter.Index6 = index;
            this.RegisterName(inserter.Element.InstanceName, inserter.Element);
            this.ForEachObject(new Action<FacilityModel>(inserter.Remove13));
            this.RequestUpdate();
            this.Update(ChangeKind.glt);
        }

        /// <summary>
        /// Unregisters the name and clears the element in active runtimes, then ends with Bw().b()
        /// on the element's definition.
        /// </summary>
        private void FinishElementRemoval(AttachedObjectType objectArg)
        {
            var clearer = new MemberElementClearer();
            clearer.Element = objectArg;
            this.UnregisterName(clearer.Element.InstanceName, clearer.Element);
            this.ForEachObject(new Action<FacilityModel>(clearer.Clear2));
            this.RequestUpdate();
            this.Update(ChangeKind.glt);
            clearer.Element.definition.Bw().b();
        }

        /// <summary>
        /// The destination is read after the removal, so in [A,B,C] moving 0 to 2 gives [B,C,A].
        /// </summary>
        private void MoveElement(int sourceIndex, int destinationIndex)
        {
            var swapper = new MemberElementSwapper();
            swapper.First = sourceIndex;
            swapper.Second = destinationIndex;
            var element = this.GetElements()[swapper.First];
            this.GetElements().RemoveAt(swapper.First);
            this.GetElements().Insert(swapper.Second, element);
            for (int i = 0; i < this.GetElements().Count; i++)
            {
                this.GetElements()[i].RunSpaceIndex = i;
            }

            this.ForEachObject(new Action<FacilityModel>(swapper.Swap));
        }

        /// <summary>
        /// First element with that name that IsNotNode accepts, or null when there is none.
        /// </summary>
        private AttachedObjectType FindUniqueElement(string instanceName)
        {
            return this.GetNameRegistry().GetItemsWithName(instanceName).OfType<AttachedObjectType>().Where(DelegateCache.notNodeFilter ?? (DelegateCache.notNodeFilter = new Func<AttachedObjectType, bool>(DelegateCache.Instance.IsNotNode))).FirstOrDefault();
        }

        public AttachedObjectType FindElement2(string instanceName)
        {
            // First element with that name of any kind, or null when there is none.
            return this.GetNameRegistry().GetItemsWithName(instanceName).OfType<AttachedObjectType>().FirstOrDefault();
        }

        public IEnumerable<AttachedObjectType> FindElements2(string instanceName)
        {
            return this.GetNameRegistry().GetItemsWithName(instanceName).OfType<AttachedObjectType>();
        }

        /// <summary>
        /// Indexed in Elements2 and also listed in Links; Bz() is left to the caller.
        /// </summary>
        private void RegisterConnector(NetworkLink linkArg)
        {
            linkArg.RunSpaceIndex = this.Elements2.Count;
            this.Elements2.Add(linkArg);
            this.Links.Add(linkArg);
            linkArg.Parent = this;
            this.GetNameRegistry().Register(linkArg.InstanceName, linkArg);
            this.NotifyElementChanged(linkArg);
        }

        public NetworkLink FindConnector(string instanceName)
        {
            return this.GetNameRegistry().GetItemsWithName(instanceName).OfType<NetworkLink>().FirstOrDefault();
        }

        /// <summary>
        /// Same scheme as RegisterObject, but on the Connectors list.
        /// </summary>
        private void RegisterNode(FacilityNode nodeArg, bool updateSmartText, int index = -1)
        {
            if (index == -1)
            {
                nodeArg.RunSpaceIndex = this.Connectors.Count;
                this.Connectors.Add(nodeArg);
            }
            else
            {
                this.Connectors.Insert(index, nodeArg);
                int num = 0;
                foreach (var node in this.Connectors)
                {
                    node.RunSpaceIndex = num;
                    num++;
                }
            }

            nodeArg.Parent = this;
            this.GetNameRegistry().Register(nodeArg.InstanceName, nodeArg);
            if (updateSmartText)
            {
                nodeArg.propertyGroup.Bz();
            }

            this.NotifyElementChanged(nodeArg);
        }

        /// <summary>
        /// Only the nodes from index onward are renumbered.
        /// </summary>
        private void InsertNode(FacilityNode nodeArg, int index)
        {
            this.GetProcesses().Insert(index, nodeArg);
            for (int i = index; i < this.GetProcesses().Count; i++)
            {
                this.GetProcesses()[i].RunSpaceIndex = i;
            }

            this.NotifyNodeInserted(nodeArg, index);
        }

        private void RemoveNode(FacilityNode nodeArg)
        {
            // AnnounceElement runs before the node leaves the list.
            this.AnnounceElement(nodeArg);
            this.GetProcesses().Remove(nodeArg);
            for (int i = 0; i < this.GetProcesses().Count; i++)
            {
                this.GetProcesses()[i].RunSpaceIndex = i;
            }

            this.NotifyNodeRemoved(nodeArg);
        }

        /// <summary>
        /// Same as ReplaceElementAt but for nodes, with no link handling.
        /// </summary>
        private void ReplaceNodeAt(int index, FacilityNode newNode)
        {
            var changer = new LocalElementChanger();
            changer.Index7 = index;
            changer.Target = newNode;
            changer.Element = this.GetProcesses()[changer.Index7];
            if (changer.Element == changer.Target)
            {
                return;
            }

            this.GetProcesses()[changer.Index7] = changer.Target;
            this.UnregisterName(changer.Element.InstanceName, changer.Element);
            this.RegisterName(changer.Target.InstanceName, changer.Target);
            this.ProcessListeners(new Action<global::PropertyGrid.IParentObjectListener>(changer.Notify), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
            this.RequestUpdate();
            this.ForEachObject(new Action<FacilityModel>(changer.Replace));
        }

        private void NotifyNodeInserted(FacilityNode nodeArg, int index)
        {
            // Same as NotifyElementInserted, but applied to the node list through
            // InsertNodeClosure.
            var inserter = new InsertNodeClosure();
            inserter.Element = nodeArg;
            inserter.Index8 = index;
            this.RegisterName(inserter.Element.InstanceName, inserter.Element);
            this.ForEachObject(new Action<FacilityModel>(inserter.Remove14));
            this.RequestUpdate();
            this.Update(ChangeKind.glt);
        }

        private void NotifyNodeRemoved(FacilityNode nodeArg)
        {
            // Unlike FinishElementRemoval, it calls Update without RequestUpdate.
            var deleter = new LocalElementDeleter();
            deleter.Element = nodeArg;
            this.UnregisterName(deleter.Element.InstanceName, deleter.Element);
            this.ForEachObject(new Action<FacilityModel>(deleter.Delete));
            this.Update(ChangeKind.glt);
        }
    }
}
