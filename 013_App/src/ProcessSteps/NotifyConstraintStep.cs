/*
 * Defines a step that reports a constraint which kept something from happening. The constructor
 * builds its five properties: a notification type, a constraint-type expression and a constraining
 * object or element, then an entity type and an entity object tied to it. CreateInstance creates
 * NotifyConstraintStepInstance objects that hold values for these properties.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
    /// <summary>
    /// Step that can be used to inform the user that some resource, token, or some other constraint has prevented something from happening.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class NotifyConstraintStep
        : TypedStep<NotifyConstraintStep>
    {
        public NotifyConstraintStep(
                ModelContext context)
                : base("NotifyConstraint", context, null)
        {
            this.n(ResourceStrings.aLw());

            // The notification type starts at member 0 of NotifyConstraintType.
            EnumPropertyDefinition notificationType = new EnumPropertyDefinition("NotificationType", typeof(NotifyConstraintType)) { DisplayName = ResourceStrings.YL(), Description = ResourceStrings.Yk(), CategoryName = ResourceStrings.cs(), DefaultString = ((NotifyConstraintType)0).ToString() };

            // The default is a quoted string literal, so the expression evaluates to the text
            // UserDefined rather than to a name lookup.
            ExpressionPropertyDefinition constraintType = new ExpressionPropertyDefinition("ConstraintType") { DisplayName = ResourceStrings.YI(), Description = ResourceStrings.Yh(), CategoryName = ResourceStrings.cs(), DefaultString = "\"UserDefined\"" };

            ElementReferenceProperty constrainingObject = new ElementReferenceProperty("ConstrainingObjectOrElement") { DisplayName = ResourceStrings.YH(), Description = ResourceStrings.Yg(), CategoryName = ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };

            EnumPropertyDefinition entityType = new EnumPropertyDefinition("EntityType", typeof(NotifyConstraintEntityType)) { DisplayName = ResourceStrings.YK(), Description = ResourceStrings.Yj(), CategoryName = ResourceStrings.cP(), DefaultString = ((NotifyConstraintEntityType)1).ToString() };

            // EntityObject is linked through HXa to entityType and given the value 2 with d. Its
            // entity type defaults to member 1, and it is not required.
            App.Properties.ObjectReferenceProperty entityObject = new App.Properties.ObjectReferenceProperty("EntityObject") { DisplayName = ResourceStrings.YJ(), Description = ResourceStrings.Yi(), CategoryName = ResourceStrings.cP(), DefaultString = string.Empty, RequiredValue = false };
            ((PropertyDefinition)entityObject).HXa = (NumericPropertyDefinition)entityType;
            entityObject.d(2d);

            Bw().Add(notificationType);
            Bw().Add(constraintType);
            Bw().Add(constrainingObject);
            Bw().Add(entityType);
            Bw().Add(entityObject);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new NotifyConstraintStepInstance(name, HXo);
        }
    }
}
