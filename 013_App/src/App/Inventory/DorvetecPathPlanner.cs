/*
 * Defines an element that reports one user-defined statistic. The definition declares a unit type,
 * a value expression and three results-naming properties. The element binds those properties to
 * fields by position, and the run space evaluates and reports the value during a run. Property
 * order matters: the definition adds the properties in the same sequence that
 * BindPropertyInstanceReferences reads them back from the property group. At run start the run
 * space resolves the unit type and the data source, category and data item names once. Each
 * report, and each call of the Value function, evaluates the expression again.
 */
namespace App.Inventory
{
    using App.Elements;
    using App.Model;
    using App.Storage;
    using global::AddInContexts;
    using global::AgentStatistics;
    using global::Parsing;
    using global::AutoCompleteProviders;
    using DorvetecEnums = Dorvetec.DorvetecEnums;

    internal class OutputStatisticDefinition : ElementDefinitionBase
    {
        public OutputStatisticDefinition(ModelContext project) : base("OutputStatistic", project)
        {
            SetDescription(ResourceStrings.OutputStatisticLabel());

            // Defaults to the string form of the enum's default value, so a new element starts
            // with whichever member the enum assigns zero.
            EnumPropertyDefinition unitTypePropDef = new EnumPropertyDefinition("UnitType", typeof(DorvetecEnums.UnitType))
            {
                DisplayName = ResourceStrings.UnitTypeDisplayName(),
                Description = ResourceStrings.UnitTypeDescription(),
                CategoryName = ResourceStrings.LogicCategory(),
                DefaultString = default(DorvetecEnums.UnitType).ToString()
            };

            ExpressionPropertyDefinition expressionPropDef = new ExpressionPropertyDefinition("Expression")
            {
                DisplayName = ResourceStrings.ExpressionDisplayName(),
                Description = ResourceStrings.ExpressionDescription(),
                CategoryName = ResourceStrings.LogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // Ties the expression property to the unit type property defined above.
            expressionPropDef.SetUnitTypeProperty(unitTypePropDef);

            // The three results properties are optional free-text strings; blank values are
            // replaced with defaults when the run space initializes.
            PropertyDefinition entityTypeFilterPropDef = new PropertyDefinition("DataSource")
            {
                DisplayName = ResourceStrings.DataSourceDisplayName(),
                Description = ResourceStrings.DataSourceDescription(),
                CategoryName = ResourceStrings.ResultsCategoryName(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            PropertyDefinition categoryPropDef = new PropertyDefinition("Category")
            {
                DisplayName = ResourceStrings.CategoryDisplayName(),
                Description = ResourceStrings.CategoryDescription(),
                CategoryName = ResourceStrings.ResultsCategoryName(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            PropertyDefinition dataPropDef = new PropertyDefinition("DataItem")
            {
                DisplayName = ResourceStrings.DataItemDisplayName(),
                Description = ResourceStrings.DataItemDescription(),
                CategoryName = ResourceStrings.ResultsCategoryName(),
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // The order of these Add calls fixes each property's index in the property group.
            // OutputStatisticElement.BindPropertyInstanceReferences reads them back in this same
            // order, so reordering or inserting here must be matched there.
            PropertyDefinitions.Add(unitTypePropDef);
            PropertyDefinitions.Add(expressionPropDef);
            PropertyDefinitions.Add(entityTypeFilterPropDef);
            PropertyDefinitions.Add(categoryPropDef);
            PropertyDefinitions.Add(dataPropDef);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // New instances are always created with private scope.
            return new OutputStatisticElement(this, name, DorvetecEnums.ElementScope.Private);
        }

        public static OutputStatisticElement CreateInstance(string name, ModelContext project)
        {
            // Looks up the definition registered for the project and casts the result, which holds
            // because the instance overload returns an OutputStatisticElement.
            return (OutputStatisticElement)ElementDefinitionBase.GetDefinition<OutputStatisticDefinition>(project).CreateInstance(name);
        }

        public override System.Type ElementType => typeof(OutputStatisticElement);

        public override System.Type RunSpaceType => typeof(OutputStatisticRunSpace);

        /// <summary>
        /// Exposed as the element's Value function, flagged as a statistic whose units are given at
        /// run time; the run space's DynamicUnits supplies the unit type chosen at initialization.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Value", IsStatisticFunction = true, HasDynamicUnits = true)]
        public static double OutputValueExpression(ElementRunSpace context, IRunSpaceContext funcContext)
        {
            // The context must be this element's run space, since the cast fails for any other
            // type.
            return ((OutputStatisticRunSpace)context).ComputeValue();
        }
    }
}

namespace App.Storage
{
    using System.Collections.Generic;
    using App.Diagnostics;
    using App.Elements;
    using App.Expressions3;
    using App.Facility;
    using App.Model;
    using global::AddInRegistry;
    using global::Containers;
    using global::Parsing;
    using DorvetecEnums = Dorvetec.DorvetecEnums;

    /// <summary>
    /// Holds the design-time property instances of one output statistic and hands them to its run
    /// space through the getter methods.
    /// </summary>
    internal class OutputStatisticElement : Element
    {
        private EnumPropertyItem mUnitTypeExpression;
        private ExpressionProperty mNumericExpression;
        private PropertyInstance mDataSourceProperty;
        private PropertyInstance mCategoryProperty;
        private PropertyInstance mDataItemProperty;

        public OutputStatisticElement(App.Inventory.OutputStatisticDefinition definition, string name, DorvetecEnums.ElementScope scope) : base(definition, name, scope)
        {
        }

        public EnumPropertyItem GetUnitTypeExpression()
        {
            return mUnitTypeExpression;
        }

        public ExpressionProperty GetNumericExpression()
        {
            return mNumericExpression;
        }

        public PropertyInstance GetDataSourceProperty()
        {
            return mDataSourceProperty;
        }

        public PropertyInstance GetCategoryProperty()
        {
            return mCategoryProperty;
        }

        public PropertyInstance GetDataItemProperty()
        {
            return mDataItemProperty;
        }

        /// <summary>
        /// Lets the base class bind its own properties first, then takes the next five slots in the
        /// order the definition added them, and returns the index where any further binding
        /// continues. Example: if the base returns 3, slots 3 to 7 become unit type, expression,
        /// data source, category and data item, and 8 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int arrayIndex)
        {
            arrayIndex = base.BindPropertyInstanceReferences(arrayIndex);
            mUnitTypeExpression = (EnumPropertyItem)propertyGroup[arrayIndex++];
            mNumericExpression = (ExpressionProperty)propertyGroup[arrayIndex++];
            mDataSourceProperty = propertyGroup[arrayIndex++];
            mCategoryProperty = propertyGroup[arrayIndex++];
            mDataItemProperty = propertyGroup[arrayIndex++];
            return arrayIndex;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
        {
            return new OutputStatisticRunSpace(parent, run, this);
        }

        public override int IconIndex => 7;
    }

    /// <summary>
    /// Evaluates and reports one statistic per run and supplies the names under which that
    /// statistic appears in results.
    /// </summary>
    internal class OutputStatisticRunSpace : ElementRunSpace, IResultsIdentity
    {
        private readonly OutputStatisticElement mDefinition;
        /// <summary>
        /// Collectors registered through AddDependent; the list is created on first use and dropped
        /// by Clear.
        /// </summary>
        private List<TallyCollector> mDependents;

        public OutputStatisticRunSpace(ObjectRunSpace parent, SimulationRun run, Element definition) : base(parent, run, definition)
        {
            mDefinition = Definition as OutputStatisticElement;
        }

        /// <summary>
        /// Evaluates the expression on every call in the context of the parent object, so the value
        /// reflects the model state at the moment of the call.
        /// </summary>
        public double ComputeValue()
        {
            return mDefinition.GetNumericExpression().NumberAsDouble(this, ParentObjectRunSpace2);
        }

        internal void AddDependent(TallyCollector dependent)
        {
            // The list is created lazily, so run spaces with no dependents never allocate it.
            if (mDependents == null)
            {
                mDependents = new List<TallyCollector>();
            }
            mDependents.Add(dependent);
        }

        internal void RemoveDependent(TallyCollector dependent)
        {
            // Removing before any dependent was added, or after Clear, does nothing.
            if (mDependents != null)
            {
                mDependents.Remove(dependent);
            }
        }

        /// <summary>
        /// Units come from UnitType, which is set only in Initialize at the start element.
        /// </summary>
        public override DorvetecEnums.UnitType DynamicUnits => UnitType;

        public override void GetReportedStatistics(IStatisticsArchive handler)
        {
            // Nothing is reported unless IsReportable allows it. The value is computed at report
            // time and filed under the data item, category and data source fixed during
            // initialization.
            if (IsReportable())
            {
                handler.ReportStatistic(ResultsDataItem, StatisticGroup.Value, ResultsCategory, (IDataSourceInfoProvider)this, ComputeValue(), ResultsDataSource, StatisticFlag.Member1, UnitType);
            }
        }

        public override void Initialize(bool isInStartElement, bool isInEndElement)
        {
            base.Initialize(isInStartElement, isInEndElement);
            // Units and names are resolved once here and kept for the whole run.
            if (isInStartElement)
            {
                UnitType = (DorvetecEnums.UnitType)mDefinition.GetUnitTypeExpression().GetEnumValue(this, ParentObjectRunSpace2);

                // Evaluate data source
                ResultsDataSource = mDefinition.GetDataSourceProperty().GetStringValue(this, ParentObjectRunSpace2).Trim(new char[] { '"', ' ', '\t' });
                // Quotes, spaces and tabs are stripped from the two ends only, so an entry typed
                // with surrounding quotes as "Line A" becomes Line A. An entry left blank falls
                // back to the element's own name.
                if (string.IsNullOrEmpty(ResultsDataSource))
                {
                    ResultsDataSource = Name;
                }

                // Evaluate category
                ResultsCategory = mDefinition.GetCategoryProperty().GetStringValue(this, ParentObjectRunSpace2).Trim(new char[] { '"', ' ', '\t' });
                // A blank category falls back to StatisticSubject.Default.
                if (string.IsNullOrEmpty(ResultsCategory))
                {
                    ResultsCategory = StatisticSubject.Default;
                }

                // Evaluate data
                ResultsDataItem = mDefinition.GetDataItemProperty().GetStringValue(this, ParentObjectRunSpace2).Trim(new char[] { '"', ' ', '\t' });
                // The flag is taken before the name is replaced with the default, so
                // IsDefaultedResultsDataItem still shows that no data item was given.
                IsDefaultedResultsDataItem = string.IsNullOrEmpty(ResultsDataItem);
                if (IsDefaultedResultsDataItem)
                {
                    // default to the data item value type
                    ResultsDataItem = QueueStatisticNames.Value;
                }

                //Get the data source info
                DataSourceInfo dataSourceInfo = GetStatisticsDataSourceInfo(ResultsDataSource);
                // Object type, object name and full data source all come from the info looked up
                // for the final data source string, so a defaulted source is looked up by the
                // element's name.
                ResultsObjectType = dataSourceInfo.Units;
                ResultsObjectName = dataSourceInfo.Description;
                ResultsFullDataSource = dataSourceInfo.Title;
            }
        }

        public override void Clear(ResultKind mode)
        {
            // Dropping the list means dependents must register again after a clear.
            mDependents = null;
            base.Clear(mode);
        }

        #region IResultsIdentity Members

        public DorvetecEnums.UnitType UnitType { get; private set; }

        public string ResultsObjectType { get; private set; }

        public string ResultsObjectName { get; private set; }

        public string ResultsDataSource { get; private set; }

        public string ResultsFullDataSource { get; private set; }

        public string ResultsCategory { get; private set; }

        public string ResultsDataItem { get; private set; }

        public string LoggingDisplayCategory => string.Empty;

        public bool IsDefaultedResultsDataItem { get; private set; }

        #endregion IResultsIdentity Members
    }
}
