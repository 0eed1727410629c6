/*
 * Defines a workflow step that attaches storage areas or storage bins to a parent storage area,
 * one attachment per row of a repeating property. The definition class builds the property schema
 * once: a repeating group whose five child properties are split between a General and an Advanced
 * editor group. CreateInstance hands out instances that are bound to that schema. The instance
 * binds the repeating group by name, then Execute walks its rows in order. It skips a row whose
 * skip condition is positive or whose references do not resolve, and adds the rest to the parent
 * area. After the last row the token always leaves through the primary exit.
 */
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Storage;
using App.Tokens;
using ValueProviders;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
	#region StepDefinition

	/// <summary>
	/// Definition of the AddStorageLocations step.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Regular")]
	class AddStorageLocationsStep : TypedStep<AddStorageLocationsStep>
	{
		/// <summary>
		/// Builds the repeating group StorageLocationAdditions and its child definitions, which are
		/// the per-row columns. The two PropertyGroups only decide which editor category each
		/// column appears under: General is expanded at first and Advanced is collapsed.
		/// </summary>
		public AddStorageLocationsStep(ModelContext context) : base("AddStorageLocations", context)
		{
			this.SetDescription(ResourceStrings.AddStorageLocationsStepDescription());
			RepeatingPropertyDefinition storageLocationAdditions;
			storageLocationAdditions = new RepeatingPropertyDefinition("StorageLocationAdditions", this);
			storageLocationAdditions.DisplayName = ResourceStrings.StorageLocationAdditionsDisplayName();
			storageLocationAdditions.Description = ResourceStrings.StorageLocationAdditionsDescription();
			storageLocationAdditions.CategoryName = ResourceStrings.CategoryBehavior();
			storageLocationAdditions.RequiredValue = false;
			PropertyGroup generalGroup;
			generalGroup = new PropertyGroup();
			generalGroup.Name = ResourceStrings.CategoryGeneral();
			generalGroup.Description = ResourceStrings.CategoryGeneral();
			generalGroup.InitiallyExpanded = true;
			storageLocationAdditions.ChildDefinitions.AddGroup(generalGroup);
			PropertyGroup advancedGroup;
			advancedGroup = new PropertyGroup();
			advancedGroup.Name = ResourceStrings.CategoryAdvanced();
			advancedGroup.Description = ResourceStrings.CategoryAdvanced();
			advancedGroup.InitiallyExpanded = false;
			storageLocationAdditions.ChildDefinitions.AddGroup(advancedGroup);
			ElementReferenceProperty parentStorageAreaName;
			// The parent reference is typed to ChildStorageLocation, yet Execute acts only when
			// the resolved element is a StorageGroup. Any other element makes that row a no-op.
			parentStorageAreaName = new ElementReferenceProperty("ParentStorageAreaName", typeof(ChildStorageLocation));
			parentStorageAreaName.DisplayName = ResourceStrings.ParentStorageAreaNameDisplayName();
			parentStorageAreaName.Description = ResourceStrings.ParentStorageAreaNameDescription();
			parentStorageAreaName.CategoryName = generalGroup.Name;
			parentStorageAreaName.DefaultString = string.Empty;
			parentStorageAreaName.RequiredValue = false;
			EnumPropertyDefinition childStorageLocationType;
			// Chooses which of the two child reference fields applies. Its default is Area, which
			// is also the value Execute tests to take the area branch.
			childStorageLocationType = new EnumPropertyDefinition("ChildStorageLocationType", typeof(DorvetecEnums.StorageLocationType));
			childStorageLocationType.DisplayName = ResourceStrings.ChildStorageLocationTypeDisplayName();
			childStorageLocationType.Description = ResourceStrings.ChildStorageLocationTypeDescription();
			childStorageLocationType.CategoryName = generalGroup.Name;
			childStorageLocationType.DefaultString = DorvetecEnums.StorageLocationType.Area.ToString();
			ElementReferenceProperty childStorageAreaName;
			childStorageAreaName = new ElementReferenceProperty("ChildStorageAreaName", typeof(ChildStorageLocation));
			childStorageAreaName.DisplayName = ResourceStrings.ChildStorageAreaNameDisplayName();
			childStorageAreaName.Description = ResourceStrings.ChildStorageAreaNameDescription();
			childStorageAreaName.CategoryName = generalGroup.Name;
			childStorageAreaName.DefaultString = string.Empty;
			childStorageAreaName.RequiredValue = false;
			// The child area field is switched on the type property and applies when its numeric
			// value equals 0.0. The bin field below uses 1.0, so the two fields never apply at the
			// same time.
			childStorageAreaName.SwitchProperty = (NumericPropertyDefinition) childStorageLocationType;
			childStorageAreaName.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
			childStorageAreaName.SetSwitchNumericValue(0.0);
			ElementReferenceProperty childStorageBinName;
			childStorageBinName = new ElementReferenceProperty("ChildStorageBinName", typeof(StorageBinInstance));
			childStorageBinName.DisplayName = ResourceStrings.ChildStorageBinNameDisplayName();
			childStorageBinName.Description = ResourceStrings.ChildStorageBinNameDescription();
			childStorageBinName.CategoryName = generalGroup.Name;
			childStorageBinName.DefaultString = string.Empty;
			childStorageBinName.RequiredValue = false;
			childStorageBinName.SwitchProperty = (NumericPropertyDefinition) childStorageLocationType;
			childStorageBinName.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
			childStorageBinName.SetSwitchNumericValue(1.0);
			ExpressionPropertyDefinition skipCondition;
			skipCondition = new ExpressionPropertyDefinition("SkipStorageLocationAdditionCondition");
			skipCondition.DisplayName = ResourceStrings.SkipStorageLocationAdditionConditionDisplayName();
			skipCondition.Description = ResourceStrings.SkipStorageLocationAdditionConditionDescription();
			skipCondition.CategoryName = advancedGroup.Name;
			skipCondition.DefaultString = string.Empty;
			skipCondition.RequiredValue = false;
			// Execute reads these children by slot position: 0 parent, 1 type, 2 child area, 3
			// child bin, 4 skip condition. This Add order must stay in step with the GetSlot
			// indexes.
			storageLocationAdditions.ChildDefinitions.Add(parentStorageAreaName);
			storageLocationAdditions.ChildDefinitions.Add(childStorageLocationType);
			storageLocationAdditions.ChildDefinitions.Add(childStorageAreaName);
			storageLocationAdditions.ChildDefinitions.Add(childStorageBinName);
			storageLocationAdditions.ChildDefinitions.Add(skipCondition);
			GetPropertyDefinitions().Add(storageLocationAdditions);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new AddStorageLocationsStepInstance(name, this.Context);
		}
	}

	#endregion StepDefinition

	#region StepInstance

	/// <summary>
	/// Run-time instance of the step. It holds only the bound repeating group and does all its work
	/// in Execute.
	/// </summary>
	class AddStorageLocationsStepInstance : DefinitionBase<AddStorageLocationsStep>
	{
		private RepeatGroup storageLocationAdditions;

		public AddStorageLocationsStepInstance(string instanceName, ModelContext context) : base(instanceName, context)
		{ }

		protected override void BindToPropertyInstances()
		{
			// Binds by the exact property name used in the definition. The hard cast throws here
			// if a property of another type carries that name.
			this.StorageLocationAdditions = (RepeatGroup) propertyGroup.FindProperty(p => p.Name == "StorageLocationAdditions", RuleOrigin.Definition);
			base.BindToPropertyInstances();
		}

		public RepeatGroup StorageLocationAdditions
		{
			get { return storageLocationAdditions; }
			private set { storageLocationAdditions = value; }
		}

		public override void Execute(TokenRunSpace token)
		{
			int idx = 0;
			// The row count is taken once before the loop. With zero rows the token goes straight
			// to the primary exit.
			int n = this.StorageLocationAdditions.GetRowCount(token, token.ParentObjectRunSpace2, (ElementRunSpace) null);
			// The for header has no increment, so the index is advanced by hand on every path,
			// including each continue. Dropping one of those increments would loop on the same row
			// forever.
			for (; idx < n;)
			{
				// The row cursor is disposed at the end of each pass, also when a continue leaves
				// the block early.
				using (TableCellCursor rowProps = this.StorageLocationAdditions.GetRow(idx, token, token.ParentObjectRunSpace2, (ElementRunSpace) null, DefinitionKind.Instance))
				{
					ResolvedSlot<ExpressionProperty> skipAssignmentConditionPropertyInstance;
					ResolvedSlot<EnumPropertyItem> tmp;
					skipAssignmentConditionPropertyInstance = rowProps.GetSlot<ExpressionProperty>(4);
					// A skip value above zero, for example 1, skips the row before any reference
					// is resolved. Zero or a negative value lets the row through.
					if ((double) skipAssignmentConditionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, idx) > 0)
					{
						idx = idx + 1;
						continue;
					}
					ResolvedSlot<ObjectReferenceProperty> parentStorageAreaNamePropertyInstance;
					parentStorageAreaNamePropertyInstance = rowProps.GetSlot<ObjectReferenceProperty>(0);
					StorageGroup parentStorageArea;
					// The as test means an element that is not a StorageGroup yields null, and the
					// row is then skipped rather than throwing.
					parentStorageArea = (ElementRunSpace)parentStorageAreaNamePropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, idx) as StorageGroup;
					if (parentStorageArea == null)
					{
						idx = idx + 1;
						continue;
					}
					tmp = rowProps.GetSlot<EnumPropertyItem>(1);
					// Any type other than Area falls through to the bin branch, so the enum is
					// treated as two-way here.
					if ((DorvetecEnums.StorageLocationType) tmp.EvaluateEnum(token, token.ParentObjectRunSpace2, idx) == DorvetecEnums.StorageLocationType.Area)
					{
						ResolvedSlot<ObjectReferenceProperty> childStorageAreaNamePropertyInstance;
						string logMessage;
						StorageGroup childStorageArea;
						childStorageAreaNamePropertyInstance = rowProps.GetSlot<ObjectReferenceProperty>(2);
						// A null area from the resolver drops the row silently, and no trace is
						// written for it.
						childStorageArea = ElementResolver.ResolveSpecificElementProperty<StorageGroup, ObjectReferenceProperty>(token, childStorageAreaNamePropertyInstance, idx, false, false);
						if (childStorageArea == null)
						{
							idx = idx + 1;
							continue;
						}
						// The message is formatted only when the token's trace flag is set, with
						// the child name as the first argument and the parent name as the second.
						if (token.TraceFlag)
						{
							logMessage = string.Format(ResourceStrings.TraceAddingStorageArea(), childStorageArea.HierarchicalName, parentStorageArea.HierarchicalName);
							token.traceMethod(token, ExperimentPhase.Member0, logMessage);
						}
						// Reached only after both parent and child have resolved. The bin branch
						// below does the same with AddChildItem.
						parentStorageArea.AddChildGroup(childStorageArea);
					}
					else
					{
						ResolvedSlot<ObjectReferenceProperty> childStorageBinNamePropertyInstance;
						string logMessage;
						StorageRunSpaceBase childStorageBin;
						childStorageBinNamePropertyInstance = rowProps.GetSlot<ObjectReferenceProperty>(3);
						// Bins are resolved as the broader StorageRunSpaceBase, although the
						// property definition restricts the reference to StorageBinInstance.
						childStorageBin = ElementResolver.ResolveSpecificElementProperty<StorageRunSpaceBase, ObjectReferenceProperty>(token, childStorageBinNamePropertyInstance, idx, false, false);
						if (childStorageBin == null)
						{
							idx = idx + 1;
							continue;
						}
						if (token.TraceFlag)
						{
							logMessage = string.Format(ResourceStrings.TraceAddingStorageBin(), childStorageBin.HierarchicalName, parentStorageArea.HierarchicalName);
							token.traceMethod(token, ExperimentPhase.Member0, logMessage);
						}
						parentStorageArea.AddChildItem(childStorageBin);
					}
					idx = idx + 1;
				}
			}
			// Reached after every row, whatever was skipped; this step declares no second exit.
			this.PrimaryExit.Proceed(token, false);
		}
	}

	#endregion
}
