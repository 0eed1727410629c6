/*
 * Runs one process definition inside a simulation: it keeps a pool-backed, doubly linked list of
 * tokens, moves each token from step to step, and stops or defers tokens for halts, pauses and
 * breakpoints. On first use, InitializeExitRoutings caches per-step executors and exit targets and
 * numbers each step by its index, so a token's Phase, the executor array and the routing array all
 * share one index. Tokens enter through ExecuteProcess, which runs them at once, or through the
 * Start methods and triggering events, which run them from a scheduled item; both paths end in
 * StepToken and ExecuteSteps. Halted or deferred tokens come back through QueueTokenStart and
 * RunNextReadyToken. Initialize must run with state first, because it picks the token pool that
 * CreateToken draws from.
 */
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Model;
using App.ResourceLocations;
using App.Storage;
using App.Tables;
using App.Tokens;
using Constraints;
using Engine;
using Logs;
using Resources;
using Dorvetec.DorvetecEnums;
using StepDefinitions;
using System;
using System.Collections;
using System.Collections.Generic;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.Facility
{
	/// <summary>
	/// Tokens are kept oldest first, from HeadToken to the tail (IsReportable). AppendToken links a
	/// new token back to the old tail through its next link, so walking from the head toward newer
	/// tokens uses GetPreviousLink, and walking from the tail uses GetNextLink.
	/// </summary>
	internal class ProcessFlow : ElementRunSpace, IEnumerable<TokenRunSpace>, IEnumerable
	{
		/// <summary>
		/// Source of the steps, exits and repeat-group tables. The step list is read by index
		/// everywhere, and those indices are cached in each step's ReferenceCount.
		/// </summary>
		private readonly ProcessElement processElement;
		// cached step run spaces
		private Executor[] stepRunSpaces;
		// cached exit locations
		private ExitRouting[] exitRoutings;
		/// <summary>
		/// Captured once at construction; the start paths use it as the entry step, and its
		/// ReferenceCount becomes a new token's starting Phase.
		/// </summary>
		private readonly StepBase beginStep;
		private readonly StepBase endStep;
		private readonly BreakpointHandler startHandler;
		private int tokenCount;
		private TokenRunSpace headToken;
		private TokenRunSpace tailToken;
		/// <summary>
		/// Set by Initialize from the resolved token definition; while it is null, CreateToken
		/// reports an error and returns null.
		/// </summary>
		private global::DataStorage.RunSpacePool tokenPool;
		// A suspend count greater than 0 indicates the process is suspended
		private int suspendCount;
		private bool isEntered;
		private TokenProcessingAction entryTokenAction;
		private TokenProcessingAction exitTokenAction;

		// The number of immediate loopbacks before the warning is issued
		//  and processing ends to prevent an infinite loop.
		private const int MaxImmediateLoopbacks = 200000;
		/// <summary>
		/// Steps are counted on the run's reported-depth counter rather than per flow, and the time
		/// source yields each time that counter reaches a multiple of 100.
		/// </summary>
		private const int YieldInterval = 100;

		private readonly EventHandler<EventFiredArgs> eventFiredHandler;
		/// <summary>
		/// True only when the argument table evaluated to exactly 1 at initialization; while it is
		/// false, every fired trigger event starts a token.
		/// </summary>
		private bool usesCondition;
		/// <summary>
		/// Starts true but is recomputed by the first EnsureExitRoutings, so read it through
		/// HasRoutableExits.
		/// </summary>
		private bool hasRoutableExits = true;
		/// <summary>
		/// Events this flow is subscribed to, kept so that DetachAllConditions and Clear can
		/// unsubscribe all of them.
		/// </summary>
		private readonly List<ElementEvent> triggeringEvents = new List<ElementEvent>();

		public ProcessFlow(ObjectRunSpace parent, SimulationRun run, ProcessElement element) : base(parent, run, element)
		{
			this.processElement = element;
			this.beginStep = this.processElement.BeginStep();
			this.endStep = this.processElement.EndStep();
			// Both delegates are built once, so every scheduled start and every event subscription
			// shares the same handler instance.
			this.startHandler = new BreakpointHandler(this.OnScheduledStart);
			this.eventFiredHandler = new EventHandler<EventFiredArgs>(this.OnEventFired);
		}

		public BooleanStateVariable RunStateValue
		{
			// Slot 1 of the state run spaces; while it is false, ExecuteProcess and the Start
			// methods create no token.
			get { return (BooleanStateVariable)this.StateRunSpaces[1]; }
		}

		public DoubleState WaitStateValue
		{
			// Slot 2 of the state run spaces; ExecuteProcessCore returns its value when no token
			// runs.
			get { return (DoubleState)this.StateRunSpaces[2]; }
		}

		private void EnsureExitRoutings()
		{
			// The routing and executor caches are built lazily on first use, not in the
			// constructor or in Initialize.
			if (this.exitRoutings == null)
				this.InitializeExitRoutings();
		}

		/// <summary>
		/// Initializes the static step exits.
		/// </summary>
		private void InitializeExitRoutings()
		{
			int stepCount = this.processElement.Steps().Count;
			this.exitRoutings = new ExitRouting[stepCount];

			// Create the step run spaces the first time they are needed.
			this.stepRunSpaces = new Executor[stepCount];
			// Executors are built only when the run is performance optimized; otherwise every slot
			// stays null and ExecuteStep falls back to StepBase.Execute.
			for (int i = 0; i < this.processElement.Steps().Count; i++)
			{
				if (this.GetRunSpaceContext().IsPerformanceOptimized())
				{
					Executor executor = null;
					using (UpdateLock.UpdateScope scope = this.GetRunSpaceContext().AcquireErrorLock())
					{
						try
						{
							// A runtime error while building leaves the slot null, so that step
							// also runs through StepBase.Execute. Each executor that is created
							// raises the run's event depth by one.
							executor = this.processElement.Steps()[i].CreateStepRunSpace(this);
							if (executor != null)
							{
								SimulationRun run = this.GetRunSpaceContext();
								int depth = run.GetEventDepth();
								run.SetEventDepth(depth + 1);
							}
						}
						catch (GalteZa.DorvetecRuntimeException)
						{
							executor = null;
						}
					}
					this.stepRunSpaces[i] = executor;
				}
			}
			// Cache the static routing exits.
			for (int i = 0; i < stepCount; i++)
			{
				StepBase step = this.processElement.Steps()[i];
				// ReferenceCount is overwritten with the step's index; GetExitStep, token.Phase
				// and the executor array all rely on this numbering.
				step.ReferenceCount = i;
				if (step.Process != this.processElement)
				{
					step.Process = this.processElement;
				}
				// End steps get no exits, so their routing entries keep null targets.
				if (!(step is EndStepInstance))
				{
					EntryPointPropertyInstance entryPoint;
					if (step.PrimaryExit != null)
					{
						entryPoint = step.PrimaryExit.GetEntryPoint();
						if (entryPoint != null)
						{
							// The struct array element is changed in place here, whereas
							// ReplaceExit copies an element and has to store it back.
							this.exitRoutings[i].primaryExit = entryPoint.Source;
						}
					}
					if (step.AlternateExit != null)
					{
						entryPoint = step.AlternateExit.GetEntryPoint();
						if (entryPoint != null)
						{
							this.exitRoutings[i].alternateExit = entryPoint.Source;
						}
					}
				}
			}
			// This is done in a separate loop, because determining the static routing
			//  of a step may use the cached exits of the other steps.
			for (int i = 0; i < stepCount; i++)
			{
				StepBase step = this.processElement.Steps()[i];
				// The routing stays Unrouted when there is no parent object or when evaluation
				// throws.
				StepBase.ExitRouting routing = StepBase.ExitRouting.Unrouted;
				using (UpdateLock.UpdateScope scope = this.GetRunSpaceContext().AcquireErrorLock())
				{
					try
					{
						if (this.ParentObjectRunSpace2 != null)
						{
							routing = step.GetStaticExitRoutingFor(this.ParentObjectRunSpace2);
						}
					}
					catch (ExpressionException)
					{
					}
					catch (GalteZa.DorvetecRuntimeException)
					{
						// The error is raised again when the step executes.
					}
				}

				// A statically routed step is taken out of the graph: every exit that pointed at
				// it now points at its chosen target. With A→B→C→D and both B and C routed to
				// their main exits, handling B gives A→C, and handling C then gives A→D and B→D.
				// The other order ends the same way, because each pass reads the step's current,
				// already rewritten entry.
				this.exitRoutings[i].isDefaultRoute = false;
				switch (routing)
				{
					case StepBase.ExitRouting.MainExit:
						this.ReplaceExit(step, this.exitRoutings[i].primaryExit);
						break;
					case StepBase.ExitRouting.AlternateExit:
						this.ReplaceExit(step, this.exitRoutings[i].alternateExit);
						break;
					case StepBase.ExitRouting.Unrouted:
						this.exitRoutings[i].isDefaultRoute = true;
						break;
				}
			}
			// The process has nothing to run if it has only its begin and end steps, or if the
			// begin step's rewritten primary exit leads back to begin or straight to end. The
			// GetExitStep call does not recurse, because exitRoutings is already set by this
			// point.
			if (stepCount > 2)
			{
				StepBase exit = this.GetExitStep(this.processElement.BeginStep(), Dorvetec.ExitLocation.PrimaryExit);
				this.hasRoutableExits = exit != this.processElement.BeginStep() && exit != this.processElement.EndStep();
			}
			else
				this.hasRoutableExits = false;
		}

		/// <summary>
		/// Replaces all occurrences of an old exit with a new one.
		/// </summary>
		private void ReplaceExit(StepBase oldExit, StepBase newExit)
		{
			for (int i = 0; i < this.exitRoutings.Length; i++)
			{
				ExitRouting exit = this.exitRoutings[i];
				if (exit.primaryExit == oldExit)
				{
					exit.primaryExit = newExit;
				}
				if (exit.alternateExit == oldExit)
				{
					exit.alternateExit = newExit;
				}
				// The store is needed because exit is a copy of the struct element; without it the
				// change would be lost.
				this.exitRoutings[i] = exit;
			}
		}

		/// <summary>
		/// Gets the cached exit step for the given step.
		/// </summary>
		internal StepBase GetExitStep(StepBase step, Dorvetec.ExitLocation exitLocation)
		{
			this.EnsureExitRoutings();
			// The array is indexed by ReferenceCount, so the step must belong to this process.
			// Only the primary and first alternate exits are cached, and any other location
			// throws.
			ExitRouting data = this.exitRoutings[step.ReferenceCount];
			if (exitLocation == Dorvetec.ExitLocation.PrimaryExit)
			{
				return data.primaryExit;
			}
			if (exitLocation == Dorvetec.ExitLocation.FirstAlternate)
			{
				return data.alternateExit;
			}
			throw new ArgumentException("exitLocation must be either PrimaryExit or FirstAlternate but was " + exitLocation.ToString());
		}

		public StepBase PrimaryExitStep
		{
			// Returns the begin step, while AlternateExitStep returns the end step; both are the
			// fields captured at construction.
			get { return this.beginStep; }
		}

		public StepBase AlternateExitStep
		{
			get { return this.endStep; }
		}

		public bool HasRoutableExits
		{
			get
			{
				// Reading this property triggers the cache build, so the first execute or start
				// call pays for it.
				this.EnsureExitRoutings();
				return this.hasRoutableExits;
			}
		}

		public double ExecuteToken(TokenRunSpace token)
		{
			// Runs an existing token from the begin step at once; a token that cannot run is
			// disposed instead.
			return this.ExecuteProcessCore(token, null, null, null, null, null, default(ConstraintFilter), false, false);
		}

		public double ExecuteProcess(ObjectRunSpace associatedObject, ObjectRunSpace contextObject = null, Entity2 entity = null, LotAllocation lot = null, RefSetCache references = null, ConstraintFilter filter = default, bool paused = false, bool debugging = false)
		{
			return this.ExecuteProcessCore(null, associatedObject, contextObject, entity, lot, references, filter, paused, debugging);
		}

		private double ExecuteProcessCore(TokenRunSpace token, ObjectRunSpace associatedObject, ObjectRunSpace contextObject, Entity2 entity, LotAllocation lot, RefSetCache references, ConstraintFilter filter, bool paused, bool debugging)
		{
			// The wait state's value is the result when no token runs; otherwise the result is the
			// token's statistics value after its synchronous pass.
			double result = this.WaitStateValue.GetValue();
			if (this.HasRoutableExits && this.RunStateValue.Value)
			{
				if (token == null)
				{
					// The context defaults to the parent object. When the filter carries a row
					// reference, the token's table rows are fenced to it before the first step
					// runs.
					token = this.CreateToken(null, this.PrimaryExitStep, associatedObject, contextObject ?? this.ParentObjectRunSpace2, entity, lot, references);
					token.SetPaused(paused);
					token.SetDebugging(debugging);
					if (filter.GetRowReference() != null)
					{
						token.TableRows.FormatFence(filter.GetRowReference().GetTable(), filter.GetRowReference().GetRunSpace(), FenceSpec.FromFence(filter.GetFence()), token);
					}
				}
				else
				{
					token.simulationHost = this.PrimaryExitStep;
				}
				// Phase holds the index of the step to run next. StepToken runs the begin step and
				// the following steps within this call, so the statistics read afterwards reflect
				// that pass.
				token.Phase = this.PrimaryExitStep.ReferenceCount;
				this.StepToken(token, false);
				result = token.GetStatistics().GetValue();
			}
			else
			{
				// Tracing reports only processes that have routable exits, which here means their
				// run state is false.
				if (this.HasRoutableExits && this.TraceFlag)
				{
					string message = string.Format(ResourceStrings.ProcessNotExecuted(), this.HierarchicalName);
					this.traceMethod(null, ExperimentPhase.Member0, message);
				}
				if (token != null)
				{
					result = token.GetStatistics().GetValue();
					// A token supplied by the caller is consumed on this path too: its statistics
					// are read, then it goes back to the pool.
					this.DisposeToken(token);
				}
			}
			return result;
		}

		public TokenRunSpace StartToken(TokenRunSpace token)
		{
			return this.StartTokenCore(token, null, null);
		}

		public TokenRunSpace StartProcessToken(ObjectRunSpace associatedObject)
		{
			return this.StartTokenCore(null, associatedObject, null);
		}

		public TokenRunSpace StartNewToken(ObjectRunSpace associatedObject, ObjectRunSpace contextObject)
		{
			return this.StartTokenCore(null, associatedObject, contextObject);
		}

		private TokenRunSpace StartTokenCore(TokenRunSpace token, ObjectRunSpace associatedObject, ObjectRunSpace contextObject)
		{
			// Uses the same gate as ExecuteProcessCore, but the first step runs later from a
			// scheduled item, so the caller gets the token back before it has moved.
			if (this.HasRoutableExits && this.RunStateValue.Value)
			{
				if (token == null)
				{
					token = this.CreateToken(null, this.processElement.BeginStep(), associatedObject, contextObject ?? this.ParentObjectRunSpace2, null, null, null);
				}
				// The token records the scheduled item, and OnScheduledStart removes it again when
				// the item fires.
				ScheduledItem item = this.GetRunSpaceContext().GetModelRecord().CreateScheduledItem();
				item.Handler(this.startHandler);
				item.State(token);
				token.AddScheduledItem(item);
				this.GetTimeSource().Schedule(item);
				return token;
			}
			if (this.HasRoutableExits && this.TraceFlag)
			{
				string message = string.Format(ResourceStrings.ProcessNotStarted(), this.HierarchicalName);
				this.traceMethod(null, ExperimentPhase.Member0, message);
			}
			if (token != null)
			{
				this.DisposeToken(token);
			}
			// Null means no token was started; any token passed in has already been disposed.
			return null;
		}

		private void OnScheduledStart(ScheduledItem item)
		{
			TokenRunSpace token = item.State() as TokenRunSpace;
			token.RemoveScheduledItem(item);
			// A token that was deferred after being scheduled is dropped instead of started.
			if (token.IsDeferred())
			{
				this.DisposeToken(token);
				return;
			}
			token.simulationHost = this.PrimaryExitStep;
			token.Phase = this.PrimaryExitStep.ReferenceCount;
			this.StepToken(token, false);
		}

		public static bool ExecuteAndTrace(ProcessFlow flow, ObjectRunSpace associatedObject, ObjectRunSpace contextObject, RefSetCache references = null, ConstraintFilter filter = default)
		{
			if (flow == null)
			{
				return true;
			}
			// A missing flow counts as success. Tokens run paused unless the clock is in StepInto
			// mode, and debugging is always on.
			bool paused = true;
			if (flow.GetTimeSource().GetMode() == CalendarCore.ClockMode.StepInto)
			{
				paused = false;
			}
			// Success means a positive result; for example, a statistics value of 0 gives false.
			bool executed = flow.ExecuteProcess(associatedObject, contextObject, null, null, references, filter, paused, true) > 0d;
			// Any token still present after the synchronous run is reported. The report follows
			// each token's first subscription down to the innermost token and names the step it
			// sits on and the flow that holds it.
			if (flow.TokenCount > 0 && ((ElementRunSpace)flow).GetRunSpaceContext().CanContinue())
			{
				TokenRunSpace token = flow.HeadToken;
				while (token.Subscriptions.Count > 0)
				{
					token = token.Subscriptions[0].Token;
				}
				ObjectRunSpace parent = flow.ParentObjectRunSpace2;
				string format = ResourceStrings.ProcessTokensRemaining();
				ErrorReporter.Report(parent, string.Format(format, flow.HierarchicalName, token.Name, token.simulationHost.TraceName, token.GetProcessFlow().HierarchicalName));
			}
			return executed;
		}

		#region Doubly Linked List Functions
		/// <summary>
		/// Appends a token at the end of the list.
		/// </summary>
		private void AppendToken(TokenRunSpace token)
		{
			// The first token becomes both head and tail; each later token is linked behind the
			// old tail.
			this.TokenCount++;
			if (this.HeadToken == null)
			{
				this.HeadToken = token;
				this.IsReportable = token;
				return;
			}
			// The new tail's next link points back to the old tail and its previous link is
			// cleared; the old tail's previous link then points forward to the new tail.
			token.SetNextToken(this.IsReportable);
			token.SetPreviousToken(null);
			this.IsReportable.SetPreviousToken(token);
			this.IsReportable = token;
		}

		/// <summary>
		/// Removes a token from wherever it is in the list.
		/// </summary>
		private void RemoveToken(TokenRunSpace token)
		{
			// Head and tail each lack one neighbour, so they go through the end-removal paths,
			// which also update HeadToken and IsReportable.
			if (token == this.HeadToken)
			{
				this.RemoveHeadToken();
				return;
			}
			if (token == this.IsReportable)
			{
				this.RemoveTailToken();
				return;
			}

			// It's somewhere in the middle, simply remove it from the doubly linked list.
			token.GetNextLink().SetPreviousToken(token.GetPreviousLink());
			token.GetPreviousLink().SetNextToken(token.GetNextLink());
			token.SetNextToken(null);
			token.SetPreviousToken(null);
			this.TokenCount--;
		}

		/// <summary>
		/// Removes the first token in the list.
		/// </summary>
		/// <returns>The removed token, or null if the list is empty.</returns>
		private TokenRunSpace RemoveHeadToken()
		{
			if (this.HeadToken == null)
				return null;

			TokenRunSpace oldFirst = this.HeadToken;
			// The next newer token becomes the head; if there is none, the list is now empty and
			// the tail is cleared as well.
			this.HeadToken = this.HeadToken.GetPreviousLink();
			if (this.HeadToken != null)
				this.HeadToken.SetNextToken(null);
			else
				this.IsReportable = null;

			oldFirst.SetNextToken(null);
			oldFirst.SetPreviousToken(null);
			this.TokenCount--;
			return oldFirst;
		}

		/// <summary>
		/// Removes the last token in the list.
		/// </summary>
		/// <returns>The removed token, or null if the list is empty.</returns>
		private TokenRunSpace RemoveTailToken()
		{
			if (this.IsReportable == null)
				return null;

			TokenRunSpace oldLast = this.IsReportable;
			// The next older token becomes the tail; if there is none, the head is cleared as
			// well.
			this.IsReportable = this.IsReportable.GetNextLink();
			if (this.IsReportable != null)
				this.IsReportable.SetPreviousToken(null);
			else
				this.HeadToken = null;

			oldLast.SetNextToken(null);
			oldLast.SetPreviousToken(null);
			this.TokenCount--;
			return oldLast;
		}

		/// <summary>
		/// Finds the index position of a token.
		/// </summary>
		/// <returns>The zero-based index of the token, or -1 if not found.</returns>
		internal int IndexOfToken(TokenRunSpace token)
		{
			int index = 0;
			// Walks from the oldest token, so index 0 is the head; a token that is not in this
			// list gives -1.
			for (TokenRunSpace current = this.HeadToken; current != null; current = current.GetPreviousLink())
			{
				if (current == token)
				{
					return index;
				}
				++index;
			}
			return -1;
		}

		/// <summary>
		/// Gets the number of tokens in the process.
		/// </summary>
		public int TokenCount
		{
			get { return this.tokenCount; }
			private set { this.tokenCount = value; }
		}

		/// <summary>
		/// Gets the first token in the list.
		/// </summary>
		internal TokenRunSpace HeadToken
		{
			get { return this.headToken; }
			private set { this.headToken = value; }
		}

		/// <summary>
		/// Gets the last token in the list.
		/// </summary>
		internal TokenRunSpace IsReportable
		{
			get { return this.tailToken; }
			private set { this.tailToken = value; }
		}

		/// <summary>
		/// Finds the token at the given index.
		/// </summary>
		/// <returns>The token at the specified index, or null if the index is out of range.</returns>
		internal TokenRunSpace TokenAt(int where)
		{
			// A negative or too-large index, or any index on an empty list, returns null.
			if (where < 0 || where > this.TokenCount - 1)
				return null;

			// Indexes above half the count are reached from the tail. With 5 tokens, index 3
			// starts at the tail (index 4) and takes one GetNextLink step, while index 2 starts at
			// the head and takes two GetPreviousLink steps.
			TokenRunSpace thisToken;

			// Traverse from the closest end
			if (where > this.TokenCount / 2)
			{
				thisToken = this.IsReportable;
				for (int i = this.TokenCount - 1; i > where; i--)
				{
					thisToken = thisToken.GetNextLink();
				}
			}
			else
			{
				thisToken = this.HeadToken;
				for (int i = 0; i < where; i++)
				{
					thisToken = thisToken.GetPreviousLink();
				}
			}
			return thisToken;
		}
		#endregion Doubly Linked List Functions

		IEnumerator<TokenRunSpace> IEnumerable<TokenRunSpace>.GetEnumerator()
		{
			return new TokenEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new TokenEnumerator(this);
		}

		/// <summary>
		/// Returns a strongly-typed enumerator over the tokens of this process.
		/// </summary>
		public TokenEnumerator GetNameWithDisplay()
		{
			// Both GetNameWithDisplay and GetTokenEnumerator return the struct enumerator
			// directly; the interface versions above box it.
			return new TokenEnumerator(this);
		}

		public TokenEnumerator GetTokenEnumerator() => GetNameWithDisplay();

		/// <summary>
		/// The same token as IsReportable: the newest one.
		/// </summary>
		internal TokenRunSpace TailToken() => IsReportable;

		#region Token Creation and Destruction
		public TokenRunSpace CreateToken(TokenRunSpace parentToken, StepBase startStep, ObjectRunSpace associatedObject, ObjectRunSpace contextObject, Entity2 entity = null, LotAllocation lot = null, RefSetCache references = null)
		{
			// When no pool is set, the error is reported against the parent token and null is
			// returned.
			if (this.tokenPool == null)
			{
				ErrorReporter.Report(parentToken, string.Format(ResourceStrings.TokenClassMissing(), this.HierarchicalName, this.ParentObjectRunSpace2.HierarchicalName));
				return null;
			}
			// The pooled token is appended to this flow's list, placed on the start step and added
			// to the run-wide token count; DisposeToken undoes each of these.
			TokenRunSpace token = this.tokenPool.Acquire(parentToken, this, associatedObject, contextObject, entity, lot, references);
			this.AppendToken(token);
			token.simulationHost = startStep;
			this.GetRunSpaceContext().IncrementTokenCount();
			return token;
		}

		public void DisposeToken(TokenRunSpace token)
		{
			token.GetHierarchicalDisplayName();
			// Expects the token to be in this flow's list. It is unlinked, the run-wide count is
			// lowered, and the token goes back to the pool.
			this.RemoveToken(token);
			this.GetRunSpaceContext().DecrementTokenCount();
			this.tokenPool.Release(token);
		}

		/// <summary>
		/// Forwards to CreateToken with every argument supplied.
		/// </summary>
		public TokenRunSpace A(TokenRunSpace parentToken, StepBase startStep, ObjectRunSpace associatedObject, ObjectRunSpace contextObject, Entity2 entity, LotAllocation lot, RefSetCache references)
			=> CreateToken(parentToken, startStep, associatedObject, contextObject, entity, lot, references);

		#endregion Token Creation and Destruction

		#region Suspend and Resume
		/// <summary>
		/// Gets the number of outstanding suspend requests.
		/// </summary>
		public int GetHierarchicalNameWithDisplay
		{
			// GetHierarchicalNameWithDisplay holds the suspend count; SuspensionCount returns it,
			// and IsRoot is true while it is above 0.
			get { return this.suspendCount; }
			private set { this.suspendCount = value; }
		}

		public int SuspensionCount() => GetHierarchicalNameWithDisplay;

		/// <summary>
		/// Gets whether the process is suspended.
		/// </summary>
		public bool IsRoot
		{
			get { return this.GetHierarchicalNameWithDisplay > 0; }
		}

		/// <summary>
		/// Suspends the process; on the first request all waiting tokens are suspended.
		/// </summary>
		public void GetElementData()
		{
			// Nested suspends are counted, and only the 0→1 step touches tokens, so two
			// GetElementData calls need two ExitProcess calls before the tokens resume.
			this.GetHierarchicalNameWithDisplay++;
			if (this.GetHierarchicalNameWithDisplay == 1)
			{
				using (TokenEnumerator tokens = this.GetNameWithDisplay())
				{
					while (tokens.MoveNext())
					{
						TokenRunSpace token = tokens.Current;
						// Only tokens that are not active are affected: their pending listener
						// items are cancelled and their entity, if any, is suspended.
						if (!token.IsActive())
						{
							using (ReadOnlyList<ScheduledItem>.ItemEnumerator items = token.Listeners.GetEnumerator())
							{
								while (items.MoveNext())
								{
									items.Current.Cancel();
								}
							}
							token.GetEntity()?.Suspend();
						}
					}
				}
			}
		}

		/// <summary>
		/// Resumes the process; when the last request is released all waiting tokens are resumed.
		/// </summary>
		public void ExitProcess()
		{
			// A resume at a count of 0 is ignored, so extra calls cannot drive the count below
			// zero.
			if (this.GetHierarchicalNameWithDisplay > 0)
			{
				this.GetHierarchicalNameWithDisplay--;
				if (this.GetHierarchicalNameWithDisplay == 0)
				{
					using (TokenEnumerator tokens = this.GetNameWithDisplay())
					{
						while (tokens.MoveNext())
						{
							TokenRunSpace token = tokens.Current;
							if (!token.IsActive())
							{
								using (ReadOnlyList<ScheduledItem>.ItemEnumerator items = token.Listeners.GetEnumerator())
								{
									while (items.MoveNext())
									{
										// At the 1→0 step, the cancelled items are scheduled again
										// and the entities resumed, mirroring GetElementData.
										items.Current.Schedule();
									}
								}
								token.GetEntity()?.Resume();
							}
						}
					}
				}
			}
		}
		#endregion Suspend and Resume

		public bool IsEntered
		{
			get { return this.isEntered; }
			private set { this.isEntered = value; }
		}

		public TokenProcessingAction EntryTokenAction
		{
			get { return this.entryTokenAction; }
			private set { this.entryTokenAction = value; }
		}

		public TokenProcessingAction ExitTokenAction
		{
			get { return this.exitTokenAction; }
			private set { this.exitTokenAction = value; }
		}

		public void ApplyStateAssignments(TokenRunSpace token, LabelAndKind[] assignments)
		{
			// Each RepeatGroupA row names a state in column 0 and references it in column 2. The
			// row is assigned only when the resolved state has the default Kind, using the first
			// assignment whose label equals that name.
			for (int i = 0; i < this.processElement.RepeatGroupA().Rows.Count; i++)
			{
				TableRow row = this.processElement.RepeatGroupA().Rows[i];
				string name = row[0].Text;
				StateReference stateReference = row[2] as StateReference;
				App.Expressions3.StateReference state = ElementResolver.ResolveStateOfType(token, stateReference, ElementResolver.StateValueDataType.Any);
				if (state.Kind == default)
				{
					foreach (LabelAndKind assignment in assignments)
					{
						if (assignment.Label == name)
						{
							StateVariableAssigner.Assign(token, new ResolvedSlot<StateReference>(stateReference), state, assignment.Kind);
							break;
						}
					}
				}
			}
		}

		public ExpressionValue[] EvaluateOutputs(TokenRunSpace token)
		{
			// Produces one value per RepeatGroupB row, taken from column 2 and evaluated for the
			// token and its parent; no rows gives null, not an empty array.
			RowCollection rows = this.processElement.RepeatGroupB().Rows;
			if (rows.Count == 0)
			{
				return null;
			}
			ExpressionValue[] values = new ExpressionValue[rows.Count];
			for (int i = 0; i < values.Length; ++i)
			{
				PropertyInstance.PropertyValue value = rows[i][2].GetValue(token, token.ParentObjectRunSpace2);
				values[i] = value.Value;
			}
			return values;
		}

		#region Step Execution
		/// <summary>
		/// pushStep is false when StepToken has already pushed the frame, and loopbackCount carries
		/// the iterations done in earlier deferred runs of the same token.
		/// </summary>
		internal void ExecuteSteps(TokenRunSpace token, int loopbackCount = 0, bool pushStep = true, StepBase resumingFromStep = null)
		{
			if (pushStep)
			{
				this.GetRunSpaceContext().PushStep(token, this, resumingFromStep);
			}

			this.EnsureExitRoutings();
			int iterations = 0;

			// The loop continues while the token has a next step and still belongs to this flow; a
			// step that leaves Phase at -1 or hands the token to another process ends it.
			while (token.Phase >= 0 && token.GetProcessFlow() == this)
			{
				// The check first passes on the 1002nd step of one call. Each deferred
				// continuation adds 1002 to loopbackCount, so an unpaused token that never leaves
				// reaches the 200000 limit in its 200th consecutive run (1002 × 200 = 200400).
				if (iterations++ > 1000)
				{
					// Check to see if it's really an infinite loop
					if (loopbackCount + iterations > MaxImmediateLoopbacks)
					{
						try
						{
							// Only a DorvetecRuntimeException from the warning handler ends
							// processing here, popping the frame and disposing the token; if the
							// handler returns, control goes on to the pause check below.
							this.runtimeWarningHandler(this.ParentObjectRunSpace2, new RuntimeWarning(string.Format("Process_Loopback_{0}", this.Definition.InstanceName)), token, ResourceStrings.ProcessLoopbackHeading(), string.Format(ResourceStrings.ProcessLoopbackBody(), this.HierarchicalName, MaxImmediateLoopbacks), (string)null);
						}
						catch (GalteZa.DorvetecRuntimeException)
						{
							this.GetRunSpaceContext().PopStep();
							this.DisposeToken(token);
							return;
						}
					}
					// An unpaused token continues later from a deferred scheduled item with its
					// frame popped, while a paused token keeps looping in this call.
					if (!token.IsPaused())
					{
						this.PostLoopback(token, loopbackCount + iterations);
						this.GetRunSpaceContext().PopStep();
						return;
					}
				}
				StepBase step = this.processElement.Steps()[token.Phase];
				Executor executor = this.stepRunSpaces[token.Phase];
				// The interrupt check runs before the step. When it stops the token, Phase still
				// points at this step, so a later StepToken runs it.
				if (this.CheckInterrupt(token, step))
				{
					this.GetRunSpaceContext().PopStep();
					return;
				}
				this.ExecuteStep(token, step, executor);
				SimulationRun run = this.GetRunSpaceContext();
				run.SetReportedDepth(run.GetReportedDepth() + 1);
				if (this.GetRunSpaceContext().GetReportedDepth() % YieldInterval == 0)
					this.GetTimeSource().Yield();
			}

			if (this.GetRunSpaceContext().GetCurrentPhase() == SimulationRun.RunPhase.Running && this.GetRunSpaceContext().GetRunClock().IsStepping() && this.GetRunSpaceContext().GetStepDepth() > 0)
			{
				// While stepping through a running run, a final check with no next step lets a
				// pending halt or pause stop here; no breakpoint can match a null step.
				this.CheckInterrupt(token, null);
			}
			this.GetRunSpaceContext().PopStep();
		}

		private void ExecuteStep(TokenRunSpace token, StepBase step, Executor executor)
		{
			// Phase is cleared before the step runs, so the step must set it to the next step's
			// index or the token stops in ExecuteSteps.
			token.Phase = -1;
			this.GetRunSpaceContext().SetCurrentStepFrame(step.InstanceId);
			if (this.GetRunSpaceContext().GetProfileTimer() != null && step.IsWorthProfiling)
			{
				string displayName = this.DisplayName;
				// The profiler label has the form Process.Step [ParentName], prefixed with the
				// parent definition's name when the parent is not the root.
				if (!((ElementRunSpace)this.ParentObjectRunSpace2).IsRoot())
				{
					displayName = this.ParentObjectRunSpace2.Definition.definition.Name + "." + displayName;
				}
				using (PerformanceMonitor.ProfilerScope scope = this.GetRunSpaceContext().GetProfileTimer().Measure(displayName + "." + step.InstanceName + " [" + step.ParentName + "]", step))
				{
					// A cached executor is preferred over the step's own Execute.
					if (executor != null)
						executor.Execute(token);
					else
						step.Execute(token);
				}
			}
			else if (executor != null)
			{
				executor.Execute(token);
			}
			else
			{
				step.Execute(token);
			}
			// Records the next step's InstanceId, or 0 when the token stopped.
			if (token.Phase >= 0)
			{
				this.GetRunSpaceContext().SetActiveRuleCount(this.processElement.Steps()[token.Phase].InstanceId);
			}
			else
			{
				this.GetRunSpaceContext().SetActiveRuleCount(0);
			}
		}

		/// <summary>
		/// Posts the continuation of the step execution to be done later.
		/// </summary>
		private void PostLoopback(TokenRunSpace token, int loopbackCount)
		{
			// The token and its running loopback count travel as a tuple in the item's state.
			// OnLoopbackResumed pushes a fresh frame, because ExecuteSteps popped the old one.
			ScheduledItem item = this.GetRunSpaceContext().GetModelRecord().CreateScheduledItem();
			item.Handler(new BreakpointHandler(this.OnLoopbackResumed));
			item.State(Tuple.Create(token, loopbackCount));
			this.GetTimeSource().ScheduleDeferred(item);
		}

		private void OnLoopbackResumed(ScheduledItem item)
		{
			Tuple<TokenRunSpace, int> state = item.State() as Tuple<TokenRunSpace, int>;
			this.ExecuteSteps(state.Item1, state.Item2, true, null);
		}

		internal void QueueTokenStart(TokenRunSpace token)
		{
			// An item is scheduled only when the run reports the token as newly tracked, and
			// RunNextReadyToken then takes a ready token from the run rather than this one
			// directly.
			if (this.GetRunSpaceContext().TrackPendingToken(token))
			{
				ScheduledItem item = this.GetRunSpaceContext().GetModelRecord().CreateScheduledItem();
				item.Handler(new BreakpointHandler(ProcessFlow.RunNextReadyToken));
				item.State(this.GetRunSpaceContext());
				this.GetTimeSource().ScheduleDeferred(item);
			}
		}

		private static void RunNextReadyToken(ScheduledItem item)
		{
			// The method is static because its state is the run, not a flow; the dequeued token is
			// stepped in whichever flow now holds it, inside the run's batch scope.
			SimulationRun run = item.State() as SimulationRun;
			using (run.BeginBatchScope())
			{
				TokenRunSpace token = run.DequeueReadyToken();
				token.GetProcessFlow().StepToken(token, false);
			}
		}

		internal void StepToken(TokenRunSpace token, bool checkBreakpoints)
		{
			// Runs the token's current step without the interrupt check, then continues with
			// ExecuteSteps; this is how a halted or deferred token gets past the step that stopped
			// it. A Phase below 0 does nothing.
			if (token.Phase >= 0)
			{
				this.EnsureExitRoutings();
				StepBase step = this.processElement.Steps()[token.Phase];
				Executor executor = this.stepRunSpaces[token.Phase];
				if (checkBreakpoints && this.CheckBreakpoint(token, step))
				{
					return;
				}
				// The frame is pushed here, so ExecuteSteps is told not to push another.
				this.GetRunSpaceContext().PushStep(token, this, null);
				this.ExecuteStep(token, step, executor);
				SimulationRun run = this.GetRunSpaceContext();
				run.SetReportedDepth(run.GetReportedDepth() + 1);
				if (this.GetRunSpaceContext().GetReportedDepth() % YieldInterval == 0)
				{
					this.GetTimeSource().Yield();
				}
				this.ExecuteSteps(token, 0, false, null);
			}
		}

		/// <summary>
		/// Runs the token's current step again straight away, without the breakpoint check, then
		/// lets the token go on through the process.
		/// </summary>
		internal void ResumeToken(TokenRunSpace token) => this.StepToken(token, false);

		private bool CanInterrupt
		{
			get
			{
				// Some interface processes are exempt from halts, and from breakpoints unless the
				// clock is in StepInto mode: index 3 or 4 for the Object class, and index 3 for
				// Transporter and Link; every other combination can be interrupted.
				ProcessElement element = this.Definition as ProcessElement;
				switch (element.ObjectClassKind)
				{
					case Dorvetec.ObjectClass.Object:
						if (element.interfaceProcessIndex == 3)
						{
							return false;
						}
						if (element.interfaceProcessIndex == 4)
						{
							return false;
						}
						break;
					case Dorvetec.ObjectClass.Transporter:
						if (element.interfaceProcessIndex == 3)
						{
							return false;
						}
						break;
					case Dorvetec.ObjectClass.Link:
						if (element.interfaceProcessIndex == 3)
						{
							return false;
						}
						break;
				}
				return true;
			}
		}

		/// <summary>
		/// When the time source accepts the deferral, the token is queued to restart later and the
		/// caller stops it here without asking for another halt.
		/// </summary>
		private bool TryDeferToken(TokenRunSpace token, object state)
		{
			// The deferral's callback requeues the token through QueueTokenStart. False means the
			// time source declined, and callers then request a halt instead.
			if (this.GetTimeSource().TryDefer(() => this.QueueTokenStart(token), state))
			{
				return true;
			}
			return false;
		}

		private bool CheckInterrupt(TokenRunSpace token, StepBase nextStep)
		{
			// Returns true when the token must stop before nextStep. The checks run in order: the
			// run cannot continue, a halt while running, a halt after completion, then pause and
			// breakpoints. Paused tokens and exempt processes skip both halt checks.
			if (!this.GetRunSpaceContext().CanContinue())
			{
				return true;
			}

			if (this.GetRunSpaceContext().GetCurrentPhase() == SimulationRun.RunPhase.Running
				&& this.GetRunSpaceContext().GetModelObject() != null
				&& this.GetRunSpaceContext().GetModelObject().IsHalting()
				&& !token.IsPaused()
				&& this.CanInterrupt)
			{
				// Deferral is tried first, and a halt is requested only if the time source
				// declines it.
				if (this.TryDeferToken(token, null))
					return true;

				// The halted token goes on from its step when the run resumes.
				this.GetTimeSource().RequestHalt(() => this.QueueTokenStart(token));
				return true;
			}

			if (this.GetRunSpaceContext().GetCurrentPhase() == SimulationRun.RunPhase.Completed
				&& this.GetRunSpaceContext().GetModelObject() != null
				&& this.GetRunSpaceContext().GetModelObject().IsHalting()
				&& !token.IsPaused()
				&& this.CanInterrupt)
			{
				if (this.TryDeferToken(token, null))
					return true;

				// After completion the halt carries no callback, so the token is not requeued; a
				// non-empty halt reason is cleared when tracing is on.
				this.GetTimeSource().RequestHalt(null);
				if (this.TraceFlag && !string.IsNullOrEmpty(this.GetRunSpaceContext().GetModelObject().HaltReason))
				{
					this.GetRunSpaceContext().GetModelObject().ClearHaltReason();
				}
				return true;
			}

			return this.CheckBreakpoint(token, nextStep);
		}

		private bool CheckBreakpoint(TokenRunSpace token, StepBase nextStep)
		{
			// Pause and breakpoint checks apply only in interactive mode, and only while the run
			// is not stopped.
			if (((ElementRunSpace)token).GetRunSpaceContext().GetRunMode() == ExperimentRunner.RunMode.InteractiveMode && !((ElementRunSpace)token).GetRunSpaceContext().GetIsStopped())
			{
				if (this.GetTimeSource().IsPauseRequested())
				{
					// A pending pause stops the token and tries to defer it.
					this.TryDeferToken(token, null);
					return true;
				}
				if (nextStep?.Breakpoint != null && nextStep.Breakpoint.Enabled)
				{
					// An enabled breakpoint stops the token only if ShouldBreak agrees, and stops
					// an exempt process only while the clock is in StepInto mode.
					if (this.CanInterrupt || this.GetRunSpaceContext().GetRunClock().GetMode() == CalendarCore.ClockMode.StepInto)
					{
						if (nextStep.Breakpoint.ShouldBreak(token, token.ParentObjectRunSpace2, null))
						{
							if (this.TraceFlag)
							{
								string text = ResourceStrings.BreakpointReached();
								// The trace text changes when the breakpoint's owner belongs to a
								// different model from the running one.
								if (this.GetRunSpaceContext().GetModelObject().Model != nextStep.Breakpoint.Owner.GetBreakpointState().Model)
								{
									text = ResourceStrings.BreakpointReachedInOtherModel();
								}
								this.traceMethod(this.GetTimeSource().GetTraceSink(), token, ExperimentPhase.Member1, text);
							}

							if (this.TryDeferToken(token, nextStep.Breakpoint))
								return true;

							// The run halts here; the token goes on from this step, past its
							// breakpoint, when the run resumes.
							this.GetTimeSource().RequestHalt(() => this.QueueTokenStart(token), nextStep.Breakpoint);
							return true;
						}
					}
				}
			}
			return false;
		}
		#endregion Step Execution

		#region Triggering Events
		/// <summary>
		/// Starts this process whenever the given event fires.
		/// </summary>
		public void AttachCondition(ElementEvent triggerEvent)
		{
			// Attaches with no condition expression, no associated object and an empty table
			// source.
			this.AttachConditionDetailed(triggerEvent, ResolvedSlot<ExpressionProperty>.Empty, null, TableSource.Empty, -1);
		}

		/// <summary>
		/// Starts this process whenever the given event fires.
		/// </summary>
		public void AttachConditionWithPriority(ElementEvent triggerEvent, TableSource tableSource, int index)
		{
			this.AttachConditionDetailed(triggerEvent, ResolvedSlot<ExpressionProperty>.Empty, null, tableSource, index);
		}

		/// <summary>
		/// Starts this process whenever the given event fires.
		/// If the event has already been attached, its subscription is renewed.
		/// </summary>
		public void AttachConditionDetailed(ElementEvent triggerEvent, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance, ObjectRunSpace associatedObject, TableSource tableSource, int index)
		{
			if (triggerEvent != null)
			{
				// Detaching first keeps one subscription and one list entry per event when the
				// same event is attached again.
				this.DetachCondition(triggerEvent);
				triggerEvent.Subscribe(this, eventConditionPropertyInstance, associatedObject, tableSource, index, this.eventFiredHandler, false);
				this.triggeringEvents.Add(triggerEvent);
			}
		}

		/// <summary>
		/// Stops starting this process on the given event. Does nothing if it had not been attached.
		/// </summary>
		public void DetachCondition(ElementEvent triggerEvent)
		{
			if (triggerEvent != null)
			{
				triggerEvent.UnsubscribeFor(this);
				this.triggeringEvents.Remove(triggerEvent);
			}
		}

		/// <summary>
		/// Stops starting this process on any event.
		/// </summary>
		public void DetachAllConditions()
		{
			foreach (ElementEvent triggerEvent in this.triggeringEvents)
			{
				triggerEvent.UnsubscribeFor(this);
			}
			// The list is cleared after the loop, so it is not changed while being iterated.
			this.triggeringEvents.Clear();
		}

		private void OnEventFired(object sender, EventFiredArgs e)
		{
			// Each firing that passes the condition starts a scheduled token. Fences from the
			// subscriber's owned table source and from the event's parent run space are applied to
			// the token's table rows before its first step runs.
			if (this.IsConditionMet(e.AssociatedRunSpace(), e.ContextRunSpace()))
			{
				TokenRunSpace token = this.StartNewToken(e.AssociatedRunSpace(), e.ContextRunSpace());
				if (token != null)
				{
					if (e.Subscriber().GetTableSource().IsOwned())
					{
						token.TableRows.FormatFenceByLink(e.Subscriber().GetTableSource(), e.Subscriber().GetTableSource().RunSpace, (FenceSpec)e.Subscriber().GetFence(), token);
					}
					if (e.ParentRunSpace() != null)
					{
						token.TableRows.FormatFence(e.TableRowReferences(), e.ParentRunSpace(), (FenceSpec)e.Index(), token);
					}
				}
			}
		}

		private bool IsConditionMet(ObjectRunSpace associatedObject, ObjectRunSpace contextObject)
		{
			// Without a condition every firing qualifies. Otherwise the argument table is
			// evaluated through a pooled proxy for the firing's objects, and a value above 0
			// passes; for example, 0.5 passes and 0 does not.
			if (!this.usesCondition)
			{
				return true;
			}
			using (ElementRunSpaceProxy proxy = this.GetRunSpaceContext().GetRunSpacePool().AcquireProxy(associatedObject, contextObject, this.ParentObjectRunSpace2, this.TableRows))
			{
				return (double)this.processElement.ArgumentTable().GetValue(proxy, this.ParentObjectRunSpace2) > 0d;
			}
		}
		#endregion Triggering Events

		public override void Initialize(bool initializeState, bool resetStatistics)
		{
			base.Initialize(initializeState, resetStatistics);
			// Only a state initialization rebuilds the token pool and re-reads the process
			// settings; other resets keep them.
			if (initializeState)
			{
				TokenDefinition tokenDefinition = ElementResolver.ResolveBinding(this, this.processElement.StateVariables());
				this.tokenPool = this.GetRunSpaceContext().GetTokenPools().GetTokenPool(tokenDefinition);
				// The entry link supplies IsEntered and, resolved as an event, the trigger
				// attached below; a null event attaches nothing.
				this.IsEntered = this.processElement.EntryLink().Evaluate(this, this.ParentObjectRunSpace2);
				// usesCondition requires exactly 1 here, while IsConditionMet later accepts any
				// value above 0.
				this.usesCondition = this.processElement.ArgumentTable().Evaluate(this, this.ParentObjectRunSpace2) == 1d;
				this.AttachCondition(ElementResolver.ResolveEvent(this, this.processElement.EntryLink()));
				this.EntryTokenAction = (TokenProcessingAction)this.processElement.TokenAction().Evaluate(this, this.ParentObjectRunSpace2);
				// The exit action comes from the start expression, and on the next line the run
				// state starts true when the end expression is above 0.
				this.ExitTokenAction = (TokenProcessingAction)this.processElement.StartExpression().Evaluate(this, this.ParentObjectRunSpace2);
				((ExpressionResultConverter<bool, BooleanValueHandler>)this.RunStateValue).SetInitialValue(this.processElement.EndExpression().GetValue(this, this.ParentObjectRunSpace2).ToDouble() > 0d);
			}
		}

		public override void Clear(ResultKind kind)
		{
			// For any non-default kind, triggers are detached, the suspend count is reset without
			// resuming any token, and every token is disposed; each DisposeToken unlinks the head,
			// so the loop ends once the list is empty.
			if (kind != default)
			{
				this.DetachAllConditions();
				this.GetHierarchicalNameWithDisplay = 0;
				while (this.HeadToken != null)
				{
					this.DisposeToken(this.HeadToken);
				}
			}
			base.Clear(kind);
		}

		/// <summary>
		///		A struct-based enumerator providing forward iteration through the tokens of a process.
		/// </summary>
		public struct TokenEnumerator : IEnumerator<TokenRunSpace>, IEnumerator, IDisposable
		{
			// the process being iterated over
			private readonly ProcessFlow flow;

			// the current enumerator position
			private TokenRunSpace current;

			/// <summary>
			/// The enumerator starts before the head, and Current stays null until the first
			/// MoveNext.
			/// </summary>
			public TokenEnumerator(ProcessFlow flow)
			{
				this.flow = flow;
				this.current = null;
			}

			/// <summary>
			///		The current token.
			/// </summary>
			public TokenRunSpace Current
			{
				readonly get { return this.current; }
				private set { this.current = value; }
			}

			object IEnumerator.Current
			{
				get { return this.Current; }
			}

			/// <summary>
			///		Advance the enumerator to the next token.
			/// </summary>
			/// <returns>False if advancing beyond the end of the list</returns>
			public bool MoveNext()
			{
				// if already at the end, then return false
				if (this.Current == this.flow.IsReportable)
					return false;

				// The end check runs first, so an empty list (tail null, Current null) returns
				// false at once; otherwise the walk runs from the head toward newer tokens through
				// GetPreviousLink.
				if (this.Current == null)
					this.Current = this.flow.HeadToken;
				else
					this.Current = this.Current.GetPreviousLink();
				return true;
			}

			/// <summary>
			///		Reset the enumerator back to the beginning.
			/// </summary>
			public void Reset()
			{
				// Returns to the position before the head.
				this.Current = null;
			}

			public void Dispose()
			{
			}
		}

		/// <summary>
		/// Holds one entry per step, at that step's index; isDefaultRoute is true only for steps
		/// that have no static routing.
		/// </summary>
		private struct ExitRouting
		{
			/// <summary>
			/// The target of each exit after static-routing rewrites, or null when the exit has no
			/// entry point.
			/// </summary>
			public StepBase primaryExit;
			public StepBase alternateExit;
			public bool isDefaultRoute;
		}
	}
}
