/*
 * Defines a breakpoint set on an IBreakpointable owner. It stores an optional expression, a When
 * mode, a target hit count and a count condition, shows them as grid columns and property grid
 * items, and saves and loads them as XML. During a run, ShouldBreak finds the per-run
 * BreakpointHitState, skips tokens of other runs and paused tokens, tests the expression in
 * ConditionIsFalse, then increments the run's count and checks it in ItHitCount. Property change
 * notifications go to the synchronization context captured at construction. Compile messages reach
 * the grid through IDataErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Xml;
using AddInContexts;
using AgentStatistics;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;

namespace ValueProviders
{
	internal class Breakpoint : IGridObject, INotifyPropertyChanged, IDataErrorInfo
	{
		private readonly IBreakpointable parent;
		private readonly ModelContext modelContext;
		private readonly SynchronizationContext synchronizationContext;

		private bool enabled = true;

		/// <summary>
		/// Raw text as typed or loaded. compiledExpression is built from it only when the owner has
		/// breakpoint state, and compileMessage keeps the compiler's message for IDataErrorInfo.
		/// </summary>
		private string expressionString;
		private IExpressionEvaluator compiledExpression;
		private string compileMessage;

		private BreakpointExpressionEvaluation when;
		/// <summary>
		/// Target count, compared against the per-run BreakpointHitState.HitCount; the running
		/// count is never stored here.
		/// </summary>
		private int hitCount;
		private BreakpointHitCountCondition hitCountCondition;

		private PropertyChangedEventHandler propertyChangedEvent;

		public Breakpoint(IBreakpointable parent, ModelContext modelContext)
		{
			this.parent = parent;
			this.modelContext = modelContext;
			// The property grid's main-thread context from the model comes first, otherwise the
			// constructing thread's context, which can be null.
			this.synchronizationContext = modelContext.GetExtraInfo<SynchronizationContext>(ModelContext.ModelKeys.PropertyGridMainThreadContext) ?? SynchronizationContext.Current;
		}

		[Browsable(false)]
		public IBreakpointable Manager => this.parent;

		/// <summary>The object the breakpoint is set on, under the name the process flow reads it by.</summary>
		[Browsable(false)]
		public IBreakpointable Owner => this.Manager;

		[EnableCheckboxInColumnHeader(true)]
		[ColumnOptions(Width = 30, FixedWidth = true)]
		[DisplayName(" ")]
		[Obfuscation(Exclude = true)]
		public bool Enabled
		{
			get => this.enabled;
			set
			{
				// Notification and the owner callback happen only on a real change, so setting the
				// same value again raises nothing.
				var raise = this.enabled != value;
				this.enabled = value;
				if (raise)
				{
					this.RaisedPropertyChanged("Enabled");
					this.Manager.OnBreakpointChanged();
				}
			}
		}

		[ColumnOptions(Editable = false)]
		[Obfuscation(Exclude = true)]
		public string Location
		{
			// Always read from the owner; the setter discards whatever it is given.
			get => this.Manager.GetBreakpointId();
			set { /* ignored */
			}
		}

		[DisplayName("Expression")]
		[ColumnOptions(Editable = false)]
		[Obfuscation(Exclude = true)]
		public string ExpressionString
		{
			get
			{
				// With no expression text, or a When value other than these two, the column shows
				// (none); the text shown is the compiled form when one exists.
				if (!string.IsNullOrWhiteSpace(this.expressionString))
				{
					switch (this.when)
					{
						case BreakpointExpressionEvaluation.WhenTrue:
							return string.Format("When '{0}' is true", this.Expression);
						case BreakpointExpressionEvaluation.WhenChanged:
							return string.Format("When '{0}' has changed", this.Expression);
					}
				}

				return "(none)";
			}
			set { /* ignored */
			}
		}

		[DisplayName("Hit Count")]
		[ColumnOptions(Editable = false)]
		[Obfuscation(Exclude = true)]
		public string HitCountString
		{
			get
			{
				// Empty when the owner has no breakpoint state; the current count is 0 when there
				// is no list state for this run. For example, EqualTo with target 3 after two hits
				// reads "When count is equal to 3 (currently 2)".
				if (this.Manager.GetBreakpointState() != null)
				{
					BreakpointHitState state = null;

					// Get's the state of this breakpoint for the current run.
					if (this.Manager.GetBreakpointState().ListState != null)
					{
						state = this.Manager.GetBreakpointState().ListState.StateMap(this);
					}

					var hitCount = state?.HitCount ?? 0;

					switch (HitCountCondition)
					{
						case BreakpointHitCountCondition.Always:
							return "(always break)";
						case BreakpointHitCountCondition.EqualTo:
							return string.Format("When count is equal to {0} (currently {1})", this.HitCount, hitCount);
						case BreakpointHitCountCondition.AtLeast:
							return string.Format("When count is at least {0} (currently {1})", this.HitCount, hitCount);
					}
				}

				return string.Empty;
			}
			set { /* ignored */
			}
		}

		[ColumnOptions(Editable = false)]
		[Obfuscation(Exclude = true)]
		public string ProjectItem
		{
			get => this.Manager.GetBreakpointState()?.Name;
			set { /* ignored */
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public string Expression
		{
			get
			{
				// Prefers the compiled expression's text and falls back to the raw string when no
				// compiled expression exists.
				if (this.compiledExpression != null)
				{
					return this.compiledExpression.ToString();
				}

				return this.expressionString;
			}
			set
			{
				this.expressionString = value;
				// Without breakpoint state there is no context to compile against, so only the raw
				// text changes: the old compiled expression and message stay and no change is
				// raised.
				if (this.Manager.GetBreakpointState() != null)
				{
					this.compiledExpression = ExpressionCompiler.Compile(this.expressionString, this.Manager.GetBreakpointState().GetContext(), false, false, true, out this.compileMessage);
					this.RaisedPropertyChanged("Expression");
				}
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public BreakpointExpressionEvaluation When
		{
			get => this.when;
			// Private, but the property grid item built in GetGridPropertyItemList writes it;
			// loading sets the field directly without notifying.
			private set
			{
				this.when = value;
				this.RaisedPropertyChanged("When");
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public int HitCount
		{
			get => this.hitCount;
			set
			{
				// No range check here; the Count grid item rejects negatives before calling this
				// setter.
				this.hitCount = value;
				this.RaisedPropertyChanged("HitCount");
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public BreakpointHitCountCondition HitCountCondition
		{
			get => this.hitCountCondition;
			set
			{
				this.hitCountCondition = value;
				this.RaisedPropertyChanged("HitCountCondition");
			}
		}

		/// <summary>
		/// Raises HitCountString rather than HitCount, because the running count lives in the
		/// per-run state while HitCount is the target.
		/// </summary>
		internal void IncrementHitCount(BreakpointHitState item)
		{
			item.HitCount++;
			this.RaisedPropertyChanged("HitCountString");
		}

		public bool ShouldBreak(IRunSpaceContext element, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace)
		{
			// Per-run state is looked up first through objectRunSpace's context, then through the
			// element's parent run space; with neither, the method never breaks. Both run spaces
			// are cast to ElementRunSpace.
			BreakpointHitState item = null;

			if (objectRunSpace != null && ((ElementRunSpace)objectRunSpace).GetRunSpaceContext() != null)
			{
				item = ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().GetState(this);
			}

			if (item == null && element != null && element.ParentObjectRunSpace != null && ((ElementRunSpace)element.ParentObjectRunSpace).GetRunSpaceContext() != null)
			{
				item = ((ElementRunSpace)element.ParentObjectRunSpace).GetRunSpaceContext().GetState(this);
			}

			if (item == null)
			{
				return false;
			}

			var token = element as TokenRunSpace;

			// A token whose model is not debugging and whose project is not the owner's is never
			// stopped; the skip is traced only when the token traces.
			if (token != null && !((ElementRunSpace)token).GetRunSpaceContext().GetModel().IsDebugging && !object.ReferenceEquals(((ElementRunSpace)token).GetRunSpaceContext().GetModel().Project, this.Manager.GetBreakpointState().Project))
			{
				if (token.TraceFlag)
				{
					token.traceMethod(token.GetTimeSource().GetObjectTraceFormat(), token, ExperimentPhase.Member0, ResourceStrings.BreakpointIgnoredForOtherRun());
				}

				return false;
			}

			if (token != null && token.IsPaused())
			{
				// No need to continue since the token is paused.
				if (token.TraceFlag)
				{
					var reason = ResourceStrings.BreakpointIgnoredForPausedToken();
					token.traceMethod(token.GetTimeSource().GetObjectTraceFormat(), token, ExperimentPhase.Member0, reason);
				}

				return false;
			}

			// The count advances only when the condition holds. For example, EqualTo 3 breaks on
			// the third time the condition is met, and AtLeast 3 breaks on that time and on every
			// later one.
			if (this.ConditionIsFalse(item, element, objectRunSpace, elementRunSpace))
			{
				this.IncrementHitCount(item);

				if (this.ItHitCount(item))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true when the break condition is met. An empty expression always counts as met;
		/// text that did not compile never does.
		/// </summary>
		private bool ConditionIsFalse(BreakpointHitState item, IRunSpaceContext element, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace)
		{
			if (string.IsNullOrWhiteSpace(this.Expression))
			{
				// Always true.
				return true;
			}

			var value = ExpressionValue.AnyValue;

			if (this.compiledExpression != null)
			{
				try
				{
					// The project is read through objectRunSpace when it has a context, otherwise
					// through the element's parent run space, where the state was found.
					var projectRunSpace = objectRunSpace != null && ((ElementRunSpace)objectRunSpace).GetRunSpaceContext() != null ? (ElementRunSpace)objectRunSpace : (ElementRunSpace)element.ParentObjectRunSpace;
					// The ThrowingErrorSink turns evaluation errors into ExpressionException,
					// which the catch below swallows, leaving the condition unmet.
					value = this.compiledExpression.GetExpressionValue(element, objectRunSpace, elementRunSpace, default(UnitType), 0, projectRunSpace.GetRunSpaceContext().GetProject(), false, new ThrowingErrorSink());

					switch (this.when)
					{
						case BreakpointExpressionEvaluation.WhenTrue:
							// Only a positive number breaks: 2.5 breaks, 0 and -1 do not.
							// Non-number results fall through to false.
							if (value.ResultType == ExpressionResultType.Number)
							{
								// If it's a number, don't break on zero.
								return ((double)value) > 0;
							}

							break;
						case BreakpointExpressionEvaluation.WhenChanged:
							// The value is compared with the previous evaluation stored in this
							// run's state.
							if (value != item.LastValue)
							{
								return true;
							}

							break;
						default:
							break;
					}
				}
				catch (ExpressionException)
				{
				}
				finally
				{
					// Runs on every path, including the early returns and a swallowed exception,
					// so the next WhenChanged test compares against this evaluation. A failed
					// evaluation stores AnyValue.
					item.LastValue = value;
				}
			}

			return false;
		}

		private bool ItHitCount(BreakpointHitState item)
		{
			// A condition value outside these three never breaks.
			switch (this.hitCountCondition)
			{
				case BreakpointHitCountCondition.Always:
					return true;
				case BreakpointHitCountCondition.EqualTo:
					return item.HitCount == this.hitCount;
				case BreakpointHitCountCondition.AtLeast:
					return item.HitCount >= this.hitCount;
				default:
					return false;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// When is omitted if there is no expression, and CountCondition is omitted when it is
			// Always; loading then leaves those fields at their defaults.
			writer.WriteStartElement("Breakpoint");

			XmlHelper.WriteElement(writer, "Enabled", this.enabled);
			XmlHelper.WriteElement(writer, "Expression", this.expressionString);

			if (!string.IsNullOrWhiteSpace(this.expressionString))
			{
				XmlHelper.WriteElement(writer, "When", this.when);
			}

			XmlHelper.WriteElement(writer, "Count", this.hitCount, 0);

			if (this.hitCountCondition != BreakpointHitCountCondition.Always)
			{
				XmlHelper.WriteElement(writer, "CountCondition", this.hitCountCondition);
			}

			writer.WriteEndElement();
		}

		private bool ReadXml(XmlReader reader, LoadContext fsc)
		{
			// The ReadElement result is returned, but FromXml ignores it.
			return XmlHelper.ReadElement(reader, "Breakpoint", this.ReadInformation, null);
		}

		public static Breakpoint FromXml(XmlReader reader, LoadContext fsc, IBreakpointable parent)
		{
			// Returns null without reading anything when the reader is not on a Breakpoint
			// element.
			if (reader.Name == "Breakpoint")
			{
				var result = new Breakpoint(parent, fsc.GetModelContext());
				result.ReadXml(reader, fsc);
				return result;
			}

			return null;
		}

		#region IGridObject Implementation

		public string GetGridObjectClassName()
		{
			return "Breakpoint";
		}

		public string GetGridObjectDescription()
		{
			return null;
		}

		public string GetGridObjectInstanceName()
		{
			return "breakpoint on " + this.Location;
		}

		public GridItemList GetGridPropertyItemList(GridItemList list, PropertyGridContext editor)
		{
			// Location is read-only. Expression edits go through the Expression setter and show
			// the compile message as the item's error. The Count item gets a validator and a
			// delegate that is true only when the count condition is not Always.
			var categoryGeneral = list.AddCategory(ResourceStrings.CategoryGeneral());
			categoryGeneral.SetExpanded(true);

			var categoryCondition = list.AddCategory(ResourceStrings.CategoryCondition());

			var categoryAdvanced = list.AddCategory(ResourceStrings.CategoryAdvanced());

			// Add the properties to the list
			var locationItem = new PropertyGridItem(
					"Location",
					categoryGeneral,
					this.Location,
					this.Location,
					PropertyGridFeel.edit,
					string.Empty,
					new GridPropertyBase<string>(() => this.Location, null, null, null, null, null, null, null, null));
			locationItem.SetReadOnly(true);
			list.Add(locationItem);

			var expressionItem = new PropertyGridItem(
					"Expression",
					categoryCondition,
					this.Expression,
					string.Empty,
					PropertyGridFeel.editWithAutoComplete,
					"The expression to be evaluated",
					new GridPropertyBase<string>(
						() => this.Expression,
						v => this.Expression = v,
						null,
						null,
						() => ((IDataErrorInfo)this)["Expression"],
						null,
						null,
						null,
						null));
			expressionItem.SetAllowReset(false);
			list.Add(expressionItem);

			list.Add(
				new PropertyGridItem(
						"When",
						categoryCondition,
						this.When,
						BreakpointExpressionEvaluation.WhenTrue,
						PropertyGridFeel.list,
						"When to break",
						new GridPropertyBase<BreakpointExpressionEvaluation>(
							() => this.When,
							v => this.When = v,
							null,
							() => Enum.GetNames(typeof(BreakpointExpressionEvaluation)),
							null,
							null,
							null,
							null,
							null)));

			list.Add(
				new PropertyGridItem(
						"Count Condition",
						categoryAdvanced,
						this.HitCountCondition,
						BreakpointHitCountCondition.Always,
						PropertyGridFeel.list,
						"When to break",
						new GridPropertyBase<BreakpointHitCountCondition>(
							() => this.HitCountCondition,
							v => this.HitCountCondition = v,
							null,
							() => Enum.GetNames(typeof(BreakpointHitCountCondition)),
							null,
							null,
							null,
							null,
							null)));

			list.Add(
				new PropertyGridItem(
						"Count",
						categoryAdvanced,
						this.HitCount,
						0,
						PropertyGridFeel.none,
						string.Empty,
						new GridPropertyBase<int>(
							() => this.HitCount,
							v => this.HitCount = v,
							(int v, ref string message) =>
							{
								// Zero and positive counts are accepted; a negative count is
								// rejected with a resource message.
								if (v >= 0)
								{
									return true;
								}

								message = ResourceStrings.CountMustNotBeNegative();
								return false;
							},
							null,
							null,
							() => this.HitCountCondition != BreakpointHitCountCondition.Always,
							null,
							null,
							null)));

			return list;
		}

		#endregion

		#region Event Handler Logic

		private void RaisedPropertyChanged(string propertyName)
		{
			// Off the captured context, the event is posted and handlers run on that context
			// later. On it, or with no context, the event fires synchronously before the setter
			// returns.
			if (this.synchronizationContext != null && this.synchronizationContext != SynchronizationContext.Current)
			{
				this.synchronizationContext.Post(arg =>
				{
					this.OnRaisedPropertyChanged(propertyName);
				}, null);
			}
			else
			{
				// We are already on the main thread
				this.OnRaisedPropertyChanged(propertyName);
			}
		}

		private void OnRaisedPropertyChanged(string propertyName)
		{
			// Fire the event to anyone interested about property changes
			if (this.propertyChangedEvent != null)
			{
				this.propertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free add: combines with a snapshot and retries the CompareExchange until no
				// other thread changed the field in between.
				PropertyChangedEventHandler handler = this.propertyChangedEvent;
				PropertyChangedEventHandler prePropertyChangedHandler;
				do
				{
					prePropertyChangedHandler = handler;
					var combined = (PropertyChangedEventHandler)Delegate.Combine(prePropertyChangedHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedEvent, combined, prePropertyChangedHandler);
				}
				while (handler != prePropertyChangedHandler);
			}

			remove
			{
				// Same retry loop as add, using Delegate.Remove on the snapshot.
				PropertyChangedEventHandler handler = this.propertyChangedEvent;
				PropertyChangedEventHandler prePropertyChangedHandler;
				do
				{
					prePropertyChangedHandler = handler;
					var removed = (PropertyChangedEventHandler)Delegate.Remove(prePropertyChangedHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedEvent, removed, prePropertyChangedHandler);
				}
				while (handler != prePropertyChangedHandler);
			}
		}

		#endregion

		#region IDataErrorInfo Implementation

		string IDataErrorInfo.Error => null;

		string IDataErrorInfo.this[string columnName]
		{
			get
			{
				// Both the Expression and ExpressionString columns report the last compile
				// message, so an error shows on either column.
				if (columnName == PropertyNameResolver<Breakpoint>.GetPropertyName(b => b.Expression))
				{
					return this.compileMessage;
				}

				if (columnName == PropertyNameResolver<Breakpoint>.GetPropertyName(b => b.ExpressionString))
				{
					return this.compileMessage;
				}

				return null;
			}
		}
		#endregion

		#region Events

		internal IEnumerable<IParentObjectListener> GetPropertyRows()
		{
			// Watches the compiled expression as it is when this runs. Value and reference changes
			// re-run the Expression setter through the handlers below.
			yield return ReferenceListenerFactory.Create(this.compiledExpression, this.PropertyItem_ValueChanged, this.PropertyItem_ReferenceChanged);
		}

		#endregion

		#region Load and Save

		private void ReadInformation(XmlReader reader)
		{
			XmlHelper.ReadElement(reader, "Enabled", (bool v) => this.enabled = v);
			XmlHelper.ReadElement(reader, "Expression", (string v) => this.expressionString = v);
			XmlHelper.ReadElement(reader, "When", (BreakpointExpressionEvaluation v) => this.when = v);
			XmlHelper.ReadElement(reader, "Count", (int v) => this.hitCount = v);
			XmlHelper.ReadElement(reader, "CountCondition", (BreakpointHitCountCondition v) => this.hitCountCondition = v);
		}

		#endregion

		#region Property grid setup events and methods.

		private void PropertyItem_ValueChanged(ChangeKind valueChanged)
		{
			// Focus loss or clearing assigns Expression to itself. This recompiles from the
			// current text, which is the compiled text when one exists.
			if (valueChanged == ChangeKind.FocusOut || valueChanged == ChangeKind.Cleared)
			{
				// The expression probably changed.  Indicate it's still a "string" for now so the UI has the updated value.
				this.Expression = this.Expression;
			}
			else if (valueChanged == ChangeKind.OnControlReturn)
			{
				// On return, the raw text is replaced by the compiled text without recompiling,
				// and both columns are notified.
				this.expressionString = this.Expression;
				this.RaisedPropertyChanged(PropertyNameResolver<Breakpoint>.GetPropertyName(b => b.Expression));
				this.RaisedPropertyChanged(PropertyNameResolver<Breakpoint>.GetPropertyName(b => b.ExpressionString));
			}
		}

		private void PropertyItem_ReferenceChanged(ReferenceKind referenceKind)
		{
			// A referenced item changed, so the expression is recompiled from its current text
			// against the owner's context.
			this.Expression = this.Expression;
		}
		#endregion
	}
}
