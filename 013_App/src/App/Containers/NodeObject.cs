using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.Storage;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using ValueProviders;
using LinkElement = App.Links.LinkElement;

namespace App.Containers
{
  internal class NodeObject : FixedDefinition
  {
    public static readonly string NoDestinationLabel = "No Destination";
    /// <summary>
    /// Fixed identifier that the private constructor passes to the base, so every definition built
    /// by CreateForContext or NodeFactory.Create carries this same Guid.
    /// </summary>
    public static readonly Guid TypeGuid = new Guid("{26D12E69-5EEB-4220-89B2-9E6FC7331093}");
    public static readonly string NodeTypeName = "Node";
    /// <summary>
    /// Wraps NodeFactory.Instance.Create once as a static delegate; GetFromContext hands it to the
    /// context, and Create builds a NodeObject with no runner.
    /// </summary>
    private static readonly Func<ModelContext, NodeObject> Factory = new Func<ModelContext, NodeObject>(NodeObject.NodeFactory.Instance.Create);
    public static readonly Color DefaultFillColor = Color.FromArgb(128, 0, 0);
    public static readonly NodeShapeType DefaultShapeType = NodeShapeType.Diamond;
    /// <summary>
    /// Multicast change delegate; only AddChangedHandler and RemoveChangedHandler write it, and the
    /// two setters read it once into a local before invoking it.
    /// </summary>
    private EventHandler changed;
    /// <summary>
    /// Both fields start at the public defaults, which the property grid also offers as reset
    /// values and which WriteAttributesToXml compares the shape against.
    /// </summary>
    private Color fillColor = NodeObject.DefaultFillColor;
    private NodeShapeType shapeType = NodeObject.DefaultShapeType;

    public override ObjectClass MyObjectClass => ObjectClass.Node;

