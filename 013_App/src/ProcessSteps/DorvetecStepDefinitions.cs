/*
 * Steps here pair a definition class, which builds its property definitions in the constructor and
 * returns a behavior from CreateInstance, with a behavior class that finds its property instances
 * by name in BindToPropertyInstances and keeps them in fields. Execute then reads those fields for
 * one token, so binding must come first or the accessors return null. FindBehavior walks every
 * combination of index values, then either stops at the first one whose expression is positive or
 * keeps the lowest or highest result, and writes the chosen values back. FireBehavior fires an
 * event and InsertBehavior adds an object to a queue.
 */
namespace ProcessSteps
{
	using System;
	using System.Collections.Generic;

	using AddInContexts;
	using AgentStatistics;
	using App.Bindings;
	using App.Collections;
	using App.Definitions;
	using App.Diagnostics;
	using App.Elements;
	using App.Facility;
	using App.Model;
	using App.Properties;
	using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
	using ExpressionProperty = App.Storage.ExpressionProperty;
	using App.Storage;
	using App.Tokens;
	using AutoCompleteProviders;
	using Constraints;
	using Csv;

	using StepCategoryAttribute = Dorvetec.Containers.StepCategoryAttribute;

	/// <summary>
	/// Represents an instance of a step.
	/// </summary>
	internal class FindBehavior : DefinitionBase<FindStep>
	{
		/// <summary>
		/// Stand-alone index variable with its own start and end. Execute puts it first in the
		/// range list, so it becomes the outermost loop of the search.
		/// </summary>
		private StateReference indexVariableName;
		private ExpressionProperty startingIndex;
		private ExpressionProperty endingIndex;
		/// <summary>
		/// Table whose rows hold an index variable in column 0, a starting index in column 1 and an
		/// ending index in column 2. GetPropertyForLoad and Execute both rely on this column order.
		/// </summary>
		private RepeatGroup indexVariables;
		/// <summary>
		/// Picks Condition, MinimizeExpression or MaximizeExpression in Execute. Any other value
		/// runs no search and sends the token out the alternate exit.
		/// </summary>
		private EnumPropertyItem searchType;
		/// <summary>
		/// In Condition mode its result must be above zero to match; in the other two modes its
		/// results are compared across index combinations.
		/// </summary>
		private ExpressionProperty searchExpression;

		/// <summary>
		/// Constructor for StepDefinition entities. 
		/// </summary>
		public FindBehavior(string id, ModelContext context) : base(id, context)
		{
		}

		/// <summary>
		/// Binds the properties of this instance so that we can access them directly thru C# properties below.
		/// </summary>
		protected override void BindToPropertyInstances()
		{

			// Each lookup matches the property name exactly. The 'as' cast leaves the field null
			// when the instance found has another type, so these names must match the ones the
			// definition was built with.
			PropertyInstance indexVariableNameProperty = propertyGroup.A((PropertyInstance property) => property.Name == "IndexVariableName", RuleOrigin.Cod);
			SetIndexVariableName(indexVariableNameProperty as StateReference);

			PropertyInstance startingIndexProperty = propertyGroup.A((PropertyInstance property) => property.Name == "StartingIndex", RuleOrigin.Cod);
			SetStartingIndex(startingIndexProperty as ExpressionProperty);

			PropertyInstance endingIndexProperty = propertyGroup.A((PropertyInstance property) => property.Name == "EndingIndex", RuleOrigin.Cod);
			SetEndingIndex(endingIndexProperty as ExpressionProperty);

			PropertyInstance indexVariablesProperty = propertyGroup.A((PropertyInstance property) => property.Name == "IndexVariables", RuleOrigin.Cod);
			SetIndexVariables(indexVariablesProperty as RepeatGroup);

			PropertyInstance searchTypeProperty = propertyGroup.A((PropertyInstance property) => property.Name == "SearchType", RuleOrigin.Cod);
			SetSearchType(searchTypeProperty as EnumPropertyItem);

			PropertyInstance searchExpressionProperty = propertyGroup.A((PropertyInstance property) => property.Name == "SearchExpression", RuleOrigin.Cod);
			SetSearchExpression(searchExpressionProperty as ExpressionProperty);

			// Tell the base class to hookup its properties
			base.BindToPropertyInstances();
		}

		// Property accessors for adapted properties
		public StateReference IndexVariableName() { return indexVariableName; }
		/// <summary>
		/// Setters are private, so the cached fields change only while binding.
		/// </summary>
		private void SetIndexVariableName(StateReference value) { indexVariableName = value; }
		public ExpressionProperty StartingIndex() { return startingIndex; }
		private void SetStartingIndex(ExpressionProperty value) { startingIndex = value; }
		public ExpressionProperty EndingIndex() { return endingIndex; }
		private void SetEndingIndex(ExpressionProperty value) { endingIndex = value; }
		public RepeatGroup IndexVariables() { return indexVariables; }
		private void SetIndexVariables(RepeatGroup value) { indexVariables = value; }
		public EnumPropertyItem SearchType() { return searchType; }
		private void SetSearchType(EnumPropertyItem value) { searchType = value; }
		public ExpressionProperty SearchExpression() { return searchExpression; }
		private void SetSearchExpression(ExpressionProperty value) { searchExpression = value; }

