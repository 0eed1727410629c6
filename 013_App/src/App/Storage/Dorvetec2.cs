/*
 * Declares the task sequence element type. Its definition builds the editable properties, and its
 * element binds them and creates the run space. TaskSequenceDefinition's constructor registers
 * five properties: a precedence method, a repeating table of tasks, a repeating table of loopback
 * branches, a task logging flag and a notification type for invalid dependencies. Several task and
 * loopback fields are tied to the precedence method or the branch type through switch settings, so
 * which fields a row shows depends on those choices. TaskSequenceElement reads its property
 * instances back by position, and files whose version is below 154 are loaded with its loopback
 * flag set to true.
 */
namespace App.Storage;

using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInRegistry;

#region Task Sequence

	#region Template

	/// <summary>
	/// Describes the TaskSequence element type and produces its instances. ElementType and
	/// RunSpaceType name the classes that CreateInstance and CreateElementRunSpace actually build.
	/// </summary>
	class TaskSequenceDefinition : global::App.Elements.ElementDefinitionBase
	{
		public TaskSequenceDefinition(global::AgentStatistics.ModelContext context):base("TaskSequence", context)
		{
			this.SetDescription(ResourceStrings.TaskSequenceDescription());
			// The numeric value of this property drives the switches on the ID, sequence,
			// predecessor and successor fields below. It defaults to SequenceNumberMethod.
			EnumPropertyDefinition precedenceMethod = new EnumPropertyDefinition("TaskPrecedenceMethod", typeof(TaskPrecedenceMethod));
			precedenceMethod.DisplayName = ResourceStrings.TaskPrecedenceMethodDisplayName();
			precedenceMethod.Description = ResourceStrings.TaskPrecedenceMethodDescription();
			precedenceMethod.CategoryName = ResourceStrings.TaskLogicCategory();
			precedenceMethod.DefaultString = TaskPrecedenceMethod.SequenceNumberMethod.ToString();
			// An optional repeating table with one row per task. Its children are declared below
			// and added in a fixed order once all of them are built.
			global::App.Properties.RepeatingPropertyDefinition tasks = new global::App.Properties.RepeatingPropertyDefinition("Tasks", this);
			tasks.DisplayName = ResourceStrings.TasksDisplayName();
			tasks.Description = ResourceStrings.TasksDescription();
			tasks.CategoryName = ResourceStrings.TaskLogicCategory();
			tasks.RequiredValue = false;
			// The group's name doubles as its description. Each task field sets its CategoryName
			// to this name so that it falls under the group.
			ValueProviders.PropertyGroup newTaskGroup = new ValueProviders.PropertyGroup();
			newTaskGroup.Name = ResourceStrings.TaskGroupName();
			newTaskGroup.Description = ResourceStrings.TaskGroupName();
			newTaskGroup.InitiallyExpanded = true;
			ValueProviders.PropertyGroup taskGroup = newTaskGroup;
			tasks.ChildDefinitions.AddGroup(taskGroup);
			global::App.Properties.NumericPropertyDefinition newTaskIdNumber = new global::App.Properties.NumericPropertyDefinition("TaskIDNumber", Dorvetec.DorvetecEnums.NumericDataType.Integer);
			newTaskIdNumber.DisplayName = ResourceStrings.TaskIdNumberDisplayName();
			newTaskIdNumber.Description = ResourceStrings.TaskIdNumberDescription();
			newTaskIdNumber.CategoryName = taskGroup.Name;
			newTaskIdNumber.DefaultString = 1.ToString();
			global::App.Properties.NumericPropertyDefinition taskIdNumber = newTaskIdNumber;
			// The ID number shows for any nonzero precedence value, while the sequence number
			// below shows only for 0. So each row offers exactly one of the two ways of
			// identifying a task.
			taskIdNumber.SwitchProperty = precedenceMethod;
			taskIdNumber.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			taskIdNumber.SetSwitchValue(0);
			// The sequence number defaults to 10, against 1 for the ID number.
			global::App.Tables.SequenceNumberDefinition newSequenceNumber = new global::App.Tables.SequenceNumberDefinition("TaskSequenceNumber");
			newSequenceNumber.DisplayName = ResourceStrings.TaskSequenceNumberDisplayName();
			newSequenceNumber.Description = ResourceStrings.TaskSequenceNumberDescription();
			newSequenceNumber.CategoryName = taskGroup.Name;
			newSequenceNumber.DefaultString = 10.ToString();
			newSequenceNumber.SwitchProperty = precedenceMethod;
			newSequenceNumber.SwitchNumericCondition = SwitchNumericConditions.Equal;
			newSequenceNumber.SetSwitchValue(0);
			global::App.Tables.SequenceNumberDefinition sequenceNumber = newSequenceNumber;
			// The task name is optional and empty by default.
			global::App.Model.PropertyDefinition taskName = new global::App.Model.PropertyDefinition("TaskName");
			taskName.DisplayName = ResourceStrings.TaskNameDisplayName();
			taskName.Description = ResourceStrings.TaskNameDescription();
			taskName.CategoryName = taskGroup.Name;
			taskName.DefaultString = String.Empty;
			taskName.RequiredValue = false;
			// The branch type defaults to Always. The condition field below switches on its value.
			EnumPropertyDefinition branchType = new EnumPropertyDefinition("TaskBranchType", typeof(TaskBranchType));
			branchType.DisplayName = ResourceStrings.TaskBranchTypeDisplayName();
			branchType.Description = ResourceStrings.TaskBranchTypeDescription();
			branchType.CategoryName = taskGroup.Name;
			branchType.DefaultString = TaskBranchType.Always.ToString();
			// The condition or probability is hidden while the branch type is 0, which is the
			// default Always, so the expression only matters once a branch type is chosen. Its
			// default "0.0" then means a zero condition or probability.
			global::App.Model.PropertyDefinition conditionOrProbability = new ExpressionPropertyDefinition("TaskConditionOrProbability");
			conditionOrProbability.DisplayName = ResourceStrings.TaskConditionOrProbabilityDisplayName();
			conditionOrProbability.Description = ResourceStrings.TaskConditionOrProbabilityDescription();
			conditionOrProbability.CategoryName = taskGroup.Name;
			conditionOrProbability.SwitchProperty = branchType;
			conditionOrProbability.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			conditionOrProbability.SetSwitchValue(0.0);
			conditionOrProbability.DefaultString = "0.0";
			// The process reference must point to a ProcessElement. It is optional, and it allows
			// neither input arguments nor return values.
			global::App.Elements.ElementReferenceProperty processName = new global::App.Elements.ElementReferenceProperty("TaskProcessName", typeof(App.Facility.ProcessElement));
			processName.DisplayName = ResourceStrings.TaskProcessNameDisplayName();
			processName.Description = ResourceStrings.TaskProcessNameDescription();
			processName.CategoryName = taskGroup.Name;
			processName.DefaultString = String.Empty;
			processName.RequiredValue = false;
			processName.AllowProcessInputArguments = false;
			processName.AllowProcessReturnValues = false;
			// Predecessors show only when the precedence value is 1, and successors only when it
			// is 2. For example, with value 1 a row shows the ID number and predecessors, and
			// hides the sequence number and successors.
			global::App.Experimentation.TaskListDefinition predecessors = new global::App.Experimentation.TaskListDefinition("TaskImmediatePredecessors");
			predecessors.DisplayName = ResourceStrings.TaskImmediatePredecessorsDisplayName();
			predecessors.Description = ResourceStrings.TaskImmediatePredecessorsDescription();
			predecessors.CategoryName = taskGroup.Name;
			predecessors.DefaultString = String.Empty;
			predecessors.RequiredValue = false;
			predecessors.SwitchProperty = precedenceMethod;
			predecessors.SwitchNumericCondition = SwitchNumericConditions.Equal;
			predecessors.SetSwitchValue(1);
			global::App.Experimentation.TaskListDefinition successors = new global::App.Experimentation.TaskListDefinition("TaskImmediateSuccessors");
			successors.DisplayName = ResourceStrings.TaskImmediateSuccessorsDisplayName();
			successors.Description = ResourceStrings.TaskImmediateSuccessorsDescription();
			successors.CategoryName = taskGroup.Name;
			successors.DefaultString = String.Empty;
			successors.RequiredValue = false;
			successors.SwitchProperty = precedenceMethod;
			successors.SwitchNumericCondition = SwitchNumericConditions.Equal;
			successors.SetSwitchValue(2);
			// Defaults to AnyEntityInProcess.
			EnumPropertyDefinition autoCancelTrigger = new EnumPropertyDefinition("TaskAutoCancelTrigger", typeof(TaskAutoCancelTrigger));
			autoCancelTrigger.DisplayName = ResourceStrings.TaskAutoCancelTriggerDisplayName();
			autoCancelTrigger.Description = ResourceStrings.TaskAutoCancelTriggerDescription();
			autoCancelTrigger.CategoryName = taskGroup.Name;
			autoCancelTrigger.DefaultString = TaskAutoCancelTrigger.AnyEntityInProcess.ToString();
			// The children are added after the group, in this order.
			tasks.ChildDefinitions.Add(taskIdNumber);
			tasks.ChildDefinitions.Add(sequenceNumber);
			tasks.ChildDefinitions.Add(taskName);
			tasks.ChildDefinitions.Add(branchType);
			tasks.ChildDefinitions.Add(conditionOrProbability);
			tasks.ChildDefinitions.Add(processName);
			tasks.ChildDefinitions.Add(predecessors);
			tasks.ChildDefinitions.Add(successors);
			tasks.ChildDefinitions.Add(autoCancelTrigger);
			// Loopback branches follow the same pattern as tasks: an optional repeating table with
			// its own expanded group.
			global::App.Properties.RepeatingPropertyDefinition loopbackBranches = new global::App.Properties.RepeatingPropertyDefinition("LoopbackBranches", this);
			loopbackBranches.DisplayName = ResourceStrings.LoopbackBranchesDisplayName();
			loopbackBranches.Description = ResourceStrings.LoopbackBranchesDescription();
			loopbackBranches.CategoryName = ResourceStrings.TaskLogicCategory();
			loopbackBranches.RequiredValue = false;
			ValueProviders.PropertyGroup newLoopbackGroup = new ValueProviders.PropertyGroup();
			newLoopbackGroup.Name = ResourceStrings.LoopbackGroupName();
			newLoopbackGroup.Description = ResourceStrings.LoopbackGroupName();
			newLoopbackGroup.InitiallyExpanded = true;
			ValueProviders.PropertyGroup loopbackGroup = newLoopbackGroup;
			loopbackBranches.ChildDefinitions.AddGroup(loopbackGroup);
			global::App.Properties.NumericPropertyDefinition newLoopbackFromId = new global::App.Properties.NumericPropertyDefinition("LoopbackFromTaskIDNumber", Dorvetec.DorvetecEnums.NumericDataType.Integer);
			newLoopbackFromId.DisplayName = ResourceStrings.LoopbackFromTaskIdNumberDisplayName();
			newLoopbackFromId.Description = ResourceStrings.LoopbackFromTaskIdNumberDescription();
			newLoopbackFromId.CategoryName = loopbackGroup.Name;
			newLoopbackFromId.DefaultString = 1.ToString();
			newLoopbackFromId.RequiredValue = false;
			global::App.Properties.NumericPropertyDefinition loopbackFromId = newLoopbackFromId;
			// The loopback ID fields use the same switch as the task ID number, shown for any
			// nonzero precedence value. The loopback sequence fields below show only for 0,
			// mirroring the task fields.
			loopbackFromId.SwitchProperty = precedenceMethod;
			loopbackFromId.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			loopbackFromId.SetSwitchValue(0);
			global::App.Properties.NumericPropertyDefinition newLoopbackToId = new global::App.Properties.NumericPropertyDefinition("LoopbackToTaskIDNumber", Dorvetec.DorvetecEnums.NumericDataType.Integer);
			newLoopbackToId.DisplayName = ResourceStrings.LoopbackToTaskIdNumberDisplayName();
			newLoopbackToId.Description = ResourceStrings.LoopbackToTaskIdNumberDescription();
			newLoopbackToId.CategoryName = loopbackGroup.Name;
			newLoopbackToId.DefaultString = 1.ToString();
			newLoopbackToId.RequiredValue = false;
			global::App.Properties.NumericPropertyDefinition loopbackToId = newLoopbackToId;
			loopbackToId.SwitchProperty = precedenceMethod;
			loopbackToId.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			loopbackToId.SetSwitchValue(0);
			global::App.Tables.SequenceNumberDefinition newLoopbackFromSequence = new global::App.Tables.SequenceNumberDefinition("LoopbackFromTaskSequenceNumber");
			newLoopbackFromSequence.DisplayName = ResourceStrings.LoopbackFromTaskSequenceNumberDisplayName();
			newLoopbackFromSequence.Description = ResourceStrings.LoopbackFromTaskSequenceNumberDescription();
			newLoopbackFromSequence.CategoryName = loopbackGroup.Name;
			newLoopbackFromSequence.DefaultString = 10.ToString();
			newLoopbackFromSequence.RequiredValue = false;
			newLoopbackFromSequence.SwitchProperty = precedenceMethod;
			newLoopbackFromSequence.SwitchNumericCondition = SwitchNumericConditions.Equal;
			newLoopbackFromSequence.SetSwitchValue(0);
			global::App.Tables.SequenceNumberDefinition loopbackFromSequence = newLoopbackFromSequence;
			global::App.Tables.SequenceNumberDefinition newLoopbackToSequence = new global::App.Tables.SequenceNumberDefinition("LoopbackToTaskSequenceNumber");
			newLoopbackToSequence.DisplayName = ResourceStrings.LoopbackToTaskSequenceNumberDisplayName();
			newLoopbackToSequence.Description = ResourceStrings.LoopbackToTaskSequenceNumberDescription();
			newLoopbackToSequence.CategoryName = loopbackGroup.Name;
			newLoopbackToSequence.DefaultString = 10.ToString();
			newLoopbackToSequence.RequiredValue = false;
			newLoopbackToSequence.SwitchProperty = precedenceMethod;
			newLoopbackToSequence.SwitchNumericCondition = SwitchNumericConditions.Equal;
			newLoopbackToSequence.SetSwitchValue(0);
			global::App.Tables.SequenceNumberDefinition loopbackToSequence = newLoopbackToSequence;
			// The loopback branch type defaults to None, where a task's branch type defaults to
			// Always.
			EnumPropertyDefinition loopbackBranchType = new EnumPropertyDefinition("LoopbackBranchType", typeof(LoopbackBranchType));
			loopbackBranchType.DisplayName = ResourceStrings.LoopbackBranchTypeDisplayName();
			loopbackBranchType.Description = ResourceStrings.LoopbackBranchTypeDescription();
			loopbackBranchType.CategoryName = loopbackGroup.Name;
			loopbackBranchType.DefaultString = LoopbackBranchType.None.ToString();
			// This condition sets no switch, so unlike the task condition it is not hidden by the
			// branch type. It also defaults to "0.0".
			global::App.Model.PropertyDefinition loopbackCondition = new ExpressionPropertyDefinition("LoopbackConditionOrProbability");
			loopbackCondition.DisplayName = ResourceStrings.LoopbackConditionOrProbabilityDisplayName();
			loopbackCondition.Description = ResourceStrings.LoopbackConditionOrProbabilityDescription();
			loopbackCondition.CategoryName = loopbackGroup.Name;
			loopbackCondition.DefaultString = "0.0";
			loopbackBranches.ChildDefinitions.Add(loopbackFromId);
			loopbackBranches.ChildDefinitions.Add(loopbackToId);
			loopbackBranches.ChildDefinitions.Add(loopbackFromSequence);
			loopbackBranches.ChildDefinitions.Add(loopbackToSequence);
			loopbackBranches.ChildDefinitions.Add(loopbackBranchType);
			loopbackBranches.ChildDefinitions.Add(loopbackCondition);
			// Task logging is off by default and sits under the advanced options.
			BooleanPropertyDefinition logTasks = new BooleanPropertyDefinition("LogTasks");
			logTasks.DisplayName = ResourceStrings.LogTasksDisplayName();
			logTasks.Description = ResourceStrings.LogTasksDescription();
			logTasks.CategoryName = ResourceStrings.AdvancedOptionsCategory();
			logTasks.DefaultString = false.ToString();
			// Invalid task dependencies are reported as a Warning unless this is changed.
			EnumPropertyDefinition invalidDependencyNotification = new EnumPropertyDefinition("InvalidTaskDependencyNotificationType", typeof(NotificationType));
			invalidDependencyNotification.DisplayName = ResourceStrings.InvalidTaskDependencyNotificationTypeDisplayName();
			invalidDependencyNotification.Description = ResourceStrings.InvalidTaskDependencyNotificationTypeDescription();
			invalidDependencyNotification.CategoryName = ResourceStrings.AdvancedOptionsCategory();
			invalidDependencyNotification.DefaultString = NotificationType.Warning.ToString();
			// The top-level properties are registered in this order: precedence method, tasks,
			// loopback branches, logging, notification.
			GetPropertyDefinitions().Add(precedenceMethod);
			GetPropertyDefinitions().Add(tasks);
			GetPropertyDefinitions().Add(loopbackBranches);
			GetPropertyDefinitions().Add(logTasks);
			GetPropertyDefinitions().Add(invalidDependencyNotification);
		}

		/// <summary>
		/// Every instance made here has private scope.
		/// </summary>
		public override global::App.Model.ObjectInstance CreateInstance(String name)
		{
			return new TaskSequenceElement(this, name, ElementScope.Private);
		}

		/// <summary>
		/// Looks up the definition cached for this type and context, creates an instance through
		/// it, and casts the result. The cast holds because CreateInstance always returns a
		/// TaskSequenceElement.
		/// </summary>
		public static TaskSequenceElement CreateTaskSequence(String name, global::AgentStatistics.ModelContext context)
		{
			return (TaskSequenceElement)global::App.Elements.ElementDefinitionBase.GetCachedDefinition(typeof(TaskSequenceDefinition), context).CreateInstance(name);
		}

		public override global::System.Type ElementType
		{
			get
			{
				return typeof(TaskSequenceElement);
			}
		}

		public override global::System.Type RunSpaceType
		{
			get
			{
				return typeof(TaskSequenceRunSpace);
			}
		}
	}

	#endregion

	#region Element

	/// <summary>
	/// Holds the bound property instances of one task sequence. Each getter returns null until
	/// BindPropertyInstanceReferences has run.
	/// </summary>
	class TaskSequenceElement : global::App.Elements.Element
	{
		private EnumPropertyItem sequenceTypeSetting;

		public EnumPropertyItem SequenceTypeSetting()
		{
			return this.sequenceTypeSetting;
		}

		private void SetSequenceTypeSetting(EnumPropertyItem value)
		{
			this.sequenceTypeSetting = value;
		}

		private global::App.Properties.RepeatGroup predecessorsExpression;

		public global::App.Properties.RepeatGroup PredecessorsExpression()
		{
			return this.predecessorsExpression;
		}

		private void SetPredecessorsExpression(global::App.Properties.RepeatGroup value)
		{
			this.predecessorsExpression = value;
		}

		private global::App.Properties.RepeatGroup successorsExpression;

		public global::App.Properties.RepeatGroup SuccessorsExpression()
		{
			return this.successorsExpression;
		}

		private void SetSuccessorsExpression(global::App.Properties.RepeatGroup value)
		{
			this.successorsExpression = value;
		}

		private BooleanProperty loopbackFlagSetting;

		public BooleanProperty LoopbackFlagSetting()
		{
			return this.loopbackFlagSetting;
		}

		private void SetLoopbackFlagSetting(BooleanProperty value)
		{
			this.loopbackFlagSetting = value;
		}

		private EnumPropertyItem processNameSetting;

		public EnumPropertyItem ProcessNameSetting()
		{
			return this.processNameSetting;
		}

		private void SetProcessNameSetting(EnumPropertyItem value)
		{
			this.processNameSetting = value;
		}

		public TaskSequenceElement(TaskSequenceDefinition definition, String name, ElementScope scope):base(definition, name, scope)
		{
		
		}

		/// <summary>
		/// Reads five consecutive slots after those bound by the base class, and returns the next
		/// index. The order and the kinds must match the instances in the property group, or a cast
		/// throws InvalidCastException.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);
			this.SetSequenceTypeSetting((EnumPropertyItem)(object)this.propertyGroup[index++]);
			this.SetPredecessorsExpression((global::App.Properties.RepeatGroup)(object)this.propertyGroup[index++]);
			this.SetSuccessorsExpression((global::App.Properties.RepeatGroup)(object)this.propertyGroup[index++]);
			this.SetLoopbackFlagSetting((BooleanProperty)(object)this.propertyGroup[index++]);
			this.SetProcessNameSetting((EnumPropertyItem)(object)this.propertyGroup[index++]);
			return index;
		}

        public override int IconIndex
        {
			get
			{
				return 20;
			}
		}

		/// <summary>
		/// Builds the run space type that TaskSequenceDefinition.RunSpaceType reports.
		/// </summary>
		public override global::App.Elements.ElementRunSpace CreateElementRunSpace(global::App.Facility.ObjectRunSpace parent, SimulationRun run)
		{
			return new TaskSequenceRunSpace(parent, run, this);
		}

		/// <summary>
		/// The loopback flag is set to true before the base loading runs, and only for file
		/// versions below 154. A file of version 150 gets True, while one of version 154 keeps
		/// whatever the base logic leaves.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
		{
			if (context.GetFileVersion() < 154)
			{
				LoopbackFlagSetting().ValueString = BooleanType.True.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
	}

	#endregion

#endregion