    /// <summary>
    /// Runs the base schema first, then builds twelve property definitions, two queue definitions
    /// and one integer state, and ends by defining the object elements for ObjectClass.Node.
    /// </summary>
    protected override void DefineSchema()
    {
      base.DefineSchema();
      // The default is the expression text Infinity rather than a number, so a new node's initial
      // capacity is whatever that expression evaluates to.
      ExpressionPropertyDefinition aiz1 = new ExpressionPropertyDefinition("InitialTravelerCapacity");
      aiz1.DisplayName = ResourceStrings.xF();
      aiz1.Description = ResourceStrings.xe();
      aiz1.CategoryName = ResourceStrings.cx();
      aiz1.DefaultString = "Infinity";
      EnumPropertyDefinition aix1 = new EnumPropertyDefinition("EntryRankingRule", typeof (QueueRanking));
      aix1.DisplayName = ResourceStrings.Xz();
      aix1.Description = ResourceStrings.XZ();
      aix1.CategoryName = ResourceStrings.cx();
      aix1.DefaultString = "First In First Out";
      aix1.A(new string[4]
      {
        "First In First Out",
        "Last In First Out",
        "Smallest Value First",
        "Largest Value First"
      });
      // Made a child of the ranking rule through ParentProperty, with Entity.Priority as the
      // default ranking key.
      ExpressionPropertyDefinition aiz2 = new ExpressionPropertyDefinition("EntryRankingExpression");
      aiz2.DisplayName = ResourceStrings.Xy();
      aiz2.Description = ResourceStrings.XY();
      aiz2.CategoryName = ResourceStrings.cx();
      aiz2.ParentProperty = (PropertyDefinition) aix1;
      aiz2.DefaultString = "Entity.Priority";
      // The ranking expression shows only when the ranking rule's value is greater than 1,
      // meaning it is hidden for First In First Out and Last In First Out.
      aiz2.HXa = (NumericPropertyDefinition) aix1;
      aiz2.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
      aiz2.d(1.0);
      ExpressionPropertyDefinition aiz3 = new ExpressionPropertyDefinition("EntryExemptionCondition");
      aiz3.DisplayName = ResourceStrings.XX();
      aiz3.Description = ResourceStrings.Xw();
      aiz3.CategoryName = ResourceStrings.cx();
      aiz3.DefaultString = string.Empty;
      // Marked not required, so the empty default above is an accepted value for the exemption
      // condition.
      aiz3.RequiredValue = false;
      // Flow settings use the Dm() category, separate from the cx() category shared by the
      // capacity, ranking and exemption settings above.
      EnumPropertyDefinition aix2 = new EnumPropertyDefinition("OutputFlowControlMode", typeof (NodeOutputFlowStrategy));
      aix2.DisplayName = ResourceStrings.xW();
      aix2.Description = ResourceStrings.xv();
      aix2.CategoryName = ResourceStrings.Dm();
      aix2.DefaultString = "Single Flow (No Splitting)";
      aix2.A(new string[2]
      {
        "Single Flow (No Splitting)",
        "Split Flow"
      });
      EnumPropertyDefinition aix3 = new EnumPropertyDefinition("FlowSplitAllocationRule", typeof (NodeSplitAllocationRule));
      aix3.DisplayName = ResourceStrings.xa();
      aix3.Description = ResourceStrings.xA();
      aix3.CategoryName = ResourceStrings.Dm();
      aix3.DefaultString = "Evenly If Possible";
      aix3.A(new string[4]
      {
        "Evenly If Possible",
        "Preferred Order By Link Weight",
        "Proportional Based On Link Weights",
        "Proportional Based On Link Weights If Possible"
      });
      // Uses the same HXa and SwitchNumericCondition pattern as the ranking expression, but
      // against OutputFlowControlMode with Equal and 1.0, so it pairs with one mode value instead
      // of a range.
      aix3.HXa = (NumericPropertyDefinition) aix2;
      aix3.SwitchNumericCondition = SwitchNumericConditions.Equal;
      aix3.d(1.0);
      EnumPropertyDefinition aix4 = new EnumPropertyDefinition("OutboundTravelMode", typeof (NodeOutboundTravelMode));
      aix4.DisplayName = ResourceStrings.xV();
      aix4.Description = ResourceStrings.xu();
      aix4.CategoryName = ResourceStrings.DU();
      aix4.DefaultString = "Continue";
      aix4.A(new string[4]
      {
        "Continue",
        "Free Space Only",
        "Network Only",
        "Network If Possible"
      });
      // The default is built from LinkSelectionPreference.LeastUtilized.ToString(), so it follows
      // that enum member's name rather than a literal string.
      EnumPropertyDefinition aix5 = new EnumPropertyDefinition("OutboundLinkPreference", typeof (LinkSelectionPreference));
      aix5.DisplayName = ResourceStrings.xO();
      aix5.Description = ResourceStrings.xn();
      aix5.CategoryName = ResourceStrings.DU();
      aix5.DefaultString = LinkSelectionPreference.LeastUtilized.ToString();
      aix5.A(new bool[4]
      {
        false,
        true,
        true,
        true
      });
      // Tied to OutboundTravelMode with NotEqual 1.0, the inverse of the Equal 1.0 test used by
      // FlowSplitAllocationRule.
      aix5.HXa = (NumericPropertyDefinition) aix4;
      aix5.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
      aix5.d(1.0);
      EnumPropertyDefinition aix6 = new EnumPropertyDefinition("OutboundLinkRule", typeof (LinkSelectionRule));
      aix6.DisplayName = ResourceStrings.xQ();
      aix6.Description = ResourceStrings.xp();
      aix6.CategoryName = ResourceStrings.DU();
      aix6.DefaultString = "Shortest Path";
      aix6.A(new string[2]
      {
        "Shortest Path",
        "By Link Weight"
      });
      // Tied to OutboundLinkPreference with Equal but no d() value; HXB instead receives three
      // enum names joined by commas, giving the text
      // MostUtilized,LeastUtilized,WorstUtilizationAfterRouting.
      aix6.HXa = (NumericPropertyDefinition) aix5;
      aix6.SwitchNumericCondition = SwitchNumericConditions.Equal;
      aix6.HXB = LinkSelectionPreference.MostUtilized.ToString() + "," + LinkSelectionPreference.LeastUtilized.ToString() + "," + LinkSelectionPreference.WorstUtilizationAfterRouting.ToString();
      LinkPropertyDefinition ajE = new LinkPropertyDefinition("OutboundLinkName");
      ajE.DisplayName = ResourceStrings.xN();
      ajE.Description = ResourceStrings.xm();
      ajE.CategoryName = ResourceStrings.DU();
      ajE.DefaultString = string.Empty;
      // OutboundLinkName uses Equal 3.0 and the random number stream below uses NotEqual 3.0, both
      // against OutboundLinkPreference, so for any preference value exactly one of the two
      // conditions holds.
      ajE.HXa = (NumericPropertyDefinition) aix5;
      ajE.SwitchNumericCondition = SwitchNumericConditions.Equal;
      ajE.d(3.0);
      ExpressionPropertyDefinition aiz4 = new ExpressionPropertyDefinition("OutboundLinkRandomNumberStream");
      aiz4.DisplayName = ResourceStrings.xP();
      aiz4.Description = ResourceStrings.xo();
      aiz4.CategoryName = ResourceStrings.cP();
      aiz4.DefaultString = "0";
      aiz4.HXa = (NumericPropertyDefinition) aix5;
      aiz4.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
      aiz4.d(3.0);
      ExpressionPropertyDefinition aiz5 = new ExpressionPropertyDefinition("SequenceExpectedOperationTime");
      aiz5.DisplayName = ResourceStrings.xY();
      aiz5.Description = ResourceStrings.xx();
      aiz5.CategoryName = ResourceStrings.cP();
      aiz5.DefaultString = "0.0";
      // Time-typed with unit subtype 0 as its default, so the 0.0 default is read in that unit.
      aiz5.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
      aiz5.SetDefaultUnitSubType(0);
      // The twelve definitions are added in one block, only after every parent and condition link
      // above is set.
      this.Bw().Add((PropertyDefinition) aiz1);
      this.Bw().Add((PropertyDefinition) aix1);
      this.Bw().Add((PropertyDefinition) aiz2);
      this.Bw().Add((PropertyDefinition) aiz3);
      this.Bw().Add((PropertyDefinition) aix2);
      this.Bw().Add((PropertyDefinition) aix3);
      this.Bw().Add((PropertyDefinition) aix4);
      this.Bw().Add((PropertyDefinition) aix5);
      this.Bw().Add((PropertyDefinition) aix6);
      this.Bw().Add((PropertyDefinition) ajE);
      this.Bw().Add((PropertyDefinition) aiz4);
      this.Bw().Add((PropertyDefinition) aiz5);
      // Both flow settings are hidden after they are added, and each call receives the same Bw()
      // result that now holds them.
      aix2.SetLocalVisible(new bool?(false), this.Bw());
      aix3.SetLocalVisible(new bool?(false), this.Bw());
      // The ride pickup queue keeps the definition's own CanRemove setting, while the entry queue
      // sets CanRemove to true.
      QueueDefinition<NodeRidePickupVisit> ajP1 = new QueueDefinition<NodeRidePickupVisit>("RidePickupQueue", QueueStateType.NodeRidePickupQueue);
      ajP1.Description = ResourceStrings.xX();
      QueueDefinition<EntryTraveler> ajP2 = new QueueDefinition<EntryTraveler>("EntryQueue", QueueStateType.NodeEntryQueue);
      ajP2.Description = ResourceStrings.Xx();
      ajP2.CanRemove = true;
      StateVariable2 yu = new StateVariable2("CurrentTravelerCapacity", false, false, NumericDataType.Integer);
      yu.Description = ResourceStrings.Xv();
      // Both queues and the capacity state are registered through GetStates().b before
      // DefineObjectElements runs.
      this.GetStates().b((StateVariable2) ajP1);
      this.GetStates().b((StateVariable2) ajP2);
      this.GetStates().b(yu);
      this.DefineObjectElements(ObjectClass.Node);
    }