		/// <summary>
		/// Provides for custom loading of the properties which can override the default loading, provide for 
		/// loading of custom data types, perform default loading for properties that were added in later versions, 
		/// and provide for aligning with newer releases of the product object.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
		{
			// Two thresholds on context.L() decide how older property names map onto current ones.
			// Below 102, the name RepeatingIndexVariables loads into the whole IndexVariables
			// table.
			if (context.L() < 102 && NameComparer.a(name, "RepeatingIndexVariables"))
			{
				return IndexVariables();
			}
			else if (context.L() < 123)
			{
				// Below 123, and also below 102 for any name other than the one above, these three
				// single-value names load into one cell of the table. For example,
				// RepeatingStartingIndex read when L() gives 110 lands in column 1.
				if (NameComparer.a(name, "RepeatingIndexVariableName"))
				{
					// The row is taken from the end of fdk, so each of these names fills whichever
					// row is last at the moment it is read.
					int lastRow = IndexVariables().fdk.Count - 1;
					return IndexVariables().fdk[lastRow][0];
				}
				else if (NameComparer.a(name, "RepeatingStartingIndex"))
				{
					int lastRow = IndexVariables().fdk.Count - 1;
					return IndexVariables().fdk[lastRow][1];
				}
				else if (NameComparer.a(name, "RepeatingEndingIndex"))
				{
					int lastRow = IndexVariables().fdk.Count - 1;
					return IndexVariables().fdk[lastRow][2];
				}
			}

			// Else just call the default load
			return base.GetPropertyForLoad(name, context);
		}

