/*
 * Builds a process flow through a fluent chain and writes it into a facility model. One of three
 * private constructors sets the target: a named process with scope and tags, an interface process
 * for an object class and level, or an existing process element. Each chain method records one
 * step through the inherited Add methods and returns the same builder, so steps keep their call
 * order. End() must come last: it adds the end label and end step, finds or creates the target
 * process, then builds every recorded step into a context anchored at that process's begin step.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using SE = global::Engine;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace AutoCompleteProviders
{
	internal class FlowBuilder : global::Engine.StepBuilder, global::Engine.IStepStart, global::Engine.IStepChain
	{
		/// <summary>
		/// Leaves _requestedObjectLevel at its -1 initializer, so End() adds a new process named
		/// ElementName rather than an interface process.
		/// </summary>
		private FlowBuilder(App.Facility.FacilityModel sequence, string name, ElementScope requiredScope, string requiredType, string displayString)
		{
			Model = sequence;
			ElementName = name;
			Scope = requiredScope;
			PrimaryTag = requiredType;
			SecondaryTag = displayString;
		}

		/// <summary>
		/// Sets _requestedObjectLevel, so End() uses GetOrCreateInterfaceProcess unless -1 is
		/// passed; PrimaryTag stays null, so the entry link is not tagged.
		/// </summary>
		private FlowBuilder(App.Facility.FacilityModel sequence, ObjectClass objectClass, int requestedObjectLevel, ElementScope requiredScop, string displayString)
		{
			Model = sequence;
			_objectClass = objectClass;
			_requestedObjectLevel = requestedObjectLevel;
			Scope = requiredScop;
			SecondaryTag = displayString;
			ElementName = string.Empty;
		}

		/// <summary>
		/// Model stays null, so End() skips all creation and tagging and builds straight into this
		/// node.
		/// </summary>
		private FlowBuilder(App.Facility.ProcessElement actualNode)
		{
			_actualNode = actualNode;
			ElementName = _actualNode.Name;
		}

		public static global::Engine.IStepStart StartBuilder(App.Facility.FacilityModel sequence, string name, ElementScope requiredScop, string requiredType, string displayString)
		{
			return new FlowBuilder(sequence, name, requiredScop, requiredType, displayString);
		}

		public static global::Engine.IStepStart StartBuilder(App.Facility.FacilityModel sequence, ObjectClass objectClass, int requestedObjectLevel, ElementScope requiredScop, string displayString)
		{
			return new FlowBuilder(sequence, objectClass, requestedObjectLevel, requiredScop, displayString);
		}

		/// <summary>
		/// A builder for the ObjectClass.Object interface process at level 0, with SecondaryTag
		/// "Token" written into its state variables by End().
		/// </summary>
		public static global::Engine.IStepStart StartTokenBuilder(AddInRegistry.ExperimentRunner task)
		{
			return new global::AutoCompleteProviders.FlowBuilder(task.GetFacilityModel(), ObjectClass.Object, 0, ElementScope.Public, "Token");
		}

		public static global::Engine.IStepStart StartBuilder(App.Facility.ProcessElement actualNode)
		{
			return new global::AutoCompleteProviders.FlowBuilder(actualNode);
		}

		protected App.Facility.FacilityModel Model;
		protected string ElementName;
		protected ElementScope Scope;
		protected string PrimaryTag;
		protected string SecondaryTag;
		private ObjectClass _objectClass;
		private App.Facility.ProcessElement _actualNode;
		/// <summary>
		/// -1 means "not an interface process"; only the object-class constructor replaces it, and
		/// End() branches on it.
		/// </summary>
		private readonly int _requestedObjectLevel = -1;

		#region IStepStart
		/// <summary>
		/// Start and chain are the same object, so Begin just changes the interface the caller
		/// sees.
		/// </summary>
		public global::Engine.IStepChain Begin { get { return this; } }

		public global::Engine.IStepChain Step<T, V>() where T : App.Facility.DefinitionBase<V> where V : App.Facility.TypedStep<V>
		{
			// Passes no setup action, unlike the overload below.
			this.AddStep<T, V>(null);
			return this;
		}

		public global::Engine.IStepChain Step<T, V>(Action<T> setup) where T : App.Facility.DefinitionBase<V> where V : App.Facility.TypedStep<V>
		{
			this.AddStep<T, V>(setup);
			return this;
		}

		public global::Engine.IStepChain BranchTo(Action<SubProcessBuilder> setup)
		{
			this.AddBranch(setup);
			return this;
		}

		public global::Engine.IStepChain Label(string name)
		{
			this.AddMergeLabel(name);
			return this;
		}

		public global::Engine.IStepChain Decide(string condition)
		{
			this.AddDecide(condition);
			return this;
		}

		public global::Engine.IStepChain Assign(string variableOrPropertyName, string newValueExpression)
		{
			this.AddAssign(variableOrPropertyName, newValueExpression);
			return this;
		}

		public global::Engine.IStepChain Assign(string variableOrPropertyName, string newValueExpression, int count)
		{
			this.AddAssignWithValue(variableOrPropertyName, newValueExpression, count);
			return this;
		}

		public global::Engine.IStepChain Delay(string expression)
		{
			this.AddDelay(DelayType.ForTime, expression);
			return this;
		}

		public global::Engine.IStepChain DelayUntil(string expression)
		{
			this.AddDelay(DelayType.UntilTime, expression);
			return this;
		}

		public global::Engine.IStepChain Create(string entityType)
		{
			// Defaults the count to 1.
			this.AddCreate(entityType, 1);
			return this;
		}

		public global::Engine.IStepChain Create(string entityType, int count)
		{
			this.AddCreate(entityType, count);
			return this;
		}

		public global::Engine.IStepChain Destroy()
		{
			// Destroy variants differ only in the DestroyType; the associated and parent forms
			// pass an empty name.
			this.AddDestroy(DestroyType.AssociatedObject, string.Empty);
			return this;
		}

		public global::Engine.IStepChain Destroy(string variableOrPropertyName)
		{
			this.AddDestroy(DestroyType.SpecificObject, variableOrPropertyName);
			return this;
		}

		public global::Engine.IStepChain DestroyParent()
		{
			this.AddDestroy(DestroyType.ParentObject, string.Empty);
			return this;
		}

		public global::Engine.IStepChain SetNode(string nodeNameExpression)
		{
			// Each SetNode overload picks a DestinationModes value; the associated-object forms
			// pass an empty object name.
			this.AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.Specific, nodeNameExpression);
			return this;
		}

		public global::Engine.IStepChain SetNode(string objectName, string nodeNameExpression)
		{
			this.AddSetNode(SetValueObjectType.SpecificObject, objectName, DestinationModes.Specific, nodeNameExpression);
			return this;
		}

		public global::Engine.IStepChain SetNodeById(string nodeIdExpression)
		{
			this.AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.IDNumber, nodeIdExpression);
			return this;
		}

		public global::Engine.IStepChain SetNodeByCondition(string expression)
		{
			this.AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.Condition, expression);
			return this;
		}

		public global::Engine.IStepChain SetNodeBySequence()
		{
			// By-sequence routing has no expression, so an empty one is passed.
			this.AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.BySequence, string.Empty);
			return this;
		}

		public global::Engine.IStepChain AddRow(string tableName, DorvetecEnums.SetTableObjectType objectTypeForKeyValue = DorvetecEnums.SetTableObjectType.AssociatedObject, string objectOrElementName = null, string keyColumnExpressionValue = null)
		{
			this.AddAddRow(tableName, objectTypeForKeyValue, objectOrElementName, keyColumnExpressionValue);
			return this;
		}

		public global::Engine.IStepChain SetRow(string tableName, string matchColumnExprResult, DorvetecEnums.SetTableObjectType objectTypeColumnExprResult = DorvetecEnums.SetTableObjectType.AssociatedObject, string objectOrElementName = null)
		{
			this.AddSetRow(tableName, matchColumnExprResult, objectTypeColumnExprResult, objectOrElementName);
			return this;
		}

		public global::Engine.IStepChain RemoveRows(string tableName, DorvetecEnums.RemoveRowsType removeType = DorvetecEnums.RemoveRowsType.RemoveAllRows, DorvetecEnums.RemoveRowsObjectType objectTypeForValue = DorvetecEnums.RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null)
		{
			this.AddRemoveRows(tableName, removeType, objectTypeForValue, objectOrElementName);
			return this;
		}

		public global::Engine.IStepChain EndTransfer()
		{
			this.AddEndTransfer();
			return this;
		}

		public global::Engine.IStepChain Transfer(DorvetecEnums.TransferFromType transferFrom, DorvetecEnums.TransferToType transferTo, string toName = null)
		{
			// A null toName becomes empty and no node logic is given; the four-argument overload
			// passes both through as they are.
			this.AddTransfer(transferFrom, transferTo, toName ?? string.Empty, null);
			return this;
		}

		public global::Engine.IStepChain Transfer(DorvetecEnums.TransferFromType transferFrom, DorvetecEnums.TransferToType transferTo, string toName, string transferNodeLogicString)
		{
			this.AddTransfer(transferFrom, transferTo, toName, transferNodeLogicString);
			return this;
		}

		public global::Engine.IStepChain Execute(string taskName)
		{
			this.AddExecute(taskName);
			return this;
		}

		public global::Engine.IStepChain ExecuteWithoutWait(string taskName)
		{
			this.AddExecuteWithoutWait(taskName);
			return this;
		}

		public global::Engine.IStepChain Fire(string eventName)
		{
			this.AddFire(eventName);
			return this;
		}

		public global::Engine.IStepChain Wait(string eventName)
		{
			this.AddWait(eventName);
			return this;
		}

		public global::Engine.IStepChain Seize(OwnerType owner, ObjectSeizeType seizeProcessingType, string seizableLogicString)
		{
			this.AddSeize(owner, seizeProcessingType, seizableLogicString);
			return this;
		}

		public global::Engine.IStepChain Release(OwnerType owner, ObjectSeizeType seizeProcessingType, string seizableLogicString)
		{
			this.AddRelease(owner, seizeProcessingType, seizableLogicString);
			return this;
		}

		public global::Engine.IStepChain Tally(string statisticDataName, string tallyValueLogic, int? category = null, string numberOfObservations = null)
		{
			// Records an expression tally; category and observation count may stay null.
			this.AddTally(statisticDataName, TallyValueType.Expression, tallyValueLogic, category, numberOfObservations);
			return this;
		}

		public global::Engine.IStepChain TallyTimeBetween(string statisticDataName, string numberOfObservations = null)
		{
			// A time-between tally has no value expression or category, so both are null.
			this.AddTally(statisticDataName, TallyValueType.TimeBetween, null, null, numberOfObservations);
			return this;
		}
		#endregion

		#region End
		public static readonly string EndLabel = "____SUPERSECRETENDLABELTHATISUSEDONLYINTERNALLYANDSTUFF___";

		public App.Facility.ProcessElement End()
		{
			// The label is added before the end step, so a merge to EndLabel lands on the end
			// step.
			this.Label(EndLabel);

			steps.Add(new EndStep());

			App.Facility.ProcessElement nodeToReturn = _actualNode;
			// Creation runs only when there is no existing node and a model is set; a builder from
			// the node constructor skips it.
			if (nodeToReturn == null && Model != null)
			{
				if (_requestedObjectLevel == -1)
				{
					nodeToReturn = Model.AddProcess(ElementName, Scope, false);
				}
				else
				{
					nodeToReturn = Model.GetOrCreateInterfaceProcess(_objectClass, _requestedObjectLevel);
				}

				if (PrimaryTag != null)
				{
					// Skipped when PrimaryTag is null, as with the object-class and token
					// builders.
					nodeToReturn.EntryLink().HXJ = PrimaryTag;
				}

				// The token class is set as its value is edited, so the class it names is found
				// (a plain text would leave the process on the default token class).
				if (SecondaryTag != null)
				{
					nodeToReturn.StateVariables().SetStringValue(SecondaryTag, null, App.Model.PropertyInstance.ChangeArgs.A());
				}
			}
			// Reached with null only when neither an existing node nor a model was given.
			if (nodeToReturn == null)
				throw new InvalidOperationException();

			// The built steps hang off the begin step's primary exit, taken before anything is
			// built.
			App.Elements.Connector orig = nodeToReturn.BeginStep().PrimaryExit;

			// The context starts with a scope reference owned by that exit; the matching PopStep
			// comes after building, so the push and pop stay balanced.
			SE.ProcessContext copy = new SE.ProcessContext(nodeToReturn);
			copy.PushStep(new SE.ExpressionScopeRef() { ScopeOwner = orig });

			this.BuildSteps(copy, SE.ModelLoadMode.Full);
			copy.PopStep();
			// Runs only after BuildSteps has placed every step, the end label included.
			copy.ResolveMerges();
			return nodeToReturn;
		}
		#endregion
	}
}
