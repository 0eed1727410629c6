/*
 * Runs one task sequence for an owner object: it reads the sequence's task and loopback tables
 * into task, loopback and route-selector objects, links tasks by one of three precedence methods,
 * starts those without predecessors, and finishes once no task is executing. Every task state
 * change goes through OnTaskStateChanged, which adjusts the active, finished and cancelled
 * counters and schedules one shared check item whose handler runs CheckCompletion. The order is
 * pool Rent (which calls Initialize), BuildTaskSequence, then Start; finishing calls Dispose,
 * which hands the object to the pool, whose Return calls Reset. The task, loopback and selector
 * lists outlive each rental, and only entries below their cursors are live.
 */
namespace StepDefinitions
{
	internal sealed class TaskSequenceExecution : System.IDisposable


	{
		/// <summary>
		/// Task objects kept across rentals so they can be reused; entries at or beyond taskCursor
		/// are leftovers from an earlier run, and the lookups and linking code use positions in
		/// this list after it has been sorted.
		/// </summary>
		private readonly System.Collections.Generic.List<Entity2> tasks = new System.Collections.Generic.List<Entity2>();
		/// <summary>
		/// Taken from the task sequence in Initialize; supplies the run clock, pools and logs, and
		/// is cleared in Reset.
		/// </summary>
		private AddInRegistry.SimulationRun simulationRun;
		private App.Tokens.TokenRunSpace token;
		private App.Storage.TaskSequenceRunSpace taskSequence;
		private App.Facility.ObjectRunSpace ownerObject;
		private string label;
		/// <summary>
		/// Set true when the owner's initialized handler fires through OnOwnerInitialized, and
		/// false again in Reset.
		/// </summary>
		private bool isActive;
		private Dorvetec.DorvetecEnums.TaskPrecedenceMethod precedenceMethod;
		private App.Definitions.TableSource status;
		private App.Definitions.RefSetCache failureTarget;
		/// <summary>
		/// Filled from the element's LoopbackFlagSetting in BuildTaskSequence; while true,
		/// OnTaskStateChanged passes every state change to LogTask.
		/// </summary>
		private bool isCancelled;
		private int lastIndex;
		/// <summary>
		/// Chosen in BuildTaskSequence; decides how ReportMessage delivers a message.
		/// </summary>
		private Dorvetec.DorvetecEnums.NotificationType notificationType;
		private readonly Resources.ReadOnlyList<Entity2> taskView;
		/// <summary>
		/// Number of live entries in tasks; AddTask claims the slot at this index and Reset sets it
		/// back to 0.
		/// </summary>
		private int taskCursor;
		private readonly Resources.ReadOnlyList<AddInLoader.LoopbackBranch> loopbackView;
		private readonly System.Collections.Generic.List<AddInLoader.LoopbackBranch> loopbacks = new System.Collections.Generic.List<AddInLoader.LoopbackBranch>();
		/// <summary>
		/// Number of valid loopbacks; it advances only for branches that have both a from and a to
		/// task.
		/// </summary>
		private int loopbackCursor;
		/// <summary>
		/// Tasks left with no predecessor after LinkTasks; Start calls Start on each, and Reset
		/// clears the list.
		/// </summary>
		private readonly System.Collections.Generic.List<Entity2> initialTasks = new System.Collections.Generic.List<Entity2>();
		private int finishedCount;
		/// <summary>
		/// Cache for FindTaskIndexByNumber holding the first index found for an ID; it is valid
		/// only after the sort in BuildTaskSequence and is cleared by Reset, because indexes change
		/// when tasks are reordered.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<int, int> taskIndexByNumber = new System.Collections.Generic.Dictionary<int, int>();
		private readonly System.EventHandler<TaskStateChangedEventArgs> taskStateChangedHandler;
		/// <summary>
		/// Single scheduled item on the run clock whose handler is OnCheckDue; rented in
		/// Initialize, scheduled only when not already linked, and unscheduled and returned to the
		/// clock's pool in Reset.
		/// </summary>
		private AgentStatistics.ScheduledItem checkItem;
		private readonly Resources.ReadOnlyList<AddInLoader.RouteSelector> linkView;
		private readonly System.Collections.Generic.List<AddInLoader.RouteSelector> routes = new System.Collections.Generic.List<AddInLoader.RouteSelector>();
		private int linkCursor;
		/// <summary>
		/// Selector shared by each probabilistic task; AddTaskRoute fills it once per task and
		/// FindTaskLink reads it.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<Entity2, AddInLoader.RouteSelector> taskRoutes = new System.Collections.Generic.Dictionary<Entity2, AddInLoader.RouteSelector>();
		private readonly System.Collections.Generic.Dictionary<AddInLoader.LoopbackBranch, AddInLoader.RouteSelector> loopbackRoutes = new System.Collections.Generic.Dictionary<AddInLoader.LoopbackBranch, AddInLoader.RouteSelector>();
		/// <summary>
		/// Tasks that went from NotReady to Executing and have not yet finished, or been cancelled
		/// while executing; CheckCompletion finishes the sequence when this reaches 0.
		/// </summary>
		private int activeCount;
		private int cancelledCount;
		/// <summary>
		/// Cache for FindTaskIndexByKey, matching sequence numbers by their own equality.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<SequenceNumber, int> taskIndexByKey = new System.Collections.Generic.Dictionary<SequenceNumber, int>();
		private readonly AgentStatistics.BreakpointHandler checkHandler;
		private readonly System.EventHandler ownerDestroyedHandler;
		private readonly System.EventHandler ownerInitializedHandler;
		/// <summary>
		/// Link used by TaskSequenceExecutionPool to chain free objects; null while the object is
		/// rented.
		/// </summary>
		private TaskSequenceExecution nextInPool;
		/// <summary>
		/// The open log record of each task running while the sequence logs its tasks.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<Entity2, object> taskRecords = new System.Collections.Generic.Dictionary<Entity2, object>();


