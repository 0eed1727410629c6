/*
 * Chooses which scheduled items waiting on a process's tokens get interrupted, parks them as
 * pending interrupts, and later resumes or ends them. CollectCandidates fills the candidate list
 * from a resolved process. SelectInterrupts then walks that list through the filtering
 * CandidateEnumerable, in list order or through the selection rule. AddInterrupt cancels each
 * chosen token, records its leftover time and unschedules the item. Each PendingInterrupt later
 * restores or disposes its token in OnDelayElapsed and returns itself to its pool, and both pools
 * recycle objects through free lists linked by NextInPool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using AddInLoader;
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Tokens;
using AutoCompleteProviders;
using Engine;

namespace App.Expressions2
{
	/// <summary>
	/// One processor serves one selection pass for the token in processElement; its fields only
	/// hold meaningful values between Acquire and Release on InterruptionProcessorPool.
	/// </summary>
	class InterruptionProcessor
	{
		private TokenRunSpace processElement;

		/// <summary>
		/// Scheduled items gathered from the listeners of the resolved process's tokens;
		/// eligibility is checked lazily by the enumerator, not when items are added.
		/// </summary>
		private readonly List<ScheduledItem> candidates;

		/// <summary>
		/// Emptied at the start of SelectInterrupts, so it holds only the picks of the latest pass.
		/// </summary>
		private readonly List<PendingInterrupt> pendingInterrupts;

		private SelectionRuleEntry selectionRule;

		/// <summary>
		/// Upper bound on pending interrupts per pass; a value below 1 selects nothing.
		/// </summary>
		private int maxInterrupts;

		private readonly CandidateEnumerable candidateEnumerable;

		/// <summary>
		/// Looked up from the process element's run space context in Initialize; Clear leaves it,
		/// and the next Initialize replaces it.
		/// </summary>
		private PendingInterruptPool pendingInterruptPool;

		private Dorvetec.DorvetecEnums.InterruptedProcessAction interruptAction;

		/// <summary>
		/// Link in the InterruptionProcessorPool free list; null while the processor is handed out.
		/// </summary>
		private InterruptionProcessor nextInPool;

		/// <summary>
		/// Reusable view over candidates that yields an InterruptionContext per eligible item; each
		/// GetEnumerator starts a fresh pass over the current list, so it sees cancellations made
		/// since the previous pass.
		/// </summary>
		class CandidateEnumerable : IEnumerable<IExecutionContext>
		{
			private readonly InterruptionProcessor owner;
			public CandidateEnumerable(InterruptionProcessor owner)
			{
				this.owner = owner;
			}

			public InterruptionProcessor Owner
			{
				get
				{
					return this.owner;
				}
			}

			public IEnumerator<IExecutionContext> GetEnumerator()
			{
				return new CandidateEnumerator(this);
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return new CandidateEnumerator(this);
			}

			class CandidateEnumerator : IEnumerator<IExecutionContext>, System.Collections.IEnumerator, IDisposable
			{
				private readonly CandidateEnumerable owner;
				/// <summary>
				/// List&lt;T&gt;.Enumerator is a struct, so this field stays non-readonly; with a
				/// readonly field MoveNext would advance a copy and never progress.
				/// </summary>
				private List<ScheduledItem>.Enumerator items;
				private IExecutionContext current;
				public CandidateEnumerator(CandidateEnumerable owner)
				{
					this.owner = owner;
					this.items = this.owner.Owner.Candidates.GetEnumerator();
				}

				public IExecutionContext Current
				{
					get
					{
						return this.current;
					}
				}

				public void Dispose()
				{
				}

				object System.Collections.IEnumerator.Current
				{
					get
					{
						return this.current;
					}
				}

				/// <summary>
				/// Skips items whose state is not a token, whose token has no interruptible
				/// simulation host (a null host counts as not interruptible), is untraced or is
				/// already cancelled. The check runs at each step, so a token cancelled by
				/// AddInterrupt between steps is skipped afterwards; two candidates whose state is
				/// the same token yield only once in the plain pass of SelectInterrupts.
				/// </summary>
				public bool MoveNext()
				{
					while (this.items.MoveNext())
					{
						ScheduledItem candidate = this.items.Current;
						TokenRunSpace token = candidate.State() as TokenRunSpace;
						if (token != null && ((token.simulationHost?.IsInterruptible ?? false) && token.IsTraced() && !token.IsCancelled()))
						{
							// Each match gets a new context built from the processor's own token
							// and its parent object, with the candidate's token as the foreign
							// object.
							this.current = new InterruptionContext(this.owner.Owner.ProcessElement, this.owner.Owner.ProcessElement.ParentObjectRunSpace2, (ElementRunSpace)token, candidate);
							return true;
						}
					}
					return false;
				}

				/// <summary>
				/// Restarts from the head of the current candidate list.
				/// </summary>
				public void Reset()
				{
					this.current = null;
					this.items = this.owner.Owner.Candidates.GetEnumerator();
				}
			}

		}

		/// <summary>
		/// Execution context given to the selection rule; it remembers which scheduled item it
		/// stands for.
		/// </summary>
		class InterruptionContext : ExecutionContextBase
		{
			private readonly ScheduledItem candidate;
			/// <summary>
			/// Uses the parent object's own parent when it has one, otherwise the parent object
			/// itself.
			/// </summary>
			public InterruptionContext(TokenRunSpace token, ObjectRunSpace parentObject, ElementRunSpace foreignObject, ScheduledItem candidate) : base((IRunSpaceContext)token, parentObject.ParentObjectRunSpace2 ?? parentObject, (ObjectInstance)parentObject.Definition, (ITraceSink)parentObject)
			{
				this.SetForeignObject(foreignObject);
				this.candidate = candidate;
			}

			/// <summary>
			/// Hides the base member with the scheduled item, so AddInterrupt, holding an
			/// InterruptionContext, reads the candidate instead of the base value.
			/// </summary>
			public new ScheduledItem GetObjectInstance
			{
				get
				{
					return this.candidate;
				}
			}

			/// <summary>
			/// Contexts derived through CreateExecutionContextWithCandidate carry no scheduled
			/// item.
			/// </summary>
			public InterruptionContext(ExecutionContextBase context, ObjectRunSpace candidateObject) : base(context, candidateObject)
			{
				this.candidate = null;
			}

			/// <summary>
			/// Keeps contexts derived from this one of the same InterruptionContext type.
			/// </summary>
			protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidateObject)
			{
				return new InterruptionContext(context, candidateObject);
			}
		}

		public InterruptionProcessor()
		{
			this.processElement = null;
			this.candidates = new List<ScheduledItem>();
			this.pendingInterrupts = new List<PendingInterrupt>();
			this.selectionRule = SelectionRuleEntry.Empty;
			this.maxInterrupts = 0;
			this.NextInPool = null;
			this.candidateEnumerable = new CandidateEnumerable(this);
		}
		internal void Initialize(TokenRunSpace processElement, SelectionRuleEntry selectionRule, int maxInterrupts, Dorvetec.DorvetecEnums.InterruptedProcessAction interruptAction)
		{
			this.processElement = processElement;
			this.selectionRule = selectionRule;
			this.maxInterrupts = maxInterrupts;
			// The pool found here supplies the PendingInterrupt objects that AddInterrupt
			// acquires.
			this.pendingInterruptPool = ((ElementRunSpace)this.processElement).GetRunSpaceContext().GetPendingInterruptPool();
			this.interruptAction = interruptAction;
		}
		public TokenRunSpace ProcessElement
		{
			get
			{
				return this.processElement;
			}
		}

		public List<ScheduledItem> Candidates
		{
			get
			{
				return this.candidates;
			}
		}

		public List<PendingInterrupt> PendingInterrupts
		{
			get
			{
				return this.pendingInterrupts;
			}
		}

		public SelectionRuleEntry SelectionRule
		{
			get
			{
				return this.selectionRule;
			}
		}

		public int MaxInterrupts
		{
			get
			{
				return this.maxInterrupts;
			}
		}

		public Dorvetec.DorvetecEnums.InterruptedProcessAction InterruptAction
		{
			get
			{
				return this.interruptAction;
			}
		}

		public InterruptionProcessor NextInPool
		{
			get
			{
				return this.nextInPool;
			}
			set
			{
				this.nextInPool = value;
			}
		}
		/// <summary>
		/// Resolves the process referenced by the given property slot and index; if nothing
		/// resolves, nothing is added. Each call appends without removing duplicates, so candidates
		/// accumulate until Clear.
		/// </summary>
		public void CollectCandidates(ResolvedSlot<ObjectReferenceProperty> processElementPropertyInstance, int index)
		{
			ProcessFlow process = ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>((IRunSpaceContext)this.ProcessElement, processElementPropertyInstance, index, false, false);
			if (process != null)
			{
				using (ProcessFlow.TokenEnumerator tokens = process.GetNameWithDisplay())
				{
					while (tokens.MoveNext())
					{
						TokenRunSpace token = tokens.Current;
						this.candidates.AddRange(token.Listeners);
					}
				}
			}
		}

		/// <summary>
		/// Stops early when there are no candidates or maxInterrupts is below 1. Without a rule it
		/// takes eligible candidates in list order; for example, max 2 with five eligible items
		/// keeps the first two. With a rule it asks for one context at a time. AddInterrupt cancels
		/// each chosen token, so the next request no longer offers it, and the loop ends at
		/// maxInterrupts or when the rule returns null.
		/// </summary>
		public void SelectInterrupts()
		{
			this.pendingInterrupts.Clear();
			if (this.candidates.Count == 0 || this.maxInterrupts < 1)
			{
				return;
			}
			if (this.selectionRule.GetRule() == null)
			{
				using (IEnumerator<IExecutionContext> enumerator = this.candidateEnumerable.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IExecutionContext executionContext = enumerator.Current;
						this.AddInterrupt(executionContext);
						if (this.pendingInterrupts.Count == this.maxInterrupts)
						{
							break;
						}
					}
					return;
				}
			}
			// Must run once before the SelectContext loop below.
			this.selectionRule.Initialize(this.ProcessElement, this.ProcessElement, null);
			while (this.pendingInterrupts.Count < this.maxInterrupts)
			{
				IExecutionContext executionContext2 = this.selectionRule.SelectContext(this.candidateEnumerable);
				if (executionContext2 == null)
				{
					break;
				}
				this.AddInterrupt(executionContext2);
			}
		}
		/// <summary>
		/// Ignores contexts that are not InterruptionContext or whose candidate state is not a
		/// token.
		/// </summary>
		private void AddInterrupt(IExecutionContext context)
		{
			InterruptionContext interruptionContext = context as InterruptionContext;
			if (interruptionContext == null)
			{
				return;
			}
			TokenRunSpace token = interruptionContext.GetObjectInstance.State() as TokenRunSpace;
			if (token == null)
			{
				return;
			}
			// Cancelling hides this token from later enumerator passes; OnDelayElapsed undoes it
			// when resuming.
			token.SetCancelled(true);
			// For active or root-flow tokens the item's stored due time is kept as it is.
			// Otherwise it becomes the time left relative to the time source's d(); for example,
			// due 12 with d() at 10 gives 2. Negative results, from an overdue item, clamp to 0.
			double remaining;
			if (token.IsActive() || token.GetProcessFlow().IsRoot())
			{
				remaining = interruptionContext.GetObjectInstance.DueTime();
			}
			else
			{
				remaining = interruptionContext.GetObjectInstance.DueTime() - this.ProcessElement.GetTimeSource().d();
			}
			if (remaining < 0.0)
			{
				remaining = 0.0;
			}
			// The item is recorded before it is removed from the token, so the pending interrupt
			// still holds it for OnDelayElapsed to reschedule.
			this.pendingInterrupts.Add(this.pendingInterruptPool.Acquire(interruptionContext.GetObjectInstance, remaining, this.interruptAction));
			token.RemoveScheduledItem(interruptionContext.GetObjectInstance);
			this.ProcessElement.GetTimeSource().F(interruptionContext.GetObjectInstance);
		}

		/// <summary>
		/// Drops references only; the PendingInterrupt objects in the list go back to their pool
		/// through OnDelayElapsed, not here. interruptAction and pendingInterruptPool stay until
		/// the next Initialize overwrites them.
		/// </summary>
		internal void Clear()
		{
			this.processElement = null;
			this.candidates.Clear();
			this.pendingInterrupts.Clear();
			this.selectionRule = SelectionRuleEntry.Empty;
			this.maxInterrupts = 0;
			this.NextInPool = null;
		}
	}

	/// <summary>
	/// Free list of processors linked through NextInPool; a released processor may be handed out
	/// again by the next Acquire, so it must not be used after Release.
	/// </summary>
	class InterruptionProcessorPool
	{
		private InterruptionProcessor firstFree;

		/// <summary>
		/// Pops and unlinks the head of the free list, or allocates when the list is empty, then
		/// initializes it.
		/// </summary>
		public InterruptionProcessor Acquire(TokenRunSpace processElement, SelectionRuleEntry selectionRule, int maxInterrupts, Dorvetec.DorvetecEnums.InterruptedProcessAction interruptAction)
		{
			InterruptionProcessor processor;
			if (this.firstFree == null)
			{
				processor = new InterruptionProcessor();
			}
			else
			{
				processor = this.firstFree;
				this.firstFree = processor.NextInPool;
				processor.NextInPool = null;
			}
			processor.Initialize(processElement, selectionRule, maxInterrupts, interruptAction);
			return processor;
		}

		/// <summary>
		/// Clears the processor, then pushes it onto the head of the free list.
		/// </summary>
		public void Release(InterruptionProcessor processor)
		{
			processor.Clear();
			processor.NextInPool = this.firstFree;
			this.firstFree = processor;
		}
	}

	/// <summary>
	/// Interrupted scheduled item waiting to be resumed or ended, together with the time it had
	/// left.
	/// </summary>
	class PendingInterrupt
	{
		private ScheduledItem candidate;

		private TokenRunSpace processElement;

		/// <summary>
		/// NaN while the object sits in the pool; Initialize sets it to the clamped leftover time.
		/// </summary>
		private double delay;

		private Dorvetec.DorvetecEnums.InterruptedProcessAction interruptAction;

		private PendingInterrupt nextInPool;

		public PendingInterrupt()
		{
			this.candidate = null;
			this.processElement = null;
			this.delay = double.NaN;
			this.NextInPool = null;
		}
		/// <summary>
		/// The process element is the candidate's state cast to a token; AddInterrupt only acquires
		/// after checking that this cast succeeds.
		/// </summary>
		internal void Initialize(ScheduledItem candidate, double delay, Dorvetec.DorvetecEnums.InterruptedProcessAction interruptAction)
		{
			this.candidate = candidate;
			this.processElement = (this.candidate.State() as TokenRunSpace);
			this.delay = delay;
			this.interruptAction = interruptAction;
		}
		public ScheduledItem Candidate
		{
			get
			{
				return this.candidate;
			}
		}

		public PendingInterrupt NextInPool
		{
			get
			{
				return this.nextInPool;
			}
			set
			{
				this.nextInPool = value;
			}
		}

		public double Delay
		{
			get
			{
				return this.delay;
			}
		}

		public TokenRunSpace ProcessElement
		{
			get
			{
				return this.processElement;
			}
		}

		public Dorvetec.DorvetecEnums.InterruptedProcessAction InterruptAction
		{
			get
			{
				return this.interruptAction;
			}
		}
		/// <summary>
		/// If the token has no process flow left, this only releases itself. EndProcess passes the
		/// item to the model record and disposes the token. Any other action uncancels the token
		/// and reschedules the item, using the stored leftover for ResumeDelay and 0 for all other
		/// actions. Active or root tokens take that value directly as due time. Other tokens become
		/// due at d() plus it; for example, leftover 2 with d() at 15 gives 17, queued via A when
		/// positive and via c when 0. The final Release reaches the pool through ProcessElement,
		/// which Clear nulls, so it must come last.
		/// </summary>
		public void OnDelayElapsed(object sender, EventArgs e)
		{
			if (this.ProcessElement.GetProcessFlow() != null)
			{
				if (this.interruptAction == Dorvetec.DorvetecEnums.InterruptedProcessAction.EndProcess)
				{
					((ElementRunSpace)this.ProcessElement).GetRunSpaceContext().GetModelRecord().A(this.Candidate);
					this.ProcessElement.GetProcessFlow().DisposeToken(this.ProcessElement);
				}
				else
				{
					this.ProcessElement.SetCancelled(false);
					this.ProcessElement.AddScheduledItem(this.Candidate);
					double num = (this.interruptAction == Dorvetec.DorvetecEnums.InterruptedProcessAction.ResumeDelay) ? this.delay : 0.0;
					if (this.ProcessElement.IsActive() || this.ProcessElement.GetProcessFlow().IsRoot())
					{
						this.Candidate.DueTime(num);
					}
					else
					{
						if (num > 0.0)
						{
							this.Candidate.DueTime(this.ProcessElement.GetTimeSource().d() + num);
							this.ProcessElement.GetTimeSource().A(this.Candidate);
						}
						else
						{
							this.Candidate.DueTime(this.ProcessElement.GetTimeSource().d());
							this.ProcessElement.GetTimeSource().c(this.Candidate);
						}
					}
				}
			}
			((ElementRunSpace)this.ProcessElement).GetRunSpaceContext().GetPendingInterruptPool().Release(this);
		}
		/// <summary>
		/// interruptAction is left as is; Initialize overwrites it on the next Acquire.
		/// </summary>
		internal void Clear()
		{
			this.candidate = null;
			this.processElement = null;
			this.delay = double.NaN;
			this.NextInPool = null;
		}
	}
	/// <summary>
	/// Free list for PendingInterrupt objects, using the same scheme as InterruptionProcessorPool;
	/// OnDelayElapsed returns each one here.
	/// </summary>
	class PendingInterruptPool
	{
		private PendingInterrupt firstFree;

		public PendingInterrupt Acquire(ScheduledItem candidate, double delay, Dorvetec.DorvetecEnums.InterruptedProcessAction interruptAction)
		{
			PendingInterrupt pending;
			if (this.firstFree == null)
			{
				pending = new PendingInterrupt();
			}
			else
			{
				pending = this.firstFree;
				this.firstFree = pending.NextInPool;
				pending.NextInPool = null;
			}
			pending.Initialize(candidate, delay, interruptAction);
			return pending;
		}

		public void Release(PendingInterrupt pending)
		{
			pending.Clear();
			pending.NextInPool = this.firstFree;
			this.firstFree = pending;
		}
	}
}
