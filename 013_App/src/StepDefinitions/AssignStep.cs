/*
 * Defines a step that writes values to state variables: one top-level assignment, followed by any
 * number of rows of a repeating group, each row with its own skip condition. The instance binds
 * the three top-level properties by name. Execute routes the single assignment and every row
 * through PerformAssignment, which checks the skip condition, resolves the target, evaluates the
 * value and assigns it. While walking the rows, Execute watches the calendar for a newly requested
 * break and raises at most one runtime warning. GetStaticExitRoutingFor can report the exit
 * without running the step when the target is constant and there are no rows.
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
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using GalteZa;
using ValueProviders;

namespace StepDefinitions
{
	#region StepDefinition

	/// <summary>
	/// Definition of the Assign step.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Common Steps")]
	class AssignStep : TypedStep<AssignStep>
	{
		public AssignStep(ModelContext context) : base("Assign", context)
		{
			this.SetDescription(ResourceStrings.AssignStepDescription());
			StateReferenceProperty stateVariableName;
			ExpressionPropertyDefinition newValue;
			RepeatingPropertyDefinition assignments;
			stateVariableName = new StateReferenceProperty("StateVariableName");
			stateVariableName.DisplayName = ResourceStrings.StateVariableNameDisplayName();
			stateVariableName.Description = ResourceStrings.StateVariableNameDescription();
			stateVariableName.CategoryName = ResourceStrings.CategoryBehavior();
			stateVariableName.DefaultString = string.Empty;
			stateVariableName.RequiredValue = false;
			// Marks the reference as a target that may be written, not only read.
			stateVariableName.SetIsAssignable(true);
			newValue = new ExpressionPropertyDefinition("NewValue");
			newValue.DisplayName = ResourceStrings.NewValueDisplayName();
			newValue.Description = ResourceStrings.NewValueDescription();
			newValue.CategoryName = ResourceStrings.CategoryBehavior();
			newValue.DefaultString = "0.0";
			newValue.RequiredValue = false;
			// Ties the expression's unit type to whichever state variable is selected.
			newValue.SetUnitTypeProperty(stateVariableName);
			assignments = new RepeatingPropertyDefinition("Assignments", this);
			assignments.DisplayName = ResourceStrings.AssignmentsDisplayName();
			assignments.Description = ResourceStrings.AssignmentsDescription();
			assignments.CategoryName = ResourceStrings.CategoryBehavior();
			assignments.RequiredValue = false;
			PropertyGroup behaviorGroup;
			behaviorGroup = new PropertyGroup();
			behaviorGroup.Name = ResourceStrings.CategoryBehavior();
			behaviorGroup.Description = ResourceStrings.CategoryBehavior();
			behaviorGroup.InitiallyExpanded = true;
			PropertyGroup advancedGroup;
			advancedGroup = new PropertyGroup();
			advancedGroup.Name = ResourceStrings.CategoryAdvanced();
			advancedGroup.Description = ResourceStrings.CategoryAdvanced();
			advancedGroup.InitiallyExpanded = false;
			// The groups only place the row columns in the editor: Behavior opens expanded and
			// Advanced collapsed.
			assignments.ChildDefinitions.AddGroup(behaviorGroup);
			assignments.ChildDefinitions.AddGroup(advancedGroup);
			StateReferenceProperty rowStateVariableName;
			ExpressionPropertyDefinition rowNewValue;
			ExpressionPropertyDefinition rowSkipCondition;
			rowStateVariableName = new StateReferenceProperty("AssignmentsStateVariableName");
			rowStateVariableName.DisplayName = ResourceStrings.StateVariableNameDisplayName();
			rowStateVariableName.Description = ResourceStrings.StateVariableNameDescription();
			rowStateVariableName.CategoryName = behaviorGroup.Name;
			rowStateVariableName.DefaultString = string.Empty;
			rowStateVariableName.RequiredValue = false;
			rowStateVariableName.SetIsAssignable(true);
			rowNewValue = new ExpressionPropertyDefinition("AssignmentsNewValue");
			rowNewValue.DisplayName = ResourceStrings.NewValueDisplayName();
			rowNewValue.Description = ResourceStrings.NewValueDescription();
			rowNewValue.CategoryName = behaviorGroup.Name;
			rowNewValue.DefaultString = "0.0";
			rowNewValue.RequiredValue = false;
			rowNewValue.SetUnitTypeProperty(rowStateVariableName);
			rowSkipCondition = new ExpressionPropertyDefinition("AssignmentsSkipAssignmentCondition");
			rowSkipCondition.DisplayName = ResourceStrings.SkipAssignmentConditionDisplayName();
			rowSkipCondition.Description = ResourceStrings.SkipAssignmentConditionDescription();
			rowSkipCondition.CategoryName = advancedGroup.Name;
			rowSkipCondition.DefaultString = string.Empty;
			rowSkipCondition.RequiredValue = false;
			// Execute reads rows by slot: 0 state variable, 1 new value, 2 skip condition. This
			// Add order must match those indexes.
			assignments.ChildDefinitions.Add(rowStateVariableName);
			assignments.ChildDefinitions.Add(rowNewValue);
			assignments.ChildDefinitions.Add(rowSkipCondition);
			// The single StateVariableName and NewValue pair sits beside the repeating group at
			// top level, and Execute runs it before any row.
			GetPropertyDefinitions().Add(stateVariableName);
			GetPropertyDefinitions().Add(newValue);
			GetPropertyDefinitions().Add(assignments);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new AssignStepInstance(name, this.Context);
		}
	}

	#endregion StepDefinition

	#region StepInstance

	class AssignStepInstance : DefinitionBase<AssignStep>
	{
		private StateReference stateVariableName;
		private ExpressionProperty newValue;
		private RepeatGroup assignments;

		public AssignStepInstance(string instanceName, ModelContext context) : base(instanceName, context)
		{
		}

		protected override void BindToPropertyInstances()
		{
			this.StateVariableName = propertyGroup.FindProperty(p => p.Name == "StateVariableName", RuleOrigin.Definition) as StateReference;
			this.NewValue = propertyGroup.FindProperty(p => p.Name == "NewValue", RuleOrigin.Definition) as ExpressionProperty;
			this.Assignments = propertyGroup.FindProperty(p => p.Name == "Assignments", RuleOrigin.Definition) as RepeatGroup;
			base.BindToPropertyInstances();
		}

		public StateReference StateVariableName
		{
			get { return stateVariableName; }
			private set { stateVariableName = value; }
		}

		public ExpressionProperty NewValue
		{
			get { return newValue; }
			private set { newValue = value; }
		}

		public RepeatGroup Assignments
		{
			get { return assignments; }
			private set { assignments = value; }
		}

		public override void Execute(TokenRunSpace token)
		{
			// The top-level pair has no skip condition, so ResolvedSlot.Empty is passed and fails
			// the HasValue test. The index -1 marks the assignment as outside the repeating group.
			this.PerformAssignment(token, new ResolvedSlot<StateReference>(this.StateVariableName), new ResolvedSlot<ExpressionProperty>(this.NewValue), ResolvedSlot<ExpressionProperty>.Empty, -1);
			bool warned;
			CalendarCore calendar;
			bool wasBreakRequested;
			int row;
			int count;
			warned = false;
			calendar = token.GetTimeSource();
			// Remembering whether a break was already pending on entry lets the loop warn only
			// about a break that appears while the rows run.
			wasBreakRequested = calendar.IsBreakRequested();
			count = this.Assignments.GetRowCount(token, token.ParentObjectRunSpace2, (ElementRunSpace) null);
			for (row = 0; row < count;)
			{
				// The warned flag limits this to one warning per execution, even if several rows
				// run after the break.
				if (calendar.IsBreakRequested() && !warned && !wasBreakRequested)
				{
					warned = true;
					string location;
					// Uses the breakpoint's location when the break source is a Breakpoint;
					// otherwise it uses a fixed placeholder text.
					location = (calendar.BreakSource as Breakpoint)?.Location ?? "[Unkown]";
					if (calendar.BreakSource is StepBase)
					{
						StepBase step;
						step = calendar.BreakSource as StepBase;
						// The format puts the process first: a step named Assign1 in a process
						// named Main gives Main.Assign1.
						location = string.Format("{1}.{0}", step.InstanceName, step.Process.InstanceName);
					}
					((ElementRunSpace) token).GetRunSpaceContext().runtimeWarningHandler(token.ParentLink, new RuntimeWarning("InlineProcessBreakpointProblem"), token, ResourceStrings.InlineProcessBreakpointProblemTitle(), string.Format(ResourceStrings.InlineProcessBreakpointProblemMessage(), InstanceName, token.GetStartingObject().HierarchicalName, location), (string) null);
				}
				// The cursor lives only for this row's assignment. The row index is passed so that
				// expressions evaluate against the current row.
				using (TableCellCursor rowProps = this.Assignments.GetRow(row, token, token.ParentObjectRunSpace2, (ElementRunSpace) null, DefinitionKind.Instance))
					this.PerformAssignment(token, rowProps.GetSlot<StateReference>(0), rowProps.GetSlot<ExpressionProperty>(1), rowProps.GetSlot<ExpressionProperty>(2), row);
				row = row + 1;
			}
			this.PrimaryExit.Proceed(token, false);
		}

		/// <summary>
		/// Returns without assigning when the skip condition is above zero or the resolved
		/// reference's Kind is non-zero. Only Kind 0 goes on to evaluate the value and assign it.
		/// </summary>
		private void PerformAssignment(TokenRunSpace token, ResolvedSlot<StateReference> stateVariableNamePropertyInstance, ResolvedSlot<ExpressionProperty> newValuePropertyInstance, ResolvedSlot<ExpressionProperty> skipAssignmentConditionPropertyInstance, int repeatGroupIndex)
		{
			App.Expressions3.StateReference sa;
			PropertyInstance.PropertyValue nv;
			// HasValue is checked first, so an empty slot is never evaluated. A value of 1 skips
			// the assignment; 0 or below lets it proceed.
			if (skipAssignmentConditionPropertyInstance.HasValue() && (double) skipAssignmentConditionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, repeatGroupIndex) > 0)
				return;
			sa = ElementResolver.ResolveChangeoverMatrixByProperty(token, stateVariableNamePropertyInstance, repeatGroupIndex);
			if ((int) sa.Kind != 0)
				return;
			// The value expression runs only after the target has resolved, so a skipped or
			// unresolved target never evaluates it.
			nv = newValuePropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, repeatGroupIndex);
			StateVariableAssigner.Assign(token, stateVariableNamePropertyInstance, sa, (ExpressionValue) nv);
		}

		protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace linkRequestPerspective)
		{
			try
			{
				// Reports MainExit only when the top-level reference is constant for this
				// perspective and the repeating group has zero rows. Otherwise the base class
				// decides.
				if (((PropertyInstance) this.StateVariableName).IsConstantFor(linkRequestPerspective) && this.Assignments.GetRowCount((IRunSpaceContext) null, linkRequestPerspective, (ElementRunSpace) null) == 0)
					return StepBase.ExitRouting.MainExit;
			}
			catch (DorvetecRuntimeException)
			{
			}
			return base.GetStaticExitRoutingFor(linkRequestPerspective);
		}
	}

	#endregion
}
