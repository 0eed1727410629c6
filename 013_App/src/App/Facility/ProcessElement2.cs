/*
 * Defines the design-time schema of the Process element. Its constructor registers the editable
 * properties, the nested input-argument and return-value lists, and three state variables, and the
 * definition pairs ProcessElement instances at design time with ProcessFlow run spaces at run
 * time. Loading an older model goes through GetPropertyForLoad, which maps legacy property names
 * by model version before falling back to the base lookup. The static element functions cast the
 * given run space to ProcessFlow and query its token list, using 1-based indexes toward
 * expressions and 0-based ones toward ProcessFlow.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Engine;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using StepDefinitions;
using Entity2 = StepDefinitions.Entity2;

namespace App.Facility
{
	internal class ProcessElement2 : ElementDefinitionBase
	{
		/// <summary>
		/// Names the state-reference child of each InputArguments row; the constructor creates that
		/// child with this same string, so a lookup by this constant finds it.
		/// </summary>
		internal const string InputArgumentStateVariableKey = "InputArgumentStateVariableName";

		public static ProcessElement2 Create(ModelContext context)
		{
			return GetDefinition<ProcessElement2>(context);
		}

		/// <summary>
		/// Builds the schema in a fixed order: the triggering event, its condition and the token
		/// class are added as they are created, and the two repeating lists, both token-action
		/// enums, the enabled flag and the trace flag are added together at the end. Each
		/// input-argument row carries a required name, an optional description and an optional
		/// state reference, and each return-value row carries a required name, an optional
		/// description and an expression.
		/// </summary>
		public ProcessElement2(ModelContext context) : base("Process", context)
		{
			SetDescription(ResourceStrings.ProcessDescription());

			ElementEventDefinition triggeringEventName = new ElementEventDefinition("TriggeringEventName");
			triggeringEventName.DisplayName = ResourceStrings.TriggeringEventNameDisplayName();
			triggeringEventName.Description = ResourceStrings.TriggeringEventNameDescription();
			triggeringEventName.CategoryName = ResourceStrings.SectionNameGeneral();
			triggeringEventName.RequiredValue = false;
			triggeringEventName.SetIsEditable(true);
			triggeringEventName.DefaultString = string.Empty;
			PropertyDefinitions.Add(triggeringEventName);

			ExpressionPropertyDefinition triggeringEventCondition = new ExpressionPropertyDefinition("TriggeringEventCondition");
			triggeringEventCondition.DisplayName = ResourceStrings.TriggeringEventConditionDisplayName();
			triggeringEventCondition.Description = ResourceStrings.TriggeringEventConditionDescription();
			triggeringEventCondition.CategoryName = ResourceStrings.SectionNameGeneral();
			triggeringEventCondition.DefaultString = string.Empty;
			triggeringEventCondition.RequiredValue = false;
			PropertyDefinitions.Add(triggeringEventCondition);

			TokenClassProperty tokenClassName = new TokenClassProperty("TokenClassName");
			tokenClassName.DisplayName = ResourceStrings.TokenClassNameDisplayName();
			tokenClassName.Description = ResourceStrings.TokenClassNameDescription();
			tokenClassName.CategoryName = ResourceStrings.SectionNameFlow();
			// A new process uses the token class named Token unless another is chosen.
			tokenClassName.DefaultString = "Token";
			PropertyDefinitions.Add(tokenClassName);

			RepeatingPropertyDefinition inputArgumentsArray = new RepeatingPropertyDefinition("InputArguments", this);
			inputArgumentsArray.DisplayName = ResourceStrings.InputArgumentsDisplayName();
			inputArgumentsArray.Description = ResourceStrings.InputArgumentsDescription();
			inputArgumentsArray.CategoryName = ResourceStrings.SectionNameFlow();
			inputArgumentsArray.RequiredValue = false;
			inputArgumentsArray.SetIsReadOnly(false);
				ArgumentNameProperty stringPropInputArgumentName = new ArgumentNameProperty("InputArgumentName");
				stringPropInputArgumentName.DisplayName = ResourceStrings.InputArgumentNameDisplayName();
				stringPropInputArgumentName.Description = ResourceStrings.InputArgumentNameDescription();
				stringPropInputArgumentName.CategoryName = ResourceStrings.SectionNameGeneral();
				stringPropInputArgumentName.DefaultString = string.Empty;
				stringPropInputArgumentName.RequiredValue = true;
				stringPropInputArgumentName.SetIsReadOnly(false);
				PropertyDefinition stringPropInputArgumentDescription = new PropertyDefinition("InputArgumentDescription");
				stringPropInputArgumentDescription.DisplayName = ResourceStrings.InputArgumentDescriptionDisplayName();
				stringPropInputArgumentDescription.Description = ResourceStrings.InputArgumentDescriptionDescription();
				stringPropInputArgumentDescription.CategoryName = ResourceStrings.SectionNameGeneral();
				stringPropInputArgumentDescription.DefaultString = string.Empty;
				stringPropInputArgumentDescription.RequiredValue = false;
				stringPropInputArgumentDescription.SetIsReadOnly(false);
				var inputArgumentStateVariableProperty = new StateReferenceProperty(InputArgumentStateVariableKey);
				inputArgumentStateVariableProperty.DisplayName = ResourceStrings.InputArgumentStateVariableDisplayName();
				inputArgumentStateVariableProperty.Description = ResourceStrings.InputArgumentStateVariableDescription();
				inputArgumentStateVariableProperty.CategoryName = ResourceStrings.SectionNameGeneral();
				inputArgumentStateVariableProperty.DefaultString = string.Empty;
				inputArgumentStateVariableProperty.RequiredValue = false;
				inputArgumentStateVariableProperty.SetIsAssignable(true);
				inputArgumentStateVariableProperty.SetIsReadOnly(false);
				// Only this child sets the assignable flag and notification suppression; the name
				// and description children of the row set neither.
				inputArgumentStateVariableProperty.SetSuppressNotification(true);
					inputArgumentsArray.ChildDefinitions.Add(stringPropInputArgumentName);
					inputArgumentsArray.ChildDefinitions.Add(stringPropInputArgumentDescription);
					inputArgumentsArray.ChildDefinitions.Add(inputArgumentStateVariableProperty);

			RepeatingPropertyDefinition returnValuesArray = new RepeatingPropertyDefinition("ReturnValues", this);
			returnValuesArray.DisplayName = ResourceStrings.ReturnValuesDisplayName();
			returnValuesArray.Description = ResourceStrings.ReturnValuesDescription();
			returnValuesArray.CategoryName = ResourceStrings.SectionNameFlow();
			returnValuesArray.RequiredValue = false;
			returnValuesArray.SetIsReadOnly(false);
				ArgumentNameProperty stringPropReturnValueName = new ArgumentNameProperty("ReturnValueName");
				stringPropReturnValueName.DisplayName = ResourceStrings.ReturnValueNameDisplayName();
				stringPropReturnValueName.Description = ResourceStrings.ReturnValueNameDescription();
				stringPropReturnValueName.CategoryName = ResourceStrings.SectionNameGeneral();
				stringPropReturnValueName.DefaultString = string.Empty;
				stringPropReturnValueName.RequiredValue = true;
				stringPropReturnValueName.SetIsReadOnly(false);
				PropertyDefinition stringPropReturnValueDescription = new PropertyDefinition("ReturnValueDescription");
				stringPropReturnValueDescription.DisplayName = ResourceStrings.ReturnValueDescriptionDisplayName();
				stringPropReturnValueDescription.Description = ResourceStrings.ReturnValueDescriptionDescription();
				stringPropReturnValueDescription.CategoryName = ResourceStrings.SectionNameGeneral();
				stringPropReturnValueDescription.DefaultString = string.Empty;
				stringPropReturnValueDescription.RequiredValue = false;
				stringPropReturnValueDescription.SetIsReadOnly(false);
				ExpressionPropertyDefinition exprPropReturnValueExpression = new ExpressionPropertyDefinition("ReturnValueExpression");
				exprPropReturnValueExpression.DisplayName = ResourceStrings.ReturnValueExpressionDisplayName();
				exprPropReturnValueExpression.Description = ResourceStrings.ReturnValueExpressionDescription();
				exprPropReturnValueExpression.CategoryName = ResourceStrings.SectionNameGeneral();
				// A return value evaluates to 0.0 unless its expression is changed.
				exprPropReturnValueExpression.DefaultString = "0.0";
				exprPropReturnValueExpression.RequiredValue = false;
					stringPropReturnValueDescription.SetIsReadOnly(false);
					returnValuesArray.ChildDefinitions.Add(stringPropReturnValueName);
					returnValuesArray.ChildDefinitions.Add(stringPropReturnValueDescription);
					returnValuesArray.ChildDefinitions.Add(exprPropReturnValueExpression);

			EnumPropertyDefinition enumPropTokenActionOnAssociatedObjectDestroyed = new EnumPropertyDefinition("TokenActionOnAssociatedObjectDestroyed", typeof(TokenProcessingAction));
			enumPropTokenActionOnAssociatedObjectDestroyed.DisplayName = ResourceStrings.TokenOnAssociatedObjectDestroyedActionDisplayName();
			enumPropTokenActionOnAssociatedObjectDestroyed.Description = ResourceStrings.TokenOnAssociatedObjectDestroyedActionDescription();
			enumPropTokenActionOnAssociatedObjectDestroyed.CategoryName = ResourceStrings.SectionNameFlow();
			// default(TokenProcessingAction) is the enum's zero value, so the stored default is
			// that member's name, or "0" if no member has the value zero; the transfer-requested
			// action below uses the same default.
			enumPropTokenActionOnAssociatedObjectDestroyed.DefaultString = default(TokenProcessingAction).ToString();

			EnumPropertyDefinition enumPropTokenActionOnAssociatedObjectTransferRequested = new EnumPropertyDefinition("TokenActionOnAssociatedObjectTransferRequested", typeof(TokenProcessingAction));
			enumPropTokenActionOnAssociatedObjectTransferRequested.DisplayName = ResourceStrings.TokenOnAssociatedObjectTransferRequestedActionDisplayName();
			enumPropTokenActionOnAssociatedObjectTransferRequested.Description = ResourceStrings.TokenOnAssociatedObjectTransferRequestedActionDescription();
			enumPropTokenActionOnAssociatedObjectTransferRequested.CategoryName = ResourceStrings.SectionNameFlow();
			enumPropTokenActionOnAssociatedObjectTransferRequested.DefaultString = default(TokenProcessingAction).ToString();

			// InitiallyEnabled is an enum property over BooleanType rather than a
			// BooleanPropertyDefinition, and its default is the text True.
			EnumPropertyDefinition enumPropInitiallyEnabled = new EnumPropertyDefinition("InitiallyEnabled", typeof(BooleanType));
			enumPropInitiallyEnabled.DisplayName = ResourceStrings.InitiallyEnabledDisplayName();
			enumPropInitiallyEnabled.Description = ResourceStrings.InitiallyEnabledDescription();
			enumPropInitiallyEnabled.CategoryName = ResourceStrings.SectionNameFlow();
			enumPropInitiallyEnabled.DefaultString = "True";

			BooleanPropertyDefinition boolPropTraceStepByStep = new BooleanPropertyDefinition("AllowStepTrace");
			boolPropTraceStepByStep.DisplayName = ResourceStrings.AllowStepTraceDisplayName();
			boolPropTraceStepByStep.Description = ResourceStrings.AllowStepTraceDescription();
			boolPropTraceStepByStep.CategoryName = ResourceStrings.SectionNameFlow();
			boolPropTraceStepByStep.DefaultString = "True";

			PropertyDefinitions.Add(inputArgumentsArray);
			PropertyDefinitions.Add(returnValuesArray);
			PropertyDefinitions.Add(enumPropTokenActionOnAssociatedObjectDestroyed);
			PropertyDefinitions.Add(enumPropTokenActionOnAssociatedObjectTransferRequested);
			PropertyDefinitions.Add(enumPropInitiallyEnabled);
			PropertyDefinitions.Add(boolPropTraceStepByStep);

			// TraceFlag starts at 1, in step with the AllowStepTrace default of True, and
			// ReturnValue also starts at 1; Enabled gets no starting value here and keeps whatever
			// StateVariable2 gives it.
			StateVariable2 traceFlagState = new StateVariable2("TraceFlag", false, true, NumericDataType.Boolean);
			traceFlagState.NumericValue = 1d;
			StateVariable2 enabledState = new StateVariable2("Enabled", false, false, NumericDataType.Boolean);
			enabledState.Description = ResourceStrings.EnabledStateDescription();
			StateVariable2 returnValueState = new StateVariable2("ReturnValue", false, false);
			returnValueState.Description = ResourceStrings.ReturnValueStateDescription();
			returnValueState.NumericValue = 1d;
			GetStates().Add(traceFlagState);
			GetStates().Add(enabledState);
			GetStates().Add(returnValueState);
		}


		/// <summary>
		/// Every instance made from this definition is a ProcessElement with private scope,
		/// whatever the owner name.
		/// </summary>
		public override ObjectInstance CreateInstance(string hierarchicalOwnerName)
		{
			return new ProcessElement(hierarchicalOwnerName, ElementScope.Private, Context);
		}
		
		/// <summary>
		/// Resolves the cached ProcessElement2 definition for the context and asks it for an
		/// instance; the cast holds because this class's CreateInstance returns a ProcessElement.
		/// </summary>
		public static ProcessElement CreateElement(string hierarchicalOwnerName, ModelContext context)
		{
			return (ProcessElement)GetCachedDefinition(typeof(ProcessElement2), context).CreateInstance(hierarchicalOwnerName);
		}

		public override Type ElementType { get { return typeof(ProcessElement); } }

		/// <summary>
		/// Run-time instances are ProcessFlow objects, and every element function below casts its
		/// ElementRunSpace argument to ProcessFlow; any other run-space type would make those casts
		/// throw InvalidCastException.
		/// </summary>
		public override Type RunSpaceType { get { return typeof(ProcessFlow); } }

		protected override Type AdditionalPropertiesForSpreadsheetInstanceType { get { return typeof(ProcessElement); } }



		/// <summary>
		/// Maps property names from older model versions onto current definitions. Each rename
		/// applies only below its cutoff version, and the checks run in order. For example, a model
		/// at version 70 naming OnAssociatedObjectTransferRequested gets
		/// TokenActionOnAssociatedObjectTransferRequested, while a model at version 80 with the
		/// same name falls through to the base lookup unchanged.
		/// </summary>
		public override PropertyDefinition GetPropertyForLoad(string propertyName, LoadContext loadOptions)
		{
			if (loadOptions.ModelVersion < 15 && NameComparer.AreEqual(propertyName, "TokenAssociatedObjectDestroyedAction"))
			{
				return PropertyDefinitions.GetProperty("TokenActionOnAssociatedObjectDestroyed", RuleOrigin.Default);
			}

			if (loadOptions.ModelVersion < 77)
			{
				if (NameComparer.AreEqual(propertyName, "OnAssociatedObjectDestroyed"))
				{
					return PropertyDefinitions.GetProperty("TokenActionOnAssociatedObjectDestroyed", RuleOrigin.Default);
				}
				if (NameComparer.AreEqual(propertyName, "OnAssociatedObjectTransferRequested"))
				{
					return PropertyDefinitions.GetProperty("TokenActionOnAssociatedObjectTransferRequested", RuleOrigin.Default);
				}
			}

			// TriggeringEvent maps to TriggeringEventName only for models below version 79; at 79
			// or above the name goes to the base class.
			if (loadOptions.ModelVersion < 79 && NameComparer.AreEqual(propertyName, "TriggeringEvent"))
			{
				return PropertyDefinitions.GetProperty("TriggeringEventName", RuleOrigin.Default);
			}

			return base.GetPropertyForLoad(propertyName, loadOptions);
		}

		/// <summary>
		/// Event data that carries one token name, fixed at construction and read back through
		/// GetTokenName.
		/// </summary>
		public class TokenEventArgs : EventArgs
		{
			private readonly string _tokenName;
		
			public TokenEventArgs(string tokenName)
			{
				_tokenName = tokenName;
			}

			public string GetTokenName()
			{
				return _tokenName;
			}
		}


		#region Standard Functions

		/// <summary>
		/// Returns the number of tokens currently in any process state.
		/// </summary>
		[FunctionNamespace("TokensInProcess", 16)]
		[ElementFunction("TokensInProcess")]
		public static double TokensInProcess(ElementRunSpace elementInstance, IRunSpaceContext context)
		{
			// Delegates to NumberOfItems, so TokensInProcess and TokensInProcess.NumberItems both
			// report ProcessFlow.TokenCount.
			return NumberOfItems(elementInstance, context);
		}

		/// <summary>
		/// Returns the number of tokens currently in any process state.
		/// </summary>
		[ElementFunction("TokensInProcess.NumberItems")]
		public static double NumberOfItems(ElementRunSpace elementInstance, IRunSpaceContext context)
		{
			return ((ProcessFlow)elementInstance).TokenCount;
		}

		/// <summary>
		/// Returns the first token in any process state as the result.
		/// </summary>
		[ElementFunction("TokensInProcess.FirstItem", ElementReferenceReturnType = typeof(TokenDefinition))]
		public static ExpressionValue FirstItem(ElementRunSpace elementInstance, IRunSpaceContext context)
		{
			return (ExpressionValue)((ProcessFlow)elementInstance).HeadToken;
		}

		/// <summary>
		/// Returns the last token in any process state as the result.
		/// </summary>
		[ElementFunction("TokensInProcess.LastItem", ElementReferenceReturnType = typeof(TokenDefinition))]
		public static ExpressionValue LastItem(ElementRunSpace elementInstance, IRunSpaceContext context)
		{
			return (ExpressionValue)((ProcessFlow)elementInstance).TailToken();
		}

		/// <summary>
		/// For a given index, returns the token in any process state as the result.
		/// </summary>
		/// <param name="index">The position index within the list of tokens. Index values range from one to the number of tokens in the process.</param>
		[ElementFunction("TokensInProcess.ItemAtIndex", new[] { "index" }, ElementReferenceReturnType = typeof(TokenDefinition))]
		public static ExpressionValue ItemAtIndex(ElementRunSpace elementInstance, IRunSpaceContext context, params ExpressionValue[] args)
		{
			// The expression index is 1-based and the int cast truncates it. With 5 tokens, an
			// argument of 3.9 becomes 3 and reads TokenAt(2); zero, negatives and values above
			// TokenCount take the error branch.
			ProcessFlow process = (ProcessFlow)elementInstance;
			int index = (int)args[0].GetNumber();
			if (process.TokenCount >= index && index > 0)
			{
				return (ExpressionValue)process.TokenAt(index - 1);
			}
			else
			{
				// An out-of-range index throws only when the run-space context has error checking
				// on; otherwise the call returns ExpressionValue.ElementReferenceValue instead of
				// a token.
				if (process.GetRunSpaceContext().IsErrorCheckingEnabled())
				{
					throw new ExpressionException(string.Format(ResourceStrings.TokensInProcessFunctionErrorMessageFormat(), process.HierarchicalName + ".TokensInProcess.ItemAtIndex"));
				}
				else
				{
					return ExpressionValue.ElementReferenceValue;
				}
			}
		}

		/// <summary>
		/// Returns the index of the given token, or zero if it is not found within the process.
		/// </summary>
		/// <param name="token">The token for which to find the index.</param>
		[ElementFunction("TokensInProcess.IndexOfItem", new[] { "token" })]
		public static double IndexOfItem(ElementRunSpace elementInstance, IRunSpaceContext context, params ExpressionValue[] args)
		{
			ProcessFlow process = (ProcessFlow)elementInstance;
			var token = args[0].GetElement() as TokenRunSpace;

			// IndexOfToken gives a 0-based position, which is shifted to the 1-based positions
			// ItemAtIndex accepts; an argument that is not a token returns 0 without searching.
			return token != null ? process.IndexOfToken(token) + 1 : 0;
		}

		/// <summary>
		/// Returns whether the token is found within the process.
		/// </summary>
		/// <param name="token">The token to look for.</param>
		[ElementFunction("TokensInProcess.Contains", new[] { "token" })]
		public static double ContainsItem(ElementRunSpace elementInstance, IRunSpaceContext context, params ExpressionValue[] args)
		{
			ProcessFlow process = (ProcessFlow)elementInstance;
			var token = args[0].GetElement() as TokenRunSpace;

			// A token counts as contained only when IndexOfToken returns a non-negative position,
			// and the result is 1 or 0 because element functions return doubles.
			return (token != null && process.IndexOfToken(token) >= 0) ? 1 : 0;
		}

		/// <summary>
		/// Returns the total number of tokens that are blocked.
		/// </summary>
		[ElementFunction("TokensInProcess.NumberBlocked")]
		public static double NumberBlocked(ElementRunSpace elementInstance, IRunSpaceContext context)
		{
			ProcessFlow process = (ProcessFlow)elementInstance;
			int count = 0;
			// A token counts as blocked when it has at least one entry in Subscriptions; the using
			// block disposes the enumerator even if the walk throws.
			using (ProcessFlow.TokenEnumerator tokens = process.GetTokenEnumerator())
			{
				while (tokens.MoveNext())
				{
					if (tokens.Current.Subscriptions.Count > 0)
					{
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Returns the first token with the given associated object and task state.
		/// </summary>
		/// <param name="object">The associated object.</param>
		/// <param name="task">The task state.</param>
		/// <param name="startIndex">The starting index within the list of tokens.</param>
		/// <returns>The token, or (NULL) if not found..</returns>
		[ElementFunction("TokensInProcess.FirstItemFor", new[] { "object", "task", "startIndex" }, ElementReferenceReturnType = typeof(TokenDefinition))]
		public static ExpressionValue FirstItemFor(ElementRunSpace elementInstance, IRunSpaceContext context, params ExpressionValue[] args)
		{
			ProcessFlow process = (ProcessFlow)elementInstance;
			ObjectRunSpace associatedObject = args[0].GetElement() as ObjectRunSpace;
			Entity2 task = args[1].GetTask();
			int startIndex = (int)args[2].GetNumber();

			// The search starts at the 1-based startIndex and follows GetNextToken until a token
			// matches both ParentLink and task. Running off the end leaves token null, which is
			// returned as the null result. For example, with startIndex 2 and a match only at the
			// fourth token, tokens two and three are passed over.
			if (process.TokenCount >= startIndex && startIndex > 0)
			{
				TokenRunSpace token = process.TokenAt(startIndex - 1);
				while (token != null && (token.ParentLink != associatedObject || token.GetTask() != task))
				{
					token = token.GetNextToken();
				}
				return (ExpressionValue)token;
			}
			else
			{
				// Unlike ItemAtIndex, an out-of-range startIndex here throws whether or not error
				// checking is enabled.
				throw new ExpressionException(string.Format(ResourceStrings.TokensInProcessFunctionErrorMessageFormat(), process.HierarchicalName + ".TokensInProcess.FirstItemFor"));
			}
		}


		/// <summary>
		/// Returns the last token with the given associated object and task state.
		/// </summary>
		/// <param name="object">The associated object.</param>
		/// <param name="task">The task state.</param>
		/// <param name="startIndex">The starting index within the list of tokens.</param>
		/// <returns>The token, or (NULL) if not found..</returns>
		[ElementFunction("TokensInProcess.LastItemFor", new[] { "object", "task", "startIndex" }, ElementReferenceReturnType = typeof(TokenDefinition))]
		public static ExpressionValue LastItemFor(ElementRunSpace elementInstance, IRunSpaceContext context, params ExpressionValue[] args)
		{
			ProcessFlow process = (ProcessFlow)elementInstance;
			ObjectRunSpace associatedObject = args[0].GetElement() as ObjectRunSpace;
			Entity2 task = args[1].GetTask();
			int startIndex = (int)args[2].GetNumber();

			if (process.TokenCount >= startIndex && startIndex > 0)
			{
				// Mirrors FirstItemFor but walks backward with GetPreviousToken, so the search
				// moves toward the head. With startIndex 4, tokens four, three, two and one are
				// checked in that order.
				TokenRunSpace token = process.TokenAt(startIndex - 1);
				while (token != null && (token.ParentLink != associatedObject || token.GetTask() != task))
				{
					token = token.GetPreviousToken();
				}
				return (ExpressionValue)token;
			}
			else
			{
				throw new ExpressionException(string.Format(ResourceStrings.TokensInProcessFunctionErrorMessageFormat(), process.HierarchicalName + ".TokensInProcess.LastItemFor"));
			}
		}

		protected override IEnumerable<IExpressionItem> BuildExpressionResultCollectionProviders()
		{
			// The TokensInProcess collection source is the only expression-result collection
			// provider this element yields.
			yield return new TokensInProcessSource();
		}

	#region Deprecated Stuff

		/// <summary>
		/// Registered only under a deprecated name, and returns the same TokenCount as
		/// TokensInProcess.
		/// </summary>
		[DeprecatedElementFunction("NumberTokensInProcess")]
		public static double CountTokensInProcess(ElementRunSpace elementInstance, IRunSpaceContext context)
		{
			return ((ProcessFlow)elementInstance).TokenCount;
		}


		[DeprecatedElementFunction("TokensInProcess.NumberLinkedToTask", new[] { "task" })]
		public static double NumberLinkedToTask(ElementRunSpace elementInstance, IRunSpaceContext context, params ExpressionValue[] args)
		{
			ProcessFlow process = (ProcessFlow)elementInstance;
			Entity2 task = args[0].GetTask();
			int count = 0;  
			using (ProcessFlow.TokenEnumerator tokens = process.GetTokenEnumerator())
			{
				while (tokens.MoveNext())
				{
					// Counts tokens whose current task compares equal to the argument under ==,
					// visiting each token once, so the cost grows linearly with TokenCount.
					if (tokens.Current.GetTask() == task)
					{
						count++;
					}
				}
			}
			return count;
		}

		[DeprecatedElementFunction("TokensInProcess.NumberLinkedToObject", new[] { "object", "includeTasks" })]
		public static double NumberLinkedToObject(ElementRunSpace elementInstance, IRunSpaceContext context, params ExpressionValue[] args)
		{
			ProcessFlow process = (ProcessFlow)elementInstance;
			ObjectRunSpace associatedObject = args[0].GetElement() as ObjectRunSpace;
			// Any includeTasks value above zero counts every token linked to the object; zero or
			// less counts only linked tokens that have no task. With three linked tokens of which
			// one has a task, (object, 1) gives 3 and (object, 0) gives 2.
			bool includeTasks = args[1].GetNumber() > 0;
			int count = 0;
			using (ProcessFlow.TokenEnumerator tokens = process.GetTokenEnumerator())
			{
				while (tokens.MoveNext())
				{
					TokenRunSpace token = tokens.Current;
					if (token.ParentLink == associatedObject)
					{
						if (includeTasks || token.GetTask() == null)
						{
							count++;
						}
					}
				}
			}
			return count;
		}
		#endregion
		#endregion
	}
}