		/// <summary>
		/// Delegates are created once and kept in fields so the identical instance that Initialize
		/// or AddTask subscribes can be removed again, as Reset does for the owner handlers; the
		/// three read-only views are likewise built once over lists that live as long as the
		/// object.
		/// </summary>
		public TaskSequenceExecution()
		{
			this.taskStateChangedHandler = new System.EventHandler<TaskStateChangedEventArgs>(this.OnTaskStateChanged);
			this.ownerDestroyedHandler = new System.EventHandler(this.OnOwnerDestroyed);
			this.ownerInitializedHandler = new System.EventHandler(this.OnOwnerInitialized);
			this.checkHandler = new AgentStatistics.BreakpointHandler(this.OnCheckDue);
			this.taskView = Resources.ItemSetFactory.Create<Entity2>(this.tasks);
			this.loopbackView = Resources.ItemSetFactory.Create<AddInLoader.LoopbackBranch>(this.loopbacks);
			this.linkView = Resources.ItemSetFactory.Create<AddInLoader.RouteSelector>(this.routes);
		}


		/// <summary>
		/// Called by the pool on every rental. The run context comes from taskSequence, so it must
		/// not be null; ownerObject may be null, and then the label is the placeholder
		/// "&lt;destroyed object&gt;". simulationRun must be set first because the check item is
		/// rented from its model record.
		/// </summary>
		internal void Initialize(App.Tokens.TokenRunSpace token, App.Storage.TaskSequenceRunSpace taskSequence, App.Facility.ObjectRunSpace ownerObject, int lastIndex)
		{
			this.simulationRun = taskSequence.GetRunSpaceContext();
			this.SetToken(token);
			this.SetTaskSequence(taskSequence);
			this.SetOwnerObject(ownerObject);
			this.SetLabel(ownerObject?.HierarchicalName ?? "<destroyed object>");
			(this.GetOwnerObject() as AgentModel.Agent2)?.AddSizeIndexChangedHandler(this.ownerDestroyedHandler);
			(this.GetOwnerObject() as App.Containers.TravelingEntity)?.AddInitializedHandler(this.ownerInitializedHandler);
			this.SetLastIndex(lastIndex);
			// A new item is rented on each rental because Reset hands the previous one back to the
			// clock's pool; it starts inactive and calls OnCheckDue when due.
			this.checkItem = this.simulationRun.GetModelRecord().RentScheduledItem();
			this.checkItem.IsActive(false);
			this.checkItem.Handler(this.checkHandler);
		}


