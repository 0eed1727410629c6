/*
 * Defines the Dropoff step for transporters and creates the DropoffStepInstance objects that carry
 * it out. It registers five properties, which pick the transporter, the node, an unload time and a
 * fail-if-blocked switch. The constructor renames the item from ExitPointItem to OK and hands the
 * base a Failed entry with its two resource strings. The property names given here must match
 * exactly the names that the binding predicates in DropoffStepInstance compare against.
 */
namespace StepDefinitions
{
    using AddInContexts;
    using AgentStatistics;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Properties;
    using App.Storage;
    using Dorvetec;
    using Dorvetec.Containers;
    
    [StepCategory("Transporter")]
    internal class DropoffStep : TypedStep<DropoffStep>
    {
        public DropoffStep(ModelContext context) : base("Dropoff", context, ("Failed", ResourceStrings.ia(), ResourceStrings.iB()))
        {
            this.n(ResourceStrings.aLp());
            this.ExitPointItem().Name = "OK";
            this.ExitPointItem().Description = ResourceStrings.id();
            this.ExitPointItem().DisplayName = ResourceStrings.iE();
            EnumPropertyDefinition transporterType = new EnumPropertyDefinition("TransporterType", typeof(Dorvetec.DorvetecEnums.PickupDropoffTransporterType));
            transporterType.DisplayName = ResourceStrings.iG();
            transporterType.Description = ResourceStrings.@if();
            // The default is the enum member name AssociatedObject; DropoffStepInstance writes the
            // same text into this property when loading files whose L() is below 72.
            transporterType.DefaultString = Dorvetec.DorvetecEnums.PickupDropoffTransporterType.AssociatedObject.ToString();
            transporterType.CategoryName = ResourceStrings.cP();
            ElementReferenceProperty transporterObject = new ElementReferenceProperty("TransporterObject");
            transporterObject.DisplayName = ResourceStrings.iF();
            transporterObject.Description = ResourceStrings.ie();
            transporterObject.DefaultString = string.Empty;
            transporterObject.RequiredValue = false;
            transporterObject.CategoryName = ResourceStrings.cP();
            // The object reference is tied to the transporterType definition through HXa, and
            // Execute passes both together to ElementResolver.ResolveElementFromObject.
            transporterObject.HXa = transporterType;
            transporterObject.d(2.0);
            // An empty NodeName is allowed; when it resolves to nothing, Execute falls back to the
            // transporter's OutgoingNode.
            ContainerElement nodeName = new ContainerElement("NodeName");
            nodeName.DisplayName = ResourceStrings.iD();
            nodeName.Description = ResourceStrings.ic();
            nodeName.DefaultString = string.Empty;
            nodeName.CategoryName = ResourceStrings.cs();
            nodeName.RequiredValue = false;
            ExpressionPropertyDefinition unloadTime = new ExpressionPropertyDefinition("UnloadTime");
            unloadTime.DisplayName = ResourceStrings.iH();
            unloadTime.Description = ResourceStrings.ig();
            // The default 0.0 gives no unload delay; Execute reports negative results through
            // ErrorReporter.
            unloadTime.DefaultString = "0.0";
            unloadTime.CategoryName = ResourceStrings.cs();
            unloadTime.RequiredValue = false;
            unloadTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            unloadTime.SetInfinityInList(false);
            EnumPropertyDefinition failIfBlocked = new EnumPropertyDefinition("FailIfBlocked", typeof(Dorvetec.DorvetecEnums.BooleanType));
            failIfBlocked.Description = ResourceStrings.ib();
            failIfBlocked.DisplayName = ResourceStrings.iC();
            // Stored as the text False or True; Execute treats the switch as on when it evaluates
            // above 0.
            failIfBlocked.DefaultString = "False";
            failIfBlocked.CategoryName = ResourceStrings.cP();
            this.Bw().Add(transporterType);
            this.Bw().Add(transporterObject);
            this.Bw().Add(nodeName);
            this.Bw().Add(unloadTime);
            this.Bw().Add(failIfBlocked);
        }
        
        public override ObjectInstance CreateInstance(string name)
        {
            return new DropoffStepInstance(name, this.HXo);
        }
    }
}