    /// <summary>
    /// Every definition built through this constructor gets its description and a public station
    /// element named ParkingStation, created from HXo and given SetBoolValue(true).
    /// </summary>
    protected NodeObject(string name, ExperimentRunner parentContainer, Guid guid, ModelContext appContext = null)
      : base(name, parentContainer, guid, appContext)
    {
      this.SetDescription(ResourceStrings.XW());
      StationElement parkingStation = this.A<StationElement>(StationDefinition.CreateStation("ParkingStation", HXo), ElementScope.Public);
      parkingStation.Description = ResourceStrings.xw();
      parkingStation.SetBoolValue(true);
    }

    /// <summary>
    /// Reached only from CreateForContext and NodeFactory.Create; it fixes the name to NodeTypeName
    /// and the id to TypeGuid, and passes no runner.
    /// </summary>
    private NodeObject(ExperimentRunner runner, ModelContext context)
      : this(NodeObject.NodeTypeName, runner, NodeObject.TypeGuid, context)
    {
    }

    /// <summary>
    /// Builds a node definition from an existing FacilityModel; unlike the Guid constructor it does
    /// not itself set the description or add ParkingStation.
    /// </summary>
    public NodeObject(string name, ExperimentRunner parentContainer, FacilityModel parentClass, ModelContext appContext = null)
      : base(name, parentContainer, parentClass, appContext)
    {
    }

    /// <summary>
    /// The implicit base comes from FixedDefinition.GetFromContext for the same HXo, not from
    /// NodeObject.GetFromContext.
    /// </summary>
    protected override FacilityModel ImplicitBaseClassCore => FixedDefinition.GetFromContext(HXo);

    public override FacilityModel CreateNewBaseClassDefinition() => NodeObject.CreateForContext(HXo);

    /// <summary>
    /// Builds a new definition on every call, while GetFromContext passes the dQk key and Factory
    /// to the context instead.
    /// </summary>
    public static NodeObject CreateForContext(ModelContext context) => new NodeObject((ExperimentRunner) null, context);

    public static NodeObject GetFromContext(ModelContext context) => context.A<NodeObject>(ModelContext.ModelKeys.dQk, NodeObject.Factory);

    /// <summary>
    /// Instances are FacilityNode objects in private scope; the loops in SetFillColor and
    /// SetShapeType cast the items of BX() to this same type.
    /// </summary>
    public override ObjectInstance CreateInstance(string name) => (ObjectInstance) new FacilityNode(this, name, ElementScope.Private);

    public override void GetInterfaceProcessInformation(ICollection<INamedIndex> processInformation)
    {
      base.GetInterfaceProcessInformation(processInformation);
      // Adds the NodeInterfaceProcess items for ObjectClass.Node after whatever the base has
      // already put into the collection.
      this.AddInterfaceProcessItems(processInformation, typeof (NodeInterfaceProcess), ObjectClass.Node);
    }

    public override bool DefaultRunnable => false;

    public override bool DefaultResourceLogic => false;

    public Color GetFillColor() => this.fillColor;

    /// <summary>
    /// Returns early when the colour is unchanged, so repeated sets cause no refresh and no event;
    /// otherwise it notifies the parent of each node from BX(), skipping nodes with a null Parent,
    /// and then raises changed.
    /// </summary>
    public void SetFillColor(Color value)
    {
      if (this.fillColor == value)
        return;
      this.fillColor = value;
      if (this.BX() != null)
      {
        foreach (FacilityNode node in this.BX())
        {
          if (node.Parent != null)
            node.Parent.NotifyElementRefreshed(node);
        }
      }
      // Reading the delegate into a local once means a handler removed on another thread between
      // the null check and the call cannot turn the call into a null invocation.
      EventHandler handler = this.changed;
      if (handler == null)
        return;
      handler((object) this, EventArgs.Empty);
    }

    public NodeShapeType GetShapeType() => this.shapeType;