		[System.Runtime.CompilerServices.SpecialName]
		public App.Tokens.TokenRunSpace GetToken()
		{
			return this.token;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetToken(App.Tokens.TokenRunSpace value)
		{
			this.token = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public App.Storage.TaskSequenceRunSpace GetTaskSequence()
		{
			return this.taskSequence;
		}



		[System.Runtime.CompilerServices.SpecialName]
		private void SetTaskSequence(App.Storage.TaskSequenceRunSpace value)
		{
			this.taskSequence = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public App.Facility.ObjectRunSpace GetOwnerObject()
		{
			return this.ownerObject;
		}

		/// <summary>
		/// The object the task sequence runs for (the associated object), as the design tree and
		/// the AssociatedObject function read it.
		/// </summary>
		public App.Facility.ObjectRunSpace B()
		{
			return this.GetOwnerObject();
		}

		/// <summary>The associated object (B), under the name the TaskInfo.AssociatedObject function reads.</summary>
		public App.Facility.ObjectRunSpace GetAssociatedObject() => B();


		[System.Runtime.CompilerServices.SpecialName]
		private void SetOwnerObject(App.Facility.ObjectRunSpace value)
		{
			this.ownerObject = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public string GetLabel()
		{
			return this.label;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetLabel(string value)
		{
			this.label = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public bool IsActive()
		{
			return this.isActive;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetIsActive(bool value)
		{
			this.isActive = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.DorvetecEnums.TaskPrecedenceMethod GetPrecedenceMethod()
		{
			return this.precedenceMethod;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetPrecedenceMethod(Dorvetec.DorvetecEnums.TaskPrecedenceMethod value)
		{
			this.precedenceMethod = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public App.Definitions.TableSource GetStatus()
		{
			return this.status;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetStatus(App.Definitions.TableSource value)
		{
			this.status = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public App.Definitions.RefSetCache GetFailureTarget()
		{
			return this.failureTarget;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetFailureTarget(App.Definitions.RefSetCache value)
		{
			this.failureTarget = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public bool IsCancelled()
		{
			return this.isCancelled;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetIsCancelled(bool value)
		{
			this.isCancelled = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public int GetLastIndex()
		{
			return this.lastIndex;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetLastIndex(int value)
		{
			this.lastIndex = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.DorvetecEnums.NotificationType GetNotificationType()
		{
			return this.notificationType;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetNotificationType(Dorvetec.DorvetecEnums.NotificationType value)
		{
			this.notificationType = value;
		}


		/// <summary>
		/// Reads the sequence definition through a context rented for the owner, its current
		/// location parent, the sequence's parent and the token's rows, so owner and token must
		/// both be non-null here. It sets the precedence method, table source, failure target,
		/// logging flag and notification type, adds one task per row of the predecessor table,
		/// sorts them, adds one loopback per row of the successors table, and then links the tasks
		/// after the context is disposed.
		/// </summary>
		public void BuildTaskSequence()
		{
			using (App.Tables.ElementRunSpaceProxy context = this.simulationRun.GetRunSpacePool().Rent(this.GetOwnerObject(), this.GetOwnerObject().CurrentLocationParent, this.GetTaskSequence().ParentObjectRunSpace2, this.GetToken().TableRows))
			{
				App.Storage.TaskSequenceElement element = this.GetTaskSequence().Definition as App.Storage.TaskSequenceElement;
				this.SetPrecedenceMethod((Dorvetec.DorvetecEnums.TaskPrecedenceMethod)element.SequenceTypeSetting().GetEnumValue(context, this.GetTaskSequence().ParentObjectRunSpace2));
				this.SetStatus(global::App.Bindings.ElementResolver.ResolvePathFromElement(context, element.PredecessorsExpression(), this.GetTaskSequence()));
				// When the resolved reference is null, the owner's own TableRows become the
				// failure target.
				App.Definitions.RefSetCache rows = global::App.Definitions.ReferenceResolver.Resolve(this.GetStatus().Table, this.GetStatus().RunSpace, this.GetOwnerObject(), this.GetStatus().Element, this.simulationRun, global::App.Definitions.DefinitionFlags.None, "BuildTaskSequence") ?? this.GetOwnerObject().TableRows;
				this.SetFailureTarget(rows);
				this.SetIsCancelled(element.LoopbackFlagSetting().GetValue(context, this.GetTaskSequence().ParentObjectRunSpace2));
				this.SetNotificationType((Dorvetec.DorvetecEnums.NotificationType)element.ProcessNameSetting().GetEnumValue(context, this.GetTaskSequence().ParentObjectRunSpace2));
				int rowCount = element.PredecessorsExpression().GetRowCount(context, this.GetTaskSequence().ParentObjectRunSpace2, this.GetTaskSequence());
				for (int row = 0; row < rowCount; row++)
				{
					// Each row cursor is disposed before the next row is read; slot indexes 0 to 8
					// are fixed column positions (ID, sequence number, name, branch type,
					// condition, process name, predecessor list, successor list, auto-cancel
					// trigger) and must match the table's layout.
					using (App.Bindings.TableCellCursor cursor = element.PredecessorsExpression().GetRowCursor(row, context, this.GetTaskSequence().ParentObjectRunSpace2, this.GetTaskSequence(), global::App.Definitions.DefinitionKind.Table))
					{
						App.Bindings.ResolvedSlot<App.Properties.NumericProperty> taskIdNumber = cursor.GetSlot<App.Properties.NumericProperty>(0);
						App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> taskSequenceNumber = cursor.GetSlot<App.Tables.SequenceNumberProperty>(1);
						App.Bindings.ResolvedSlot<App.Model.PropertyInstance> taskName = cursor.GetSlot<App.Model.PropertyInstance>(2);
						App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> taskBranchType = cursor.GetSlot<App.Storage.EnumPropertyItem>(3);
						App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> taskCondition = cursor.GetSlot<App.Storage.ExpressionProperty>(4);
						App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty> taskProcessName = cursor.GetSlot<App.Elements.ObjectReferenceProperty>(5);
						App.Bindings.ResolvedSlot<App.Experimentation.NumberListProperty> taskPredecessors = cursor.GetSlot<App.Experimentation.NumberListProperty>(6);
						App.Bindings.ResolvedSlot<App.Experimentation.NumberListProperty> taskSuccessors = cursor.GetSlot<App.Experimentation.NumberListProperty>(7);
						App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> taskAutoCancelTrigger = cursor.GetSlot<App.Storage.EnumPropertyItem>(8);
						this.AddTask(taskIdNumber, taskSequenceNumber, taskName, taskBranchType, taskCondition, taskProcessName, taskPredecessors, taskSuccessors, taskAutoCancelTrigger, row);
					}
				}
				// Sorting is required before linking: the sequence-number method compares each
				// task with its neighbours in sorted order, and the ID methods expect equal IDs to
				// sit next to each other, walking forward from the first match.
				if (this.GetPrecedenceMethod() == Dorvetec.DorvetecEnums.TaskPrecedenceMethod.SequenceNumberMethod)
				{
					this.tasks.Sort(Entity2.SequenceNumberComparer());
				}
				else
				{
					this.tasks.Sort(Entity2.IdNumberComparer());
				}
				rowCount = element.SuccessorsExpression().GetRowCount(context, this.GetTaskSequence().ParentObjectRunSpace2, this.GetTaskSequence());
				for (int row = 0; row < rowCount; row++)
				{
					// Loopback rows use six slots: from and to IDs, from and to sequence numbers,
					// branch type and condition.
					using (App.Bindings.TableCellCursor cursor = element.SuccessorsExpression().GetRowCursor(row, context, this.GetTaskSequence().ParentObjectRunSpace2, this.GetTaskSequence(), global::App.Definitions.DefinitionKind.Table))
					{
						App.Bindings.ResolvedSlot<App.Properties.NumericProperty> fromTaskIdNumber = cursor.GetSlot<App.Properties.NumericProperty>(0);
						App.Bindings.ResolvedSlot<App.Properties.NumericProperty> toTaskIdNumber = cursor.GetSlot<App.Properties.NumericProperty>(1);
						App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> fromSequenceNumber = cursor.GetSlot<App.Tables.SequenceNumberProperty>(2);
						App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> toSequenceNumber = cursor.GetSlot<App.Tables.SequenceNumberProperty>(3);
						App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> branchType = cursor.GetSlot<App.Storage.EnumPropertyItem>(4);
						App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> condition = cursor.GetSlot<App.Storage.ExpressionProperty>(5);
						this.AddLoopback(fromTaskIdNumber, toTaskIdNumber, fromSequenceNumber, toSequenceNumber, branchType, condition, row);
					}
				}
			}
			// Linking must follow both table reads and the sort, since it works on task positions
			// and probabilistic tasks may join selectors already created for loopbacks.
			this.LinkTasks();
		}


		/// <summary>
		/// Reuses the pooled task at the cursor when one exists, otherwise creates and appends a
		/// new one, so the list grows only past its largest earlier size. The cursor is advanced
		/// before Initialize, and the state handler is subscribed on each call.
		/// </summary>
		private void AddTask(App.Bindings.ResolvedSlot<App.Properties.NumericProperty> taskIDNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> taskSequenceNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Model.PropertyInstance> taskNamePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> taskBranchTypePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> taskConditionOrProbabilityPropertyInstance, App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty> taskProcessNamePropertyInstance, App.Bindings.ResolvedSlot<App.Experimentation.NumberListProperty> taskImmediatePredecessorsPropertyInstance, App.Bindings.ResolvedSlot<App.Experimentation.NumberListProperty> taskImmediateSuccessorsPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> taskAutoCancelTriggerPropertyInstance, int row)
		{
			Entity2 task;
			if (this.GetTaskCursor() < this.tasks.Count)
			{
				task = this.tasks[this.GetTaskCursor()];
			}
			else
			{
				task = new Entity2(this);
				this.tasks.Add(task);
			}
			int count = this.GetTaskCursor();
			this.SetTaskCursor(count + 1);
			task.Initialize(taskIDNumberPropertyInstance, taskSequenceNumberPropertyInstance, taskNamePropertyInstance, taskBranchTypePropertyInstance, taskConditionOrProbabilityPropertyInstance, taskProcessNamePropertyInstance, taskImmediatePredecessorsPropertyInstance, taskImmediateSuccessorsPropertyInstance, taskAutoCancelTriggerPropertyInstance, row);
			task.AddStateChangedHandler(this.taskStateChangedHandler);
		}


		[System.Runtime.CompilerServices.SpecialName]
		public Resources.ReadOnlyList<Entity2> GetTaskView()
		{
			return this.taskView;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public int GetTaskCursor()
		{
			return this.taskCursor;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetTaskCursor(int value)
		{
			this.taskCursor = value;
		}


		private void AddLoopback(App.Bindings.ResolvedSlot<App.Properties.NumericProperty> loopbackFromTaskIDNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Properties.NumericProperty> loopbackToTaskIDNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> loopbackFromTaskSequenceNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> loopbackToTaskSequenceNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> loopbackBranchTypePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> loopbackConditionOrProbabilityPropertyInstance, int row)
		{
			AddInLoader.LoopbackBranch loopback;
			// Same reuse of pooled slots as AddTask, but the cursor only moves once the branch
			// proves to have both tasks.
			if (this.GetLoopbackCursor() < this.loopbacks.Count)
			{
				loopback = this.loopbacks[this.GetLoopbackCursor()];
			}
			else
			{
				loopback = new AddInLoader.LoopbackBranch(this);
				this.loopbacks.Add(loopback);
			}
			loopback.Initialize(loopbackFromTaskIDNumberPropertyInstance, loopbackToTaskIDNumberPropertyInstance, loopbackFromTaskSequenceNumberPropertyInstance, loopbackToTaskSequenceNumberPropertyInstance, loopbackBranchTypePropertyInstance, loopbackConditionOrProbabilityPropertyInstance, row);
			// A loopback without both endpoints is reset and its slot is left unclaimed, so the
			// next row overwrites it. Only probabilistic branches get a route selector.
			if (loopback.HasFromAndToTasks())
			{
				int count = this.GetLoopbackCursor();
				this.SetLoopbackCursor(count + 1);
				if (loopback.BranchType() == Dorvetec.DorvetecEnums.LoopbackBranchType.Probabilistic)
				{
					this.AddLoopbackRoute(loopback);
				}
			}
			else
			{
				loopback.Reset();
			}
		}


		[System.Runtime.CompilerServices.SpecialName]
		public Resources.ReadOnlyList<AddInLoader.LoopbackBranch> GetLoopbackView()
		{
			return this.loopbackView;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public int GetLoopbackCursor()
		{
			return this.loopbackCursor;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetLoopbackCursor(int value)
		{
			this.loopbackCursor = value;
		}


		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so each task may get a route only once per
		/// build; LinkTasks asks once per probabilistic task.
		/// </summary>
		private void AddTaskRoute(Entity2 task)
		{
			AddInLoader.RouteSelector selector = this.GetOrAddRoute(new AddInLoader.RouteEntry(task));
			this.taskRoutes.Add(task, selector);
		}


		private void AddLoopbackRoute(AddInLoader.LoopbackBranch loopback)
		{
			AddInLoader.RouteSelector selector = this.GetOrAddRoute(new AddInLoader.RouteEntry(loopback));
			this.loopbackRoutes.Add(loopback, selector);
		}


		/// <summary>
		/// Offers the entry to each live selector in order and shares the first one that accepts
		/// it. If none does, it claims the next selector slot, reusing a pooled selector or
		/// creating one, advances the link cursor and adds the entry there. Example: with two live
		/// selectors where only the second accepts, the second is returned and the cursor stays at
		/// 2.
		/// </summary>
		private AddInLoader.RouteSelector GetOrAddRoute(AddInLoader.RouteEntry entry)
		{
			for (int i = 0; i < this.GetLinkCursor(); i++)
			{
				if (this.routes[i].TryAddRoute(entry))
				{
					return this.routes[i];
				}
			}
			AddInLoader.RouteSelector selector;
			if (this.GetLinkCursor() < this.routes.Count)
			{
				selector = this.routes[this.GetLinkCursor()];
			}
			else
			{
				selector = new AddInLoader.RouteSelector(this);
				this.routes.Add(selector);
			}
			int count = this.GetLinkCursor();
			this.SetLinkCursor(count + 1);
			selector.TryAddRoute(entry);
			return selector;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public Resources.ReadOnlyList<AddInLoader.RouteSelector> GetLinkView()
		{
			return this.linkView;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public int GetLinkCursor()
		{
			return this.linkCursor;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetLinkCursor(int value)
		{
			this.linkCursor = value;
		}


		/// <summary>
		/// Returns null for a task that is not probabilistic, because only those get a route and
		/// TryGetValue leaves the default value.
		/// </summary>
		internal AddInLoader.RouteSelector FindTaskLink(Entity2 task)
		{
			this.taskRoutes.TryGetValue(task, out AddInLoader.RouteSelector selector);
			return selector;
		}


		/// <summary>
		/// Returns null for branches without a route, since only probabilistic loopbacks with both
		/// tasks get one.
		/// </summary>
		internal AddInLoader.RouteSelector FindLoopbackLink(AddInLoader.LoopbackBranch loopback)
		{
			this.loopbackRoutes.TryGetValue(loopback, out AddInLoader.RouteSelector selector);
			return selector;
		}


		/// <summary>
		/// Fills each live task's predecessor or successor links by the precedence method, gives
		/// every probabilistic task a route selector, and collects tasks left without predecessors
		/// into initialTasks.
		/// </summary>
		private void LinkTasks()
		{
			switch (this.GetPrecedenceMethod())
			{
				case Dorvetec.DorvetecEnums.TaskPrecedenceMethod.SequenceNumberMethod:
				{
					// A task's predecessors are the tasks with the highest sequence number below
					// its own. Example: sorted numbers 10, 20, 20, 30 give 10 no predecessor, the
					// first 20 gets 10, the second 20 copies that set from its equal neighbour,
					// and 30 gets both 20s; 10 is rejected for 30 because a 20 lies between them.
					for (int i = 0; i < this.GetTaskCursor(); i++)
					{
						Entity2 task = this.tasks[i];
						// Tasks with equal sequence numbers run in parallel, so a task equal to
						// its sorted neighbour simply takes that neighbour's predecessor set.
						if (i > 0 && task.GetSequenceNumber().Equals(this.tasks[i - 1].GetSequenceNumber()))
						{
							using (Resources.ReadOnlyList<Entity2>.ItemEnumerator predecessors = this.tasks[i - 1].GetPredecessors().GetEnumerator())
							{
								while (predecessors.MoveNext())
								{
									Entity2 predecessor = predecessors.Current;
									task.AddPredecessor(predecessor);
								}
							}
						}
						else
						{
							for (int j = 0; j < this.GetTaskCursor(); j++)
							{
								// The scan ends at the first task sharing this task's major
								// number, except when that task has no segments and this one has
								// some, in which case it stays a possible predecessor.
								if (this.tasks[j].GetSequenceNumber().Number == task.GetSequenceNumber().Number)
								{
									if (this.tasks[j].GetSequenceNumber().Segments().Length != 0)
									{
										break;
									}
									if (task.GetSequenceNumber().Segments().Length == 0)
									{
										break;
									}
								}
								if (this.tasks[j].GetSequenceNumber().CompareTo(task.GetSequenceNumber()) < 0)
								{
									// A lower-numbered task is kept only if no task between it and
									// this one, walking back from i - 1, has a number strictly
									// between the two; tasks equal to the candidate or not below
									// this task are skipped, and the walk ends early on a task
									// sharing the candidate's major number when the candidate has
									// segments or that task has none.
									Entity2 candidate = this.tasks[j];
									for (int k = i - 1; k > j; k--)
									{
										if (candidate.GetSequenceNumber().Number == this.tasks[k].GetSequenceNumber().Number)
										{
											if (candidate.GetSequenceNumber().Segments().Length != 0)
											{
												break;
											}
											if (this.tasks[k].GetSequenceNumber().Segments().Length == 0)
											{
												break;
											}
										}
										if (this.tasks[k].GetSequenceNumber().CompareTo(task.GetSequenceNumber()) >= 0)
										{
											continue;
										}
										if (candidate.GetSequenceNumber().CompareTo(this.tasks[k].GetSequenceNumber()) >= 0)
										{
											continue;
										}
										candidate = null;
										break;
									}
									if (candidate != null)
									{
										task.AddPredecessor(candidate);
									}
								}
							}
						}
						// Probabilistic tasks are routed after their links, the same way in every
						// precedence method.
						if (task.GetBranchType() == Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic)
						{
							this.AddTaskRoute(task);
						}
						// Tasks left with no predecessors are the ones Start launches directly. In
						// ImmediateSuccessorsMethod mode this relies on AddSuccessor also recording the reverse
						// link.
						if (task.GetPredecessors().Count == 0)
						{
							this.initialTasks.Add(task);
						}
					}
					break;
				}
				case Dorvetec.DorvetecEnums.TaskPrecedenceMethod.ImmediatePredecessorsMethod:
				{
					for (int l = 0; l < this.GetTaskCursor(); l++)
					{
						Entity2 task = this.tasks[l];
						if (task.GetPredecessorIds() != null)
						{
							// Each listed ID is resolved to its first sorted index, then every
							// following task with the same ID is added too. Example: IDs 1, 2, 2,
							// 3 with task 3 listing 2 give predecessors at indexes 1 and 2.
							// Duplicates and missing IDs are reported through ReportMessage, and a
							// duplicate is still passed to AddPredecessor.
							for (int m = 0; m < task.GetPredecessorIds().Length; m++)
							{
								int index = this.FindTaskIndexByNumber(task.GetPredecessorIds()[m]);
								if (index > -1)
								{
									do
									{
										Entity2 predecessor = this.tasks[index];
										if (task.GetPredecessors().Contains(predecessor))
										{
											this.ReportMessage(string.Format(global::AddInContexts.ResourceStrings.DuplicatePredecessor(), predecessor.GetIdNumber(), task.GetName(), this.GetTaskSequence().HierarchicalName, this.GetLabel()));
										}
										task.AddPredecessor(predecessor);
										// The bound check keeps the forward walk inside the live
										// tasks; -1 ends the loop.
										index = index < this.GetTaskCursor() - 1 && this.tasks[index + 1].GetIdNumber() == predecessor.GetIdNumber() ? index + 1 : -1;
									}
									while (index > -1);
								}
								else
								{
									this.ReportMessage(string.Format(global::AddInContexts.ResourceStrings.MissingPredecessor(), task.GetPredecessorIds()[m], task.GetName(), this.GetTaskSequence().HierarchicalName, this.GetLabel()));
								}
							}
						}
						if (task.GetBranchType() == Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic)
						{
							this.AddTaskRoute(task);
						}
						if (task.GetPredecessors().Count == 0)
						{
							this.initialTasks.Add(task);
						}
					}
					break;
				}
				// Mirrors the predecessor method, using successor IDs and AddSuccessor, with the
				// same duplicate and missing-ID reports.
				case Dorvetec.DorvetecEnums.TaskPrecedenceMethod.ImmediateSuccessorsMethod:
				{
					for (int n = 0; n < this.GetTaskCursor(); n++)
					{
						Entity2 task = this.tasks[n];
						if (task.GetSuccessorIds() != null)
						{
							for (int o = 0; o < task.GetSuccessorIds().Length; o++)
							{
								int index = this.FindTaskIndexByNumber(task.GetSuccessorIds()[o]);
								if (index > -1)
								{
									do
									{
										Entity2 successor = this.tasks[index];
										if (task.GetSuccessors().Contains(successor))
										{
											this.ReportMessage(string.Format(global::AddInContexts.ResourceStrings.DuplicateSuccessor(), successor.GetIdNumber(), task.GetName(), this.GetTaskSequence().HierarchicalName, this.GetLabel()));
										}
										task.AddSuccessor(successor);
										index = index < this.GetTaskCursor() - 1 && this.tasks[index + 1].GetIdNumber() == successor.GetIdNumber() ? index + 1 : -1;
									}
									while (index > -1);
								}
								else
								{
									this.ReportMessage(string.Format(global::AddInContexts.ResourceStrings.MissingSuccessor(), task.GetSuccessorIds()[o], task.GetName(), this.GetTaskSequence().HierarchicalName, this.GetLabel()));
								}
							}
						}
						if (task.GetBranchType() == Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic)
						{
							this.AddTaskRoute(task);
						}
					}
					// Initial tasks are gathered in a separate pass, so no task's predecessor
					// count is read before every successor link is made.
					for (int n = 0; n < this.GetTaskCursor(); n++)
					{
						if (this.tasks[n].GetPredecessors().Count == 0)
						{
							this.initialTasks.Add(this.tasks[n]);
						}
					}
					break;
				}
			}
		}


		/// <summary>
		/// Traces the start when the token asks for it, finishes at once when no task was built,
		/// and otherwise starts every initial task, drops the token under NoWait and schedules a
		/// completion check. After the empty case the object is already back in the pool and must
		/// not be used by the caller.
		/// </summary>
		internal void Start(Dorvetec.DorvetecEnums.StartTasksTokenWaitAction waitAction)
		{
			if (this.GetToken().TraceFlag)
			{
				string message = string.Format(global::AddInContexts.ResourceStrings.TaskSequenceStarted(), this.GetTaskSequence().HierarchicalName, this.GetLabel());
				this.GetToken().traceMethod(this.GetToken(), global::App.Diagnostics.ExperimentPhase.Member0, message);
			}
			if (this.GetTaskCursor() == 0)
			{
				this.FinishWithoutTasks();
				return;
			}
			for (int i = 0; i < this.initialTasks.Count; i++)
			{
				this.initialTasks[i].Start();
			}
			// With no wait action the token is dropped right after launch, so completion will not
			// resume it, and ReportMessage's Trace path cannot be used afterwards.
			if (waitAction == Dorvetec.DorvetecEnums.StartTasksTokenWaitAction.NoWait)
			{
				this.SetToken(null);
			}
			// IsLinked keeps the single check item from being scheduled twice, so any number of
			// triggers before it runs produce one CheckCompletion.
			if (!this.checkItem.IsLinked())
			{
				this.simulationRun.GetRunClock().Schedule(this.checkItem);
			}
		}


		/// <summary>
		/// The common finish path, also called by CheckCompletion: it traces by the task sequence's
		/// own flag, passes the token to the primary exit when one is still held, then Dispose
		/// returns this object to the pool, where its fields are reset.
		/// </summary>
		internal void FinishWithoutTasks()
		{
			if (this.GetTaskSequence().TraceFlag)
			{
				string message = string.Format(global::AddInContexts.ResourceStrings.TaskSequenceFinished(), this.GetTaskSequence().HierarchicalName, this.GetLabel());
				this.GetTaskSequence().traceMethod(this.GetToken(), global::App.Diagnostics.ExperimentPhase.Member0, message);
			}
			// The token is null after Start with NoWait, and then nothing is passed to the primary
			// exit.
			this.GetToken()?.simulationHost.PrimaryExit.A(this.GetToken(), true);
			this.Dispose();
		}


		[System.Runtime.CompilerServices.SpecialName]
		public int GetActiveCount()
		{
			return this.activeCount;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetActiveCount(int value)
		{
			this.activeCount = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public int GetFinishedCount()
		{
			return this.finishedCount;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetFinishedCount(int value)
		{
			this.finishedCount = value;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public int GetCancelledCount()
		{
			return this.cancelledCount;
		}


		[System.Runtime.CompilerServices.SpecialName]
		private void SetCancelledCount(int value)
		{
			this.cancelledCount = value;
		}


		/// <summary>
		/// Returns the index of the first live task with this ID, or -1. Hits are cached and misses
		/// are not, so a missing ID is scanned again each time. Example: IDs 1, 2, 2, 3 and number
		/// 2 return 1 and cache 2 → 1.
		/// </summary>
		public int FindTaskIndexByNumber(int number)
		{
			if (this.taskIndexByNumber.TryGetValue(number, out int index))
			{
				return index;
			}
			index = 0;
			while (index < this.GetTaskCursor() && this.tasks[index].GetIdNumber() != number)
			{
				index++;
			}
			if (index < this.GetTaskCursor())
			{
				this.taskIndexByNumber.Add(number, index);
				return index;
			}
			return -1;
		}


		/// <summary>
		/// Same first-match lookup by sequence number; the cache depends on SequenceNumber's
		/// equality and hash code as a dictionary key, and the scan on its Equals.
		/// </summary>
		public int FindTaskIndexByKey(SequenceNumber key)
		{
			if (this.taskIndexByKey.TryGetValue(key, out int index))
			{
				return index;
			}
			index = 0;
			while (index < this.GetTaskCursor() && !this.tasks[index].GetSequenceNumber().Equals(key))
			{
				index++;
			}
			if (index < this.GetTaskCursor())
			{
				this.taskIndexByKey.Add(key, index);
				return index;
			}
			return -1;
		}


		/// <summary>
		/// Keeps the counters in step with each transition: leaving Finished or Cancelled takes one
		/// off that counter; entering Executing adds to activeCount only from NotReady; entering
		/// Cancelled removes an active task only from Executing; entering Finished always removes
		/// one active. Example: NotReady to Executing to Finished moves activeCount 0, 1, 0 and
		/// finishedCount 0, 1.
		/// </summary>
		private void OnTaskStateChanged(object sender, TaskStateChangedEventArgs e)
		{
			switch (e.GetFromState())
			{
				case Dorvetec.Engine.TaskSequences.TaskState.Finished:
				{
					int count = this.GetFinishedCount();
					this.SetFinishedCount(count - 1);
					break;
				}
				case Dorvetec.Engine.TaskSequences.TaskState.Cancelled:
				{
					int count = this.GetCancelledCount();
					this.SetCancelledCount(count - 1);
					break;
				}
			}
			switch (e.GetToState())
			{
				case Dorvetec.Engine.TaskSequences.TaskState.Executing:
				{
					if (e.GetFromState() == Dorvetec.Engine.TaskSequences.TaskState.NotReady)
					{
						int count = this.GetActiveCount();
						this.SetActiveCount(count + 1);
					}
					break;
				}
				case Dorvetec.Engine.TaskSequences.TaskState.Cancelled:
				{
					if (e.GetFromState() == Dorvetec.Engine.TaskSequences.TaskState.Executing)
					{
						this.SetActiveCount(this.GetActiveCount() - 1);
					}
					int count = this.GetCancelledCount();
					this.SetCancelledCount(count + 1);
					break;
				}
				case Dorvetec.Engine.TaskSequences.TaskState.Finished:
				{
					int count = this.GetActiveCount();
					this.SetActiveCount(count - 1);
					count = this.GetFinishedCount();
					this.SetFinishedCount(count + 1);
					break;
				}
			}
			// The sequence's LogTasks setting, which BuildTaskSequence reads into IsCancelled.
			if (this.IsCancelled())
			{
				this.LogTask((Entity2)sender, e);
			}
			// Every change schedules a completion check unless one is already pending.
			if (!this.checkItem.IsLinked())
			{
				this.simulationRun.GetRunClock().Schedule(this.checkItem);
			}
		}


		/// <summary>
		/// Logs a task's run in the run's task and task state logs: a record opens when the task
		/// starts executing, takes its state changes and closes when it finishes or is cancelled.
		/// </summary>
		private void LogTask(Entity2 task, TaskStateChangedEventArgs e)
		{
			Dorvetec.Engine.TaskSequences.TaskState state = e.GetToState();
			// Only a move from NotReady to Executing opens a record, replacing any record still
			// stored for that task, after the ID is logged through LogSequence.
			if (state == Dorvetec.Engine.TaskSequences.TaskState.Executing && e.GetFromState() == Dorvetec.Engine.TaskSequences.TaskState.NotReady)
			{
				this.simulationRun.LogSequence(task.GetIdNumber());
				this.taskRecords[task] = this.simulationRun.StartTask(this.GetToken(), this.GetOwnerObject(), this.GetTaskSequence(), task.GetIdNumber(), task.GetName(), state);
			}
			// Tasks with no open record, such as one cancelled before it ever executed, are not
			// logged further.
			if (!this.taskRecords.TryGetValue(task, out object record))
			{
				return;
			}
			// Finishing or cancelling closes and removes the record; any other state is written to
			// the task state log and the record stays open.
			if (state == Dorvetec.Engine.TaskSequences.TaskState.Finished || state == Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
			{
				this.taskRecords.Remove(task);
				this.simulationRun.EndTask(record, this.GetToken(), this.GetOwnerObject(), this.GetTaskSequence(), task.GetIdNumber());
			}
			else
			{
				this.simulationRun.LogTaskState(this.GetOwnerObject(), task.GetIdNumber(), state);
			}
		}


		/// <summary>
		/// When no task is active, finished plus cancelled falling short of the live task count
		/// means some tasks never became ready; only the first NotReady task found is reported, and
		/// then the sequence finishes. Example: 5 tasks with 3 finished and 1 cancelled give 4 &lt;
		/// 5 and one report. A nonzero activeCount does nothing, and a later state change schedules
		/// another check.
		/// </summary>
		private void CheckCompletion()
		{
			if (this.GetActiveCount() == 0)
			{
				if (this.GetCancelledCount() + this.GetFinishedCount() < this.GetTaskCursor())
				{
					foreach (Entity2 task in this.tasks)
					{
						if (task.GetState() == Dorvetec.Engine.TaskSequences.TaskState.NotReady)
						{
							this.ReportMessage(string.Format(global::AddInContexts.ResourceStrings.TaskNeverReady(), task.GetName(), this.GetTaskSequence().HierarchicalName, this.GetOwnerObject()?.HierarchicalName ?? this.GetLabel()));
							break;
						}
					}
				}
				this.FinishWithoutTasks();
			}
		}


		private void OnCheckDue(AgentStatistics.ScheduledItem item)
		{
			this.CheckCompletion();
		}


		/// <summary>
		/// Cancels a pending completion check; OnTaskStateChanged or Start schedules a new one
		/// later.
		/// </summary>
		internal void ReleaseWait()
		{
			if (this.checkItem.IsLinked())
			{
				this.simulationRun.GetRunClock().Unschedule(this.checkItem);
			}
		}


		/// <summary>
		/// Drops the owner so that later messages and the CheckCompletion report use the
		/// placeholder label.
		/// </summary>
		private void OnOwnerDestroyed(object sender, System.EventArgs e)
		{
			this.SetOwnerObject(null);
			this.SetLabel("<destroyed object>");
		}


		private void OnOwnerInitialized(object sender, System.EventArgs e)
		{
			this.SetIsActive(true);
		}


		/// <summary>
		/// Sends a message by the sequence's notification type: Error reports against the token, or
		/// against the task sequence when the token is null; Warning raises a runtime warning whose
		/// ID is the sequence name plus ".InvalidTaskDependency"; Trace writes to the token's
		/// trace. Any other type drops the message.
		/// </summary>
		internal void ReportMessage(string message)
		{
			switch (this.GetNotificationType())
			{
				case Dorvetec.DorvetecEnums.NotificationType.Error:
				{
					AutoCompleteProviders.IRunSpaceContext context = this.GetToken();
					global::App.Bindings.ErrorReporter.Report(context ?? this.GetTaskSequence(), message);
					break;
				}
				case Dorvetec.DorvetecEnums.NotificationType.Warning:
				{
					// Trace reads the token without a null check, so it requires a held token.
					this.GetTaskSequence().runtimeWarningHandler(this.GetTaskSequence().GetRunSpaceContext().GetRootRunSpace(), new App.Diagnostics.RuntimeWarning(this.GetTaskSequence().HierarchicalName + ".InvalidTaskDependency"), this.GetToken(), string.Empty, message, null);
					break;
				}
				case Dorvetec.DorvetecEnums.NotificationType.Trace:
				{
					this.GetToken().traceMethod(this.GetToken(), global::App.Diagnostics.ExperimentPhase.Member0, message);
					break;
				}
			}
		}


		[System.Runtime.CompilerServices.SpecialName]
		internal TaskSequenceExecution GetNextInPool()
		{
			return this.nextInPool;
		}


		[System.Runtime.CompilerServices.SpecialName]
		internal void SetNextInPool(TaskSequenceExecution value)
		{
			this.nextInPool = value;
		}


		/// <summary>
		/// Returns the object to a blank state for the pool. The check item is unscheduled and
		/// returned first; tasks, loopbacks and selectors are reset only up to their cursors, which
		/// is why the cursors are zeroed after those loops. Owner handlers are removed before the
		/// owner is cleared, since the owner is needed to unsubscribe.
		/// </summary>
		internal void Reset()
		{
			this.simulationRun.GetRunClock().Unschedule(this.checkItem);
			this.simulationRun.GetRunClock().GetScheduledItemPool().Return(this.checkItem);
			this.checkItem = null;
			for (int i = 0; i < this.GetTaskCursor(); i++)
			{
				this.tasks[i].Reset();
			}
			this.initialTasks.Clear();
			this.taskIndexByNumber.Clear();
			this.taskIndexByKey.Clear();
			this.taskRecords.Clear();
			for (int i = 0; i < this.GetLoopbackCursor(); i++)
			{
				this.loopbacks[i].Reset();
			}
			for (int i = 0; i < this.GetLinkCursor(); i++)
			{
				this.routes[i].Clear();
			}
			this.taskRoutes.Clear();
			this.loopbackRoutes.Clear();
			this.SetTaskCursor(0);
			this.SetFinishedCount(0);
			this.SetCancelledCount(0);
			this.SetLoopbackCursor(0);
			this.SetLinkCursor(0);
			// The task sequence and simulationRun are set again by the next Initialize.
			this.SetTaskSequence(null);
			this.simulationRun = null;
			this.SetStatus(global::App.Definitions.TableSource.Empty);
			this.SetToken(null);
			if (this.GetOwnerObject() != null)
			{
				(this.GetOwnerObject() as AgentModel.Agent2)?.RemoveSizeIndexChangedHandler(this.ownerDestroyedHandler);
				(this.GetOwnerObject() as App.Containers.TravelingEntity)?.RemoveInitializedHandler(this.ownerInitializedHandler);
				this.SetOwnerObject(null);
			}
			this.SetIsActive(false);
			this.SetFailureTarget(null);
			this.SetLastIndex(0);
			this.SetNextInPool(null);
		}


		/// <summary>
		/// Hands the object to the run's pool, whose Return calls Reset; because Reset clears
		/// simulationRun, Dispose can be called only once per rental.
		/// </summary>
		public void Dispose()
		{
			this.simulationRun.GetTaskSequenceExecutionPool().Return(this);
		}
	}
}
