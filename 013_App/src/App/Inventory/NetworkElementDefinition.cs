using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using LinkElement = App.Links.LinkElement;

namespace App.Inventory
{
	/// <summary>
	/// Contains a network of links.
	/// </summary>
	class NetworkElementDefinition : ElementDefinitionBase
	{
        /// <summary>
        /// Name of the global scope.
        /// </summary>
        public static readonly string GlobalScopeName = "Global";

        /// <summary>
        /// Name used when there is no network.
        /// </summary>
        public static readonly string NoNetworkScopeName = "No Network";

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkElementDefinition"/> class.
		/// </summary>
		/// <param name="projectModel">The project model.</param>
		public NetworkElementDefinition(ModelContext projectModel) : base("Network", projectModel)
		{
			// The properties below must be added in the same order that
			// NetworkElementInstance.BindPropertyInstanceReferences reads them.
			n(ResourceStrings.iT());

			EnumPropertyDefinition LinksTypeProp = new EnumPropertyDefinition("LinksType", typeof(NetworkLinksType))
			{
				DisplayName = ResourceStrings.wG(),
				Description = ResourceStrings.wf(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = NetworkLinksType.Specific.ToString()
			};

			RepeatingPropertyDefinition MemberLinksProp = new RepeatingPropertyDefinition("MemberLinks", this)
			{
				DisplayName = ResourceStrings.wI(),
				Description = ResourceStrings.wh(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = String.Empty,
				RequiredValue = false
			};
			((PropertyDefinition)MemberLinksProp).HXa = LinksTypeProp;
			MemberLinksProp.SwitchNumericCondition = SwitchNumericConditions.Equal;
			MemberLinksProp.d(0d);

			LinkPropertyDefinition MemberLinkNameProp = new LinkPropertyDefinition("MemberLinkName")
			{
				DisplayName = ResourceStrings.wH(),
				Description = ResourceStrings.wg(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = String.Empty,
				RequiredValue = false
			};

			MemberLinksProp.ChildDefinitions.Add(MemberLinkNameProp);

			EnumPropertyDefinition UpdateShortestPathOnProp = new EnumPropertyDefinition("ShortestPathsGraphType", typeof(NetworkShortestPathsGraphType))
			{
				DisplayName = ResourceStrings.wl(),
				Description = ResourceStrings.wL(),
				CategoryName = ResourceStrings.Dw(),
				DefaultString = NetworkShortestPathsGraphType.Nodes.ToString()
			};

			ExpressionPropertyDefinition UpdateShortestPathExclusionCondProp = new ExpressionPropertyDefinition("ShortestPathsExclusionCondition")
			{
				DisplayName = ResourceStrings.wk(),
				Description = ResourceStrings.wK(),
				CategoryName = ResourceStrings.Dw(),
				DefaultString = String.Empty,
				RequiredValue = false
			};

			ExpressionPropertyDefinition UpdateShortestPathWeightMultiplierProp = new ExpressionPropertyDefinition("ShortestPathsWeightMultiplier")
			{
				DisplayName = ResourceStrings.wn(),
				Description = ResourceStrings.wN(),
				CategoryName = ResourceStrings.Dw(),
				DefaultString = "1"
			};

			EnumPropertyDefinition ShortestPathsTieBreakerRuleProp = new EnumPropertyDefinition("ShortestPathsTieBreakerRule", typeof(NetworkShortestPathsTieBreakerRule))
			{
				DisplayName = ResourceStrings.wm(),
				Description = ResourceStrings.wM(),
				CategoryName = ResourceStrings.Dw(),
				DefaultString = NetworkShortestPathsTieBreakerRule.GreatestTotalNodes.ToString()
			};

			RepeatingPropertyDefinition UpdateShortestPathTriggersProp = new RepeatingPropertyDefinition("UpdateShortestPathsTriggers", this)
			{
				DisplayName = ResourceStrings.ws(),
				Description = ResourceStrings.wS(),
				CategoryName = ResourceStrings.Dw(),
				RequiredValue = false
			};

			ElementEventDefinition UpdateShortestPathTriggerEventActionProp = new ElementEventDefinition("UpdateShortestPathsTriggeringEventName")
			{
				DisplayName = ResourceStrings.wr(),
				Description = ResourceStrings.wR(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = String.Empty,
				RequiredValue = false
			};

			ExpressionPropertyDefinition UpdateShortestPathTriggerEventConditionProp = new ExpressionPropertyDefinition("UpdateShortestPathsTriggerCondition")
			{
				DisplayName = ResourceStrings.wq(),
				Description = ResourceStrings.wQ(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = String.Empty,
				RequiredValue = false
			};

			EnumPropertyDefinition UpdateShortestPathTriggerUpdateTypeProp = new EnumPropertyDefinition("UpdateShortestPathsTriggerUpdateType", typeof(NetworkShortestPathsUpdateType))
			{
				DisplayName = ResourceStrings.wt(),
				Description = ResourceStrings.wT(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = NetworkShortestPathsUpdateType.StateChange.ToString()
			};

			UpdateShortestPathTriggersProp.ChildDefinitions.Add(UpdateShortestPathTriggerEventActionProp);
			UpdateShortestPathTriggersProp.ChildDefinitions.Add(UpdateShortestPathTriggerEventConditionProp);
			UpdateShortestPathTriggersProp.ChildDefinitions.Add(UpdateShortestPathTriggerUpdateTypeProp);

			BooleanPropertyDefinition AutoUpdateShortestPathProp = new BooleanPropertyDefinition("AutoUpdateShortestPaths")
			{
				DisplayName = ResourceStrings.wB(),
				Description = ResourceStrings.wa(),
				CategoryName = ResourceStrings.Dw(),
				DefaultString = "False"
			};
			((PropertyDefinition)AutoUpdateShortestPathProp).HXa = UpdateShortestPathOnProp;
			((PropertyDefinition)AutoUpdateShortestPathProp).d(0d);
			AutoUpdateShortestPathProp.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;

			EnumPropertyDefinition TurnaroundMethodProp = new EnumPropertyDefinition("TurnaroundMethod", typeof(NetworkTurnaroundMethod))
			{
				DisplayName = ResourceStrings.wo(),
				Description = ResourceStrings.wO(),
				CategoryName = ResourceStrings.cP(),
				DefaultString = "Default"
			};
			// These strings are the display choices for the turnaround method. The default value
			// of "Default" must stay one of them.
			TurnaroundMethodProp.A(new string[] { "Default", "Exit & Re-enter", "Rotate In Place", "Reverse" });

			ElementEventDefinition UpdateShortestPathsEventProp = new ElementEventDefinition("UpdateShortestPathsEvent")
			{
				DisplayName = ResourceStrings.wp(),
				Description = ResourceStrings.wP(),
				CategoryName = ResourceStrings.Dw(),
				DefaultString = String.Empty,
				HXa = AutoUpdateShortestPathProp
			};
			UpdateShortestPathsEventProp.d(0d);
			UpdateShortestPathsEventProp.SwitchNumericCondition = SwitchNumericConditions.Equal;
			UpdateShortestPathsEventProp.RequiredValue = false;
			UpdateShortestPathsEventProp.d(true);

			Bw().Add(LinksTypeProp);
			Bw().Add(MemberLinksProp);
			Bw().Add(UpdateShortestPathOnProp);
			Bw().Add(UpdateShortestPathExclusionCondProp);
			Bw().Add(UpdateShortestPathWeightMultiplierProp);
			Bw().Add(ShortestPathsTieBreakerRuleProp);
			Bw().Add(UpdateShortestPathTriggersProp);
			Bw().Add(AutoUpdateShortestPathProp);
			Bw().Add(TurnaroundMethodProp);
			Bw().Add(UpdateShortestPathsEventProp);

			// Each network carries a queue of visit requests, and that state can be removed.
			QueueDefinition<IVisitRequest> VisitRequestQueueState = new QueueDefinition<IVisitRequest>("VisitRequestQueue", QueueStateType.NetworkVisitRequestQueue)
			{
                Description = ResourceStrings.wU()
            };
			VisitRequestQueueState.CanRemove = true;

			GetStates().b(VisitRequestQueueState);
		}

		#endregion

		#region Base class overrides

        /// <inheritdoc />
        public override ObjectInstance CreateInstance(string sElementName) { return new NetworkElementInstance(this, sElementName, ElementScope.Private); }

		/// <summary>
		/// Creates a new network instance.
		/// </summary>
		/// <param name="networkName">Name of the network.</param>
		/// <param name="projectModel">The project model.</param>
		/// <returns>The new network instance.</returns>
		public static NetworkElementInstance CreateNetworkElement(string networkName, ModelContext projectModel)
		{
			// The instance is created from the cached definition of this project, so all networks
			// in a project share one set of property definitions.
			ElementDefinitionBase RootNetwork = GetCachedDefinition(typeof(NetworkElementDefinition), projectModel);
			return (NetworkElementInstance)RootNetwork.CreateInstance(networkName);
		}
        /// <inheritdoc />
        public override Type ElementType { get { return typeof(NetworkElementInstance); } }

        /// <inheritdoc />
        public override Type RunSpaceType { get { return typeof(NetworkRunSpace); } }

		/// <summary>
		/// Returns a read-only singleton instance of this type.
		/// </summary>
		/// <param name="projectModel"></param>
		public static NetworkElementDefinition GetDefinition(ModelContext projectModel)
		{
			return a<NetworkElementDefinition>(projectModel);
		}

        /// <inheritdoc />
        public override PropertyDefinition GetPropertyForLoad(string sPropertySchemaField, LoadContext loadContext)
		{
			// Renamed properties
			if (loadContext.L() < 57 && NameComparer.a(sPropertySchemaField, "AutomaticUpdates"))
			{
				return Bw().A("AutoUpdateShortestPaths", RuleOrigin.Cod);
			}
			if (loadContext.L() < 57 && NameComparer.a(sPropertySchemaField, "UpdateEvent"))
			{
				return Bw().A("UpdateShortestPathsEvent", RuleOrigin.Cod);
			}
			if (loadContext.L() < 246 && NameComparer.a(sPropertySchemaField, "UpdateType"))
			{
				return Bw().A("UpdateShortestPathsTriggerUpdateType", RuleOrigin.Cod);
			}

			return base.GetPropertyForLoad(sPropertySchemaField, loadContext);
		}

		#endregion

		#region Element Functions

		/// <summary>
		/// Distance function.
		/// </summary>
		/// <param name="networkInstance">The 'this' pointer for this object</param>
		/// <param name="context">The object used to obtain an object state value of information</param>
		/// <param name="sequence">The sequence of arguments.</param>
		/// <returns>Returns the distance between the two nodes.</returns>
		[ElementFunction("Distance", new[] { "fromNode", "toNode" }, UnitType = UnitType.Length)]
		public static double Distance(ElementRunSpace networkInstance, IRunSpaceContext context, ExpressionValue[] sequence)
		{
            NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			TransferNode fromNode = sequence[0].GetElement() as TransferNode;
			TransferNode toNode = sequence[1].GetElement() as TransferNode;
			return network.GetDistance(fromNode, toNode);
		}

        /// <summary>
        /// NextLink function.
        /// </summary>
        /// <param name="networkInstance">The 'this' pointer for this object</param>
        /// <param name="context">The object used to obtain an object state value of information</param>
        /// <param name="sequence">The sequence of arguments.</param>
        /// <returns>Returns the next link to use on a shortest path between the from and to nodes.</returns>
        [ElementFunction("NextLink", new[] { "fromNode", "toNode" }, ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue NextLink(ElementRunSpace networkInstance, IRunSpaceContext context, ExpressionValue[] sequence)
		{
            NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			TransferNode fromNode = sequence[0].GetElement() as TransferNode;
			TransferNode toNode = sequence[1].GetElement() as TransferNode;
			LinkRuntime nextLink = network.GetRouteLink(fromNode, toNode);
			// When there is no route, an empty element reference is returned rather than null, so
			// expressions always receive a value.
			return nextLink != null ? nextLink : ExpressionValue.ElementReferenceValue;
		}

		/// <summary>
		/// NextNode function.
		/// </summary>
		/// <param name="networkInstance">The 'this' pointer for this object</param>
		/// <param name="context">The object used to obtain an object state value of information</param>
		/// <param name="sequence">The sequence of arguments.</param>
		/// <returns>Returns the next node to use on a shortest path between the from and to nodes.</returns>
		[ElementFunction("NextNode", new[] { "fromNode", "toNode" }, ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue NextNode(ElementRunSpace networkInstance, IRunSpaceContext context, ExpressionValue[] sequence)
		{
            NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			TransferNode fromNode = sequence[0].GetElement() as TransferNode;
			TransferNode toNode = sequence[1].GetElement() as TransferNode;
			LinkRuntime nextLink = network.GetRouteLink(fromNode, toNode);
			if (nextLink != null)
				return nextLink.StartNode() == fromNode ? nextLink.EndNode() : nextLink.StartNode();

			// When there is no next link and both nodes are the same, return that node
			if (fromNode == toNode)
			{
				var toNodeValue = toNode;
				return toNodeValue != null ? toNodeValue : ExpressionValue.ElementReferenceValue;
			}
			return ExpressionValue.ElementReferenceValue;
		}

		/// <summary>
		/// PathExists function.
		/// </summary>
		/// <param name="networkInstance">The 'this' pointer for this object</param>
		/// <param name="context">The object used to obtain an object state value of information</param>
		/// <param name="sequence">The sequence of arguments.</param>
		/// <returns></returns>
		[ElementFunction("PathExists", new[] { "fromNode", "toNode" })]
		public static double PathExists(ElementRunSpace networkInstance, IRunSpaceContext context, ExpressionValue[] sequence)
		{
			NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			TransferNode fromNode = sequence[0].GetElement() as TransferNode;
			TransferNode toNode = sequence[1].GetElement() as TransferNode;
			// The result is returned as 1 or 0 because expression functions return numbers.
			return network.HasPath(fromNode, toNode) ? 1 : 0;
		}

		#endregion

		#region Element Function Namespace

		/// <summary>
		/// Links namespace of element function accessor.
		/// </summary>
		[FunctionNamespace("Links", 25)]

		/// <summary>
		/// NumberItems function
		/// </summary>
		/// <param name="networkInstance">The instance containing the process logic.</param>
		/// <param name="context">The context for function execution.</param>
		/// <returns>The total number of links in the network.</returns>
		[ElementFunction("Links.NumberItems")]
		public static ExpressionValue LinksNumberItems(ElementRunSpace networkInstance, IRunSpaceContext context)
		{
			// All list functions use LinksView, the running copy's link list, which can differ
			// from the design-time member rows after edits made during a run.
			return ((NetworkRunSpace)networkInstance).LinksView.Count;
		}

		/// <summary>
		/// FirstItem function
		/// </summary>
		/// <param name="networkInstance">The instance containing the process logic.</param>
		/// <param name="context">The context for function execution.</param>
		/// <returns>The first link in the network.</returns>
		[ElementFunction("Links.FirstItem", ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue LinksFirstItem(ElementRunSpace networkInstance, IRunSpaceContext context)
		{
			NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			if (network.LinksView.Count > 0)
				return network.LinksView[0];
			return ExpressionValue.ElementReferenceValue;
		}

		/// <summary>
		/// LastItem function
		/// </summary>
		/// <param name="networkInstance">The instance containing the process logic.</param>
		/// <param name="context">The context for function execution.</param>
		/// <returns>The last link in the network.</returns>
		[ElementFunction("Links.LastItem", ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue LinksLastItem(ElementRunSpace networkInstance, IRunSpaceContext context)
		{
			NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			if (network.LinksView.Count > 0)
				return network.LinksView[network.LinksView.Count - 1];
			return ExpressionValue.ElementReferenceValue;
		}

		/// <summary>
		/// ItemAtIndex function
		/// </summary>
		/// <param name="networkInstance">The instance containing the process logic.</param>
		/// <param name="context">The context for function execution.</param>
		/// <param name="sequence">The sequence of arguments.</param>
		/// <returns>The link at the specified 1-based index.</returns>
		[ElementFunction("Links.ItemAtIndex", new[] { "index" }, ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue LinksItemAtIndex(ElementRunSpace networkInstance, IRunSpaceContext context, ExpressionValue[] sequence)
		{
			NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			// The index is 1-based and any fraction is truncated. For example, 2.7 becomes 2 and
			// gives LinksView[1].
			int index = (int)sequence[0].GetNumber();
			if (network.LinksView.Count < index || index < 1)
			{
				// An index out of range throws only if the run context asks for range errors.
				// Otherwise it returns an empty reference.
				if (network.GetRunSpaceContext().IsIndexRangeErrorThrown())
					throw new ExpressionException(string.Format(ResourceStrings.MV(), "Links.ItemAtIndex"));
				return ExpressionValue.ElementReferenceValue;
			}
			return network.LinksView[index - 1];
		}

		/// <summary>
		/// IndexOfItem function
		/// </summary>
		/// <param name="networkInstance">The instance containing the process logic.</param>
		/// <param name="context">The context for function execution.</param>
		/// <param name="sequence">The sequence of arguments.</param>
		/// <returns>The 1-based index of the specified link, or 0 if the link is not in the network.</returns>
		[ElementFunction("Links.IndexOfItem", new[] { "link" })]
		public static double LinksIndexOfItem(ElementRunSpace networkInstance, IRunSpaceContext context, ExpressionValue[] sequence)
		{
			NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			LinkRuntime link = sequence[0].GetElement() as LinkRuntime;
			// IndexOf returns -1 for a link that is not in the list, so adding 1 gives 0, the same
			// result as for a null link.
			return link != null ? network.LinksView.IndexOf(link) + 1 : 0;
		}

		/// <summary>
		/// Contains function
		/// </summary>
		/// <param name="networkInstance">The instance containing the process logic.</param>
		/// <param name="context">The context for function execution.</param>
		/// <param name="sequence">The sequence of arguments.</param>
		/// <returns>Whether the specified link is in the network.</returns>
		[ElementFunction("Links.Contains", new[] { "link" })]
		public static double LinksContains(ElementRunSpace networkInstance, IRunSpaceContext context, ExpressionValue[] sequence)
		{
			NetworkRunSpace network = (NetworkRunSpace)networkInstance;
			LinkRuntime link = sequence[0].GetElement() as LinkRuntime;
			return link != null && network.LinksView.Contains(link) ? 1 : 0;
		}

		#endregion
	}

    /// <summary>
    /// Instance of a network element.
    /// </summary>
    class NetworkElementInstance : Element, INetworkElementObject
	{
		#region Member declarations

		private EnumPropertyItem LinksTypeProp;
		private RepeatGroup MemberLinksProp;
		private EnumPropertyItem UpdateShortestPathOnProp;
		private ExpressionProperty UpdateShortestPathExclusionCondProp;
		private ExpressionProperty UpdateShortestPathWeightMultiplierProp;
		private EnumPropertyItem UpdateShortestPathsTieBreakerRuleProp;
		private RepeatGroup UpdateShortestPathTriggersProp;
		private BooleanProperty AutoUpdateShortestPathProp;
		private EnumPropertyItem TurnaroundMethodProp;
		private EventNameProperty UpdateShortestPathEvent;
		private LinkCollection networkLinks;

		#endregion

		#region Constructors

		// Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkElementInstance"/> class.
		/// </summary>
		/// <param name="network">The network.</param>
		/// <param name="sName">Name of this instance of <see cref="NetworkElementInstance"/>.</param>
		/// <param name="scope">Whether to include private or share properties.</param>
		public NetworkElementInstance(NetworkElementDefinition network, string sName, ElementScope scope) : base(network, sName, scope)
		{
		}

		#endregion

		#region Loading and binding

		/// <summary>
		/// Binds the property instance references
		/// </summary>
		/// <param name="index">The integer location index.</param>
		protected override int BindPropertyInstanceReferences(int index)
		{
			// The order of these calls must match the order in which the definition adds its
			// properties through Bw().Add, because each slot is read by position and cast to a
			// fixed type. Inserting, removing or reordering a property in the definition without
			// the same change here shifts every later slot and fails the casts.
			index = base.BindPropertyInstanceReferences(index);
			SetLinksType((EnumPropertyItem)propertyGroup[index++]);
			SetMemberLinks((RepeatGroup)propertyGroup[index++]);
			SetShortestPathsGraphType((EnumPropertyItem)propertyGroup[index++]);
			SetShortestPathsExclusionCondition((ExpressionProperty)propertyGroup[index++]);
			SetShortestPathsWeightMultiplier((ExpressionProperty)propertyGroup[index++]);
			SetShortestPathsTieBreakerRule((EnumPropertyItem)propertyGroup[index++]);
			SetUpdateShortestPathsTriggers((RepeatGroup)propertyGroup[index++]);
			SetAutoUpdateShortestPaths((BooleanProperty)propertyGroup[index++]);
			SetTurnaroundMethod((EnumPropertyItem)propertyGroup[index++]);
			SetUpdateShortestPathsEvent((EventNameProperty)propertyGroup[index++]);
			return index;
		}

        public EnumPropertyItem GetLinksType() { return LinksTypeProp; }

        private void SetLinksType(EnumPropertyItem value) { LinksTypeProp = value; }

        public RepeatGroup GetMemberLinks() { return MemberLinksProp; }

        private void SetMemberLinks(RepeatGroup value) { MemberLinksProp = value; }

        public EnumPropertyItem GetShortestPathsGraphType() { return UpdateShortestPathOnProp; }

        private void SetShortestPathsGraphType(EnumPropertyItem value) { UpdateShortestPathOnProp = value; }

        public ExpressionProperty GetShortestPathsExclusionCondition() { return UpdateShortestPathExclusionCondProp; }

        private void SetShortestPathsExclusionCondition(ExpressionProperty value) { UpdateShortestPathExclusionCondProp = value; }

        public ExpressionProperty GetShortestPathsWeightMultiplier() { return UpdateShortestPathWeightMultiplierProp; }

        private void SetShortestPathsWeightMultiplier(ExpressionProperty value) { UpdateShortestPathWeightMultiplierProp = value; }

        public EnumPropertyItem GetShortestPathsTieBreakerRule() { return UpdateShortestPathsTieBreakerRuleProp; }

        private void SetShortestPathsTieBreakerRule(EnumPropertyItem value) { UpdateShortestPathsTieBreakerRuleProp = value; }

        public RepeatGroup GetUpdateShortestPathsTriggers() { return UpdateShortestPathTriggersProp; }

        private void SetUpdateShortestPathsTriggers(RepeatGroup value) { UpdateShortestPathTriggersProp = value; }

        public BooleanProperty GetAutoUpdateShortestPaths() { return AutoUpdateShortestPathProp; }

        private void SetAutoUpdateShortestPaths(BooleanProperty value) { AutoUpdateShortestPathProp = value; }

        public EnumPropertyItem GetUpdateShortestPathsTriggerUpdateType() { return TurnaroundMethodProp; }

        private void SetTurnaroundMethod(EnumPropertyItem value) { TurnaroundMethodProp = value; }

        public EventNameProperty GetUpdateShortestPathsEvent() { return UpdateShortestPathEvent; }

        private void SetUpdateShortestPathsEvent(EventNameProperty value) { UpdateShortestPathEvent = value; }

		#endregion

		#region Base class overrides

		/// <inheritdoc />
		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace context, SimulationRun output) { return new NetworkRunSpace(context, output, this); }

		#endregion

		#region Links reference

		/// <summary>
		/// Whether the links of this network are given by reference.
		/// </summary>
		/// <returns>Whether the links are given by reference.</returns>
		public bool IsLinksReference() { return GetLinksType().IsAReference() || (NetworkLinksType)GetLinksType().GetRealValue() == NetworkLinksType.Specific && GetMemberLinks().IsAReference(); }

		#endregion

		#region NetworkLinks implementation

		/// <summary>
		/// Performs the necessary steps to respond to a new link being added.
		/// </summary>
		/// <param name="link">The network link.</param>
		public void OnLinkAdded(NetworkLink link)
		{
			// Only an explicit two-way member list is edited here. A referenced list is not
			// written to, a one-way network derives its links from the parent facility, and a link
			// already in the list is not added twice.
			if (!GetMemberLinks().IsAReference() && (NetworkLinksType)GetLinksType().GetRealValue() != NetworkLinksType.All && !ContainsLink(link))
				GetMemberLinks().A(RepeatGroup.RowPosition.GUY)[0].HXJ = link.Name;

			// The parent is told about the new link whether or not a row was added, so one-way
			// networks still get the notification.
			Parent?.RaiseNodeConnected(this, link);
			FacilityModel facility = link.Parent;
			// While a run is active and resource usage is being logged, the running copy of the
			// network gets the link as well, so edits made during a run are reflected in its link
			// list and shortest paths without a restart.
			if (facility.Runtime != null && facility.Runtime.UpdateLogResourceUsage())
			{
				var member = GetRunSpace(facility.Runtime.DtE.GetRootRunSpace()) as NetworkRunSpace;
				if (member != null)
				{
					var networkLink = ((Element)link).GetRunSpace(facility.Runtime.DtE.GetRootRunSpace()) as LinkRuntime;
					if (networkLink != null && !member.LinksView.Contains(networkLink))
					{
						// The link is added before the update, so the recalculated shortest paths
						// already include it.
						member.AddLink(networkLink);
						member.Update(NetworkShortestPathsUpdateType.Deferred, true);
					}
				}
			}
		}

		/// <summary>
		/// Performs the necessary steps to respond to a link being deleted.
		/// </summary>
		/// <param name="link">The network link.</param>
		public void OnLinkRemoved(NetworkLink link)
		{
			// This mirrors OnLinkAdded: only a two-way member list that holds the link has rows
			// removed, and the parent and the running copy are told either way.
			if (!GetMemberLinks().IsAReference() && (NetworkLinksType)GetLinksType().GetRealValue() != NetworkLinksType.All && ContainsLink(link))
				RemoveMemberLink(link);

			Parent?.RaiseNodeDisconnected(this, link);

			var facility = link.Parent;
			if (facility.Runtime != null && facility.Runtime.UpdateLogResourceUsage())
			{
				var member = GetRunSpace(facility.Runtime.DtE.GetRootRunSpace()) as NetworkRunSpace;
				if (member != null)
				{
					var networkLink = ((Element)link).GetRunSpace(facility.Runtime.DtE.GetRootRunSpace()) as LinkRuntime;
					// The running copy drops the link here and then recalculates its shortest
					// paths, as in OnLinkAdded.
					if (networkLink != null && member.LinksView.Contains(networkLink))
					{
						member.RemoveLink(networkLink);
						member.Update(NetworkShortestPathsUpdateType.Deferred, true);
					}
				}
			}
		}

		/// <summary>
		/// Performs an action on each link.
		/// </summary>
		public void ForEachLink(Action<NetworkLink> action)
		{
			IsInHierarchyOf().ForEach(action);
		}

		/// <summary>
		/// Gets the list of links of this network.
		/// </summary>
		/// <param name="parentObjectDefinition">(Optional) The child element's parent definition.</param>
		/// <returns></returns>
		public List<NetworkLink> IsInHierarchyOf(FacilityModel parentObjectDefinition = null)
		{
			// A referenced links type yields an empty list. ContainsLink returns false for it and
			// IsLinksReference reports it as a reference.
			if (LinksTypeProp.IsAReference())
				return new List<NetworkLink>();

			if ((NetworkLinksType)GetLinksType().GetRealValue() == NetworkLinksType.All)
				return parentObjectDefinition?.Links ?? Parent.Links;

			var list = new List<NetworkLink>();
			foreach (TableRow entry in GetMemberLinks().fdk)
			{
				var link = entry[0].HXK as NetworkLink;
				if (link != null)
					list.Add(link);
			}
			// Rows whose link cannot be resolved are skipped, and duplicate rows collapse to one
			// entry. For example, rows A, B, A and one unresolved row give the list A, B.
			return list.Distinct().ToList();
		}

		// The same list under the name the object view calls.
		public List<NetworkLink> GetLinks(FacilityModel parentObjectDefinition = null) => IsInHierarchyOf(parentObjectDefinition);

		/// <summary>
		/// Indicates whether there are any links with this name.
		/// </summary>
		/// <param name="link">The link</param>
		/// <returns></returns>
		public bool ContainsLink(NetworkLink link)
		{
			if (link == null || LinksTypeProp.IsAReference())
				return false;

			// In a one-way network every link counts as a member, so any non-null link returns
			// true.
			if ((NetworkLinksType)GetLinksType().GetRealValue() == NetworkLinksType.All)
				return true;

			foreach (TableRow entry in GetMemberLinks().fdk)
			{
				// Membership is tested by name, so a row still matches even when its stored
				// reference is unresolved; RemoveMemberLink removes the same rows.
				if (NameComparer.a(entry[0].HXJ, link.Name))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the entries that refer to the specified link.
		/// </summary>
		/// <param name="link">The link</param>
		private void RemoveMemberLink(NetworkLink link)
		{
			// Find entries to remove
			List<TableRow> listEntries = new List<TableRow>();
			foreach (TableRow entry in GetMemberLinks().fdk)
			{
				if (NameComparer.a(entry[0].HXJ, link.Name))
					listEntries.Add(entry);
			}

			// Now remove
			foreach (TableRow entry in listEntries)
			{
				GetMemberLinks().B(entry);
			}
		}

		/// <summary>
		/// Destroys this instance.
		/// </summary>
		public override void DestroyInstance()
		{
			// Remove every member link
			if ((NetworkLinksType)GetLinksType().GetRealValue() == NetworkLinksType.Specific)
			{
				// The links are copied into a separate list first, because OnLinkRemoved deletes
				// rows from the member list that ForEachLink walks.
				List<NetworkLink> links = new List<NetworkLink>();
				ForEachLink(linkIn => links.Add(linkIn));
				foreach(var link in links)
					OnLinkRemoved(link);
			}
			base.DestroyInstance();
		}

        /// <inheritdoc />
        public override object NotifyRemoving()
		{
			// The network is detached from its parent before its links are released, and the
			// released links are returned so that NotifyRestored can add them back.
			Parent?.Attachments.Remove(this);

			List<NetworkLink> links = new List<NetworkLink>();
			// Only a two-way network returns links. In other cases the list stays empty, so a
			// restore adds nothing back.
			if ((NetworkLinksType)GetLinksType().GetRealValue() == NetworkLinksType.Specific)
			{
				ForEachLink(links.Add);
				foreach(var link in links)
					OnLinkRemoved(link);
			}
			return links;
		}

        /// <inheritdoc />
        public override void NotifyRestored(object savedValue)
		{
			if ((NetworkLinksType)GetLinksType().GetRealValue() == NetworkLinksType.Specific)
			{
				// Any saved value that is not a link list is ignored, so nothing is added back.
				var links = savedValue as List<NetworkLink>;
				if (links != null)
				{
					foreach (var link in links)
						OnLinkAdded(link);
				}
			}
		}
		#endregion

		#region Element overrides

        /// <inheritdoc />
        public override int IconIndex { get { return 5; } }

		/// <summary>
		/// Notify the network that a link's endpoints have changed.
		/// </summary>
		/// <param name="oldLink"></param>
		/// <param name="newLink"></param>
		internal void ReplaceLink(NetworkLink oldLink, NetworkLink newLink)
		{
			// The old link is removed before the new one is added. If the order were reversed and
			// both used the same name, the name-based check in OnLinkAdded would see the old row
			// and skip adding the new one.
			OnLinkRemoved(oldLink);
			OnLinkAdded(newLink);
		}

		#endregion

		#region XML Serialization

		/// <summary>
		/// reads the body from the XML file.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="loadContext">The load context.</param>
		protected override bool ReadBodyFromXml(XmlReader reader, LoadContext loadContext)
		{
			// The base class gets the first chance at each element. Only when it declines is the
			// Links block read here.
			if (base.ReadBodyFromXml(reader, loadContext))
				return true;

			// Persisted references to the member links
			return XmlHelper.A(reader, "Links", null, links => XmlHelper.A(reader, "LinkRef", (XmlReader LinkRef) =>
			{
				var linkName = LinkRef.GetAttribute("Name");
				if (!string.IsNullOrEmpty(linkName))
				{
					// Links are found by name in the parent facility. A name that cannot be found
					// yet is handed to the load context instead of being dropped, and empty names
					// are skipped.
					var link = Parent.FindConnector(linkName);
					if (link != null)
						OnLinkAdded(link);
					else
						loadContext.AddLinkReferrer(linkName, this);
				}
			}, null));
		}

		#endregion

		#region INetworkElementObject implementation

        /// <inheritdoc />
        public INetworkLinks Links
		{
			get
			{
				// The collection is created on first use and then reused for the life of the
				// instance.
				if (networkLinks == null)
					networkLinks = new LinkCollection(this);
				return networkLinks;
			}
		}
		#endregion

		#region Renamed Properties and Upgrades
		/// <summary>
		/// Does the version upgrade of renamed properties from project context
		/// </summary>
		/// <param name="sourceContext">The source context.</param>
		public override void DoVersionUpgrade(LoadContext sourceContext)
		{
			// From version 245
			if (sourceContext.L() < 245)
			{
				if (AutoUpdateShortestPathProp.HXJ != BooleanType.False.ToString())
				{
					UpdateShortestPathOnProp.HXJ = NetworkShortestPathsGraphType.Links.ToString();
				}
			}

			// The base upgrade runs after this adjustment.
			base.DoVersionUpgrade(sourceContext);
		}
		#endregion

        /// <summary>
        /// This class exposes the member links through the public API. Every read rebuilds the list
        /// from IsInHierarchyOf, so counts and enumerations reflect the current state rather than a
        /// snapshot.
        /// </summary>
        private class LinkCollection : INetworkLinks
		{
			private readonly NetworkElementInstance network;

			internal LinkCollection(NetworkElementInstance network)
			{
				this.network = network;
			}

			public void Add(ILinkObject item)
			{
				// Null throws ArgumentNullException, and a link of any other type throws
				// ArgumentException.
				if (item == null) throw new ArgumentNullException("item");

				var link = item as NetworkLink;
				if (link == null) throw new ArgumentException("item");

				// The member links cannot be changed through this collection while the runtime is
				// active. IsReadOnly reports the same condition.
				if (this.network.Parent.IsRuntimeActive()) throw new NotSupportedException();

				this.network.OnLinkAdded(link);
			}

			public void Clear()
			{
				if (this.network.Parent.IsRuntimeActive()) throw new NotSupportedException();

				List<NetworkLink> links = this.network.IsInHierarchyOf().ToList();
				foreach (var link in links)
					this.network.OnLinkRemoved(link);
			}

			public bool Contains(ILinkObject item)
			{
				if (item == null) throw new ArgumentNullException("item");

				var link = item as NetworkLink;
				if (link == null) throw new ArgumentException("item");

				return this.network.IsInHierarchyOf().Contains(link);
			}

			public void CopyTo(ILinkObject[] array, int arrayIndex)
			{
				this.network.IsInHierarchyOf().ConvertAll<ILinkObject>(delegate(NetworkLink link) { return link; }).CopyTo(array, arrayIndex);
			}

			public int Count { get { return this.network.IsInHierarchyOf().Count; } }

			public bool IsReadOnly { get { return this.network.Parent.IsRuntimeActive(); } }

			public bool Remove(ILinkObject item)
			{
				if (item == null) throw new ArgumentNullException("item");

				var link = item as NetworkLink;
				if (link == null) throw new ArgumentException("item");

				if (this.network.Parent.IsRuntimeActive()) throw new NotSupportedException();

				// A link that is not a member returns false without making any change.
				if (!this.network.IsInHierarchyOf().Contains(link))
					return false;

				this.network.OnLinkRemoved(link);
				return true;
			}

			public IEnumerator<ILinkObject> GetEnumerator() { return this.network.IsInHierarchyOf().GetEnumerator(); }

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }
		}
	}
}