		/// <summary>
		/// Executes the darn thing
		/// </summary>
		public override void Execute (TokenRunSpace token)
		{
			// Only ranges that pass IsActive are kept, so the list holds from zero up to rowCount
			// plus one entries. The search methods index foundValues by position in this list.
			List<IndexRange> ranges = new List<IndexRange>();

			// Index variable property
			IndexRange range = CreateIndexRange(token, new ResolvedSlot<StateReference>(IndexVariableName()), new ResolvedSlot<ExpressionProperty>(StartingIndex()), new ResolvedSlot<ExpressionProperty>(EndingIndex()), -1);
			// The stand-alone properties are resolved with row -1, whereas table rows pass their
			// own row index.
			if (range.IsActive())
			{
				ranges.Add(range);
			}

			// Index variables
			int rowCount = IndexVariables().A((IRunSpaceContext)token, token.ParentObjectRunSpace2, (ElementRunSpace)null);
			for (int row = 0; row < rowCount; row++)
			{
				// The using block disposes each row's cursor before the next row is opened. Slots
				// 0, 1 and 2 supply the variable, the start and the end, matching the table's
				// column order.
				using (TableCellCursor cursor = IndexVariables().A(row, (IRunSpaceContext)token, token.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg))
				{
					IndexRange rowRange = CreateIndexRange(token, cursor.GetSlot<StateReference>(0), cursor.GetSlot<ExpressionProperty>(1), cursor.GetSlot<ExpressionProperty>(2), row);
					if (rowRange.IsActive())
					{
						ranges.Add(rowRange);
					}
				}
			}

			// The mode is read each time Execute runs and decides which search method runs below.
			Dorvetec.DorvetecEnums.FindSearchType findType = (Dorvetec.DorvetecEnums.FindSearchType) SearchType().GetEnumValue((IRunSpaceContext)token, token.ParentObjectRunSpace2);

			// For tracing only, the expression text for the mode and each range's name with its
			// first and last index are written before searching. A mode outside the three cases
			// writes no expression line.
			if (token.TraceFlag)
			{
				switch (findType)
				{
					case Dorvetec.DorvetecEnums.FindSearchType.Condition :
						token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.ari(), SearchExpression().e(token, token.ParentObjectRunSpace2)));
						break;
					case Dorvetec.DorvetecEnums.FindSearchType.MinimizeExpression :
						token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.arl(), SearchExpression().e(token, token.ParentObjectRunSpace2)));
						break;
					case Dorvetec.DorvetecEnums.FindSearchType.MaximizeExpression :
						token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.arK(), SearchExpression().e(token, token.ParentObjectRunSpace2)));
						break;
				}

				for (int index = 0; index < ranges.Count; index++)
				{
					token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.arO(), ranges[index].GetDisplayText(token), ranges[index].FirstIndex, ranges[index].LastIndex));
				}
			}

			// Initialize
			double[] foundValues = new double[ranges.Count];
			// found stays false if the mode matches none of the branches below. The token then
			// leaves by the alternate exit, and every index variable is set to zero from the
			// array's default values.
			bool found = false;
			if (findType == Dorvetec.DorvetecEnums.FindSearchType.Condition)
			{
				// FindFirst fills foundValues only on success, so on failure the array keeps its
				// zeros.
				found = FindFirst(token, SearchExpression(), ranges, ref foundValues, 0);

				if (found)
				{
					// Return true
					if (token.TraceFlag)
					{
						token.traceMethod(token, ExperimentPhase.Member0, ResourceStrings.arJ());
					}
					// In Condition mode the statistic is 1.0 for a match and 0.0 otherwise.
					token.GetStatistics().SetValue(1.0);
				}
				else
				{
					// Return false
					if (token.TraceFlag)
					{
						token.traceMethod(token, ExperimentPhase.Member0, ResourceStrings.arj());
					}
					token.GetStatistics().SetValue(0.0);
				}
			}
			else if (findType == Dorvetec.DorvetecEnums.FindSearchType.MinimizeExpression || findType == Dorvetec.DorvetecEnums.FindSearchType.MaximizeExpression)
			{
				// The search starts from an infinity that any finite result beats under
				// FindExtreme's strict comparison. A result equal to that infinity, or NaN, never
				// replaces it. Minimizing over 4, 2, 2 keeps the first 2, because the second is
				// not strictly smaller.
				double bestValue = (findType == Dorvetec.DorvetecEnums.FindSearchType.MinimizeExpression) ? double.PositiveInfinity : double.NegativeInfinity;
				found = FindExtreme(token, findType, SearchExpression(), ranges, ref foundValues, ref bestValue, 0);

				if (found)
				{
					// Return true
					if (token.TraceFlag)
					{
						if (findType == Dorvetec.DorvetecEnums.FindSearchType.MinimizeExpression)
						{
							token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.arM(), bestValue));
						}
						else
						{
							token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.ark(), bestValue));
						}
					}
					// The statistic holds the best value itself. When nothing is found it is 0.0,
					// so a best value of 0.0 and no match give the same statistic, and only the
					// exit taken tells them apart.
					token.GetStatistics().SetValue(bestValue);
				}
				else
				{
					// Return false
					if (token.TraceFlag)
					{
						if (findType == Dorvetec.DorvetecEnums.FindSearchType.MinimizeExpression)
						{
							token.traceMethod(token, ExperimentPhase.Member0, ResourceStrings.arm());
						}
						else
						{
							token.traceMethod(token, ExperimentPhase.Member0, ResourceStrings.arL());
						}
					}
					token.GetStatistics().SetValue(0.0);
				}
			}

			// Every kept range gets a value here, whether or not anything was found. The search
			// set the states through SetCurrentValue, and this pass assigns the recorded values
			// through SetValue.
			for (int index = 0; index < ranges.Count; index++)
			{
				if (token.TraceFlag)
				{
					token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.arI(), ranges[index].GetDisplayText(token), foundValues[index]));
				}
				IndexRange current = ranges[index];
				current.SetValue(foundValues[index]);
			}

			// Report the result of the finder
			if (found)
			{
				if (token.TraceFlag)
				{
					string message = ResourceStrings.arN();
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
				// In every mode, a match leaves by PrimaryExit and no match leaves by
				// AlternateExit.
				PrimaryExit.A(token, false);
			}
			else
			{
				if (token.TraceFlag)
				{
					string message = ResourceStrings.arn();
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
				AlternateExit.A(token, false);
			}

		}

		/// <summary>
		/// Recursive depth-first walk in which each level loops over one range and calls the next
		/// level, and only the last range tests the expression, so earlier ranges vary slowest.
		/// With ranges 1..2 and 1..3, the order tried is (1,1), (1,2), (1,3), (2,1) and so on. The
		/// walk stops at the first combination whose result is above zero.
		/// </summary>
		private bool FindFirst(TokenRunSpace token, ExpressionProperty expression, List<IndexRange> ranges, ref double[] values, int level)
		{
			// With no ranges, the expression is tested once on its own and the empty values array
			// is left alone.
			if (ranges.Count > 0)
			{
				IndexRange range = ranges[level];
				if (level < ranges.Count - 1)
				{
					// The loop runs from MinIndex to MaxIndex inclusive, so a range of 4..4 still
					// runs once.
					for (int index = range.MinIndex; index <= range.MaxIndex; index++)
					{
						// A reversed range, where first is greater than last, is mirrored through
						// Offset, so 3 down to -3 is walked downward from 3 even though Offset
						// is zero.
						range.SetCurrentValue((double)(range.FirstIndex <= range.LastIndex ? index : range.Offset - index));
						if (FindFirst(token, expression, ranges, ref values, level + 1))
						{
							return true;
						}
					}
				}
				else
				{
					for (int index = range.MinIndex; index <= range.MaxIndex; index++)
					{
						range.SetCurrentValue((double)(range.FirstIndex <= range.LastIndex ? index : range.Offset - index));
						// The result is cast to double, and only a value strictly above zero
						// counts as a match. Zero and negative results keep the search going.
						if ((double)expression.F(token, token.ParentObjectRunSpace2) > 0)
						{
							// Every range's current value is copied, not just this level's, while
							// the full combination is still set. The outer levels then return true
							// without changing any state.
							for (int valueIndex = 0; valueIndex < ranges.Count; valueIndex++)
							{
								values[valueIndex] = ranges[valueIndex].GetValue();
							}
							return true;
						}
					}
				}

				// Returning false after this level's loop ends lets the caller move its own index
				// to the next value.
				return false;
			}
			else
			{
				// A true result here leaves foundValues empty, since there are no ranges to
				// record.
				return (double)expression.F(token, token.ParentObjectRunSpace2) > 0;
			}
		}

		/// <summary>
		/// Same depth-first walk as FindFirst, but it never stops early: every combination is
		/// evaluated. bestValue is shared by reference across all levels, and values is overwritten
		/// whenever a strictly better result appears. It ends holding the first combination that
		/// reached the final best value.
		/// </summary>
		private bool FindExtreme(TokenRunSpace token, Dorvetec.DorvetecEnums.FindSearchType findType, ExpressionProperty expression, List<IndexRange> ranges, ref double[] values, ref double bestValue, int level)
		{
			if (ranges.Count > 0)
			{
				IndexRange range = ranges[level];
				// found at each level is true if this level or any deeper call improved bestValue.
				// The top-level result therefore tells whether any combination beat the starting
				// infinity.
				bool found = false;
				if (level < ranges.Count - 1)
				{
					for (int index = range.MinIndex; index <= range.MaxIndex; index++)
					{
						range.SetCurrentValue((double)(range.FirstIndex <= range.LastIndex ? index : range.Offset - index));
						if (FindExtreme(token, findType, expression, ranges, ref values, ref bestValue, level + 1))
						{
							found = true;
						}
					}
				}
				else
				{
					for (int index = range.MinIndex; index <= range.MaxIndex; index++)
					{
						range.SetCurrentValue((double)(range.FirstIndex <= range.LastIndex ? index : range.Offset - index));
						double value = (double)expression.F(token, token.ParentObjectRunSpace2);
						// Strict comparisons keep the earlier combination on ties, and they reject
						// NaN because every comparison with NaN is false.
						if ((findType == Dorvetec.DorvetecEnums.FindSearchType.MinimizeExpression && value < bestValue) || (findType == Dorvetec.DorvetecEnums.FindSearchType.MaximizeExpression && value > bestValue))
						{
							bestValue = value;
							for (int valueIndex = 0; valueIndex < ranges.Count; valueIndex++)
							{
								values[valueIndex] = ranges[valueIndex].GetValue();
							}
							found = true;
						}
					}
				}

				return found;
			}
			else
			{
				// With no ranges, the single result becomes the best value whatever the mode, and
				// only NaN counts as not found. Zero or an infinity is still reported as found.
				bestValue = (double)expression.F(token, token.ParentObjectRunSpace2);
				return !double.IsNaN(bestValue);
			}
		}

		/// <summary>
		/// Builds one range for the given row, resolving the variable as a unitless number. Both
		/// ends are floored and clamped into int range, so a start of 2.7 gives 2, -0.5 gives -1
		/// and 5e9 gives int.MaxValue.
		/// </summary>
		private IndexRange CreateIndexRange(TokenRunSpace token, ResolvedSlot<StateReference> indexVariableNamePropertyInstance, 
			ResolvedSlot<ExpressionProperty> startingIndexPropertyInstance, ResolvedSlot<ExpressionProperty> endingIndexPropertyInstance, int row)
		{
			App.Expressions3.StateReference state = ElementResolver.ResolveStateByPropertyOfType((IRunSpaceContext)token, indexVariableNamePropertyInstance, row, ElementResolver.StateValueDataType.UnitlessNumber);

			// Round the starting index value down, and keep it within int32 range
			int first;
			double startValue = System.Math.Floor((double) startingIndexPropertyInstance.Evaluate((IRunSpaceContext)token, token.ParentObjectRunSpace2, row));
			if (startValue > 2147483647.0)
			{
				first = int.MaxValue;
			}
			else if (startValue < -2147483648.0)
			{
				first = int.MinValue;
			}
			else
			{
				first = (int)startValue;
			}

			// Round the ending index value down, and keep it within int32 range
			int last;
			// Same flooring and clamping as the start. The end may be below the start, which
			// IndexRange treats as a descending range.
			double endValue = System.Math.Floor((double) endingIndexPropertyInstance.Evaluate((IRunSpaceContext)token, token.ParentObjectRunSpace2, row));
			if (endValue > 2147483647.0)
			{
				last = int.MaxValue;
			}
			else if (endValue < -2147483648.0)
			{
				last = int.MinValue;
			}
			else
			{
				last = (int)endValue;
			}

			return new IndexRange(state, first, last);
		}

		/// <summary>
		/// One index variable with inclusive bounds. Loops always run upward from MinIndex to
		/// MaxIndex, and for a descending range Offset = first + last maps each loop index back.
		/// For first 5 and last 2 this gives Min 2, Max 5 and Offset 7, so loop indexes 2, 3, 4, 5
		/// become values 5, 4, 3, 2.
		/// </summary>
		private struct IndexRange
		{
			/// <summary>
			/// Set only in the constructor. FirstIndex and LastIndex keep the order the user gave,
			/// and the search loops compare them to decide whether to apply Offset.
			/// </summary>
			public readonly int FirstIndex, LastIndex, MinIndex, MaxIndex, Offset;

			private App.Expressions3.StateReference state;

			public IndexRange(App.Expressions3.StateReference state, int first, int last)
			{
				this.state = state;
				FirstIndex = first;
				LastIndex = last;
				// Equal ends count as ascending, so first 3 and last 3 give a single value with
				// Offset 0.
				if (first <= last)
				{
					MinIndex = first;
					MaxIndex = last;
					Offset = 0;
				}
				else
				{
					MinIndex = last;
					MaxIndex = first;
					Offset = first + last;
				}
			}

			/// <summary>
			/// Only a state whose Kind is Scalar takes part. Execute drops any range where this is
			/// false, so that range is neither searched nor given a found value.
			/// </summary>
			public bool IsActive()
			{
				return state.Kind == App.Expressions3.StateReference.IndexKind.Scalar;
			}

			/// <summary>
			/// The search methods call this right after setting the current value, to record the
			/// combination they are keeping.
			/// </summary>
			public double GetValue()
			{
				return state.NumericValue;
			}

			/// <summary>
			/// Execute calls this once per range after the search to store the chosen value. The
			/// search loops instead call SetCurrentValue for every trial value.
			/// </summary>
			public void SetValue(double value)
			{
				state.NumericValue = value;
			}

			public void SetCurrentValue(double value)
			{
				state.SetValueSilently((Engine.ExpressionValue) value);
			}

			/// <summary>
			/// The state's qualified name, used only in trace messages.
			/// </summary>
			public string GetDisplayText(TokenRunSpace token)
			{
				return state.QualifiedName((IRunSpaceContext)token);
			}
		}
	}

	/// <summary>
	/// Represents a definition of a step. This will display as "Fire" in the GUI, in the "Common Steps" category.
	/// </summary>
	[StepCategory("Common Steps", typeof(Containers.WaitStep))]
	internal class FireStep : TypedStep<FireStep>
	{
		/// <summary>
		/// Constructor for the StepDefinition class
		/// </summary>
		public FireStep(ModelContext context) : base("Fire", context)
		{
			// FireStep declares a single optional EventName property with an empty default, and
			// CreateInstance pairs it with FireBehavior.
			n(ResourceStrings.aLU());

			// Properties
			ElementEventDefinition eventName = new ElementEventDefinition("EventName");
			eventName.DisplayName = ResourceStrings.pu();
			eventName.Description = ResourceStrings.pU();
			eventName.CategoryName = ResourceStrings.cs();
			eventName.DefaultString = string.Empty;
			eventName.RequiredValue = false;
			eventName.e(true);

			// Add all the properties to the definition
			this.Bw().Add(eventName);

		}

		/// <summary>
		/// Instantiates an instance of the element that this definition defines.
		/// </summary>
		public override ObjectInstance CreateInstance(string id)
		{
			// Each instance gets its own FireBehavior with the given id.
			return new FireBehavior(id, HXo);
		}

	}
	/// <summary>
	/// Represents an instance of a step.
	/// </summary>
	internal class FireBehavior : DefinitionBase<FireStep>
	{
		/// <summary>
		/// Bound by name in BindToPropertyInstances; Execute resolves the event from it on every
		/// run.
		/// </summary>
		private EventNameProperty eventName;

		/// <summary>
		/// Constructor for StepDefinition entities. 
		/// </summary>
		public FireBehavior(string id, ModelContext context) : base(id, context)
		{
		}

		/// <summary>
		/// Binds the properties of this instance so that we can access them directly thru C# properties below.
		/// </summary>
		protected override void BindToPropertyInstances()
		{

			PropertyInstance eventNameProperty = propertyGroup.A((PropertyInstance property) => property.Name == "EventName", RuleOrigin.Cod);
			SetEventName(eventNameProperty as EventNameProperty);

			// Tell the base class to hookup its properties
			base.BindToPropertyInstances();
		}

		// Property accessors for adapted properties
		public EventNameProperty EventName() { return eventName; }

		private void SetEventName(EventNameProperty value) { eventName = value; }

		/// <summary>
		/// Returns summary text to show in the GUI. 
		/// </summary>
		public override string GetSummary()
		{
			// The summary shown for the step comes straight from the EventName property.
			return this.EventName().HXJ;
		}

		/// <summary>
		/// Executes the darn thing
		/// </summary>
		public override void Execute(TokenRunSpace token)
		{
			// Find the event with the name and fire it.
			ElementEvent elementEvent = ElementResolver.ResolveEvent((IRunSpaceContext)token, this.EventName());
			// An event that does not resolve is skipped without an error, and the token still
			// continues.
			if (elementEvent != null)
			{
				if (token.TraceFlag)
				{
					string message = string.Format(ResourceStrings.aro(), elementEvent.GetHierarchicalName());
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}

				elementEvent.Fire(token.ParentLink);
			}
			// Fire continues on the primary exit whether or not an event was found and fired.
			PrimaryExit.A(token, false);
		}
	}

	/// <summary>
	/// Represents a definition of a step. This will display as "Insert" in the GUI, in the "Regular" category.
	/// </summary>
	[StepCategory("Regular")]
	internal class InsertStep : TypedStep<InsertStep>
	{
		/// <summary>
		/// Constructor for the StepDefinition class
		/// </summary>
		public InsertStep(ModelContext context) : base("Insert", context)
		{
			// Insert declares four properties: a reference restricted to queue states, an
			// ObjectType enum defaulting to SpecificObject, an Object reference linked to that
			// enum, and an optional RankPlacement expression.
			n(ResourceStrings.aLu());

			// Properties
			StateReferenceProperty queueStateName = new StateReferenceProperty("QueueStateName");
			queueStateName.DisplayName = ResourceStrings.Re();
			queueStateName.Description = ResourceStrings.RE();
			queueStateName.CategoryName = ResourceStrings.cs();
			queueStateName.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.QueueState);
			queueStateName.DefaultString = string.Empty;
			queueStateName.RequiredValue = false;
			EnumPropertyDefinition objectType = new EnumPropertyDefinition("ObjectType", typeof(Dorvetec.DorvetecEnums.InsertObjectType));
			objectType.DisplayName = ResourceStrings.Rd();
			objectType.Description = ResourceStrings.RD();
			objectType.CategoryName = ResourceStrings.cP();
			// The default is stored as the enum member's name text from ToString, not as a number.
			objectType.DefaultString = Dorvetec.DorvetecEnums.InsertObjectType.SpecificObject.ToString();
			ElementReferenceProperty objectProperty = new ElementReferenceProperty("Object");
			objectProperty.DisplayName = ResourceStrings.Rc();
			objectProperty.Description = ResourceStrings.RC();
			objectProperty.CategoryName = ResourceStrings.cP();
			objectProperty.DefaultString = string.Empty;
			objectProperty.RequiredValue = false;
			((PropertyDefinition)objectProperty).HXa = (NumericPropertyDefinition)objectType;
			objectProperty.d(2);
			ExpressionPropertyDefinition rankPlacement = new ExpressionPropertyDefinition("RankPlacement");
			rankPlacement.DisplayName = ResourceStrings.Rf();
			rankPlacement.Description = ResourceStrings.RF();
			rankPlacement.CategoryName = ResourceStrings.cP();
			rankPlacement.DefaultString = string.Empty;
			rankPlacement.RequiredValue = false;


			// Add all the properties to the definition
			this.Bw().Add(queueStateName);
			this.Bw().Add(objectType);
			this.Bw().Add(objectProperty);
			this.Bw().Add(rankPlacement);
		}

		/// <summary>
		/// Instantiates an instance of the element that this definition defines.
		/// </summary>
		public override ObjectInstance CreateInstance(string id)
		{
			// Each instance gets its own InsertBehavior with the given id.
			return new InsertBehavior(id, HXo);
		}
	}

	/// <summary>
	/// Represents an instance of a step.
	/// </summary>
	internal class InsertBehavior : DefinitionBase<InsertStep>
	{
		/// <summary>
		/// Cached by BindToPropertyInstances. The Object() accessor returns the field named
		/// objectReference.
		/// </summary>
		private StateReference queueStateName; private EnumPropertyItem objectType;
		private ObjectReferenceProperty objectReference; private ExpressionProperty rankPlacement;

		/// <summary>
		/// Constructor for StepDefinition entities. 
		/// </summary>
		public InsertBehavior(string id, ModelContext context) : base(id, context)
		{
		}

		/// <summary>
		/// Binds the properties of this instance so that we can access them directly thru C# properties below.
		/// </summary>
		protected override void BindToPropertyInstances()
		{

			PropertyInstance queueStateNameProperty = propertyGroup.A((PropertyInstance property) => property.Name == "QueueStateName", RuleOrigin.Cod);
			SetQueueStateName(queueStateNameProperty as StateReference);

			PropertyInstance objectTypeProperty = propertyGroup.A((PropertyInstance property) => property.Name == "ObjectType", RuleOrigin.Cod);
			SetObjectType(objectTypeProperty as EnumPropertyItem);

			PropertyInstance objectProperty = propertyGroup.A((PropertyInstance property) => property.Name == "Object", RuleOrigin.Cod);
			SetObject(objectProperty as ObjectReferenceProperty);

			PropertyInstance rankPlacementProperty = propertyGroup.A((PropertyInstance property) => property.Name == "RankPlacement", RuleOrigin.Cod);
			SetRankPlacement(rankPlacementProperty as ExpressionProperty);

			// Tell the base class to hookup its properties
			base.BindToPropertyInstances();
		}

		// Property accessors for adapted properties
		public StateReference QueueStateName() { return queueStateName; }

		private void SetQueueStateName(StateReference value) { queueStateName = value; }

		public EnumPropertyItem ObjectType() { return objectType; }

		private void SetObjectType(EnumPropertyItem value) { objectType = value; }

		public ObjectReferenceProperty Object() { return objectReference; }

		private void SetObject(ObjectReferenceProperty value) { objectReference = value; }

		public ExpressionProperty RankPlacement() { return rankPlacement; }

		private void SetRankPlacement(ExpressionProperty value) { rankPlacement = value; }

		/// <summary>
		/// Executes the darn thing
		/// </summary>
		public override void Execute (TokenRunSpace token)
		{
			// A failed guard ends the insert but not the step. A missing queue or item is skipped
			// silently, a queue that cannot insert or already holds the item reports an error, and
			// every path reaches the primary exit.
			Entity2 queue = ElementResolver.ResolveStateReference((IRunSpaceContext)token, this.QueueStateName());
			if (queue != null)
			{
				if (queue.CanInsert)
				{
					// ObjectType and Object are passed together to resolve the item; a null result
					// means there is nothing to insert.
					ObjectRunSpace item = ElementResolver.ResolveElementFromObject<ObjectRunSpace>((IRunSpaceContext)token, ObjectType(), (PropertyInstance)Object(), false, false);
					if (item != null)
					{
						// An item already in the queue is reported as an error instead of being
						// inserted a second time.
						if (!queue.Contains(item))
						{
							// When RankPlacement().A returns 1, the insert call also receives the
							// token and the RankPlacement property; any other result uses the
							// shorter call. Both calls pass the item looked up in the run-space
							// context's ObjectRunSpaceSet, together with the same time value.
							if (RankPlacement().A((IRunSpaceContext)token, token.ParentObjectRunSpace2) == 1)
							{
								queue.InsertQueueItem((IQueueItem)((ElementRunSpace) token).GetRunSpaceContext().ObjectRunSpaceSet.A(item), token.GetTimeSource().d(), (IRunSpaceContext)token, RankPlacement());
							}
							else
							{
								queue.InsertQueueItem((IQueueItem)((ElementRunSpace) token).GetRunSpaceContext().ObjectRunSpaceSet.A(item), token.GetTimeSource().d());
							}

							
							if (token.TraceFlag)
							{
								// The position comes from IndexOf, taken after the insert has
								// happened.
								string message = string.Format(ResourceStrings.arP(), item.HierarchicalName, queue.GetHierarchicalName(), queue.IndexOf(item));
								token.traceMethod(token, ExperimentPhase.Member0, message);
							}
						}
						else
						{
							ErrorReporter.Report((IRunSpaceContext)token, string.Format(ResourceStrings.Lh(), item.HierarchicalName, queue.GetHierarchicalName()));
						}
					}
				}
				else
				{
					// This error is attached to the QueueStateName property, whereas the duplicate
					// error above carries only the item and queue names.
					ErrorReporter.Report((IRunSpaceContext)token, (PropertyInstance)this.QueueStateName(), string.Format(ResourceStrings.LH(), queue.GetHierarchicalName()));
				}
			}

			PrimaryExit.A(token, false);
		}
	}

	/// <summary>
	/// Represents a definition of a step. This will display as "Interrupt" in the GUI, in the "Regular" category.
	/// </summary>
	[StepCategory("Regular")]
	internal class InterruptStep : TypedStep<InterruptStep>
	{
		/// <summary>
		/// Constructor for the StepDefinition class
		/// </summary>
		public InterruptStep(ModelContext context) : base("Interrupt", context,new System.ValueTuple<string, string, string>(
			"Interrupted", ResourceStrings.rx(), ResourceStrings.rY()))
		{
			// Besides the tuple named Interrupted passed to the base constructor, this renames the
			// ExitPointItem entry to Original and adds seven properties, in the order of the Add
			// calls at the end.
			n(ResourceStrings.aLV());


			// Properties
			ExcludedItemB original = ExitPointItem();
			original.Name = "Original";
			original.Description = ResourceStrings.Sa();
			original.DisplayName = ResourceStrings.SB();

			// A single target process, limited to ProcessElement, with process input arguments and
			// return values disallowed. The ProcessNames rows below use a child configured the
			// same way.
			ElementReferenceProperty processName = new ElementReferenceProperty("ProcessName", typeof(ProcessElement));
			processName.Description = ResourceStrings.Sb();
			processName.DisplayName = ResourceStrings.SC();
			processName.CategoryName = ResourceStrings.cs();
			processName.DefaultString = string.Empty;
			processName.RequiredValue = false;
			((PropertyDefinition)processName).A(Dorvetec.DorvetecEnums.PropertyValueListFilterType.None);
			processName.AllowProcessInputArguments = false;
			processName.AllowProcessReturnValues = false;
			// Any is both the default and the null text, so an empty selection rule displays as
			// Any.
			SelectionRulePropertyDefinition selectionRule = new SelectionRulePropertyDefinition("SelectionRule");
			selectionRule.Description = ResourceStrings.Sf();
			selectionRule.DisplayName = ResourceStrings.SG();
			selectionRule.DefaultString = "Any";
			selectionRule.NullString = "Any";
			selectionRule.CategoryName = ResourceStrings.cs();
			// The default action is EndProcess, stored by its name.
			EnumPropertyDefinition interruptedProcessAction = new EnumPropertyDefinition("InterruptedProcessAction", typeof(Dorvetec.DorvetecEnums.InterruptedProcessAction));
			interruptedProcessAction.Description = ResourceStrings.ry();
			interruptedProcessAction.DisplayName = ResourceStrings.rZ();
			interruptedProcessAction.DefaultString = Dorvetec.DorvetecEnums.InterruptedProcessAction.EndProcess.ToString();
			interruptedProcessAction.CategoryName = ResourceStrings.cs();
			// A repeating property whose rows each hold one ProcessNamesProcessName reference. The
			// child goes into ChildDefinitions before the group itself is added to the definition.
			RepeatingPropertyDefinition processNames = new RepeatingPropertyDefinition("ProcessNames", this);
			processNames.Description = ResourceStrings.Sc();
			processNames.DisplayName = ResourceStrings.SD();
			processNames.CategoryName = ResourceStrings.cP();
			processNames.RequiredValue = false;
			// Shares ProcessName's description and display name resources, so the two read the
			// same in the editor.
			ElementReferenceProperty processNamesProcessName = new ElementReferenceProperty("ProcessNamesProcessName", typeof(ProcessElement));
			processNamesProcessName.Description = ResourceStrings.Sb();
			processNamesProcessName.DisplayName = ResourceStrings.SC();
			processNamesProcessName.CategoryName = ResourceStrings.cs();
			processNamesProcessName.DefaultString = string.Empty;
			processNamesProcessName.RequiredValue = false;
			((PropertyDefinition)processNamesProcessName).A(Dorvetec.DorvetecEnums.PropertyValueListFilterType.None);
			processNamesProcessName.AllowProcessInputArguments = false;
			processNamesProcessName.AllowProcessReturnValues = false;
			processNames.ChildDefinitions.Add(processNamesProcessName);
			ExpressionPropertyDefinition limit = new ExpressionPropertyDefinition("Limit");
			limit.DisplayName = ResourceStrings.SA();
			limit.Description = ResourceStrings.rz();
			// Limit defaults to the expression text 1.
			limit.DefaultString = "1";
			limit.CategoryName = ResourceStrings.cP();
			limit.RequiredValue = false;
			// SaveNumberInterrupted and SaveRemainingTime are set up alike: optional
			// discrete-state references with empty defaults, both marked assignable.
			StateReferenceProperty saveNumberInterrupted = new StateReferenceProperty("SaveNumberInterrupted");
			saveNumberInterrupted.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.DiscreteState);
			saveNumberInterrupted.Description = ResourceStrings.Sd();
			saveNumberInterrupted.DisplayName = ResourceStrings.SE();
			saveNumberInterrupted.DefaultString = string.Empty;
			saveNumberInterrupted.CategoryName = ResourceStrings.cP();
			saveNumberInterrupted.RequiredValue = false;
			saveNumberInterrupted.SetIsAssignable(true);

			StateReferenceProperty saveRemainingTime = new StateReferenceProperty("SaveRemainingTime");
			saveRemainingTime.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.DiscreteState);
			saveRemainingTime.Description = ResourceStrings.Se();
			saveRemainingTime.DisplayName = ResourceStrings.SF();
			saveRemainingTime.DefaultString = string.Empty;
			saveRemainingTime.CategoryName = ResourceStrings.cP();
			saveRemainingTime.RequiredValue = false;
			saveRemainingTime.SetIsAssignable(true);


			// Add all the properties to the definition
			this.Bw().Add(processName);
			this.Bw().Add(selectionRule);
			this.Bw().Add(interruptedProcessAction);
			this.Bw().Add(processNames);
			this.Bw().Add(limit);
			this.Bw().Add(saveNumberInterrupted);
			this.Bw().Add(saveRemainingTime);
		}

		/// <summary>
		/// Instantiates an instance of the element that this definition defines.
		/// </summary>
		public override ObjectInstance CreateInstance(string id)
		{
			// Each instance is an InterruptProcessStep created with the given id.
			return new InterruptProcessStep(id, HXo);
		}
	}

}