    /// <summary>
    /// Mirrors SetFillColor: it returns early on an equal value, notifies the parent of each node
    /// that has one, then raises changed.
    /// </summary>
    public void SetShapeType(NodeShapeType value)
    {
      if (this.shapeType == value)
        return;
      this.shapeType = value;
      if (this.BX() != null)
      {
        foreach (FacilityNode node in this.BX())
        {
          if (node.Parent != null)
            node.Parent.NotifyElementRefreshed(node);
        }
      }
      EventHandler handler = this.changed;
      if (handler == null)
        return;
      handler((object) this, EventArgs.Empty);
    }

    /// <summary>
    /// Lock-free add: it combines the handler with the value it read and swaps that in only if the
    /// field still holds that value; if another thread changed the field first, CompareExchange
    /// returns the newer list and the loop combines again with it.
    /// </summary>
    public void AddChangedHandler(EventHandler value)
    {
      EventHandler eventHandler1 = this.changed;
      EventHandler eventHandler2;
      do
      {
        eventHandler2 = eventHandler1;
        EventHandler comparand = (EventHandler) System.Delegate.Combine((System.Delegate) eventHandler2, (System.Delegate) value);
        eventHandler1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, comparand, eventHandler2);
      }
      while ((object) eventHandler1 != (object) eventHandler2);
    }

