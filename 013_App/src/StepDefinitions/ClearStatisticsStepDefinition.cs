/*
 * Calls Initialize(false, true) either on the root run space or on a listed set of elements,
 * chosen by an enum property, and then exits the token. ClearStatisticsStep declares a
 * ClearStatisticsType enum and a repeating group whose rows each hold one element reference.
 * ClearStatisticsStepInstance binds both by name. Its Execute either initializes the root when the
 * type is value 0, or walks the rows and initializes each element that resolves. It then calls
 * PrimaryExit.A with false in both cases.
 */
using System;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
    [StepCategory("Regular")]
    internal class ClearStatisticsStep : App.Facility.TypedStep<ClearStatisticsStep>
    {
        public ClearStatisticsStep(AgentStatistics.ModelContext context) : base("ClearStatistics", context, default(System.Nullable<System.ValueTuple<string, string, string>>))
        {
            this.n(AddInContexts.ResourceStrings.aLM());
            App.Storage.EnumPropertyDefinition clearStatisticsType = new App.Storage.EnumPropertyDefinition("ClearStatisticsType", typeof(ClearStatisticsType));
            clearStatisticsType.DisplayName = AddInContexts.ResourceStrings.EJ();
            clearStatisticsType.Description = AddInContexts.ResourceStrings.Ei();
            clearStatisticsType.CategoryName = AddInContexts.ResourceStrings.cs();
            clearStatisticsType.DefaultString = ((ClearStatisticsType)0).ToString();
            // ClearStatisticsType is stored in this group's HXa, with SwitchNumericCondition 0 and
            // d(1.0). Its single child column is the element reference built next.
            App.Properties.RepeatingPropertyDefinition objectsOrElements = new App.Properties.RepeatingPropertyDefinition("ObjectsOrElements", this);
            objectsOrElements.DisplayName = AddInContexts.ResourceStrings.EL();
            objectsOrElements.Description = AddInContexts.ResourceStrings.Ek();
            objectsOrElements.CategoryName = AddInContexts.ResourceStrings.cs();
            objectsOrElements.RequiredValue = false;
            ((App.Model.PropertyDefinition)objectsOrElements).HXa = (App.Properties.NumericPropertyDefinition)clearStatisticsType;
            objectsOrElements.SwitchNumericCondition = (SwitchNumericConditions)0;
            objectsOrElements.d(1.0);
            App.Elements.ElementReferenceProperty objectOrElement = new App.Elements.ElementReferenceProperty("ObjectsOrElementsObjectOrElement");
            objectOrElement.DisplayName = AddInContexts.ResourceStrings.EK();
            objectOrElement.Description = AddInContexts.ResourceStrings.Ej();
            objectOrElement.CategoryName = AddInContexts.ResourceStrings.cs();
            objectOrElement.DefaultString = string.Empty;
            objectOrElement.RequiredValue = false;
            objectOrElement.SetDisplayJustObjectInstanceSelections(false);
            // The element reference goes into the group's ChildDefinitions rather than into Bw(),
            // so each row holds one. Only the enum and the group are top-level properties.
            objectsOrElements.ChildDefinitions.Add((App.Model.PropertyDefinition)objectOrElement);
            Bw().Add((App.Model.PropertyDefinition)clearStatisticsType);
            Bw().Add((App.Model.PropertyDefinition)objectsOrElements);
        }
        public override App.Model.ObjectInstance CreateInstance(string name)
        {
            return new ClearStatisticsStepInstance(name, base.HXo);
        }
    }

    internal class ClearStatisticsStepInstance : App.Facility.DefinitionBase<ClearStatisticsStep>
    {
        private App.Storage.EnumPropertyItem clearStatisticsTypeProperty;
        private App.Properties.RepeatGroup objectsOrElementsProperty;

        public ClearStatisticsStepInstance(string name, AgentStatistics.ModelContext context) : base(name, context)
        {
        }
        protected override void BindToPropertyInstances()
        {
            // Both fields are found by definition name, and the `as` casts leave a field null when
            // the match is of another type.
            this.clearStatisticsTypeProperty = (object)propertyGroup.A(p => p.Name == "ClearStatisticsType", App.Bindings.RuleOrigin.Cod) as App.Storage.EnumPropertyItem;
            this.objectsOrElementsProperty = (object)propertyGroup.A(p => p.Name == "ObjectsOrElements", App.Bindings.RuleOrigin.Cod) as App.Properties.RepeatGroup;
            base.BindToPropertyInstances();
        }
        public App.Storage.EnumPropertyItem ClearStatisticsTypeProperty
        {
            get
            {
                return this.clearStatisticsTypeProperty;
            }
        }
        public App.Properties.RepeatGroup ObjectsOrElementsProperty
        {
            get
            {
                return this.objectsOrElementsProperty;
            }
        }
        public override App.Model.PropertyInstance GetPropertyForLoad(string name, AddInContexts.LoadContext context)
        {
            // When context.L() is below 123 and Csv.NameComparer.a accepts the name against
            // "RepeatingObjectOrElement", the value loads into element 0 of the last entry in fdk.
            // For example, with three entries that is entry 2. Other cases use the base lookup.
            if (context.L() < 123 && Csv.NameComparer.a(name, "RepeatingObjectOrElement"))
            {
                int lastIndex = this.ObjectsOrElementsProperty.fdk.Count - 1;
                return this.ObjectsOrElementsProperty.fdk[lastIndex][0];
            }
            return base.GetPropertyForLoad(name, context);
        }
        public override void Execute(App.Tokens.TokenRunSpace token)
        {
            // Value 0 of ClearStatisticsType works from the root run space and ignores the rows;
            // any other value uses only the listed rows.
            if ((ClearStatisticsType)(object)this.ClearStatisticsTypeProperty.GetEnumValue((AutoCompleteProviders.IRunSpaceContext)token, token.ParentObjectRunSpace2) == (ClearStatisticsType)0)
            {
                if (token.TraceFlag)
                {
                    string format = AddInContexts.ResourceStrings.aqr();
                    var arg = ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetRootRunSpace().HierarchicalName;
                    token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, string.Format(format, arg));
                }
                ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetRootRunSpace().Initialize(false, true);
            }
            else
            {
                // The row bound comes from ObjectsOrElementsProperty.A. Each row's cursor is
                // disposed by the using before the next row opens, and slot 0 is that row's one
                // element reference.
                int count = this.ObjectsOrElementsProperty.A((AutoCompleteProviders.IRunSpaceContext)token, token.ParentObjectRunSpace2, (App.Elements.ElementRunSpace)null);
                for (int index = 0; index < count; index++)
                {
                    using (App.Bindings.TableCellCursor cursor = this.ObjectsOrElementsProperty.A(index, (AutoCompleteProviders.IRunSpaceContext)token, token.ParentObjectRunSpace2, (App.Elements.ElementRunSpace)null, App.Definitions.DefinitionKind.CRg))
                    {
                        this.ClearElementStatistics(token, cursor.GetSlot<App.Elements.ObjectReferenceProperty>(0), index);
                    }
                }
            }
            // Both branches reach this exit with false, including when no row resolved to an
            // element.
            PrimaryExit.A(token, false);
        }
        private void ClearElementStatistics(App.Tokens.TokenRunSpace token, App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty> objectOrElementPropertyInstance, int index)
        {
            App.Elements.ElementRunSpace element = App.Bindings.ElementResolver.ResolveSpecificElementProperty<App.Elements.ElementRunSpace, App.Elements.ObjectReferenceProperty>((AutoCompleteProviders.IRunSpaceContext)token, objectOrElementPropertyInstance, index, true, false);
            // A row whose element does not resolve is skipped without a trace or a report. A
            // resolved element gets the same Initialize(false, true) call as the root branch.
            if (element != null)
            {
                if (token.TraceFlag)
                {
                    string format = AddInContexts.ResourceStrings.aqr();
                    var arg = element.HierarchicalName;
                    token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, string.Format(format, arg));
                }
                element.Initialize(false, true);
            }
        }
    }
}
