/*
 * Defines the "Counter" element type, whose constructor registers six property definitions: unit
 * type, counter type, queue-state reference, node name, key expression and value expression.
 * CounterInstance reads these properties back by position, so their order here is part of the
 * contract. At run time the element is backed by CounterRunSpace. The static functions expose that
 * run space's per-key current count and its average, minimum and maximum to model expressions.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using AutoCompleteProviders;
using Engine;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
  internal class CounterElement : ElementDefinitionBase
  {
    public CounterElement(ModelContext context) : base("Counter", context)
    {
      // Each property below is added through Bw() in a fixed order.
      // CounterInstance.BindPropertyInstanceReferences casts the slots in that same order, so
      // reordering or inserting properties here must be mirrored there.
      this.n(ResourceStrings.iq());
      EnumPropertyDefinition ab = new EnumPropertyDefinition("UnitType", typeof (UnitType));
      ab.DisplayName = ResourceStrings.fR();
      ab.Description = ResourceStrings.fq();
      ab.CategoryName = ResourceStrings.cs();
      // Unspecified is the default, and the run space reports its statistics in whatever unit this
      // resolves to.
      ab.DefaultString = UnitType.Unspecified.ToString();
      this.Bw().Add((PropertyDefinition) ab);
      EnumPropertyDefinition ac = new EnumPropertyDefinition("CounterType", typeof (CounterType));
      ac.DisplayName = ResourceStrings.fl();
      ac.Description = ResourceStrings.fL();
      ac.CategoryName = ResourceStrings.cs();
      // NumberWaiting is the default, so a new counter follows a queue state unless the user picks
      // NumberEnroute.
      ac.DefaultString = CounterType.NumberWaiting.ToString();
      this.Bw().Add((PropertyDefinition) ac);
      StateReferenceProperty al = new StateReferenceProperty("QueueStateName");
      al.DisplayName = ResourceStrings.fQ();
      al.Description = ResourceStrings.fp();
      al.CategoryName = ResourceStrings.cs();
      al.DefaultString = string.Empty;
      al.RequiredValue = false;
      al.SetReferenceType(StateReferenceType.QueueState);
      ((PropertyDefinition) al).HXa = (NumericPropertyDefinition) ac;
      al.SwitchNumericCondition = SwitchNumericConditions.Equal;
      ((PropertyDefinition) al).d(0.0);
      StateReferenceProperty ad = al;
      this.Bw().Add((PropertyDefinition) ad);
      ContainerElement am = new ContainerElement("NodeName");
      am.DisplayName = ResourceStrings.fP();
      am.Description = ResourceStrings.fo();
      am.CategoryName = ResourceStrings.cs();
      am.DefaultString = string.Empty;
      am.RequiredValue = false;
      ((PropertyDefinition) am).HXa = (NumericPropertyDefinition) ac;
      am.SwitchNumericCondition = SwitchNumericConditions.Equal;
      am.d(1.0);
      ContainerElement ae = am;
      this.Bw().Add((PropertyDefinition) ae);
      // The key expression picks the bucket an item is counted under. The run space evaluates it
      // once per item, when the item arrives.
      ExpressionPropertyDefinition af = new ExpressionPropertyDefinition("KeyExpression");
      af.DisplayName = ResourceStrings.fN();
      af.Description = ResourceStrings.fm();
      af.CategoryName = ResourceStrings.cs();
      af.DefaultString = string.Empty;
      af.RequiredValue = false;
      this.Bw().Add((PropertyDefinition) af);
      ExpressionPropertyDefinition ao = new ExpressionPropertyDefinition("ValueExpression");
      ao.DisplayName = ResourceStrings.fS();
      ao.Description = ResourceStrings.fr();
      ao.CategoryName = ResourceStrings.cs();
      // With the default "1", each tracked item adds 1 to its key, so the counter counts items.
      // Any other expression makes it sum that value instead.
      ao.DefaultString = "1";
      ao.RequiredValue = false;
      // Ties the value expression to the unit-type property defined above.
      ao.SetUnitTypeProperty(ab);
      ExpressionPropertyDefinition ag = ao;
      this.Bw().Add((PropertyDefinition) ag);
    }

    /// <summary>
    /// Every instance built from this definition is a CounterInstance with private scope.
    /// </summary>
    public override ObjectInstance CreateInstance(string name) => (ObjectInstance) new CounterInstance(this, name, ElementScope.Private);

    /// <summary>
    /// Builds an instance from the definition cached for this context, so the property list is not
    /// rebuilt for each counter.
    /// </summary>
    public static CounterInstance Create(string name, ModelContext context) => (CounterInstance) ElementDefinitionBase.GetCachedDefinition(typeof (CounterElement), context).CreateInstance(name);

    public override Type ElementType => typeof (CounterInstance);

    public override Type RunSpaceType => typeof (CounterRunSpace);

    /// <summary>
    /// arguments[0] is the key. runSpace must be a CounterRunSpace or the cast throws, and a key
    /// never seen yields 0.
    /// </summary>
    [ElementFunction("CountForKey", new string[] {"key"})]
    public static double CountForKey(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments) => ((CounterRunSpace) runSpace).CountForToken(arguments[0]);

    /// <summary>
    /// The average is time-weighted and computed up to the current time on each call (see
    /// CounterRunSpace.AverageForToken).
    /// </summary>
    [ElementFunction("AverageCountForKey", new string[] {"key"}, IsStatisticFunction = true)]
    public static double AverageCountForKey(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments) => ((CounterRunSpace) runSpace).AverageForToken(arguments[0]);

    /// <summary>
    /// The minimum starts at 0 or below, because a key is treated as having had count 0 before its
    /// first entry.
    /// </summary>
    [ElementFunction("MinimumCountForKey", new string[] {"key"}, IsStatisticFunction = true)]
    public static double MinimumCountForKey(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments) => ((CounterRunSpace) runSpace).MinimumForToken(arguments[0]);

    /// <summary>
    /// The maximum starts at 0 or above, for the same reason as the minimum.
    /// </summary>
    [ElementFunction("MaximumCountForKey", new string[] {"key"}, IsStatisticFunction = true)]
    public static double MaximumCountForKey(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments) => ((CounterRunSpace) runSpace).MaximumForToken(arguments[0]);
  }
}