    /// <summary>
    /// Same retry loop as AddChangedHandler; removing a handler that was never added makes
    /// Delegate.Remove return the list unchanged, so the exchange succeeds and nothing changes.
    /// </summary>
    public void RemoveChangedHandler(EventHandler value)
    {
      EventHandler eventHandler1 = this.changed;
      EventHandler eventHandler2;
      do
      {
        eventHandler2 = eventHandler1;
        EventHandler comparand = (EventHandler) System.Delegate.Remove((System.Delegate) eventHandler2, (System.Delegate) value);
        eventHandler1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, comparand, eventHandler2);
      }
      while ((object) eventHandler1 != (object) eventHandler2);
    }

    public override void GetAdditionalProperties(GridItemList customPropertyContainer, PropertyGridContext objectDefinition)
    {
      base.GetAdditionalProperties(customPropertyContainer, objectDefinition);
      // Both style items go under one new category, each carrying its current value, its public
      // default as the reset value and a getter and setter pair.
      PropertyGridItem ls = customPropertyContainer.AddCategory(ResourceStrings.DE());
      // Grid edits go through SetGridFillColor to SetFillColor, so changing the colour in the grid
      // refreshes nodes and raises changed the same way a direct call does.
      customPropertyContainer.Add(new PropertyGridItem(ResourceStrings.xj(), ls, (object) this.GetFillColor(), (object) NodeObject.DefaultFillColor, PropertyGridFeel.color, ResourceStrings.xJ(), (IGridProperty) new GridPropertyBase<Color>(new Func<Color>(this.GetGridFillColor), new Action<Color>(this.SetGridFillColor), (PropertyValidator<Color>) null, (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)));
      customPropertyContainer.Add(new PropertyGridItem(ResourceStrings.xk(), ls, (object) this.GetShapeType(), (object) NodeObject.DefaultShapeType, PropertyGridFeel.none, ResourceStrings.xK(), (IGridProperty) new GridPropertyBase<NodeShapeType>(new Func<NodeShapeType>(this.GetGridShapeType), new Action<NodeShapeType>(this.SetGridShapeType), (PropertyValidator<NodeShapeType>) null, (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)));
    }

    public override bool IsValidObjectType(ValidObjectType objectType)
    {
      // Accepts ValidObjectType.Node itself and otherwise defers to the base, so any type the base
      // allows stays valid.
      return objectType == ValidObjectType.Node || base.IsValidObjectType(objectType);
    }

    public override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.NodeReference;

    public override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member8;

    /// <summary>
    /// The getter always returns false and the setter discards its value, so assigning true has no
    /// effect.
    /// </summary>
    public override bool SupportsFacilityView
    {
      get => false;
      set
      {
      }
    }

    protected override void WriteAttributesToXml(XmlWriter writer, XmlWriteContext writeContext)
    {
      base.WriteAttributesToXml(writer, writeContext);
      // Colour is always written, but ShapeType only when it differs from Diamond, which keeps
      // files with the default shape free of that attribute.
      XmlHelper.A(writer, "Color", this.GetFillColor());
      if (this.GetShapeType() == NodeObject.DefaultShapeType)
        return;
      XmlHelper.A<NodeShapeType>(writer, "ShapeType", this.GetShapeType());
    }

    protected override void ReadAttributesFromXml(XmlReader reader, LoadContext loadContext)
    {
      base.ReadAttributesFromXml(reader, loadContext);
      // Both values are applied through the setters, so a loaded value that differs from the
      // current one triggers the refresh and changed event; if a callback is not invoked, the
      // field keeps the default from its initializer.
      XmlHelper.A(reader, "Color", new Action<Color>(this.ReadFillColor));
      XmlHelper.A<NodeShapeType>(reader, "ShapeType", new Action<NodeShapeType>(this.ReadShapeType));
    }

    /// <summary>
    /// Returns 1.0 when aX() on the runtime node is non-null and 0.0 otherwise; AssociatedObject
    /// and AssociatedStation below use the same call with ?. so a null aX() gives a null result
    /// instead of an exception.
    /// </summary>
    [ElementFunction("IsExternalNode")]
    public static double IsExternalNode(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (double) (((TransferNode) elementObjectAccessor).aX() != null ? 1 : 0);

    [ElementFunction("IsInputNode")]
    public static double IsInputNode(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (double) (((TransferNode) elementObjectAccessor).ax() ? 1 : 0);

    [ElementFunction("IsOutputNode")]
    public static double IsOutputNode(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (double) (((TransferNode) elementObjectAccessor).aY() ? 1 : 0);

    [ElementFunction("AssociatedObject", ElementReferenceReturnType = typeof (FixedDefinition))]
    public static ExpressionValue AssociatedObject(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (ExpressionValue) ((TransferNode) elementObjectAccessor).aX()?.A();

    [ElementFunction("AssociatedStation", ElementReferenceReturnType = typeof (StationDefinition))]
    public static ExpressionValue AssociatedStation(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (ExpressionValue) ((TransferNode) elementObjectAccessor).aX()?.E();

    /// <summary>
    /// Returns 0.0 when aX() is null; otherwise it returns the value of A and discards the ratio
    /// from its out parameter.
    /// </summary>
    [ElementFunction("AssociatedStationLoad")]
    public static double AssociatedStationLoad(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (node.aX() == null)
        return 0.0;
      double maximumMetricRatio;
      return node.aX().A(out maximumMetricRatio);
    }

    [ElementFunction("AssociatedStationOverload")]
    public static double AssociatedStationOverload(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      // Starts at negative infinity so that when aX() is null and the ?. call is skipped the
      // function returns -Infinity; otherwise it returns the out ratio from A.
      double maximumMetricRatio = double.NegativeInfinity;
      node.aX()?.A(out maximumMetricRatio);
      return maximumMetricRatio;
    }

    /// <summary>
    /// Returns 1.0 or 0.0; a non-entity argument, or an aX()?.E() that is not a Station2, gives
    /// 0.0.
    /// </summary>
    [ElementFunction("AssociatedStationHasSpaceFor", new string[] {"entity"})]
    public static double ExpectedSetupTimeFor(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      TravelingEntity entity = functionArguments[0].GetElement() as TravelingEntity;
      if (entity != null)
      {
        TransferNode node = (TransferNode) elementObjectAccessor;
        if (node.aX()?.E() is Station2 station)
        {
          double num1 = 0.0;
          // When IsStationSpaceAllRedirects holds, the spare space is the negated ratio from A;
          // otherwise it is counted from queues.
          if (((ElementRunSpace) node).GetRunSpaceContext().IsStationSpaceAllRedirects())
          {
            double maximumMetricRatio;
            node.aX().A(out maximumMetricRatio);
            num1 = -maximumMetricRatio;
          }
          else
          {
            double num2 = station.CapacityCounter().GetDoubleValue();
            // Example: capacity 5 with aw() 2, one in the server queue and two in the entry queue
            // gives 5 - 5 = 0, so the result would be 0.0.
            double num4 = node.aw() + (double) station.ServerQueue().NumberInQueue + (double) station.EntryQueue().NumberInQueue;
            num1 = num2 - num4;
          }
          // An entity with no current station whose destination is this node and for which
          // IsRoutingInToEnter holds gets one added; in the example above 0 becomes 1 and the
          // result becomes 1.0.
          if (entity.CurrentStation() == null && (object) entity.DestinationNode == (object) node && entity.IsRoutingInToEnter())
            ++num1;
          return num1 > 0.0 ? 1.0 : 0.0;
        }
      }
      return 0.0;
    }

    /// <summary>
    /// The three NumberTravelers functions return aV(), aW() and aw() of the runtime node
    /// unchanged.
    /// </summary>
    [ElementFunction("NumberTravelers")]
    public static double NumberTravelers(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => ((TransferNode) elementObjectAccessor).aV();

    [ElementFunction("NumberTravelers.RoutingIn")]
    public static double NumberTravelersRoutingIn(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => ((TransferNode) elementObjectAccessor).aW();

    [ElementFunction("NumberTravelers.RoutingInToEnterAssociatedObject")]
    public static double NumberTravelersRoutingInToEnterAssociatedObject(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => ((TransferNode) elementObjectAccessor).aw();

    /// <summary>
    /// The three Nearest functions return the results of az(), BA() and Ba() as element references
    /// typed as NodeObject.
    /// </summary>
    [FunctionNamespace("Nearest", 34)]
    [ElementFunction("Nearest.Node", ElementReferenceReturnType = typeof (NodeObject))]
    public static ExpressionValue NearestNode(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (ExpressionValue) ((TransferNode) elementObjectAccessor).az();

    [ElementFunction("Nearest.InputNode", ElementReferenceReturnType = typeof (NodeObject))]
    public static ExpressionValue NearestInputNode(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (ExpressionValue) ((TransferNode) elementObjectAccessor).BA();

    [ElementFunction("Nearest.OutputNode", ElementReferenceReturnType = typeof (NodeObject))]
    public static ExpressionValue NearestOutputNode(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (ExpressionValue) ((TransferNode) elementObjectAccessor).Ba();

    [FunctionNamespace("InboundLinks", 25)]
    [ElementFunction("InboundLinks.NumberItems")]
    public static ExpressionValue InboundLinksNumberItems(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      // Counts the items of at().c(), and reports 0 when at() is null instead of failing.
      double num = node.at() != null ? (double) node.at().c().Count : 0.0;
      return (ExpressionValue) num;
    }

    [ElementFunction("InboundLinks.FirstItem", ElementReferenceReturnType = typeof (LinkElement))]
    public static ExpressionValue InboundLinksFirstItem(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      // Returns the empty element reference when at() is null or its inbound list is empty;
      // otherwise it returns item 0.
      return node.at() == null || node.at().c().Count <= 0 ? ExpressionValue.ElementReferenceValue : (ExpressionValue) node.at().c()[0];
    }

    [ElementFunction("InboundLinks.LastItem", ElementReferenceReturnType = typeof (LinkElement))]
    public static ExpressionValue InboundLinksLastItem(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      // Same guard as FirstItem, then takes the item at Count - 1.
      return node.at() == null || node.at().c().Count <= 0 ? ExpressionValue.ElementReferenceValue : (ExpressionValue) node.at().c()[node.at().c().Count - 1];
    }

    [ElementFunction("InboundLinks.ItemAtIndex", new string[] {"index"}, ElementReferenceReturnType = typeof (LinkElement))]
    public static ExpressionValue ExpectedOperationTimeFor(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      // The index is 1-based and the cast truncates, so 2.7 becomes 2; with three links, index 3
      // returns c()[2] while 0 or 4 falls to the error path.
      int num = (int) functionArguments[0].GetNumber();
      if (node.at() != null && node.at().c().Count >= num && num >= 1)
        return (ExpressionValue) node.at().c()[num - 1];
      // Out-of-range indexes throw an ExpressionException only when IsIndexRangeErrorThrown holds;
      // otherwise the empty element reference is returned.
      if (((ElementRunSpace) node).GetRunSpaceContext().IsIndexRangeErrorThrown())
        throw new ExpressionException(string.Format(ResourceStrings.MV(), (object) "InboundLinks.ItemAtIndex"));
      return ExpressionValue.ElementReferenceValue;
    }

    [ElementFunction("InboundLinks.IndexOfItem", new string[] {"link"})]
    public static double Inventory(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      // Returns the 1-based position found by reference comparison, or 0.0 when the argument is
      // not a LinkRuntime, at() is null or the link is absent.
      LinkRuntime link = functionArguments[0].GetElement() as LinkRuntime;
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (link != null && node.at() != null)
      {
        int num = 0;
        ReadOnlyList<LinkRuntime>.ItemEnumerator enumerator = node.at().c().A();
        try
        {
          while (enumerator.MoveNext())
          {
            LinkRuntime current = enumerator.Hyi;
            ++num;
            if ((object) current == (object) link)
              return (double) num;
          }
        }
        finally
        {
          // The enumerator is disposed in finally, so the early return on a match still releases
          // it.
          enumerator.Dispose();
        }
      }
      return 0.0;
    }

    [ElementFunction("InboundLinks.Contains", new string[] {"link"})]
    public static double InboundLinksContains(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      // Same scan as IndexOfItem but returns 1.0 on the first reference match and 0.0 otherwise.
      LinkRuntime link = functionArguments[0].GetElement() as LinkRuntime;
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (link != null && node.at() != null)
      {
        ReadOnlyList<LinkRuntime>.ItemEnumerator enumerator = node.at().c().A();
        try
        {
          while (enumerator.MoveNext())
          {
            if ((object) enumerator.Hyi == (object) link)
              return 1.0;
          }
        }
        finally
        {
          enumerator.Dispose();
        }
      }
      return 0.0;
    }

    [FunctionNamespace("OutboundLinks", 25)]
    [ElementFunction("OutboundLinks.NumberItems")]
    public static ExpressionValue OutboundLinksNumberItems(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      // The outbound functions repeat the inbound ones exactly, using at().D() in place of
      // at().c(), with the same null, empty, 1-based and error-path rules.
      double num = node.at() != null ? (double) node.at().D().Count : 0.0;
      return (ExpressionValue) num;
    }

    [ElementFunction("OutboundLinks.FirstItem", ElementReferenceReturnType = typeof (LinkElement))]
    public static ExpressionValue OutboundLinksFirstItem(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      return node.at() == null || node.at().D().Count <= 0 ? ExpressionValue.ElementReferenceValue : (ExpressionValue) node.at().D()[0];
    }

    [ElementFunction("OutboundLinks.LastItem", ElementReferenceReturnType = typeof (LinkElement))]
    public static ExpressionValue OutboundLinksLastItem(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      return node.at() == null || node.at().D().Count <= 0 ? ExpressionValue.ElementReferenceValue : (ExpressionValue) node.at().D()[node.at().D().Count - 1];
    }

    [ElementFunction("OutboundLinks.ItemAtIndex", new string[] {"index"}, ElementReferenceReturnType = typeof (LinkElement))]
    public static ExpressionValue OutboundLinksItemAtIndex(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      int num = (int) functionArguments[0].GetNumber();
      if (node.at() != null && node.at().D().Count >= num && num >= 1)
        return (ExpressionValue) node.at().D()[num - 1];
      if (((ElementRunSpace) node).GetRunSpaceContext().IsIndexRangeErrorThrown())
        throw new ExpressionException(string.Format(ResourceStrings.MV(), (object) "OutboundLinks.ItemAtIndex"));
      return ExpressionValue.ElementReferenceValue;
    }

    [ElementFunction("OutboundLinks.IndexOfItem", new string[] {"link"})]
    public static double OutboundLinksIndexOfItem(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      LinkRuntime link = functionArguments[0].GetElement() as LinkRuntime;
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (link != null && node.at() != null)
      {
        int num = 0;
        ReadOnlyList<LinkRuntime>.ItemEnumerator enumerator = node.at().D().A();
        try
        {
          while (enumerator.MoveNext())
          {
            LinkRuntime current = enumerator.Hyi;
            ++num;
            if ((object) current == (object) link)
              return (double) num;
          }
        }
        finally
        {
          enumerator.Dispose();
        }
      }
      return 0.0;
    }

    [ElementFunction("OutboundLinks.Contains", new string[] {"link"})]
    public static double OutboundLinksContains(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      LinkRuntime link = functionArguments[0].GetElement() as LinkRuntime;
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (link != null && node.at() != null)
      {
        ReadOnlyList<LinkRuntime>.ItemEnumerator enumerator = node.at().D().A();
        try
        {
          while (enumerator.MoveNext())
          {
            if ((object) enumerator.Hyi == (object) link)
              return 1.0;
          }
        }
        finally
        {
          enumerator.Dispose();
        }
      }
      return 0.0;
    }

    [ElementFunction("OutboundLinks.SelectItemFor", new string[] {"entity"}, ElementReferenceReturnType = typeof (LinkElement))]
    public static ExpressionValue OutboundLinksSelectItemFor(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext, ExpressionValue[] functionArguments)
    {
      // A non-entity argument gives the empty element reference without consulting LinkSelector.
      TravelingEntity entity = functionArguments[0].GetElement() as TravelingEntity;
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (entity != null)
      {
        // The destination is passed only when the entity has one and the GetAutoClearDestination check is false;
        // otherwise the selection runs with no destination.
        TransferNode destination = entity.DestinationNode != null && !entity.GetAutoClearDestination() ? entity.DestinationNode : (TransferNode) null;
        // The selection is built with the DiscreteTransfer reason for this node and the chosen
        // destination, and SelectLink makes the final choice.
        LinkSelector.SelectionCriteria options = LinkSelector.CreateSelection(LinkSelector.SelectionReason.DiscreteTransfer, entity, node, destination);
        return (ExpressionValue) LinkSelector.SelectLink(entity, node, options);
      }
      return ExpressionValue.ElementReferenceValue;
    }

    [DeprecatedElementFunction("IsExternalInputNode")]
    public static double IsExternalInputNode(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => NodeObject.IsInputNode(elementObjectAccessor, callerContext);

    [DeprecatedElementFunction("InputLocation.Capacity")]
    public static double InputLocationCapacity(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      // Returns 0.0 when ax() is false, the Station2 capacity when A(true, true) gives one, and
      // positive infinity for any other result.
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (!node.ax())
        return 0.0;
      if (node.aX().A(true, true) is Station2 station)
        return station.CapacityCounter().GetDoubleValue();
      return double.PositiveInfinity;
    }

    [DeprecatedElementFunction("InputLocation.CapacityRemaining")]
    public static double InputLocationCapacityRemaining(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (!node.ax())
        return 0.0;
      // Uses the same three-way rule as InputLocationCapacity, but returns the station's
      // AvailableSpace.
      if (node.aX().A(true, true) is Station2 station)
        return (double) station.AvailableSpace();
      return double.PositiveInfinity;
    }

    [DeprecatedElementFunction("InputLocation.NumberInLocation")]
    public static double InputLocationNumberInLocation(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (!node.ax())
        return 0.0;
      if (!(node.aX().A(true, true) is Station2 station))
        return 0.0;
      // This counts the Station2 entry queue, while InputLocationNumberWaitingEntry below counts
      // its server queue; both return 0.0 when ax() is false or no Station2 is found.
      double numberInQueue = (double) station.EntryQueue().NumberInQueue;
      return numberInQueue;
    }

    [DeprecatedElementFunction("InputLocation.NumberWaitingEntry")]
    public static double InputLocationNumberWaitingEntry(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      if (!node.ax())
        return 0.0;
      if (!(node.aX().A(true, true) is Station2 station))
        return 0.0;
      double numberInQueue = (double) station.ServerQueue().NumberInQueue;
      return numberInQueue;
    }

    /// <summary>
    /// Sums aw(), the server queue and the entry queue; for a node where ax() is false only aw()
    /// remains, because both helpers return 0.0.
    /// </summary>
    [DeprecatedElementFunction("InputLocation.Load")]
    public static double InputLocationLoad(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => ((TransferNode) elementObjectAccessor).aw() + NodeObject.InputLocationNumberWaitingEntry(elementObjectAccessor, callerContext) + NodeObject.InputLocationNumberInLocation(elementObjectAccessor, callerContext);

    /// <summary>
    /// Subtracts the capacity from the load: with aw() 1, two waiting, three in location and
    /// capacity 4 the result is 2; when A(true, true) is not a Station2 the capacity is infinity,
    /// so the result is -Infinity.
    /// </summary>
    [DeprecatedElementFunction("InputLocation.Overload")]
    public static double InputLocationOverload(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => ((TransferNode) elementObjectAccessor).aw() + NodeObject.InputLocationNumberWaitingEntry(elementObjectAccessor, callerContext) + NodeObject.InputLocationNumberInLocation(elementObjectAccessor, callerContext) - NodeObject.InputLocationCapacity(elementObjectAccessor, callerContext);

    [DeprecatedElementFunction("NumberRoutingIn")]
    public static double NumberRoutingIn(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext)
    {
      TransferNode node = (TransferNode) elementObjectAccessor;
      // Returns NumberTravelersRoutingIn; the local cast has no effect on the result.
      return NodeObject.NumberTravelersRoutingIn(elementObjectAccessor, callerContext);
    }

    [DeprecatedElementFunction("NumberRoutingIn.CanEnterAssociatedObject")]
    public static double NumberRoutingInCanEnterAssociatedObject(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => ((TransferNode) elementObjectAccessor).aw();

    [DeprecatedElementFunction("NumberRoutingIn.CanEnterObjects")]
    public static double NumberRoutingInCanEnterObjects(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => ((TransferNode) elementObjectAccessor).aw();

    [DeprecatedElementFunction("InputLocation.NumberInProcess")]
    public static double InputLocationNumberInProcess(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => NodeObject.InputLocationNumberInLocation(elementObjectAccessor, callerContext);

    /// <summary>
    /// These deprecated names each forward to one current function and return its value unchanged.
    /// </summary>
    [DeprecatedElementFunction("NumberRouting")]
    public static double NumberRouting(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => NodeObject.NumberTravelersRoutingIn(elementObjectAccessor, callerContext);

    [DeprecatedElementFunction("InputCapacity")]
    public static double InputCapacity(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => NodeObject.InputLocationCapacity(elementObjectAccessor, callerContext);

    [DeprecatedElementFunction("InputRemainingCapacity")]
    public static double InputRemainingCapacity(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => NodeObject.InputLocationCapacityRemaining(elementObjectAccessor, callerContext);

    [DeprecatedElementFunction("InputNumberWaiting")]
    public static double InputNumberWaiting(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => NodeObject.InputLocationNumberWaitingEntry(elementObjectAccessor, callerContext);

    /// <summary>
    /// Counts the entry queue of the station returned by ar().
    /// </summary>
    [DeprecatedElementFunction("NumberParked")]
    public static double NumberParked(ElementRunSpace elementObjectAccessor, IRunSpaceContext callerContext) => (double) ((TransferNode) elementObjectAccessor).ar().EntryQueue().NumberInQueue;

    /// <summary>
    /// Maps property names found during load to current definitions: below 61 the two OutputFlow
    /// names map to OutputFlowControlMode, below 63 OutputFlowSplitAllocationRule maps to
    /// FlowSplitAllocationRule, and below 131 the two stream names map to
    /// OutboundLinkRandomNumberStream; any other name goes to the base.
    /// </summary>
    public override PropertyDefinition GetPropertyForLoad(string name, LoadContext version)
    {
      if (version.L() < 61)
      {
        if (NameComparer.a(name, "OutputFlowStrategy") || NameComparer.a(name, "OutputFlowControlStrategy"))
          return this.Bw().A("OutputFlowControlMode", RuleOrigin.Cod);
      }
      if (version.L() < 63 && NameComparer.a(name, "OutputFlowSplitAllocationRule"))
        return this.Bw().A("FlowSplitAllocationRule", RuleOrigin.Cod);
      if (version.L() < 131 && (NameComparer.a(name, "RandomNumberStream") || NameComparer.a(name, "BranchingRandomNumberStream")))
        return this.Bw().A("OutboundLinkRandomNumberStream", RuleOrigin.Cod);
      return base.GetPropertyForLoad(name, version);
    }

    public override void DoVersionUpgradeAfterReadFromXML(LoadContext version)
    {
      // Below 127 a definition found under the name BranchingRandomNumberStream is removed before
      // the base upgrade runs; when A finds nothing, nothing is removed.
      if (version.L() < 127)
      {
        PropertyDefinition ya = this.Bw().A("BranchingRandomNumberStream", RuleOrigin.Cod);
        if (ya != null)
          this.Bw().Remove(ya);
      }
      base.DoVersionUpgradeAfterReadFromXML(version);
    }

    /// <summary>
    /// Grid wrappers route through the public setters so grid edits get the equality check, refresh
    /// and changed event.
    /// </summary>
    private Color GetGridFillColor() => this.GetFillColor();

    private void SetGridFillColor(Color value) => this.SetFillColor(value);

    private NodeShapeType GetGridShapeType() => this.GetShapeType();

    private void SetGridShapeType(NodeShapeType value) => this.SetShapeType(value);

    /// <summary>
    /// XML read callbacks use the same setters, so a loaded colour or shape is applied exactly as a
    /// direct call would apply it.
    /// </summary>
    private void ReadFillColor(Color value) => this.SetFillColor(value);

    private void ReadShapeType(NodeShapeType value) => this.SetShapeType(value);

    /// <summary>
    /// Singleton holder whose Create method backs the static Factory delegate; each call builds a
    /// new NodeObject with no runner for the given context.
    /// </summary>
    [Serializable]
    private sealed class NodeFactory
    {
      public static readonly NodeObject.NodeFactory Instance = new NodeObject.NodeFactory();

      internal NodeObject Create(ModelContext context) => new NodeObject((ExperimentRunner) null, context);
    }
  }
}
