/*
 * Defines the EndTransfer step with two properties, EntityType and EntityObject, that pick the
 * entity whose transfer ends; it creates EndTransferStepInstance objects.
 */
namespace StepDefinitions
{
    using AddInContexts;
    using AgentStatistics;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Storage;
    using Dorvetec;
    using Dorvetec.Containers;
    
    [StepCategory("Common Steps")]
    internal class EndTransferStep : TypedStep<EndTransferStep>
    {
        public EndTransferStep(ModelContext context) : base("EndTransfer", context, null)
        {
            this.n(ResourceStrings.aLr());
            EnumPropertyDefinition entityType = new EnumPropertyDefinition("EntityType", typeof(Dorvetec.DorvetecEnums.TransferObjectType));
            entityType.DisplayName = ResourceStrings.JP();
            entityType.Description = ResourceStrings.Jo();
            entityType.CategoryName = ResourceStrings.cP();
            // The default is the enum member name AssociatedObject; for L() below 78,
            // EndTransferStepInstance also loads the older name ObjectType into this property.
            entityType.DefaultString = Dorvetec.DorvetecEnums.TransferObjectType.AssociatedObject.ToString();
            ElementReferenceProperty entityObject = new ElementReferenceProperty("EntityObject");
            entityObject.DisplayName = ResourceStrings.JO();
            entityObject.Description = ResourceStrings.Jn();
            entityObject.CategoryName = ResourceStrings.cP();
            entityObject.DefaultString = string.Empty;
            entityObject.RequiredValue = false;
            // EntityObject is tied to EntityType through HXa, and Execute passes both together to
            // ElementResolver; the names of both must match the EndTransferStepInstance predicates
            // exactly.
            entityObject.HXa = entityType;
            entityObject.d(2.0);
            ElementReferenceProperty entityObjectProperty = entityObject;
            this.Bw().Add(entityType);
            this.Bw().Add(entityObjectProperty);
        }
        
        public override ObjectInstance CreateInstance(string name)
        {
            return new EndTransferStepInstance(name, this.HXo);
        }
    }
}
