/*
 * Models a destroy step that removes an agent during a run. The definition declares the destroy
 * type, an entity reference linked to it, and a record-statistics flag, renames the primary exit
 * to OK and supplies a Failed exit. At run time DestroyStep resolves the target agent from the
 * first two properties and sends a non-destroyable agent to the alternate exit. Otherwise it
 * destroys the agent and continues through the primary exit; when no agent resolves, the token
 * just continues through the primary exit.
 */
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
    #region IStepDefinition

    [Dorvetec.Containers.StepCategory("Common Steps")]
    internal class DestroyStepDefinition : TypedStep<DestroyStepDefinition>
    {
        /// <summary>
        /// The tuple gives the name, display name and description of the step's Failed exit.
        /// </summary>
        public DestroyStepDefinition(ModelContext context) : base("Destroy", context, ("Failed", ResourceStrings.FailedExitDisplayName, ResourceStrings.FailedExitDescription))
        {
            SetDescription(ResourceStrings.DestroyStepDescription);
            // The main exit point is renamed OK with its own description and display name.
            ExitPointItem().Name = "OK";
            ExitPointItem().Description = ResourceStrings.OkExitDescription;
            ExitPointItem().DisplayName = ResourceStrings.OkExitDisplayName;
            EnumPropertyDefinition DestroyType = new EnumPropertyDefinition("DestroyType", typeof(Dorvetec.DorvetecEnums.DestroyType)){ DisplayName = ResourceStrings.DestroyTypeDisplayName, Description = ResourceStrings.DestroyTypeDescription, CategoryName = ResourceStrings.CategoryBasic, DefaultString = Dorvetec.DorvetecEnums.DestroyType.AssociatedObject.ToString(), RequiredValue = true };
            ElementReferenceProperty EntityObject = new ElementReferenceProperty("EntityObject") { DisplayName = ResourceStrings.EntityObjectDisplayName, Description = ResourceStrings.EntityObjectDescription, CategoryName = ResourceStrings.CategoryBasic, DefaultString = string.Empty, RequiredValue = false };
            // EntityObject is linked to the DestroyType definition with set value 2 and is not
            // required, with an empty default.
            EntityObject.PropertyDefinitionLinkToSetProperty = DestroyType;
            EntityObject.SetPropertyValue = 2;
            // The record flag is an enum over BooleanType defaulting to True; Execute evaluates it
            // and treats a positive result as true.
            EnumPropertyDefinition RecordEntityStatistics = new EnumPropertyDefinition("RecordEntityStatistics", typeof(BooleanType)) { DisplayName = ResourceStrings.RecordEntityStatisticsDisplayName, Description = ResourceStrings.RecordEntityStatisticsDescription, CategoryName = ResourceStrings.CategoryBasic, DefaultString = "True" };

            GetPropertyDefinitions().Add(DestroyType);
            GetPropertyDefinitions().Add(EntityObject);
            GetPropertyDefinitions().Add(RecordEntityStatistics);
        }

        public override ObjectInstance CreateInstance(string nameOrLabel)
        {
            return new DestroyStep(nameOrLabel, Context);
        }
    }

    #endregion

    #region IStepInstance

    internal class DestroyStep : DefinitionBase<DestroyStepDefinition>
    {
        #region Constructor

        /// <summary>
        /// Constructs a Destroy step instance.
        /// </summary>
        /// <param name="nameOrLabel">A unique object name or step label for this step.</param>
        /// <param name="context">The model context that is creating this step.</param>
        public DestroyStep(string nameOrLabel, ModelContext context) : base(nameOrLabel, context)
        {
        }

        #endregion

        protected override void BindToPropertyInstances()
        {
            DestroyTypeProperty = propertyGroup.FindProperty(p => p.Name == "DestroyType", RuleOrigin.Definition) as EnumPropertyItem;
            // EntityObject is defined as an ElementReferenceProperty but bound as an
            // ObjectReferenceProperty; the as cast leaves it null if the found instance is not
            // one.
            EntityObjectProperty = propertyGroup.FindProperty(p => p.Name == "EntityObject", RuleOrigin.Definition) as ObjectReferenceProperty;
            RecordEntityStatisticsProperty = propertyGroup.FindProperty(p => p.Name == "RecordEntityStatistics", RuleOrigin.Definition) as EnumPropertyItem;
            base.BindToPropertyInstances();
        }

        public EnumPropertyItem DestroyTypeProperty { get; private set; }

        public ObjectReferenceProperty EntityObjectProperty { get; private set; }

        public EnumPropertyItem RecordEntityStatisticsProperty { get; private set; }

        #region IDestroyStep Members

        public override void Execute(TokenRunSpace token)
        {
            // The agent is resolved from the destroy type and entity reference; a null result
            // skips the destroy and goes straight to the primary exit.
            Agent2 thisObject = ElementResolver.ResolveElementFromObject<Agent2>(token, DestroyTypeProperty, EntityObjectProperty, false, false);

            if (thisObject != null)
            {
                // A non-destroyable agent leaves through the alternate exit and is not touched.
                if (!thisObject.IsDestroyable)
                {
                    if (token.TraceFlag)
                    {
                        string messageNotDestroyable = string.Format(ResourceStrings.TraceObjectNotDestroyable, thisObject.HierarchicalName);
                        token.traceMethod(token, ExperimentPhase.Member0, messageNotDestroyable);
                    }
                    AlternateExit.Continue(token, false);
                    return;
                }

                bool recordEntity = (double)RecordEntityStatisticsProperty.Evaluate(token, token.ParentObjectRunSpace2) > 0;
                if (token.TraceFlag)
                {
                    string messageDestroyed = string.Format(ResourceStrings.TraceObjectDestroyed, thisObject.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, messageDestroyed);
                }
                // Destroy is called on the object returned by GetHierarchicalDisplayName, passing
                // the agent, the token and the record flag.
                thisObject.GetHierarchicalDisplayName().Destroy(thisObject, token, recordEntity);
            }
            PrimaryExit.Continue(token, false);
        }

        #endregion
    }

    #endregion
}
