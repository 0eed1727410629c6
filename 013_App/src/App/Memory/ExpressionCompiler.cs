/*
 * Turns expression text into a postfix instruction array and evaluates that array. Text is parsed
 * into tokens, and CompilerState.Translate walks them once in shunting-yard style. Operands go
 * straight to the output list. Operators wait on a stack ordered by a precedence whose tens digit
 * is the bracket nesting depth. Each identifier chain is resolved against the evaluation scope the
 * previous member left behind. CompiledExpression wraps the result: it precomputes a constant for
 * a few fixed shapes, runs the instructions on a value stack otherwise, and answers reference
 * queries by scanning the instructions. Compiled results, failures included, are cached per
 * facility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using AggregateInstructions;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Drawing;
using App.Elements;
using App.Experimentation;
using App.Expressions;
using App.Expressions2;
using App.Facility;
using App.Inventory;
using App.Model;
using App.ModelHelper;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using ParsedPath = Parsing.ExpressionParser.ParsedPath;
using App.ResourceLocations;
using App.Support;
using App.Tables;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Engine;
using EntityTokens;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Targets;
using ValueProviders;
using Helpers;
using ReferenceResolver = Engine.ReferenceResolver;
using IParameterCounter = App.ModelHelper.IParameterCounter;
using ChangeoverMatrix2 = ValueProviders.ChangeoverMatrix2;
using StateCollection = App.Model.StateCollection;
using ListReferenceNode = App.Expressions.ListReferenceNode;
using LessThanOperator = App.Expressions.LessThanOperator;
using GreaterThanOperator = App.Expressions.GreaterThanOperator;

namespace App.Memory;

internal class ExpressionCompiler
{
	/// <summary>
	/// Names for the ones digit of an instruction's precedence. AddInstruction sends level 0
	/// straight to the output as an operand, and any other level waits on the operator stack.
	/// PopOperators treats level 9 on an IParameterCounter as a call whose argument count must be
	/// met before it is emitted.
	/// </summary>
	public struct OperatorKind
	{
		public const int Level0 = 0;

		public const int Level1 = 1;

		public const int Level2 = 2;

		public const int Level3 = 3;

		public const int Level4 = 4;

		public const int Level5 = 5;

		public const int Level6 = 6;

		public const int Level7 = 7;

		public const int Level8 = 8;

		public const int Level9 = 9;
	}

	/// <summary>
	/// Plain compile with no class references and no foreign owner. It goes through CompileCached,
	/// so a repeated request with the same text and flags is answered from the facility's cache
	/// when an entry exists.
	/// </summary>
	public static IExpressionEvaluator Compile(string text, FacilityModel facility, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		return CompileCached(text, facility, (ReferenceStore)null, (FacilityModel)null, allowSpecifiers, allowTokenReferences, allowModelReferences, out error);
	}

	public static IExpressionEvaluator CompileWithProperty(string text, FacilityModel facility, PropertyInstance propertyInstance, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		// The foreign context is the model that owns the property instance's definition, if that
		// definition is a FacilityModel. Otherwise null is passed, and the text compiles as it
		// would with Compile.
		return CompileCached(text, facility, (ReferenceStore)null, propertyInstance?.Owner?.definition as FacilityModel, allowSpecifiers, allowTokenReferences, allowModelReferences, out error);
	}

	public static IExpressionEvaluator CompileWithClass(string text, FacilityModel facility, FacilityModel foreignContext, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		// The caller supplies the foreign context directly; it takes part in the cache key as the
		// additional class reference.
		return CompileCached(text, facility, (ReferenceStore)null, foreignContext, allowSpecifiers, allowTokenReferences, allowModelReferences, out error);
	}

	public static IExpressionEvaluator CompileWithReferences(string text, FacilityModel facility, ReferenceStore classReferences, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		// The class references become the definition lookup for names that refer to object
		// definitions; they are also part of the cache key.
		return CompileCached(text, facility, classReferences, (FacilityModel)null, allowSpecifiers, allowTokenReferences, allowModelReferences, out error);
	}

	private static IExpressionEvaluator CompileCached(string text, FacilityModel facility, ReferenceStore classReferences, FacilityModel additionalClassReference, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		// A null facility means no cache. The key stays Empty, SetEntry is skipped through the
		// null-conditional call, and every call reparses.
		ExpressionValueCache cache = facility?.GetExpressionCache();
		ExpressionValueCache.CacheKey key = ExpressionValueCache.CacheKey.Empty;
		if (cache != null)
		{
			// The key covers everything besides the facility that changes the result: text, class
			// references, extra class and all three permission flags. Two requests that differ
			// only in allowTokenReferences therefore get separate entries.
			key = new ExpressionValueCache.CacheKey(text, classReferences, additionalClassReference, allowSpecifiers, allowTokenReferences, allowModelReferences);
			ExpressionValueCache.CacheEntry entry = cache.GetEntry(key);
			if (!entry.IsEmpty())
			{
				// Failures are cached too. An entry that holds an error returns null plus that
				// error, so invalid text is not reparsed on every request.
				if (entry.GetError() != null)
				{
					error = entry.GetError();
					return null;
				}
				error = null;
				return entry.GetValue();
			}
		}
		IExpressionEvaluator evaluator = ParseAndCompile(text, facility, classReferences, additionalClassReference, allowSpecifiers, allowTokenReferences, allowModelReferences, out error);
		// Both outcomes are stored. On failure evaluator is null and error is set, and the lookup
		// branch above turns that back into the same error next time.
		cache?.SetEntry(key, new ExpressionValueCache.CacheEntry(evaluator, error));
		return evaluator;
	}

	internal static IExpressionEvaluator ParseAndCompile(string text, FacilityModel facility, ReferenceStore classReferences, FacilityModel foreignOwner, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		// Parse failures stop here and never reach the compiler. Otherwise the whole token array,
		// index 0 to Length - 1, is compiled.
		ParsedPath parsed = ExpressionParser.Parse(text, null);
		if (parsed.GetError() != null)
		{
			error = parsed.GetError();
			return null;
		}
		Token2[] tokens = parsed.GetTokens();
		// classReferences is cast to IDefinitionLookup. When it is null, ResolveIdentifierInScope
		// and ResolveCast fall back to the facility's definition registry.
		return CompileTokensWithContext(tokens, 0, tokens.Length - 1, facility, (IDefinitionLookup)classReferences, foreignOwner, allowSpecifiers, allowTokenReferences, allowModelReferences, out error);
	}

	public static IExpressionEvaluator CompileTokens(Token2[] tokens, int start, int end, FacilityModel facility, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		// Token-range entry point with no cache, lookup or foreign owner. CompileArguments calls
		// the context variant instead, so nested arguments keep the foreign owner.
		return CompileTokensWithContext(tokens, start, end, facility, null, null, allowSpecifiers, allowTokenReferences, allowModelReferences, out error);
	}

	public static IExpressionEvaluator CompileTokensWithContext(Token2[] tokens, int start, int end, FacilityModel facility, IDefinitionLookup lookup, FacilityModel foreignOwner, bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, out string error)
	{
		error = null;
		// A null or empty token array yields null with error left null, so callers get neither an
		// evaluator nor a message. A non-empty array with end < start instead reaches Translate,
		// which emits a zero literal.
		if (tokens == null || tokens.Length == 0)
		{
			return null;
		}
		ModelContext context = facility?.Context;
		// Each call builds a new CompilerState whose instruction and operator lists are instance
		// fields. Nested compiles started by CompileArguments therefore get their own state and
		// cannot disturb the outer translation.
		CompilerState state = new CompilerState(allowSpecifiers, allowTokenReferences, allowModelReferences, foreignOwner, context);
		CompilerState.CompileResult result = state.Translate(tokens, start, end, facility, lookup);
		if (result.error == null)
		{
			// result.index carries the maximum stack depth seen during translation.
			// CompiledExpression uses it to size its evaluation stack.
			return new CompiledExpression(result.instructionArray, result.index, tokens, start, end);
		}
		error = result.error;
		return null;
	}

	/// <summary>
	/// Holds the mutable state of one translation: the output instruction list, the pending
	/// operator stack and a running count of stack values used to check the final shape. The
	/// permission flags and foreign owner are fixed at construction. Translate resets the lists and
	/// counters, and the Try methods append to them through AddInstruction.
	/// </summary>
	private class CompilerState
	{
		/// <summary>
		/// Outcome of Translate: either error is set, or index holds the maximum stack depth and
		/// instructionArray the postfix instructions.
		/// </summary>
		internal struct CompileResult
		{
			public string error;

			public int index;

			public ExpressionNode[] instructionArray;

			public CompileResult(string error)
			{
				this.error = error;
				index = 0;
				instructionArray = null;
			}

			public CompileResult(int index, ExpressionNode[] instructionArray)
			{
				error = null;
				this.index = index;
				this.instructionArray = instructionArray;
			}
		}

		/// <summary>
		/// Outcome of resolving one identifier chain. On failure nextIndex is -1, and errorPriority
		/// ranks the message against failures from other scopes. On success nextIndex is the first
		/// token Translate reads next, and resultScope is where a following chained member is
		/// looked up.
		/// </summary>
		private struct ResolveResult
		{
			public readonly string error;

			public readonly int errorPriority;

			public readonly int nextIndex;

			public readonly EvalCursor resultScope;

			public ResolveResult(string error)
			{
				this.error = error;
				errorPriority = 0;
				nextIndex = -1;
				resultScope = EvalCursor.NullSource;
			}

			public ResolveResult(string error, int errorPriority)
			{
				this.error = error;
				this.errorPriority = errorPriority;
				nextIndex = -1;
				resultScope = EvalCursor.NullSource;
			}

			public ResolveResult(int nextIndex)
			{
				error = null;
				errorPriority = 0;
				this.nextIndex = nextIndex;
				resultScope = EvalCursor.NullSource;
			}

			public ResolveResult(int nextIndex, EvalCursor resultScope)
			{
				error = null;
				errorPriority = 0;
				this.nextIndex = nextIndex;
				this.resultScope = resultScope;
			}
		}

		/// <summary>
		/// Result of a dotted-name function lookup. nextTokenIndex is the token after the matched
		/// segment, or the start index when found is false.
		/// </summary>
		private struct ResolvedReference
		{
			public int nextTokenIndex;

			public string referenceName;

			public bool found;

			public FunctionInfo referenceInfo;
		}

		/// <summary>
		/// function stays null when no dotted segment names an expression function of the facility.
		/// </summary>
		private struct ExpressionFunctionRef
		{
			public int nextTokenIndex;

			public ExpressionFunctionItem function;
		}

		private readonly bool allowSpecifiers;

		private readonly bool allowTokenReferences;

		private readonly bool allowModelReferences;

		private readonly ModelContext context;

		private readonly FacilityModel foreignOwner;

		/// <summary>
		/// Running sum of GetStackEffect over every instruction emitted so far; a well-formed
		/// expression ends at exactly 1.
		/// </summary>
		private int stackDepth;

		/// <summary>
		/// Largest stackDepth reached. It is updated only in the operand branch of AddInstruction.
		/// </summary>
		private int maxStackDepth;

		/// <summary>
		/// Output in postfix order; CompiledExpression.Evaluate runs it front to back.
		/// </summary>
		private List<ExpressionNode> instructions = new List<ExpressionNode>(128);

		/// <summary>
		/// Operators waiting for their right-hand side, with the most recently added last.
		/// </summary>
		private List<ExpressionNode> operatorStack = new List<ExpressionNode>(128);

		public CompilerState(bool allowSpecifiers, bool allowTokenReferences, bool allowModelReferences, FacilityModel foreignOwner, ModelContext context)
		{
			this.allowSpecifiers = allowSpecifiers;
			this.allowTokenReferences = allowTokenReferences;
			this.allowModelReferences = allowModelReferences;
			this.foreignOwner = foreignOwner;
			this.context = context;
		}

		/// <summary>
		/// Single pass over tokens[start..end]. lastWasOperand decides two things: whether the next
		/// identifier continues a member chain or starts a new one, and whether a Member9 token
		/// subtracts or negates. scope is where the next chained member is looked up. scopeStack
		/// saves that scope at each opening token so the matching closing token can restore it.
		/// </summary>
		public CompileResult Translate(Token2[] tokens, int start, int end, FacilityModel facility, IDefinitionLookup lookup)
		{
			int parenDepth = 0;
			int bracketDepth = 0;
			bool lastWasOperand = false;
			// rootScope is where every new identifier chain starts; scope moves away from it as
			// members are chained.
			EvalCursor rootScope = EvalCursor.FromSourceNode(facility);
			EvalCursor scope = rootScope;
			operatorStack.Clear();
			instructions.Clear();
			stackDepth = 0;
			maxStackDepth = 0;
			Stack<EvalCursor> scopeStack = new Stack<EvalCursor>();
			if (tokens == null || end < start)
			{
				// An empty range compiles to a single zero literal, so it evaluates to zero
				// instead of failing.
				AddInstruction(new NumberLiteralNode(0.0, null, parenDepth + bracketDepth));
			}
			else
			{
				// Index of the last token after which lastWasOperand was true. The Member9 case
				// reads it to tell a negation that follows a subtraction from a run of negations.
				int lastOperandIndex = -1;
				for (int i = start; i <= end; i++)
				{
					Token2 token = tokens[i];
					// At the first token, previous keeps Member0, so the checks that compare it
					// with Member5 or Member9 do not match there.
					ItemState previous = ItemState.Member0;
					if (i > start)
					{
						previous = tokens[i - 1].Kind;
					}
					switch (token.Kind)
					{
					case ItemState.Member2:
						AddInstruction(new NumberLiteralNode(token.NumericValue, token.Text, parenDepth + bracketDepth));
						lastWasOperand = true;
						break;
					case ItemState.Member1:
					{
						// An identifier right after an operand continues that operand's member
						// chain in the current scope. Otherwise the chain starts again from
						// rootScope.
						if (!lastWasOperand)
						{
							scope = rootScope;
						}
						// isFirst is !lastWasOperand. Only the head of a chain may emit a
						// RunSpaceNode or use the head-only lookups in ResolveIdentifierInScope.
						ResolveResult result = ResolveIdentifier(scope, facility, lookup, tokens, i, parenDepth + bracketDepth, !lastWasOperand, allowSpecifiers, allowTokenReferences, allowModelReferences);
						// After a Member5 token the scope is the model from FacilityModel.Get.
						// When the facility is sealed and the name is not found there, it is tried
						// once more from rootScope before the error is kept.
						if (result.error != null && previous == ItemState.Member5 && facility.IsSealed())
						{
							result = ResolveIdentifier(rootScope, facility, lookup, tokens, i, parenDepth + bracketDepth, !lastWasOperand, allowSpecifiers, allowTokenReferences, allowModelReferences);
						}
						if (result.error != null)
						{
							return new CompileResult(result.error);
						}
						scope = result.resultScope;
						// A resolver may consume several tokens. nextIndex - 1 is stored because
						// the loop's i++ then lands on the first unconsumed token. Resolvers for
						// tables, user functions and indexed properties return the index of a
						// following Member22 token, so the loop compiles that index as an ordinary
						// bracketed group.
						i = result.nextIndex - 1;
						lastWasOperand = true;
						break;
					}
					case ItemState.Member3:
						AddInstruction(new StringLiteralNode(token.Text, parenDepth + bracketDepth));
						lastWasOperand = true;
						break;
					case ItemState.Member4:
						AddInstruction(new NullLiteralNode(token.Text, parenDepth + bracketDepth));
						lastWasOperand = true;
						break;
					case ItemState.Member5:
						// Member5 emits a ParentObjectNode and moves scope to the context's model,
						// so a following identifier is looked up as a member of that model.
						AddInstruction(new ParentObjectNode(token.Text, facility.Context, parenDepth + bracketDepth));
						scope = EvalCursor.FromSourceNode(FacilityModel.Get(facility.Context));
						lastWasOperand = true;
						break;
					case ItemState.Member6:
						parenDepth++;
						lastWasOperand = false;
						// The scope before the group is saved. Identifiers inside the group start
						// from rootScope because lastWasOperand is now false. The matching closing
						// token pops the saved scope, so a member written after the group
						// continues the chain that preceded it, for example a column after an
						// indexed table.
						scopeStack.Push(scope);
						break;
					case ItemState.Member7:
					{
						// Finds the innermost pending call one level outside this group. Its tens
						// digit is compared with depth - 1 because parenDepth has not yet been
						// lowered here. The closing token counts the last argument, so f(a, b)
						// gets one increment from the Member12 token and one here. A count still
						// below NumberRequiredParameters fails, with the call's own message when
						// it provides one.
						for (int j = operatorStack.Count - 1; j >= 0; j--)
						{
							if (operatorStack[j] is IParameterCounter counter && operatorStack[j].GetPrecedence() / 10 == parenDepth + bracketDepth - 1)
							{
								string countError = counter.IncrementParameterCount();
								if (countError != null)
								{
									return new CompileResult(countError);
								}
								if (counter.ParameterCount >= counter.NumberRequiredParameters)
								{
									break;
								}
								return new CompileResult((counter as IArgumentValidation)?.TooFewParametersMessage ?? ResourceStrings.TooFewParameters());
							}
						}
						// Emits every operator whose precedence is at least 10 × depth, which is
						// everything opened inside this group. The call itself sits one level
						// lower and stays pending until a later operator or the final drain emits
						// it. For example, at depth 1 PopOperators(10) emits all pending binary
						// operators with a tens digit of 1 or more.
						string popError = PopOperators(10 * (parenDepth + bracketDepth));
						if (popError != null)
						{
							return new CompileResult(popError);
						}
						// After closing, the group counts as an operand, so a following Member9
						// token subtracts and a following identifier continues the restored chain.
						parenDepth--;
						lastWasOperand = true;
						scope = scopeStack.Pop();
						break;
					}
					case ItemState.Member22:
						// Member22 and Member23 follow the same rules as Member6 and Member7 but
						// keep their own counter. The two counters are added to give the depth
						// passed to every node.
						bracketDepth++;
						lastWasOperand = false;
						scopeStack.Push(scope);
						break;
					case ItemState.Member23:
					{
						// Same argument counting as the Member7 case, applied to calls whose
						// arguments are enclosed by Member22 and Member23.
						for (int j = operatorStack.Count - 1; j >= 0; j--)
						{
							if (operatorStack[j] is IParameterCounter counter && operatorStack[j].GetPrecedence() / 10 == parenDepth + bracketDepth - 1)
							{
								string countError = counter.IncrementParameterCount();
								if (countError != null)
								{
									return new CompileResult(countError);
								}
								if (counter.ParameterCount >= counter.NumberRequiredParameters)
								{
									break;
								}
								return new CompileResult((counter as IArgumentValidation)?.TooFewParametersMessage ?? ResourceStrings.TooFewParameters());
							}
						}
						string popError = PopOperators(10 * (parenDepth + bracketDepth));
						if (popError != null)
						{
							return new CompileResult(popError);
						}
						bracketDepth--;
						lastWasOperand = true;
						scope = scopeStack.Pop();
						break;
					}
					case ItemState.Member8:
						// After an operand this is binary addition. In any other position the
						// token emits nothing and leaves lastWasOperand false, so it acts as a
						// prefix with no effect.
						if (lastWasOperand)
						{
							AddInstruction(new AddInstruction(parenDepth + bracketDepth));
							lastWasOperand = false;
						}
						break;
					case ItemState.Member9:
						// After an operand this is binary subtraction. Otherwise negation is
						// allowed unless the previous token was also Member9 and did not itself
						// follow an operand. Trace for operand, Member9, Member9, operand: the
						// first Member9 subtracts with lastOperandIndex 0; the second sees
						// previous Member9 and lastOperandIndex == i - 2, so it negates. Two
						// Member9 tokens at the very start fail because lastOperandIndex is still
						// -1.
						if (lastWasOperand)
						{
							AddInstruction(new SubtractInstruction(parenDepth + bracketDepth));
							lastWasOperand = false;
						}
						else if (previous != ItemState.Member9 || (previous == ItemState.Member9 && lastOperandIndex >= 0 && lastOperandIndex == i - 2))
						{
							AddInstruction(new NegateInstruction(parenDepth + bracketDepth));
						}
						else
						{
							return new CompileResult(ResourceStrings.InvalidExpression());
						}
						break;
					case ItemState.Member10:
						AddInstruction(new MultiplyInstruction(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member11:
						AddInstruction(new DivideInstruction(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member24:
						AddInstruction(new PowerInstruction(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member12:
					{
						// A Member12 token first emits every operator at the current depth, so the
						// finished argument is complete on the output. It then counts one argument
						// on the nearest pending IParameterCounter. That search ignores depth, and
						// a Member12 token with no pending call anywhere fails as misplaced.
						string commaError = PopOperators((parenDepth + bracketDepth) * 10);
						if (commaError != null)
						{
							return new CompileResult(commaError);
						}
						bool foundFunction = false;
						for (int k = operatorStack.Count - 1; k >= 0; k--)
						{
							if (operatorStack[k] is IParameterCounter counter)
							{
								string countError = counter.IncrementParameterCount();
								if (countError != null)
								{
									return new CompileResult(countError);
								}
								foundFunction = true;
								break;
							}
						}
						lastWasOperand = false;
						if (!foundFunction)
						{
							return new CompileResult(ResourceStrings.MisplacedComma());
						}
						break;
					}
					case ItemState.Member13:
						AddInstruction(new EqualInstruction(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member14:
						AddInstruction(new LessThanOperator(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member15:
						AddInstruction(new LessOrEqualOperator(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member16:
						AddInstruction(new GreaterThanOperator(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member17:
						AddInstruction(new GreaterOrEqualInstruction(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member18:
						AddInstruction(new NotInstruction(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member19:
						AddInstruction(new NotEqualOperator(parenDepth + bracketDepth));
						lastWasOperand = false;
						break;
					case ItemState.Member20:
					{
						// The operator waits on the stack as usual. Its short-circuit partner is
						// appended straight to the output, right after the left operand's code,
						// bypassing AddInstruction so stackDepth is unchanged. The partner is
						// given its own position, instructions.Count, and the operator is linked
						// to it. Evaluate adds each instruction's returned handle value to its
						// loop index, which is how an instruction can jump ahead.
						LogicalOrOperator orOperator = new LogicalOrOperator(parenDepth + bracketDepth);
						AddInstruction(orOperator);
						LogicalOrShortCircuit orShortCircuit = new LogicalOrShortCircuit(parenDepth + bracketDepth, instructions.Count);
						instructions.Add(orShortCircuit);
						orOperator.SetShortCircuit(orShortCircuit);
						lastWasOperand = false;
						break;
					}
					case ItemState.Member21:
					{
						LogicalAndOperator andOperator = new LogicalAndOperator(parenDepth + bracketDepth);
						AddInstruction(andOperator);
						LogicalAndShortCircuit andShortCircuit = new LogicalAndShortCircuit(parenDepth + bracketDepth, instructions.Count);
						instructions.Add(andShortCircuit);
						andOperator.SetShortCircuit(andShortCircuit);
						lastWasOperand = false;
						break;
					}
					}
					// lastOperandIndex records the token, not the instruction, after which an
					// operand was complete.
					if (lastWasOperand)
					{
						lastOperandIndex = i;
					}
				}
				// At the end of input every remaining operator is emitted from the top down.
				// Unlike PopOperators, this drain does not check argument counts.
				for (int m = operatorStack.Count - 1; m >= 0; m--)
				{
					ExpressionNode pending = operatorStack[m];
					operatorStack.RemoveAt(m);
					pending.NotifyAddedToInstructionStackAt(instructions.Count);
					instructions.Add(pending);
					stackDepth += pending.GetStackEffect();
				}
			}
			// A valid expression leaves exactly one net value by the stack-effect count; any other
			// total fails as InvalidExpression.
			if (stackDepth != 1)
			{
				return new CompileResult(ResourceStrings.InvalidExpression());
			}
			ExpressionNode[] array = new ExpressionNode[instructions.Count];
			instructions.CopyTo(array);
			return new CompileResult(maxStackDepth, array);
		}

		/// <summary>
		/// Tries the identifier in the scope's owner and, when the owner is a FacilityModel, in
		/// each ParentFacility above it, returning the first success. Failures are ranked by
		/// errorPriority, with ties keeping the first message. A priority-1 message from
		/// TryResolveState or TryResolveElementFunction therefore beats a generic unknown-member
		/// message from an outer facility. Only after every scope fails are a cast and then the
		/// WorkSchedule alias attempted.
		/// </summary>
		private ResolveResult ResolveIdentifier(EvalCursor scope, FacilityModel facility, IDefinitionLookup lookup, Token2[] tokens, int index, int depth, bool isFirst, bool specifiers, bool tokenReferences, bool modelReferences)
		{
			ElementDefinitionBase owner = scope.GetSourceNode();
			// With no scope to look in (no facility), the name is unknown.
			ResolveResult result = new ResolveResult(string.Format(ResourceStrings.UnknownName(), tokens[index].Text));
			string bestError = null;
			int bestPriority = 0;
			// Unfold yields owner, then its ParentFacility, and so on until null. A non-facility
			// owner yields only itself, because the cast to FacilityModel gives null.
			foreach (ElementDefinitionBase candidate in SequenceHelper.Unfold<ElementDefinitionBase>(owner, d => (d as FacilityModel)?.ParentFacility, d => d != null))
			{
				EvalCursor candidateScope = scope;
				if (owner is FacilityModel)
				{
					// Only facility owners get the scope rewritten for each candidate; for other
					// owners candidateScope stays the original scope.
					candidateScope = EvalCursor.WithSourceNode(scope, candidate);
				}
				result = ResolveIdentifierInScope(candidateScope, facility, lookup, tokens, index, depth, isFirst, specifiers, tokenReferences, modelReferences);
				if (result.error == null)
				{
					return result;
				}
				if (bestError == null || result.errorPriority > bestPriority)
				{
					bestError = result.error;
					bestPriority = result.errorPriority;
				}
			}
			if (bestError != null)
			{
				ResolveResult castResult = ResolveCast(scope, facility, lookup, tokens, index, depth, isFirst, specifiers, tokenReferences, modelReferences);
				if (castResult.error == null)
				{
					return castResult;
				}
				// On a facility scope, the name WorkSchedule resolves as the model's
				// InitialWorkSchedule property through TryResolveProperty's name override; the
				// token text itself is not looked up.
				if (scope.GetSourceNode() is FacilityModel && NameComparer.NamesEqual(tokens[index].Text, "WorkSchedule"))
				{
					ExpressionParser.TokenRange range = ExpressionParser.GetRange(tokens, index);
					if (TryResolveProperty(FacilityModel.Get(context).GetPropertyDefinitions(), (PropertyGridContext)FacilityModel.Get(context), range.StartIndex, range, tokens, isFirst, facility, default(EvalCursor), depth, specifiers, tokenReferences, modelReferences, out result, "InitialWorkSchedule"))
					{
						return result;
					}
				}
				// The best-ranked scope failure is reported, not the cast or alias failure.
				result = new ResolveResult(bestError);
			}
			return result;
		}

		/// <summary>
		/// Ordered list of resolvers. The first that returns true decides the identifier, even when
		/// it returns an error, so this order sets which meaning a name takes when several match.
		/// Head-of-chain resolvers (list items, built-in functions, input parameters, My,
		/// specifiers, tokens) run only when isFirst, and scope-kind functions run only for chained
		/// members. Tables, elements, nodes and lists need allowModelReferences at the head of a
		/// chain but not when chained.
		/// </summary>
		private ResolveResult ResolveIdentifierInScope(EvalCursor scope, FacilityModel facility, IDefinitionLookup lookup, Token2[] tokens, int index, int depth, bool isFirst, bool specifiers, bool tokenReferences, bool modelReferences)
		{
			ElementDefinitionBase owner = scope.GetSourceNode();
			FacilityModel ownerFacility = owner as FacilityModel;
			if (lookup == null)
			{
				// Without explicit class references, the facility's definition registry serves as
				// the lookup.
				lookup = facility.GetDefinitionRegistry();
			}
			if (foreignOwner != null)
			{
				// The foreign owner is placed ahead of the existing lookup in a composite lookup.
				lookup = new CompositeDefinitionLookup(new IDefinitionLookup[] { new SingleDefinitionLookup(foreignOwner), lookup });
			}
			// GetRange gives the dotted token range that contains index. Resolution starts at its
			// StartIndex, and most resolvers return an index inside the range or just past it.
			ExpressionParser.TokenRange range = ExpressionParser.GetRange(tokens, index);
			int nameIndex = range.StartIndex;
			string name = tokens[nameIndex].Text;
			ResolveResult result = default(ResolveResult);
			if (isFirst)
			{
				if (TryResolveListItem(range, tokens, ownerFacility, lookup, depth, out result))
				{
					return result;
				}
				if (TryResolveBuiltInFunction(range, tokens, depth, ownerFacility, facility, specifiers, tokenReferences, modelReferences, out result))
				{
					return result;
				}
				if (allowModelReferences && TryResolveInputParameter(name, nameIndex, ownerFacility, depth, out result))
				{
					return result;
				}
				if (TryResolveMy(name, nameIndex, facility, depth, out result))
				{
					return result;
				}
				if (TryResolveSpecifierCast(name, nameIndex, range, tokens, lookup, depth, out result))
				{
					return result;
				}
				if (TryResolveSpecifierToken(name, nameIndex, range, tokens, ownerFacility, depth, out result))
				{
					return result;
				}
				if (TryResolveSpecifierIs(name, nameIndex, range, tokens, lookup, depth, out result))
				{
					return result;
				}
				if (TryResolveToken(name, nameIndex, ownerFacility, depth, out result))
				{
					return result;
				}
			}
			// Tables and repeat groups need a facility owner. At the head of a chain they also
			// need allowModelReferences; as a chained member they do not.
			if (ownerFacility != null && (allowModelReferences || !isFirst) && TryResolveTable(range, tokens, ownerFacility, isFirst, depth, out result))
			{
				return result;
			}
			// Each Kind check selects member functions that exist only on a value of that scope
			// kind, reached by chaining from a prior operand.
			if (scope.Kind == ExpressionKind.Kind10 && !isFirst && TryResolveTableFunction(range, tokens, scope, depth, out result))
			{
				return result;
			}
			if (scope.Kind == ExpressionKind.Kind5 && !isFirst && TryResolvePosition(nameIndex, range, tokens, depth, out result))
			{
				return result;
			}
			if (scope.Kind == ExpressionKind.Kind7 && !isFirst && TryResolveScheduleFunction(range, tokens, depth, out result))
			{
				return result;
			}
			if (scope.Kind == ExpressionKind.Kind8 && !isFirst && TryResolveTokenFunction(nameIndex, range, tokens, depth, out result))
			{
				return result;
			}
			if (scope.Kind == ExpressionKind.Kind9 && !isFirst && TryResolveMaterialFunction(nameIndex, range, tokens, depth, out result))
			{
				return result;
			}
			if (scope.Kind == ExpressionKind.Kind12 && !isFirst && TryResolveStockQuantFunction(nameIndex, range, tokens, depth, out result))
			{
				return result;
			}
			if (scope.Kind == ExpressionKind.Kind13 && !isFirst && TryResolveStockRequirementFunction(nameIndex, range, tokens, depth, out result))
			{
				return result;
			}
			// Is is tried in every position; TryResolveIs adds its context instruction only at the
			// head of a chain.
			if (TryResolveIs(name, nameIndex, range, tokens, lookup, isFirst, depth, facility, out result))
			{
				return result;
			}
			// A bare object definition name can only start a chain, and it needs a facility.
			if (isFirst && facility != null && TryResolveDefinition(name, nameIndex, lookup, depth, out result))
			{
				return result;
			}
			if (TryResolveUserFunction(name, nameIndex, range, tokens, ownerFacility, depth, out result))
			{
				return result;
			}
			if (TryResolveChangeoverMatrix(name, nameIndex, range, tokens, ownerFacility, facility, depth, specifiers, tokenReferences, modelReferences, out result))
			{
				return result;
			}
			if (tokens == null)
			{
				return new ResolveResult(string.Format(ResourceStrings.UnresolvedInContext(), owner.Name));
			}
			// Table columns are tried before general properties so the column functions are
			// matched. A column with no recognised function falls through to TryResolveProperty.
			if (TryResolveTableColumn(range, tokens, scope, scope.GetValueSource(), (PropertyGridContext)scope.GetSourceNode(), depth, specifiers, tokenReferences, modelReferences, out result))
			{
				return result;
			}
			if (TryResolveProperty(scope.GetValueSource(), (PropertyGridContext)scope.GetSourceNode(), nameIndex, range, tokens, isFirst, facility, scope, depth, specifiers, tokenReferences, modelReferences, out result, null))
			{
				return result;
			}
			// Every resolver below needs an owner definition; without one the name is unknown.
			if (owner == null)
			{
				return new ResolveResult(string.Format(ResourceStrings.UnknownName(), tokens[nameIndex].Text));
			}
			// Element functions normally take precedence over states, names and expression
			// functions. On a read-only facility they are skipped here and tried only at the end,
			// and there only when the owner is not a facility or is the root class.
			if (facility == null || !facility.IsReadOnly())
			{
				if (TryResolveElementFunction(owner, nameIndex, range, tokens, isFirst, facility, depth, scope, out result))
				{
					return result;
				}
			}
			if (TryResolveState(owner, nameIndex, range, tokens, isFirst, facility, depth, scope, out result))
			{
				return result;
			}
			if (TryResolveName(owner, nameIndex, range, tokens, isFirst, facility, depth, out result))
			{
				return result;
			}
			if (TryResolveExpressionFunction(owner, nameIndex, range, tokens, isFirst, facility, depth, out result))
			{
				return result;
			}
			// Named elements, transfer nodes, schedules and lists are members of a facility owner
			// only. Schedules need allowModelReferences even when chained.
			if (ownerFacility != null)
			{
				if ((allowModelReferences || !isFirst) && TryResolveElement(name, nameIndex, tokens, ownerFacility, facility, isFirst, depth, scope, out result))
				{
					return result;
				}
				if ((allowModelReferences || !isFirst) && TryResolveNode(name, nameIndex, ownerFacility, facility, isFirst, depth, out result))
				{
					return result;
				}
				if (allowModelReferences && TryResolveSchedule(name, nameIndex, ownerFacility, facility, isFirst, depth, out result))
				{
					return result;
				}
				if ((allowModelReferences || !isFirst) && TryResolveList(name, nameIndex, ownerFacility, facility, isFirst, depth, out result))
				{
					return result;
				}
			}
			if ((ownerFacility == null || ownerFacility.IsRootClass()) && TryResolveElementFunction(owner, nameIndex, range, tokens, isFirst, facility, depth, scope, out result))
			{
				return result;
			}
			// The message names the owner's ExpressionIdentifier and differs between facility
			// owners and element owners.
			return new ResolveResult(owner is FacilityModel ? string.Format(ResourceStrings.UnknownObjectMember(), tokens[nameIndex].Text, owner.ExpressionIdentifier) : string.Format(ResourceStrings.UnknownElementMember(), tokens[nameIndex].Text, owner.ExpressionIdentifier));
		}

		/// <summary>
		/// Treats the identifier as a type name applied to the current chain value, and only for
		/// chained members. It tries object definitions from the lookup, then element definitions,
		/// then user element definitions from the stored registry, then token definitions of the
		/// facility. A successful cast emits a DefinitionReferenceNode, consumes one token and
		/// continues with the target definition as scope.
		/// </summary>
		private ResolveResult ResolveCast(EvalCursor scope, FacilityModel facility, IDefinitionLookup lookup, Token2[] tokens, int index, int depth, bool isFirst, bool specifiers, bool tokenReferences, bool modelReferences)
		{
			if (lookup == null)
			{
				lookup = facility.GetDefinitionRegistry();
			}
			if (foreignOwner != null)
			{
				lookup = new CompositeDefinitionLookup(new IDefinitionLookup[] { new SingleDefinitionLookup(foreignOwner), lookup });
			}
			int nameIndex = ExpressionParser.GetRange(tokens, index).StartIndex;
			string castName = tokens[nameIndex].Text;
			// A table state row reference cannot be cast at all.
			if (scope.IsNullOrEmptyKind() && scope.GetSourceNode() is TableStateDefinition)
			{
				return new ResolveResult("Cannot cast a table state row reference to an element or object");
			}
			if (!isFirst && facility != null)
			{
				FacilityModel definition = lookup.GetDefinitionByName(castName);
				if (definition != null)
				{
					// A cast to an object definition is refused when the chain points at an
					// element definition that is not a facility, unless the scope kind is Kind2.
					if (scope.Kind != ExpressionKind.Kind2 && scope.GetSourceNode() != null && !(scope.GetSourceNode() is FacilityModel) && scope.GetSourceNode().GetType().IsSubclassOf(typeof(ElementDefinitionBase)))
					{
						return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.GetSourceNode().Name, castName));
					}
					AddInstruction(new DefinitionReferenceNode(definition, lookup, depth));
					return new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(definition));
				}
			}
			// Element, user element and token casts need a scope of null or empty kind.
			if (!isFirst && scope.IsNullOrEmptyKind())
			{
				ElementDefinitionBase elementDefinition = ElementDefinitionBase.GetAllDefinitions(context).Find(d => NameComparer.NamesEqual(d.Name, castName));
				if (elementDefinition != null)
				{
					if (scope.GetSourceNode() != null)
					{
						// A facility-typed source cannot be cast to an element definition.
						if (scope.GetSourceNode().GetType() == typeof(FacilityModel) || scope.GetSourceNode().GetType().IsSubclassOf(typeof(FacilityModel)))
						{
							return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.GetSourceNode().Name, castName));
						}
					}
					// A typed element source can only be cast to its own definition (reference
					// comparison), unless the scope kind is Kind2.
					if (scope.Kind != ExpressionKind.Kind2 && scope.GetSourceNode() != null && scope.GetSourceNode().GetType().IsSubclassOf(typeof(ElementDefinitionBase)) && (object)scope.GetSourceNode() != elementDefinition)
					{
						return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.GetSourceNode().Name, castName));
					}
					AddInstruction(new DefinitionReferenceNode(elementDefinition, null, depth));
					return new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(elementDefinition));
				}
				IDefinitionRegistry registry = UserElementDefinition.GetStoredDefinition(context);
				if (registry != null)
				{
					for (int i = 0; i < registry.Count; i++)
					{
						if (NameComparer.NamesEqual(registry[i].Info.Name, castName))
						{
							if (scope.GetSourceNode() != null)
							{
								if (scope.GetSourceNode().GetType() == typeof(FacilityModel) || scope.GetSourceNode().GetType().IsSubclassOf(typeof(FacilityModel)))
								{
									return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.GetSourceNode().Name, castName));
								}
							}
							// The matching stored entry is wrapped in a new UserElementDefinition
							// for this context, and its DefaultDefinition becomes the cast target.
							elementDefinition = new UserElementDefinition(registry[i], context).DefaultDefinition;
							AddInstruction(new DefinitionReferenceNode(elementDefinition, null, depth));
							return new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(elementDefinition));
						}
					}
				}
				// Only token definitions owned by the facility, or the one TokenDefinition.Resolve
				// returns for the context, qualify; the first such match is used.
				TokenDefinition tokenDefinition = facility.GetTokenDefinitions().FindAllByName(castName).Where(t => (object)t.GetOwner() == facility || (object)t == TokenDefinition.Resolve(context)).FirstOrDefault();
				if (tokenDefinition != null)
				{
					AddInstruction(new DefinitionReferenceNode(tokenDefinition, null, depth));
					return new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(tokenDefinition));
				}
			}
			return new ResolveResult("Unable to resolve cast");
		}

		/// <summary>
		/// Case-insensitive check for the three specifier keywords that the head of a chain accepts
		/// when allowSpecifiers is set.
		/// </summary>
		public static bool IsSpecifierName(string name)
		{
			return NameComparer.EqualsIgnoreCase(name, "Foreign") || NameComparer.EqualsIgnoreCase(name, "Candidate") || NameComparer.EqualsIgnoreCase(name, "Owner");
		}

		/// <summary>
		/// Of the properties with this name, the first that is shared, belongs to a table
		/// definition or belongs to gridContext itself is returned. A same-named property of some
		/// other grid context is skipped. Null definitions give null.
		/// </summary>
		private PropertyDefinition FindProperty(PropertyDefinitionSet definitions, PropertyGridContext gridContext, string name)
		{
			if (definitions != null)
			{
				return definitions.FindAllByName(name).FirstOrDefault(p => p.IsShared() || p.Owner?.Owner is TableDefinition || (object)p.Owner?.Owner == gridContext);
			}
			return null;
		}

		/// <summary>
		/// Work schedules are searched before table schedules, so a work schedule wins a name
		/// clash.
		/// </summary>
		private App.Experimentation.WorkSchedule FindSchedule(FacilityModel facility, string name)
		{
			if (facility != null)
			{
				App.Experimentation.WorkSchedule schedule = facility.GetEnvironment().GetWorkSchedules().Find(s => NameComparer.NamesEqual(s.Name, name));
				if (schedule == null)
				{
					schedule = facility.GetEnvironment().GetTableSchedules().Find(s => NameComparer.NamesEqual(s.Name, name));
				}
				return schedule;
			}
			return null;
		}

		private Table2 FindTable(FacilityModel facility, string name)
		{
			if (facility != null)
			{
				return facility.GetTableCatalog().FindTableGroup(name).FindOwnedTable(facility);
			}
			return null;
		}

		/// <summary>
		/// Only states whose Owner.Model is this exact owner count, so same-named states of other
		/// models are ignored.
		/// </summary>
		private StateVariable2 FindState(ElementDefinitionBase owner, string name)
		{
			if (owner != null)
			{
				StateCollection states = owner.GetStates();
				if (states != null)
				{
					return states.FindAllByName(name).Where(s => s.Owner != null && (object)s.Owner.Model == owner).FirstOrDefault();
				}
			}
			return null;
		}

		/// <summary>
		/// Tries each dotted-name segment that GetDottedNames yields from index to end and stops at
		/// the first one that names a function of owner; nextTokenIndex then points just past that
		/// segment. With no match, found is false and nextTokenIndex equals index.
		/// </summary>
		private ResolvedReference FindFunction(ElementDefinitionBase owner, Token2[] tokens, int index, int end)
		{
			foreach (ReferenceResolver.DottedNameSegment segment in ReferenceResolver.GetDottedNames(tokens, index, end))
			{
				ResolvedReference reference = LookupFunction(owner, segment.DottedName);
				if (reference.found)
				{
					reference.nextTokenIndex = segment.Index + 1;
					return reference;
				}
			}
			return new ResolvedReference
			{
				nextTokenIndex = index
			};
		}

		private ResolvedReference LookupFunction(ElementDefinitionBase owner, string name)
		{
			FunctionInfo info;
			bool found = TryGetFunction(owner, name, out info);
			return new ResolvedReference
			{
				referenceName = name,
				found = found,
				referenceInfo = info
			};
		}

		/// <summary>
		/// A name counts as a function when FunctionLookup returns either a return binding or a
		/// constructor for it; a null owner has none.
		/// </summary>
		private bool TryGetFunction(ElementDefinitionBase owner, string name, out FunctionInfo info)
		{
			info = FunctionInfo.Empty;
			if (owner != null)
			{
				info = FunctionLookup.GetFunctionInfo(owner, name);
				return info.ReturnBinding != null || info.Constructor != null;
			}
			return false;
		}

		/// <summary>
		/// A state function exists when the lookup returns a handler or a constraint for the name.
		/// </summary>
		private bool HasStateFunction(StateVariable2 state, string name)
		{
			if (state != null)
			{
				FunctionInfo info = FunctionLookup.GetStateFunctionInfo(state, name, null);
				return info.Handler != null || info.Constraint != null;
			}
			return false;
		}

		/// <summary>
		/// Same segment scan as FindFunction, but against the facility's expression functions.
		/// Callers pass owner as FacilityModel, so a non-facility owner arrives as null and matches
		/// nothing.
		/// </summary>
		private ExpressionFunctionRef FindExpressionFunction(FacilityModel facility, Token2[] tokens, int index, int end)
		{
			if (facility != null)
			{
				foreach (ReferenceResolver.DottedNameSegment segment in ReferenceResolver.GetDottedNames(tokens, index, end))
				{
					ExpressionFunctionItem function = facility.GetFunctions().FindByName(segment.DottedName);
					if (function != null)
					{
						return new ExpressionFunctionRef
						{
							function = function,
							nextTokenIndex = segment.Index + 1
						};
					}
				}
			}
			return new ExpressionFunctionRef
			{
				nextTokenIndex = index
			};
		}

		/// <summary>
		/// Handles a three-part keyword.list.item reference in the owner facility, searching within
		/// fixups. Also handles a four-part definition.keyword.list.item reference in a definition
		/// from the lookup, passing that lookup on to the emitted node.
		/// </summary>
		private bool TryResolveListItem(ExpressionParser.TokenRange range, Token2[] tokens, FacilityModel ownerFacility, IDefinitionLookup lookup, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.GetPartCount() == 3)
			{
				string keyword = tokens[range.StartIndex].Text;
				string listName = tokens[range.StartIndex + 1].Text;
				string itemName = tokens[range.StartIndex + 2].Text;
				if (TryResolveListItemIn(ownerFacility, range, keyword, listName, itemName, true, null, depth, out result))
				{
					return true;
				}
			}
			if (range.GetPartCount() == 4)
			{
				string definitionName = tokens[range.StartIndex].Text;
				string keyword = tokens[range.StartIndex + 1].Text;
				string listName = tokens[range.StartIndex + 2].Text;
				string itemName = tokens[range.StartIndex + 3].Text;
				if (lookup != null)
				{
					FacilityModel definition = lookup.GetDefinitionByName(definitionName);
					if (definition != null && TryResolveListItemIn(definition, range, keyword, listName, itemName, false, lookup, depth, out result))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool TryResolveListItemIn(FacilityModel facility, ExpressionParser.TokenRange range, string keyword, string listName, string itemName, bool withinFixups, IDefinitionLookup lookup, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			// Once the keyword matches and model references are allowed, this returns true in
			// every case: either with the row's instruction or with ItemNotFound, so no later
			// resolver sees the name.
			if (NameComparer.EqualsIgnoreCase(keyword, PropertyNames.ListName) && allowModelReferences && facility != null)
			{
				ListDefinition list = facility.FindElementByName(listName, withinFixups);
				if (list != null)
				{
					foreach (TableRow row in list.GetInstance().Rows)
					{
						// Items are matched by the display name of the row's first column value,
						// and the first matching row wins.
						if (NameComparer.NamesEqual(itemName, NameParser.GetDisplayName(row[0].Value)))
						{
							if (lookup == null)
							{
								AddInstruction(new ObjectPropertyNode(row, null, null, depth));
							}
							else
							{
								AddInstruction(new ObjectPropertyNode(row, facility, lookup, depth));
							}
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
					}
				}
				result = new ResolveResult(ResourceStrings.ItemNotFound());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compiles a bracketed argument list into separate evaluators instead of inline
		/// instructions. The token at index must be openKind, otherwise message is returned. Each
		/// argument range gets its own CompilerState, keeping the foreign owner but no class
		/// lookup; a range made of a lone Member12 token is dropped. isValidCount checks the count,
		/// and addInstruction receives the list. For example, five Math.If arguments pass because 5
		/// &gt;= 3 and (5 - 3) % 2 == 0.
		/// </summary>
		private ResolveResult? CompileArguments(Token2[] tokens, string message, int index, FacilityModel facility, bool specifiers, bool tokenReferences, bool modelReferences, ItemState openKind, ItemState closeKind, Func<int, bool> isValidCount, Action<List<IExpressionEvaluator>> addInstruction)
		{
			if (index >= tokens.Length || tokens[index].Kind != openKind)
			{
				return new ResolveResult(message);
			}
			ExpressionParser.TokenRange[] arguments = ExpressionParser.SplitArguments(tokens, index, openKind);
			List<IExpressionEvaluator> list = new List<IExpressionEvaluator>(arguments.Length);
			foreach (ExpressionParser.TokenRange argument in arguments.Where(r => r.StartIndex != r.EndIndex || tokens[r.StartIndex].Kind != ItemState.Member12))
			{
				string argumentError = null;
				IExpressionEvaluator evaluator = CompileTokensWithContext(tokens, argument.StartIndex, argument.EndIndex, facility, null, foreignOwner, specifiers, tokenReferences, modelReferences, out argumentError);
				// The first argument that fails aborts the whole list with that argument's error.
				if (argumentError != null)
				{
					return new ResolveResult(argumentError);
				}
				list.Add(evaluator);
			}
			if (!isValidCount(list.Count))
			{
				return new ResolveResult(message);
			}
			addInstruction(list);
			// Resolution continues after the last argument. The closing token is skipped only when
			// it is actually there.
			int next = arguments.Last().EndIndex + 1;
			if (next < tokens.Length && tokens[next].Kind == closeKind)
			{
				next++;
			}
			return new ResolveResult(next);
		}

		/// <summary>
		/// Handles two-part names. Registered instructions come first, then the String.RegEx and
		/// String.Json members, then the Math functions compiled through CompileArguments, and
		/// finally the Function and Color keywords. Returning true with an error stops resolution,
		/// so a recognised prefix with a bad member is reported here.
		/// </summary>
		private bool TryResolveBuiltInFunction(ExpressionParser.TokenRange range, Token2[] tokens, int depth, FacilityModel ownerFacility, FacilityModel facility, bool specifiers, bool tokenReferences, bool modelReferences, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.GetPartCount() >= 2)
			{
				string first = tokens[range.StartIndex].Text;
				string second = tokens[range.StartIndex + 1].Text;
				if (first == null || second == null)
				{
					return false;
				}
				ItemState following = ItemState.Member0;
				int argumentIndex = range.StartIndex + 2;
				if (range.StartIndex + 2 < tokens.Length)
				{
					following = tokens[range.StartIndex + 2].Kind;
				}
				// InstructionRegistry maps the first two name parts to an instruction. One that
				// counts parameters must be followed by Member6. It then waits on the operator
				// stack, and the group that follows supplies its arguments, counted by the
				// Member12 and Member7 cases in Translate. Resolution resumes at StartIndex + 2,
				// which is that Member6 token.
				ExpressionNode instruction = InstructionRegistry.Create(first, second, depth);
				if (instruction != null)
				{
					if (instruction is IParameterCounter && following != ItemState.Member6)
					{
						result = new ResolveResult(ResourceStrings.ArgumentsRequired());
						return true;
					}
					AddInstruction(instruction);
					result = new ResolveResult(range.StartIndex + 2, instruction.Scope);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(first, "String") && NameComparer.EqualsIgnoreCase(second, "RegEx"))
				{
					// RegEx needs a third token naming the member; Contains and Replace are
					// accepted, and any other member falls through to the checks below.
					if (range.StartIndex + 2 >= tokens.Length)
					{
						result = new ResolveResult(string.Format(ResourceStrings.IncompleteFunction(), "String.RegEx"));
						return true;
					}
					string member = tokens[range.StartIndex + 2].Text;
					if (NameComparer.EqualsIgnoreCase(member, "Contains"))
					{
						AddInstruction(new RegexContains(depth));
						result = new ResolveResult(range.LastIndex + 1);
						return true;
					}
					if (NameComparer.EqualsIgnoreCase(member, "Replace"))
					{
						AddInstruction(new RegexReplace(depth));
						result = new ResolveResult(range.LastIndex + 1);
						return true;
					}
				}
				if (NameComparer.EqualsIgnoreCase(first, "String") && NameComparer.EqualsIgnoreCase(second, "Json"))
				{
					if (range.StartIndex + 2 >= tokens.Length)
					{
						result = new ResolveResult(string.Format(ResourceStrings.IncompleteFunction(), "String.Json"));
						return true;
					}
					string member = tokens[range.StartIndex + 2].Text;
					if (NameComparer.EqualsIgnoreCase(member, "Count"))
					{
						AddInstruction(new JsonCount(depth));
						result = new ResolveResult(range.LastIndex + 1);
						return true;
					}
					if (NameComparer.EqualsIgnoreCase(member, "Value"))
					{
						AddInstruction(new JsonValue(depth));
						result = new ResolveResult(range.LastIndex + 1);
						return true;
					}
				}
				if (NameComparer.EqualsIgnoreCase(first, "Math") && NameComparer.EqualsIgnoreCase(second, "If"))
				{
					if (following == ItemState.Member6)
					{
						// Math.If accepts an odd count of at least three (3, 5, 7 and so on). With
						// four arguments, (4 - 3) % 2 = 1, so it fails with TooFewParameters.
						ResolveResult? ifResult = CompileArguments(tokens, ResourceStrings.TooFewParameters(), argumentIndex, facility, specifiers, tokenReferences, modelReferences, ItemState.Member6, ItemState.Member7, count => count >= 3 && (count - 3) % 2 == 0, list => AddInstruction(new IfExpression(list, depth)));
						if (ifResult.HasValue)
						{
							result = ifResult.Value;
							return true;
						}
					}
				}
				else if (NameComparer.EqualsIgnoreCase(first, "Math") && NameComparer.EqualsIgnoreCase(second, "SumOfSamples") && following == ItemState.Member6)
				{
					// SumOfSamples takes exactly two arguments. On success, resolution resumes at
					// range.LastIndex + 1 rather than after the closing token.
					ResolveResult? sumResult = CompileArguments(tokens, ResourceStrings.TooFewParameters(), argumentIndex, facility, specifiers, tokenReferences, modelReferences, ItemState.Member6, ItemState.Member7, count => count == 2, list => AddInstruction(new SumOfSamplesExpression(list[0], depth)));
					if (sumResult.HasValue)
					{
						if (sumResult.Value.error == null)
						{
							result = new ResolveResult(range.LastIndex + 1);
						}
						else
						{
							result = sumResult.Value;
						}
						return true;
					}
				}
				if (NameComparer.EqualsIgnoreCase(first, "Math") && NameComparer.EqualsIgnoreCase(second, "ExpectedValue"))
				{
					if (following == ItemState.Member6)
					{
						// ExpectedValue takes exactly one argument.
						ResolveResult? expectedResult = CompileArguments(tokens, ResourceStrings.TooFewParameters(), argumentIndex, facility, specifiers, tokenReferences, modelReferences, ItemState.Member6, ItemState.Member7, count => count == 1, list => AddInstruction(new ExpectedValueExpression(list[0], depth)));
						if (expectedResult.HasValue)
						{
							result = expectedResult.Value;
							return true;
						}
					}
				}
				else
				{
					// Reached only when the name is not Math.ExpectedValue. The Function keyword
					// selects a user function owned by the owner facility; it must be followed by
					// Member22, and an unknown name returns ItemNotFound.
					if (NameComparer.EqualsIgnoreCase(first, PropertyNames.FunctionName) && ownerFacility != null)
					{
						UserFunctionTable function = ownerFacility.GetUserFunctions().FindAllByName(second).Where(f => (object)f.GetOwner() == ownerFacility).FirstOrDefault();
						if (function != null)
						{
							if (following != ItemState.Member22)
							{
								result = new ResolveResult(string.Format(ResourceStrings.IndexRequired(), second));
								return true;
							}
							AddInstruction(new LookupTableNode(depth, function));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						result = new ResolveResult(ResourceStrings.ItemNotFound());
						return true;
					}
					if (NameComparer.EqualsIgnoreCase(first, PropertyNames.ColorName))
					{
						// An unknown color name gives an empty color and is reported as
						// ItemNotFound. A known name emits a constant, which ComputeStaticValue
						// can fold to its ARGB number.
						System.Drawing.Color color = ColorConverter.FromName(second);
						if (color.IsEmpty)
						{
							result = new ResolveResult(ResourceStrings.ItemNotFound());
							return true;
						}
						AddInstruction(new ColorConstant(color, second, depth));
						result = new ResolveResult(range.LastIndex + 1);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves a table, optionally preceded by a foreign specifier, or a repeat group of the
		/// owner facility, emitting a RunSpaceNode first at the head of a chain. The returned index
		/// stops at the token after the name, so a following Member22 group compiles through
		/// Translate. The returned scope tells the next member whether it sits on a table, a row or
		/// nothing specific.
		/// </summary>
		private bool TryResolveTable(ExpressionParser.TokenRange range, Token2[] tokens, FacilityModel ownerFacility, bool isFirst, int depth, out ResolveResult result)
		{
			object target = null;
			int offset = 1;
			// With a foreign specifier, the table name is the second token and offset becomes 2.
			// RandomRow and RandomValue members are rejected on the foreign table.
			if (ReferenceResolver.IsForeignSpecifier(tokens[range.StartIndex].Text) && range.GetPartCount() >= 2)
			{
				string foreignTableName = tokens[range.StartIndex + 1].Text;
				Table2 foreignTable = FindTable(ownerFacility, foreignTableName);
				if (foreignTable != null)
				{
					if (range.StartIndex + 2 < tokens.Length && tokens[range.StartIndex + 2].Kind == ItemState.Member6)
					{
						result = new ResolveResult(ResourceStrings.TableNotCallable());
						return true;
					}
					if (isFirst)
					{
						AddInstruction(new RunSpaceNode(ownerFacility, depth, null));
					}
					AddInstruction(new TableReference(foreignTable, tokens[range.StartIndex].Text, depth));
					if (range.StartIndex + 3 < tokens.Length && tokens[range.StartIndex + 2].Kind == ItemState.Member1)
					{
						Token2 member = tokens[range.StartIndex + 3];
						if (member.Kind == ItemState.Member1)
						{
							if (member.Text == PropertyNames.RandomRowName || member.Text == PropertyNames.RandomValueName)
							{
								result = new ResolveResult(string.Format(ResourceStrings.ForeignTableFunctionNotAllowed(), member.Text));
								return true;
							}
						}
					}
					target = foreignTable;
					offset = 2;
				}
			}
			string tableName = tokens[range.StartIndex].Text;
			Table2 table = FindTable(ownerFacility, tableName);
			if (table != null)
			{
				// A table followed directly by Member6 is reported as not callable rather than as
				// an unknown name.
				if (range.StartIndex + 1 < tokens.Length && tokens[range.StartIndex + 1].Kind == ItemState.Member6)
				{
					result = new ResolveResult(ResourceStrings.TableNotCallable());
					return true;
				}
				if (isFirst)
				{
					AddInstruction(new RunSpaceNode(ownerFacility, depth, null));
				}
				AddInstruction(new TableReference(table, null, depth));
				target = table;
			}
			else
			{
				// With no table of that name, a repeating property of the owner facility is tried,
				// from any rule origin.
				RepeatingPropertyDefinition repeatGroup = ownerFacility.GetPropertyDefinitions().Find(tableName, RuleOrigin.Any) as RepeatingPropertyDefinition;
				if (repeatGroup != null)
				{
					if (range.StartIndex + 1 < tokens.Length && tokens[range.StartIndex + 1].Kind == ItemState.Member6)
					{
						result = new ResolveResult(ResourceStrings.RepeatGroupNotCallable());
						return true;
					}
					// A repeat group followed only by HasValue is left to TryResolveProperty,
					// which handles HasValue on the property.
					if (range.EndIndex == range.StartIndex + 1 && range.EndIndex < tokens.Length && tokens[range.EndIndex].Kind == ItemState.Member1 && NameComparer.EqualsIgnoreCase(tokens[range.EndIndex].Text, PropertyNames.HasValueName))
					{
						result = default(ResolveResult);
						return false;
					}
					if (isFirst)
					{
						AddInstruction(new RunSpaceNode(ownerFacility, depth, null));
					}
					AddInstruction(new RowSetReference(repeatGroup, depth));
					target = repeatGroup;
				}
			}
			if (target != null)
			{
				EvalCursor resultScope = EvalCursor.FromObject(target);
				// When the token after the name opens a Member22 group with one argument, that
				// argument selects a row and the scope becomes the row kind of the target. If that
				// group closes at the very end of the range, nothing follows the row, and it fails
				// with IncompleteRowReference. Two arguments give an empty scope.
				if (range.GetTokenCount() >= offset + 1 && tokens[range.StartIndex + offset].Kind == ItemState.Member22)
				{
					ExpressionParser.TokenRange[] arguments = ExpressionParser.SplitArguments(tokens, range.StartIndex + offset, ItemState.Member22);
					if (arguments.Length == 1)
					{
						resultScope = EvalCursor.FromObjectWithKind(target);
						int lastIndex = arguments[arguments.Length - 1].EndIndex;
						if (tokens[lastIndex + 1].Kind == ItemState.Member23 && range.EndIndex == lastIndex + 1)
						{
							result = new ResolveResult(ResourceStrings.IncompleteRowReference());
							return true;
						}
					}
					else if (arguments.Length == 2)
					{
						resultScope = EvalCursor.Empty();
					}
				}
				result = new ResolveResult(range.StartIndex + offset, resultScope);
				return true;
			}
			result = default(ResolveResult);
			return false;
		}

		/// <summary>
		/// Members of a table-kind scope. AvailableRowCount works on tables and repeat groups, with
		/// different nodes. ColumnForName works on tables. The three time-indexed members require
		/// table.TimeIndexed and otherwise report the table and member names.
		/// </summary>
		private bool TryResolveTableFunction(ExpressionParser.TokenRange range, Token2[] tokens, EvalCursor scope, int depth, out ResolveResult result)
		{
			string name = tokens[range.StartIndex].Text;
			if (NameComparer.EqualsIgnoreCase(name, PropertyNames.AvailableRowCountName))
			{
				if (scope.Value is Table2)
				{
					AddInstruction(new DynamicMemberNode(depth));
					result = new ResolveResult(range.StartIndex + 1);
					return true;
				}
				if (scope.Value is RepeatingPropertyDefinition)
				{
					AddInstruction(new ObjectCallNode(depth));
					result = new ResolveResult(range.StartIndex + 1);
					return true;
				}
			}
			else
			{
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.ColumnForNameName) && scope.Value is Table2)
				{
					AddInstruction(new KeyLookupInstruction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.TimeIndexedRowName))
				{
					Table2 table = scope.Value as Table2;
					if (table != null)
					{
						if (table.TimeIndexed)
						{
							AddInstruction(new TimeIndexFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						result = new ResolveResult(string.Format(ResourceStrings.TableNotTimeIndexed(), table.Name, PropertyNames.TimeIndexedRowName));
						return true;
					}
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.TimeIndexedOffsetName))
				{
					Table2 table = scope.Value as Table2;
					if (table != null)
					{
						if (table.TimeIndexed)
						{
							AddInstruction(new TimeOffsetFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						result = new ResolveResult(string.Format(ResourceStrings.TableNotTimeIndexed(), table.Name, PropertyNames.TimeIndexedOffsetName));
						return true;
					}
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.TimeIndexedIntervalName))
				{
					Table2 table = scope.Value as Table2;
					if (table != null)
					{
						if (table.TimeIndexed)
						{
							AddInstruction(new TimeIntervalFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						result = new ResolveResult(string.Format(ResourceStrings.TableNotTimeIndexed(), table.Name, PropertyNames.TimeIndexedIntervalName));
						return true;
					}
				}
			}
			result = default(ResolveResult);
			return false;
		}

		/// <summary>
		/// A column of a table-kind scope followed by a column function. RandomRow and Sum need a
		/// numeric column; RowForKey needs the column to be a key of the table's scope context;
		/// TimeIndexedValue needs a time-indexed table; RandomValue works on any column. Indexed
		/// scope contexts get the linked or row variants of RandomRow and RandomValue. A column
		/// with no recognised function returns false.
		/// </summary>
		private bool TryResolveTableColumn(ExpressionParser.TokenRange range, Token2[] tokens, EvalCursor scope, PropertyDefinitionSet definitions, PropertyGridContext gridContext, int depth, bool specifiers, bool tokenReferences, bool modelReferences, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (scope.Kind != ExpressionKind.Kind10)
			{
				return false;
			}
			int index = range.StartIndex;
			Token2 token = tokens[index++];
			PropertyDefinition column = FindProperty(definitions, gridContext, token.Text);
			if (column == null)
			{
				return false;
			}
			NumericPropertyDefinition numericColumn = column as NumericPropertyDefinition;
			if (numericColumn != null && index <= range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.RandomRowName))
			{
				Table2 table = scope.Value as Table2;
				if (table != null)
				{
					if (table.GetScopeContext().IsIndexed())
					{
						AddInstruction(new LinkedRowColumnFunction(numericColumn, depth));
					}
					else
					{
						AddInstruction(new RowColumnFunction(numericColumn, depth));
					}
					result = new ResolveResult(index + 1);
					return true;
				}
				if (scope.Value is RepeatingPropertyDefinition)
				{
					AddInstruction(new RangeColumnFunction(numericColumn, depth));
					result = new ResolveResult(index + 1);
					return true;
				}
			}
			else
			{
				NumericPropertyDefinition summedColumn = column as NumericPropertyDefinition;
				if (summedColumn != null && index <= range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, "Sum"))
				{
					Table2 table = scope.Value as Table2;
					if (table != null)
					{
						// Sum arguments are compiled in the table's parent facility, and there
						// must be two or three of them.
						ResolveResult? sumResult = CompileArguments(tokens, ResourceStrings.TooFewParameters(), index + 1, table.Parent, specifiers, tokenReferences, modelReferences, ItemState.Member6, ItemState.Member7, count => count == 2 || count == 3, list => AddInstruction(new TableSumNode(summedColumn, list, depth)));
						if (sumResult.HasValue)
						{
							result = sumResult.Value;
							return true;
						}
					}
				}
				else if (index <= range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.RowForKeyName))
				{
					Table2 table = scope.Value as Table2;
					if (table != null)
					{
						if (!table.GetScopeContext().HasKeyColumn(column))
						{
							result = new ResolveResult(string.Format(ResourceStrings.KeyColumnRequired(), PropertyNames.RowForKeyName));
							return true;
						}
						AddInstruction(new PropertyRowForKeyInstruction(column, depth));
						result = new ResolveResult(index + 1);
						return true;
					}
				}
				else if (index <= range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.TimeIndexedValueName))
				{
					Table2 table = scope.Value as Table2;
					if (table != null)
					{
						if (!table.TimeIndexed)
						{
							result = new ResolveResult(string.Format(ResourceStrings.TableNotTimeIndexed(), table.Name, PropertyNames.TimeIndexedValueName));
							return true;
						}
						AddInstruction(new ColumnLookupFunction(column, depth));
						bool isIndexed = column.ElementReferenceValueIsIndexed;
						bool hasBracket = false;
						if (index <= range.EndIndex)
						{
							hasBracket = tokens[index].Kind == ItemState.Member22;
						}
						// The scope after TimeIndexedValue follows the column's element reference.
						// An indexed reference without a following Member22 gives the kind scope
						// of the element definition. A reference to one element definition gives
						// that definition. An any-element reference gives an empty scope.
						EvalCursor resultScope = EvalCursor.Empty();
						if (isIndexed && !hasBracket)
						{
							resultScope = EvalCursor.FromSourceNodeWithKind(column.ElementDefinition, null);
						}
						else if (!column.ElementReferenceValueIsAnyElement)
						{
							resultScope = EvalCursor.FromSourceNode(column.ElementDefinition);
						}
						result = new ResolveResult(index + 1, resultScope);
						return true;
					}
				}
				else if (index <= range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.RandomValueName))
				{
					Table2 table = scope.Value as Table2;
					if (table != null)
					{
						if (table.GetScopeContext().IsIndexed())
						{
							AddInstruction(new PropertyColumnRowAggregate(column, depth));
						}
						else
						{
							AddInstruction(new PropertyColumnAggregate(column, depth));
						}
						result = new ResolveResult(index + 1);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// My refers to the compiling facility itself: it emits a RunSpaceNode carrying the name,
		/// with the facility as scope for the next member.
		/// </summary>
		private bool TryResolveMy(string name, int nameIndex, FacilityModel facility, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (NameComparer.EqualsIgnoreCase(name, "My") && allowModelReferences)
			{
				AddInstruction(new RunSpaceNode(facility, depth, name));
				result = new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(facility));
				return true;
			}
			return false;
		}

		/// <summary>
		/// A specifier keyword followed by an object definition name emits a reference to that
		/// definition tagged with the specifier, consuming both tokens. For tokens Owner, X, where
		/// X is a definition, the next index is the original nameIndex + 2.
		/// </summary>
		private bool TryResolveSpecifierCast(string name, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, IDefinitionLookup lookup, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (allowSpecifiers && IsSpecifierName(name))
			{
				nameIndex++;
				if (nameIndex <= range.LastIndex && tokens[nameIndex].Kind == ItemState.Member1)
				{
					FacilityModel definition = lookup.GetDefinitionByName(tokens[nameIndex].Text);
					if (definition != null)
					{
						AddInstruction(new Targets.ObjectReferenceInstruction(definition, name, lookup, depth));
						result = new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(definition));
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same shape as TryResolveSpecifierCast, but the second token names a token definition
		/// (owned by the facility or the context's resolved one) or, failing that, an element
		/// definition.
		/// </summary>
		private bool TryResolveSpecifierToken(string name, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, FacilityModel ownerFacility, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (allowSpecifiers && IsSpecifierName(name))
			{
				nameIndex++;
				if (nameIndex <= range.LastIndex && tokens[nameIndex].Kind == ItemState.Member1)
				{
					TokenDefinition tokenDefinition = ownerFacility.GetTokenDefinitions().FindAllByName(tokens[nameIndex].Text).Where(t => (object)t.GetOwner() == ownerFacility || (object)t == TokenDefinition.Resolve(context)).FirstOrDefault();
					if (tokenDefinition != null)
					{
						AddInstruction(new App.FunctionBases.ObjectReferenceInstruction(tokenDefinition, name, depth));
						result = new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(tokenDefinition));
						return true;
					}
					ElementDefinitionBase elementDefinition = ElementDefinitionBase.FindDefinition(tokens[nameIndex].Text, context);
					if (elementDefinition != null)
					{
						AddInstruction(new App.FunctionBases.ObjectReferenceInstruction(elementDefinition, name, depth));
						result = new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(elementDefinition));
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A specifier followed by Is refers to the context's model, and nameIndex is returned
		/// pointing at the Is token. Translate then reads Is as a chained member, so TryResolveIs
		/// runs with isFirst false and adds no context instruction of its own.
		/// </summary>
		private bool TryResolveSpecifierIs(string name, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, IDefinitionLookup lookup, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (allowSpecifiers && IsSpecifierName(name))
			{
				nameIndex++;
				if (nameIndex <= range.LastIndex && tokens[nameIndex].Kind == ItemState.Member1 && NameComparer.EqualsIgnoreCase(tokens[nameIndex].Text, PropertyNames.IsName))
				{
					FacilityModel definition = FacilityModel.Get(context);
					AddInstruction(new Targets.ObjectReferenceInstruction(definition, name, lookup, depth));
					result = new ResolveResult(nameIndex, EvalCursor.FromSourceNode(definition));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tokens resolve by bare name only when allowTokenReferences is set, with the same
		/// ownership filter as ResolveCast.
		/// </summary>
		private bool TryResolveToken(string name, int nameIndex, FacilityModel ownerFacility, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (allowTokenReferences && ownerFacility != null)
			{
				TokenDefinition tokenDefinition = ownerFacility.GetTokenDefinitions().FindAllByName(name).Where(t => (object)t.GetOwner() == ownerFacility || (object)t == TokenDefinition.Resolve(context)).FirstOrDefault();
				if (tokenDefinition != null)
				{
					AddInstruction(new TokenReferenceInstruction(tokenDefinition, depth));
					result = new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(tokenDefinition));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Is followed by a type name builds a type test. The name is tried as an object
		/// definition, an element definition, an element of the facility and an
		/// ObjectReferenceProperty, in that order; no match reports UnknownObjectType instead of
		/// falling through. At the head of a chain an ObjectContextInstruction for the model comes
		/// first, except for element definitions and for elements that are not AttachedObjectType.
		/// </summary>
		private bool TryResolveIs(string name, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, IDefinitionLookup lookup, bool isFirst, int depth, FacilityModel facility, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (NameComparer.EqualsIgnoreCase(name, PropertyNames.IsName) && facility != null)
			{
				int typeIndex = nameIndex + 1;
				if (typeIndex <= range.LastIndex && tokens[typeIndex].Kind == ItemState.Member1)
				{
					string typeName = tokens[typeIndex].Text;
					FacilityModel definition = lookup.GetDefinitionByName(typeName);
					if (definition != null)
					{
						if (isFirst)
						{
							AddInstruction(new ObjectContextInstruction(FacilityModel.Get(context), lookup, depth, true));
						}
						AddInstruction(new ObjectReferenceExpression(definition, depth, lookup));
						result = new ResolveResult(typeIndex + 1);
						return true;
					}
					ElementDefinitionBase elementDefinition = ElementDefinitionBase.GetAllDefinitions(context).Find(d => NameComparer.NamesEqual(d.Name, typeName));
					if (elementDefinition != null)
					{
						AddInstruction(new ObjectReferenceExpression(elementDefinition, depth, lookup));
						result = new ResolveResult(typeIndex + 1);
						return true;
					}
					Element element = facility.FindElement(typeName, (Type)null);
					if (element != null)
					{
						if (isFirst && element is AttachedObjectType)
						{
							AddInstruction(new ObjectContextInstruction(FacilityModel.Get(context), lookup, depth, true));
						}
						AddInstruction(new ElementReferenceExpression2(element, depth));
						result = new ResolveResult(typeIndex + 1);
						return true;
					}
					ObjectReferenceProperty property = facility.GetPropertyDefinitions().FindByName<ObjectReferenceProperty>(typeName);
					if (property != null)
					{
						if (isFirst)
						{
							AddInstruction(new ObjectContextInstruction(FacilityModel.Get(context), lookup, depth, true));
						}
						AddInstruction(new PropertyReferenceExpression(property, depth));
						result = new ResolveResult(typeIndex + 1);
						return true;
					}
					result = new ResolveResult(string.Format(ResourceStrings.UnknownObjectType(), typeName));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Used only at the head of a chain with a facility. Unlike the Is path, the
		/// ObjectContextInstruction's last flag is false here.
		/// </summary>
		private bool TryResolveDefinition(string name, int nameIndex, IDefinitionLookup lookup, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			FacilityModel definition = lookup.GetDefinitionByName(name);
			if (definition != null)
			{
				AddInstruction(new ObjectContextInstruction(definition, lookup, depth, false));
				result = new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(definition));
				return true;
			}
			return false;
		}

		/// <summary>
		/// User functions must be indexed: the next token has to be Member22, and resolution
		/// resumes at that token so Translate compiles the index group.
		/// </summary>
		private bool TryResolveUserFunction(string name, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, FacilityModel ownerFacility, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (ownerFacility != null)
			{
				UserFunctionTable function = ownerFacility.GetUserFunctions().FindAllByName(name).Where(f => (object)f.GetOwner() == ownerFacility).FirstOrDefault();
				if (function != null)
				{
					if (range.StartIndex + 1 >= tokens.Length || tokens[range.StartIndex + 1].Kind != ItemState.Member22)
					{
						result = new ResolveResult(string.Format(ResourceStrings.IndexRequired(), name));
						return true;
					}
					AddInstruction(new LookupTableNode(depth, function));
					result = new ResolveResult(nameIndex + 1);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Input parameters owned by the facility leave a NullSource scope for any following
		/// member.
		/// </summary>
		private bool TryResolveInputParameter(string name, int nameIndex, FacilityModel ownerFacility, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (ownerFacility != null)
			{
				InputParameter2 parameter = ownerFacility.GetInputParameters().FindAllByName(name).Where(p => (object)p.GetOwner() == ownerFacility).FirstOrDefault();
				if (parameter != null)
				{
					AddInstruction(new InputParameterExpression(parameter, depth));
					result = new ResolveResult(nameIndex + 1, EvalCursor.NullSource);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Changeover matrices likewise require a following Member22 and resume at it.
		/// </summary>
		private bool TryResolveChangeoverMatrix(string name, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, FacilityModel ownerFacility, FacilityModel facility, int depth, bool specifiers, bool tokenReferences, bool modelReferences, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (ownerFacility != null)
			{
				ChangeoverMatrix2 matrix = ownerFacility.GetChangeoverMatrices().Find(m => NameComparer.NamesEqual(m.Name, name));
				if (matrix != null)
				{
					if (range.StartIndex + 1 >= tokens.Length || tokens[range.StartIndex + 1].Kind != ItemState.Member22)
					{
						result = new ResolveResult(string.Format(ResourceStrings.IndexRequiredForMatrix(), name));
						return true;
					}
					AddInstruction(new ChangeoverMatrixExpression(matrix, depth));
					result = new ResolveResult(range.StartIndex + 1);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves a property of the grid context together with a following member from a fixed
		/// set: HasValue or IsDefined; Schedule on a schedule property; Matrix, then Name or an
		/// index, on a changeover matrix property; AvailableRowCount, TimeIndexedRow or an index on
		/// a table property. Anything else becomes a plain ElementReferenceExpression.
		/// propertyName, when given, replaces the token text for the lookup only. At the head of a
		/// chain every branch emits a RunSpaceNode first.
		/// </summary>
		private bool TryResolveProperty(PropertyDefinitionSet definitions, PropertyGridContext gridContext, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, bool isFirst, FacilityModel facility, EvalCursor scope, int depth, bool specifiers, bool tokenReferences, bool modelReferences, out ResolveResult result, string propertyName = null)
		{
			result = default(ResolveResult);
			int index = nameIndex;
			Token2 token = tokens[index++];
			PropertyDefinition property = FindProperty(definitions, gridContext, propertyName ?? token.Text);
			if (property != null)
			{
				if (index <= range.EndIndex)
				{
					if (NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.HasValueName) || NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.IsDefinedName))
					{
						if (isFirst)
						{
							AddInstruction(new RunSpaceNode(facility, depth, null));
						}
						AddInstruction(new NamedPropertyExpression(property, depth, tokens[index].Text));
						index++;
						// Math.Min keeps the next index inside the dotted range, at most
						// range.EndIndex + 1.
						result = new ResolveResult(Math.Min(index, range.EndIndex + 1));
						return true;
					}
				}
				if (property is ScheduleProperty && index <= range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.ScheduleName))
				{
					if (isFirst)
					{
						AddInstruction(new RunSpaceNode(facility, depth, null));
					}
					AddInstruction(new PropertyReferenceExpression2(property as ScheduleProperty, depth));
					index++;
					result = new ResolveResult(Math.Min(index, range.EndIndex + 1), EvalCursor.Skipped);
					return true;
				}
				if (property is ChangeoverMatrixPropertyDefinition && index <= range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.MatrixName))
				{
					index++;
					// Matrix.Name is accepted only when Name is the last token of the range.
					if (index == range.EndIndex && NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.NameName))
					{
						if (isFirst)
						{
							AddInstruction(new RunSpaceNode(facility, depth, null));
						}
						AddInstruction(new ObjectNameExpression(property as ChangeoverMatrixPropertyDefinition, depth));
						result = new ResolveResult(Math.Min(++index, range.EndIndex + 1));
						return true;
					}
					if (index >= tokens.Length || tokens[index].Kind != ItemState.Member22)
					{
						result = new ResolveResult(string.Format(ResourceStrings.IndexRequiredForMatrix(), property.Name + "." + PropertyNames.MatrixName));
						return true;
					}
					if (isFirst)
					{
						AddInstruction(new RunSpaceNode(facility, depth, null));
					}
					AddInstruction(new ReferenceCallFunction(property as ChangeoverMatrixPropertyDefinition, depth));
					result = new ResolveResult(index);
					return true;
				}
				if (property is TableProperty && index <= range.EndIndex)
				{
					if (NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.AvailableRowCountName))
					{
						if (isFirst)
						{
							AddInstruction(new RunSpaceNode(facility, depth, null));
						}
						AddInstruction(new TableValueNode(property as TableProperty, depth));
						// nameIndex + 2 skips the property and its member.
						index = nameIndex + 2;
						result = new ResolveResult(Math.Min(index, range.EndIndex + 1));
						return true;
					}
					if (NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.TimeIndexedRowName))
					{
						if (isFirst)
						{
							AddInstruction(new RunSpaceNode(facility, depth, null));
						}
						AddInstruction(new TableIndexNode(property as TableProperty, depth));
						index = nameIndex + 2;
						result = new ResolveResult(Math.Min(index, range.EndIndex + 1));
						return true;
					}
					if (tokens[index].Kind == ItemState.Member22)
					{
						if (isFirst)
						{
							AddInstruction(new RunSpaceNode(facility, depth, null));
						}
						AddInstruction(new TableCallNode(property as TableProperty, depth));
						// The index group is left to Translate, so resolution resumes at the
						// Member22 token.
						result = new ResolveResult(index);
						return true;
					}
				}
				bool isIndexed = property.ElementReferenceValueIsIndexed;
				bool hasBracket = false;
				if (index <= range.EndIndex)
				{
					hasBracket = tokens[index].Kind == ItemState.Member22;
				}
				if (isFirst)
				{
					AddInstruction(new RunSpaceNode(facility, depth, null));
				}
				AddInstruction(new ElementReferenceExpression(property, depth));
				// The scope for a following member comes first from the property's own
				// ExpressionScope. Otherwise an indexed reference without Member22 gives the kind
				// scope of its element definition, a reference to one definition gives that
				// definition, and an any-element reference stays empty.
				EvalCursor resultScope = EvalCursor.Empty();
				if (property.ExpressionScope.HasValue)
				{
					resultScope = property.ExpressionScope.Value;
				}
				else if (isIndexed && !hasBracket)
				{
					resultScope = EvalCursor.FromSourceNodeWithKind(property.ElementDefinition, null);
				}
				else if (!property.ElementReferenceValueIsAnyElement)
				{
					resultScope = EvalCursor.FromSourceNode(property.ElementDefinition);
				}
				result = new ResolveResult(Math.Min(index, range.EndIndex + 1), resultScope);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resolves a function of owner, possibly a dotted name. In a Kind1 scope only resource
		/// functions are allowed; any other match fails with errorPriority 1, so this message
		/// outranks the generic unknown-member error in ResolveIdentifier. The result scope comes
		/// from the function's result type.
		/// </summary>
		private bool TryResolveElementFunction(ElementDefinitionBase owner, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, bool isFirst, FacilityModel facility, int depth, EvalCursor scope, out ResolveResult result)
		{
			result = default(ResolveResult);
			int index = nameIndex;
			index++;
			bool isKind1 = scope.Kind == ExpressionKind.Kind1;
			ResolvedReference reference = FindFunction(owner, tokens, index - 1, range.EndIndex);
			if (reference.found)
			{
				if (isKind1)
				{
					if (reference.referenceInfo.IsResourceFunction)
					{
						if (isFirst)
						{
							AddInstruction(new RunSpaceNode(facility, depth, null));
						}
						AddInstruction(new FunctionReferenceExpression(owner, reference.referenceName, depth));
						index = reference.nextTokenIndex;
						result = new ResolveResult(Math.Min(index, range.EndIndex + 1), GetResultScope(reference));
						return true;
					}
					// The message names the scope node, or the text of the previous token when
					// there is no node.
					string message = string.Format(ResourceStrings.FunctionNotAvailable(), reference.referenceName, (scope.Node != null) ? scope.Node.Name : tokens[nameIndex - 1].Text);
					result = new ResolveResult(message, 1);
					return true;
				}
				if (isFirst)
				{
					AddInstruction(new RunSpaceNode(facility, depth, null));
				}
				AddInstruction(new FunctionReferenceExpression(owner, reference.referenceName, depth));
				index = reference.nextTokenIndex;
				result = new ResolveResult(Math.Min(index, range.EndIndex + 1), GetResultScope(reference));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Maps a function's result type to the cursor that the next member is resolved against:
		/// Location to Missing, ScheduleReference to Skipped, TaskReference to Failed, and so on.
		/// Population results get the kind scope of the referenced state's definition; the rest get
		/// FromSourceNode of that definition.
		/// </summary>
		private static EvalCursor GetResultScope(ResolvedReference reference)
		{
			EvalCursor result = EvalCursor.NullSource;
			if (reference.referenceInfo.ResultType == ExpressionResultType.Location)
			{
				result = EvalCursor.Missing;
			}
			else if (reference.referenceInfo.ResultType == ExpressionResultType.ScheduleReference)
			{
				result = EvalCursor.Skipped;
			}
			else if (reference.referenceInfo.ResultType == ExpressionResultType.TaskReference)
			{
				result = EvalCursor.Failed;
			}
			else if (reference.referenceInfo.ResultType == ExpressionResultType.StockReplenishmentOrderReference)
			{
				result = EvalCursor.Resolved;
			}
			else if (reference.referenceInfo.ResultType == ExpressionResultType.StockRequirementReference)
			{
				result = EvalCursor.Cancelled;
			}
			else if (reference.referenceInfo.ResultType == ExpressionResultType.StorageStockReservationReference)
			{
				result = EvalCursor.Invalid;
			}
			else if (reference.referenceInfo.IsPopulation)
			{
				result = EvalCursor.FromSourceNodeWithKind(reference.referenceInfo.StateReference?.GetDefinition(), null);
			}
			else
			{
				result = EvalCursor.FromSourceNode(reference.referenceInfo.StateReference?.GetDefinition());
			}
			return result;
		}

		/// <summary>
		/// Resolves a state of owner and what follows it. Extra tokens may name a state parameter
		/// (dotted), a state function or, in a table scope, RandomRow, RandomValue or RowForKey.
		/// Element reference and expression variable states fall through to a plain state value, so
		/// their members resolve in a new scope; other states with an unrecognised member fail.
		/// States with dimensions must be followed by Member22.
		/// </summary>
		private bool TryResolveState(ElementDefinitionBase owner, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, bool isFirst, FacilityModel facility, int depth, EvalCursor scope, out ResolveResult result)
		{
			result = default(ResolveResult);
			int index = nameIndex;
			Token2 token = tokens[index++];
			bool isKind1 = scope.Kind == ExpressionKind.Kind1;
			StateVariable2 state = FindState(owner, token.Text);
			if (state != null)
			{
				if (isKind1)
				{
					string message = string.Format(ResourceStrings.StateNotAvailable(), state.Name, (scope.Node != null) ? scope.Node.Name : tokens[nameIndex - 1].Text);
					result = new ResolveResult(message, 1);
					return true;
				}
				bool resolveAsState = true;
				// index < range.LastIndex + 1 means at least one more token of the dotted range
				// follows the state name.
				if (index < range.LastIndex + 1)
				{
					foreach (ReferenceResolver.DottedNameSegment segment in ReferenceResolver.GetDottedNames(tokens, index, range.LastIndex))
					{
						// A non-negative index means the dotted segment names one of the state's
						// parameters.
						int parameterIndex = state.GetParameterIndex(segment.DottedName);
						if (parameterIndex >= 0)
						{
							if (isFirst)
							{
								AddInstruction(new RunSpaceNode(facility, depth, null));
							}
							AddInstruction(new StateVariableNode(state, parameterIndex, depth));
							index = segment.Index + 1;
							result = new ResolveResult(Math.Min(index, range.EndIndex + 1));
							return true;
						}
					}
					if (tokens[index].Kind == ItemState.Member1 && HasStateFunction(state, tokens[index].Text))
					{
						if (isFirst)
						{
							AddInstruction(new RunSpaceNode(facility, depth, null));
						}
						AddInstruction(new StateFunctionCallNode(state, tokens[index].Text, depth));
						ElementDefinitionBase functionDefinition = FunctionLookup.GetStateFunctionInfo(state, tokens[index].Text, null).StateReference?.GetDefinition();
						index++;
						result = new ResolveResult(Math.Min(index, range.EndIndex + 1), EvalCursor.FromSourceNode(functionDefinition));
						return true;
					}
					if (scope.Kind == ExpressionKind.Kind10)
					{
						Table2 table = scope.Value as Table2;
						if (table != null)
						{
							if (NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.RandomRowName))
							{
								if (state.SupportsRandomFunctions())
								{
									AddInstruction(new StateVariableFunction(state, depth));
									result = new ResolveResult(index + 1, EvalCursor.NullSource);
									return true;
								}
								result = new ResolveResult(string.Format("Table state '{0}.{1}' is not a numeric state. Only numeric type states can be used with {2}", table.Name, state.Name, PropertyNames.RandomRowName));
								return true;
							}
							if (NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.RandomValueName))
							{
								AddInstruction(new StateColumnAggregate(state, depth));
								result = new ResolveResult(index + 1, EvalCursor.NullSource);
								return true;
							}
							if (NameComparer.EqualsIgnoreCase(tokens[index].Text, PropertyNames.RowForKeyName))
							{
								if (!table.GetScopeContext().HasKeyState(state))
								{
									result = new ResolveResult(string.Format(ResourceStrings.KeyColumnRequired(), PropertyNames.RowForKeyName));
									return true;
								}
								AddInstruction(new StateRowForKeyInstruction(state, depth));
								result = new ResolveResult(index + 1, EvalCursor.NullSource);
								return true;
							}
						}
					}
					if (state is ElementReferenceProperty2 || state is ExpressionVariable)
					{
						resolveAsState = true;
					}
					else
					{
						// With exactly one token left, it is reported as an unknown state
						// function; with more, the whole suffix is reported as an unexpected
						// member.
						if (range.EndIndex != index)
						{
							result = new ResolveResult(string.Format(ResourceStrings.UnexpectedStateMember(), token.Text, owner.Name));
							return true;
						}
						result = new ResolveResult(string.Format(ResourceStrings.UnknownStateFunction(), tokens[index].Text, token.Text));
						return true;
					}
				}
				else
				{
					resolveAsState = true;
				}
				if (resolveAsState)
				{
					// GetDimensions returns an unsigned count, so any non-zero value requires an
					// index group.
					if (state.GetDimensions() > 0u)
					{
						if (index >= tokens.Length || tokens[index].Kind != ItemState.Member22)
						{
							result = new ResolveResult(string.Format(ResourceStrings.IndexRequired(), token.Text));
							return true;
						}
					}
					if (isFirst)
					{
						AddInstruction(new RunSpaceNode(facility, depth, null));
					}
					AddInstruction(new StateVariableNode(state, depth));
					// Scope after the state is the referenced element definition, or empty for an
					// element reference that allows any element. List references give Deferred and
					// expression variables give Invalid, overriding what came before.
					EvalCursor resultScope = EvalCursor.FromSourceNode(null);
					ElementReferenceProperty2 elementState = state as ElementReferenceProperty2;
					if (elementState != null)
					{
						ElementDefinitionBase definition = null;
						bool anyElement = false;
						if (elementState != null)
						{
							definition = elementState.Definition();
							if (definition == null)
							{
								anyElement = true;
							}
						}
						resultScope = EvalCursor.FromSourceNode(definition);
						if (anyElement)
						{
							resultScope = EvalCursor.Empty();
						}
					}
					if (state is ListReferenceStateDefinition)
					{
						resultScope = EvalCursor.Deferred;
					}
					if (state is ExpressionVariable)
					{
						resultScope = EvalCursor.Invalid;
					}
					result = new ResolveResult(Math.Min(index, range.EndIndex + 1), resultScope);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Name as the last token of the range yields the model name; with tokens after it, this
		/// does not match.
		/// </summary>
		private bool TryResolveName(ElementDefinitionBase owner, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, bool isFirst, FacilityModel facility, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			int index = nameIndex;
			Token2 token = tokens[index++];
			if (NameComparer.EqualsIgnoreCase(token.Text, PropertyNames.NameName) && index > range.EndIndex)
			{
				if (isFirst)
				{
					AddInstruction(new RunSpaceNode(facility, depth, null));
				}
				AddInstruction(new ModelNameNode(depth));
				result = new ResolveResult(Math.Min(index, range.EndIndex + 1));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Expression functions belong to facility owners. At the head of a chain any such function
		/// qualifies; as a chained member only public ones do. The result type picks the scope
		/// cursor, and unlisted types keep NullSource.
		/// </summary>
		private bool TryResolveExpressionFunction(ElementDefinitionBase owner, int nameIndex, ExpressionParser.TokenRange range, Token2[] tokens, bool isFirst, FacilityModel facility, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			int index = nameIndex;
			Token2 token = tokens[index++];
			ExpressionFunctionRef functionRef = FindExpressionFunction(owner as FacilityModel, tokens, index - 1, range.EndIndex);
			if (functionRef.function != null)
			{
				if (isFirst || functionRef.function.GetIsPublic())
				{
					if (isFirst)
					{
						AddInstruction(new RunSpaceNode(facility, depth, null));
					}
					AddInstruction(new ExpressionFunctionReference(functionRef.function, token.Text, depth));
					index = functionRef.nextTokenIndex;
					EvalCursor resultScope = EvalCursor.NullSource;
					switch (functionRef.function.GetResultType())
					{
					case ExpressionResultType.Number:
						resultScope = EvalCursor.Unset;
						break;
					case ExpressionResultType.String:
						resultScope = EvalCursor.Pending;
						break;
					case ExpressionResultType.Location:
						resultScope = EvalCursor.Missing;
						break;
					case ExpressionResultType.ElementReference:
						resultScope = EvalCursor.Empty();
						break;
					case ExpressionResultType.ScheduleReference:
						resultScope = EvalCursor.Skipped;
						break;
					case ExpressionResultType.TaskReference:
						resultScope = EvalCursor.Failed;
						break;
					case ExpressionResultType.StockReplenishmentOrderReference:
						resultScope = EvalCursor.Resolved;
						break;
					case ExpressionResultType.StockRequirementReference:
						resultScope = EvalCursor.Cancelled;
						break;
					case ExpressionResultType.StorageStockReservationReference:
						resultScope = EvalCursor.Invalid;
						break;
					}
					result = new ResolveResult(Math.Min(index, range.EndIndex + 1), resultScope);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the first element with this name whose Parent is the owner facility; in a Kind1
		/// scope, process elements are excluded. The scope carries both the definition and the
		/// element. For agent, volumetric entity and transporter instances not followed by
		/// Member22, it switches to the kind variant.
		/// </summary>
		private bool TryResolveElement(string name, int nameIndex, Token2[] tokens, FacilityModel ownerFacility, FacilityModel facility, bool isFirst, int depth, EvalCursor scope, out ResolveResult result)
		{
			result = default(ResolveResult);
			Element element = ownerFacility.FindElements(name).Where(e => (object)e.Parent == ownerFacility).FirstOrDefault();
			if (element != null)
			{
				if (scope.Kind != ExpressionKind.Kind1 || !(element is ProcessElement))
				{
					if (isFirst)
					{
						AddInstruction(new RunSpaceNode(facility, depth, null));
					}
					AddInstruction(new ElementReferenceNode(element, depth, tokens[nameIndex].IsQuoted, tokens[nameIndex].Text));
					EvalCursor resultScope = EvalCursor.FromSourceNodeWithRole(element.definition as ElementDefinitionBase, element);
					if (element is AgentInstance || element is VolumetricEntityElement || element is TransporterInstance)
					{
						if (nameIndex + 1 < tokens.Length && tokens[nameIndex + 1].Kind != ItemState.Member22)
						{
							resultScope = EvalCursor.FromSourceNodeWithKind(element.definition as ElementDefinitionBase, element);
						}
					}
					result = new ResolveResult(nameIndex + 1, resultScope);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Transfer nodes match by InstanceName and parent, and their scope comes from
		/// NodeClassName.
		/// </summary>
		private bool TryResolveNode(string name, int nameIndex, FacilityModel ownerFacility, FacilityModel facility, bool isFirst, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			ExternalNode node = ((IEnumerable<ExternalNode>)ownerFacility.GetObjects()).FirstOrDefault(n => NameComparer.NamesEqual(n.InstanceName, name) && (object)n.Parent == ownerFacility);
			if (node != null)
			{
				if (isFirst)
				{
					AddInstruction(new RunSpaceNode(facility, depth, null));
				}
				AddInstruction(new TransferPointElementNode(node, depth));
				result = new ResolveResult(nameIndex + 1, EvalCursor.FromSourceNode(node.NodeClassName));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Members of a schedule-kind scope; each name maps to one instruction and consumes the
		/// rest of the range.
		/// </summary>
		private bool TryResolveScheduleFunction(ExpressionParser.TokenRange range, Token2[] tokens, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.StartIndex < tokens.Length)
			{
				string name = tokens[range.StartIndex].Text;
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.NameName))
				{
					AddInstruction(new ScheduleValueFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.ValueName))
				{
					AddInstruction(new ScheduleLookupFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.NextValueName))
				{
					AddInstruction(new ScheduleInverseLookupFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.TimeOfNextValueName))
				{
					AddInstruction(new ScheduleUnitLookupFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.TimeUntilNextValueName))
				{
					AddInstruction(new ScheduleUnitInverseLookupFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.AverageValueName))
				{
					AddInstruction(new ScheduleRangeFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.MinimumValueName))
				{
					AddInstruction(new ScheduleSpanFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, PropertyNames.MaximumValueName))
				{
					AddInstruction(new ScheduleWindowFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Members of a token-kind scope. PrimaryToken, AssociatedObject and the seized-resource
		/// item members advance by one token and set a scope for chaining. The other members
		/// consume the rest of the range.
		/// </summary>
		private bool TryResolveTokenFunction(int index, ExpressionParser.TokenRange range, Token2[] tokens, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.StartIndex < tokens.Length)
			{
				string name = tokens[range.StartIndex].Text;
				if (NameComparer.NamesEqual(name, "PrimaryToken"))
				{
					AddInstruction(new PrimaryTokenFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(TokenDefinition.Resolve(context)));
					return true;
				}
				if (NameComparer.NamesEqual(name, "AssociatedObject"))
				{
					AddInstruction(new AssociatedObjectFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(FacilityModel.Get(context)));
					return true;
				}
				if (NameComparer.NamesEqual(name, "SequenceNumber"))
				{
					AddInstruction(new SequenceNumberFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.NamesEqual(name, "IDNumber"))
				{
					AddInstruction(new EntityTokens.IdNumberFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.NamesEqual(name, "Name"))
				{
					AddInstruction(new NameFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.NamesEqual(name, "ExecutionID"))
				{
					AddInstruction(new ExecutionIdFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.NamesEqual(name, "TimeStarted"))
				{
					AddInstruction(new TimeStartedFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.NamesEqual(name, "TimeInProcess"))
				{
					AddInstruction(new TimeInProcessFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				// SeizedResources followed by an identifier selects a sub-member. An unknown
				// sub-member returns false with result still default, so later resolvers continue.
				// Without a sub-member, the seized-resources value itself is emitted.
				if (NameComparer.NamesEqual(name, "SeizedResources"))
				{
					if (index < range.LastIndex && tokens[index + 1].Kind == ItemState.Member1)
					{
						index++;
						name = tokens[index].Text;
						if (NameComparer.NamesEqual(name, "NumberItems"))
						{
							AddInstruction(new SeizedResourcesNumberItemsFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						if (NameComparer.NamesEqual(name, "FirstItem"))
						{
							AddInstruction(new SeizedResourcesFirstItemFunction(depth, context));
							result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(FacilityModel.Get(context)));
							return true;
						}
						if (NameComparer.NamesEqual(name, "LastItem"))
						{
							AddInstruction(new SeizedResourcesLastItemFunction(depth, context));
							result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(FacilityModel.Get(context)));
							return true;
						}
						if (NameComparer.NamesEqual(name, "IndexOfItem"))
						{
							AddInstruction(new SeizedResourcesIndexOfItemFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						if (NameComparer.NamesEqual(name, "ItemAtIndex"))
						{
							AddInstruction(new SeizedResourcesItemAtIndexFunction(depth, context));
							result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(FacilityModel.Get(context)));
							return true;
						}
						if (NameComparer.NamesEqual(name, "Contains"))
						{
							AddInstruction(new SeizedResourcesContainsFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						if (NameComparer.NamesEqual(name, "CapacitySeizedOf"))
						{
							AddInstruction(new CapacitySeizedOfFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						if (NameComparer.NamesEqual(name, "AggregateEfficiency"))
						{
							AddInstruction(new AggregateEfficiencyFunction(depth));
							result = new ResolveResult(range.LastIndex + 1);
							return true;
						}
						return false;
					}
					else
					{
						AddInstruction(new SeizedResourcesFunction(depth));
						result = new ResolveResult(range.LastIndex + 1);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Members of a material-kind scope. Material and the inventory and site members set the
		/// scope to the first definition of the matching type in the context, so a further member
		/// can be chained; Quantity and LotID consume the rest of the range.
		/// </summary>
		private bool TryResolveMaterialFunction(int index, ExpressionParser.TokenRange range, Token2[] tokens, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.StartIndex < tokens.Length)
			{
				string name = tokens[range.StartIndex].Text;
				if (NameComparer.EqualsIgnoreCase(name, "Material"))
				{
					AddInstruction(new MaterialFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find(d => d.GetType() == typeof(MaterialElement))));
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "SourceInventory"))
				{
					AddInstruction(new SourceInventoryFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find(d => d.GetType() == typeof(InventoryElement2))));
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "SourceSiteObject"))
				{
					AddInstruction(new SourceSiteObjectFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(FixedDefinition.GetFromContext(context)));
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "DestinationInventory"))
				{
					AddInstruction(new DestinationInventoryFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find(d => d.GetType() == typeof(InventoryElement2))));
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "DestinationSiteObject"))
				{
					AddInstruction(new DestinationSiteObjectFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(FixedDefinition.GetFromContext(context)));
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "Quantity"))
				{
					AddInstruction(new QuantityFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "LotID"))
				{
					AddInstruction(new LotIdFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Lists found in the owner facility set the Deferred scope, the same cursor
		/// TryResolveState uses for list reference states.
		/// </summary>
		private bool TryResolveList(string name, int nameIndex, FacilityModel ownerFacility, FacilityModel facility, bool isFirst, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			ListDefinition list = ownerFacility.FindElementInFacility(name, ownerFacility);
			if (list != null)
			{
				if (isFirst)
				{
					AddInstruction(new RunSpaceNode(facility, depth, null));
				}
				AddInstruction(new ListReferenceNode(list, depth));
				result = new ResolveResult(nameIndex + 1, EvalCursor.Deferred);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A schedule reference uses the Skipped scope, the cursor also used for schedule-valued
		/// functions and properties.
		/// </summary>
		private bool TryResolveSchedule(string name, int nameIndex, FacilityModel ownerFacility, FacilityModel facility, bool isFirst, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			App.Experimentation.WorkSchedule schedule = FindSchedule(ownerFacility, name);
			if (schedule != null)
			{
				if (isFirst)
				{
					AddInstruction(new RunSpaceNode(facility, depth, null));
				}
				AddInstruction(new ScheduleReferenceNode(schedule, depth));
				result = new ResolveResult(nameIndex + 1, EvalCursor.Skipped);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Position members parse the token text as a PositionAccessor axis name, ignoring case.
		/// </summary>
		private bool TryResolvePosition(int index, ExpressionParser.TokenRange range, Token2[] tokens, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.StartIndex <= tokens.Length - 1 && Enum.TryParse<PositionAccessor.XorYorZorLatorLong>(tokens[range.StartIndex].Text, ignoreCase: true, out var axis))
			{
				AddInstruction(new PositionAccessor(depth, axis));
				result = new ResolveResult(Math.Min(++index, range.LastIndex + 1));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Members of a stock-quant-kind scope. Material and Entity set a scope for chaining; the
		/// rest consume the range.
		/// </summary>
		private bool TryResolveStockQuantFunction(int index, ExpressionParser.TokenRange range, Token2[] tokens, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.StartIndex < tokens.Length)
			{
				string name = tokens[range.StartIndex].Text;
				if (NameComparer.EqualsIgnoreCase(name, "IDNumber"))
				{
					AddInstruction(new App.Elements.IdNumberFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "Material"))
				{
					AddInstruction(new MaterialValueFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find(d => d.GetType() == typeof(MaterialElement))));
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "Quantity"))
				{
					AddInstruction(new StockQuantityFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "UnreservedQuantity"))
				{
					AddInstruction(new UnreservedQuantityFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "HitCount"))
				{
					AddInstruction(new HitCountFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "Entity"))
				{
					AddInstruction(new EntityFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(FacilityModel.Get(context)));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Members of a stock-requirement-kind scope. StockRequirement sets the Cancelled cursor,
		/// the same one GetResultScope uses for stock requirement references.
		/// </summary>
		private bool TryResolveStockRequirementFunction(int index, ExpressionParser.TokenRange range, Token2[] tokens, int depth, out ResolveResult result)
		{
			result = default(ResolveResult);
			if (range.StartIndex < tokens.Length)
			{
				string name = tokens[range.StartIndex].Text;
				if (NameComparer.EqualsIgnoreCase(name, "IDNumber"))
				{
					AddInstruction(new IdNumberFunction2(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "Type"))
				{
					AddInstruction(new TypeFunction(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "Quantity"))
				{
					AddInstruction(new QuantityFunction2(depth));
					result = new ResolveResult(range.LastIndex + 1);
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "StockQuant"))
				{
					AddInstruction(new StockQuantFunction(depth, context));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.FromSourceNode(ElementDefinitionBase.GetAllDefinitions(context).Find(d => d.GetType() == typeof(StockQuantDefinition))));
					return true;
				}
				if (NameComparer.EqualsIgnoreCase(name, "StockRequirement"))
				{
					AddInstruction(new StockRequirementFunction(depth));
					result = new ResolveResult(Math.Min(++index, range.LastIndex + 1), EvalCursor.Cancelled);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Emits pending operators from the top while their precedence is at least the given value;
		/// unary operators need a strictly greater one. Equal binary operators therefore pop and
		/// group left to right, while a second unary operator of the same precedence stacks on the
		/// first and both apply right to left. A call with ones digit 9 and too few parameters
		/// stops with its error.
		/// </summary>
		private string PopOperators(int precedence)
		{
			for (int i = operatorStack.Count - 1; i >= 0; i--)
			{
				ExpressionNode pending = operatorStack[i];
				bool pop = pending.GetPrecedence() >= precedence;
				if (pending.IsUnary)
				{
					pop = pending.GetPrecedence() > precedence;
				}
				if (!pop)
				{
					break;
				}
				operatorStack.RemoveAt(i);
				Math.DivRem(pending.GetPrecedence(), 10, out var remainder);
				// DivRem yields the ones digit of the precedence; the argument check applies only
				// when that digit is 9 and the node counts parameters.
				if (remainder == 9 && pending is IParameterCounter counter && counter.ParameterCount < counter.NumberRequiredParameters)
				{
					return (counter as IArgumentValidation)?.TooFewParametersMessage ?? ResourceStrings.TooFewParameters();
				}
				// The node is told its final output position before it is appended.
				pending.NotifyAddedToInstructionStackAt(instructions.Count);
				instructions.Add(pending);
				stackDepth += pending.GetStackEffect();
			}
			return null;
		}

		/// <summary>
		/// Level-0 instructions are operands: they go straight to the output and raise stackDepth.
		/// Anything else is an operator: pending operators that bind at least as tightly are
		/// emitted first, then it waits on the stack until its right side is complete. For example,
		/// with a binary operator of precedence p pending, a new one of precedence p emits the old
		/// one first.
		/// </summary>
		private string AddInstruction(ExpressionNode instruction)
		{
			if (instruction.GetPrecedence() % 10 == 0)
			{
				instructions.Add(instruction);
				stackDepth += instruction.GetStackEffect();
				if (stackDepth > maxStackDepth)
				{
					maxStackDepth = stackDepth;
				}
			}
			else
			{
				string error = PopOperators(instruction.GetPrecedence());
				if (error != null)
				{
					return error;
				}
				operatorStack.Add(instruction);
			}
			return null;
		}
	}

	/// <summary>
	/// Holds the postfix instructions, the tokens they came from and a precomputed constant.
	/// Evaluation runs the instructions on a value stack unless the constant applies. ToString
	/// rebuilds infix text from the instructions, and the Makes…Reference queries scan the
	/// instructions and their nested expressions.
	/// </summary>
	private class CompiledExpression : IExpressionEvaluator
	{
		private struct InfixToken
		{
			/// <summary>
			/// A rendered operand and the precedence of the instruction that produced it, used to
			/// decide how many bracket pairs it needs.
			/// </summary>
			public string text;

			public int precedence;
		}

		private readonly ExpressionNode[] instructions;

		private readonly int maxStackDepth;

		private readonly Token2[] tokens;

		/// <summary>
		/// Constant computed once at construction, or ExpressionValue.AnyValue when the
		/// instructions must run.
		/// </summary>
		private readonly ExpressionValue staticValue;

		/// <summary>
		/// Reusable token list for ToString's reparse, one per thread.
		/// </summary>
		[ThreadStatic]
		private static List<Token2> tokenBuffer;

		/// <summary>
		/// Null until HasDynamicReferences is first read, then holds the computed answer.
		/// </summary>
		private bool? hasDynamicReferences;

		public double StaticValue
		{
			get
			{
				// NaN is returned for any constant that is not a number, and for expressions with
				// no constant.
				ExpressionValue value = GetStaticValue(null);
				if (value.ResultType == ExpressionResultType.Number)
				{
					return value.GetNumber();
				}
				return double.NaN;
			}
		}

		public string StringValue
		{
			get
			{
				ExpressionValue value = GetStaticValue(null);
				if (value.ResultType == ExpressionResultType.String)
				{
					return value.GetString();
				}
				return null;
			}
		}

		public Table2 TableValue
		{
			get
			{
				ExpressionValue value = GetStaticValue(null);
				if (value.ResultType == ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference)
				{
					return value.GetTableRef().GetTable();
				}
				return null;
			}
		}

		string IExpressionEvaluator.DisplayString => StringValue;

		Table2 IExpressionEvaluator.DisplayTable => TableValue;

		public EvalCursor EndingScope
		{
			get
			{
				if (instructions != null)
				{
					// The last instruction's Scope is the scope the whole expression ends in.
					return instructions[instructions.Length - 1].Scope;
				}
				return EvalCursor.NullSource;
			}
		}

		public bool HasDynamicReferences
		{
			get
			{
				if (!hasDynamicReferences.HasValue)
				{
					bool value = false;
					if (instructions != null)
					{
						// True when any instruction has Classification Option3; the answer is
						// stored after the first scan.
						foreach (ExpressionNode instruction in instructions)
						{
							if (instruction.Classification == DisplayMode.Option3)
							{
								value = true;
								break;
							}
						}
					}
					hasDynamicReferences = value;
				}
				return hasDynamicReferences.Value;
			}
		}

		public bool NeedsFixups
		{
			get
			{
				foreach (ExpressionNode instruction in instructions)
				{
					// Each instruction's nested Expressions are checked as well, which covers
					// argument lists that CompileArguments compiled separately.
					if (instruction.NeedsFixups || instruction.Expressions.Any(e => e.NeedsFixups))
					{
						return true;
					}
				}
				return false;
			}
		}

		public CompiledExpression(ExpressionNode[] instructions, int maxStackDepth, Token2[] tokens, int start, int end)
		{
			this.instructions = instructions;
			this.maxStackDepth = maxStackDepth;
			this.tokens = tokens;
			// The constant is computed from the instruction array before the token copy below.
			staticValue = ComputeStaticValue(this.instructions);
			// A sub-range gets its own copy of only its tokens, matching what ToString reparses.
			// For example, start 3 and end 5 copy three tokens to indexes 0 to 2.
			if (start != 0 || end != tokens.Length - 1)
			{
				this.tokens = new Token2[end - start + 1];
				for (int i = start; i <= end; i++)
				{
					this.tokens[i - start] = tokens[i];
				}
			}
		}

		public override string ToString()
		{
			return ToStringWithHighlightedInstructions(null);
		}

		/// <summary>
		/// Walks the postfix array with a string stack. Each instruction renders itself, pulling
		/// operands through the callback, and pushes its text with its precedence. An operand whose
		/// tens digit exceeds the consumer's gets that many bracket pairs, one fewer for calls,
		/// whose own brackets count. Example: operand precedence 10 consumed by precedence 3 gets
		/// 10/10 − 3/10 = 1 pair. The highlighted instruction's text is emphasised.
		/// </summary>
		public string ToStringWithHighlightedInstructions(ExpressionNode instructionsToHighlight)
		{
			Stack<InfixToken> stack = new Stack<InfixToken>();
			for (int index = 0; index < instructions.Length; index++)
			{
				ExpressionNode instruction = instructions[index];
				string text = instruction.ToInfixString(() =>
				{
					InfixToken operand = stack.Pop();
					int parens = operand.precedence / 10 - instruction.GetPrecedence() / 10;
					if (instruction is IParameterCounter)
					{
						parens--;
					}
					if (parens > 0)
					{
						return string.Format("{0}{1}{2}", new string('(', parens), operand.text, new string(')', parens));
					}
					return operand.text;
				}, instructionsToHighlight);
				// An instruction that renders to null adds nothing to the text.
				if (text == null)
				{
					continue;
				}
				if (instructionsToHighlight != null && instruction.Equals(instructionsToHighlight))
				{
					text = CsvEscaping.Emphasize(text);
				}
				stack.Push(new InfixToken
				{
					text = text,
					precedence = instruction.GetPrecedence()
				});
			}
			if (stack.Count > 0)
			{
				InfixToken top = stack.Peek();
				string result = top.text;
				// The final text is wrapped according to the top entry's own tens digit, restoring
				// brackets around a whole expression that sat inside a group.
				int parens = top.precedence / 10;
				if (parens > 0)
				{
					result = new string('(', parens) + stack.Peek().text + new string(')', parens);
				}
				// The field holds null while the buffer is in use, so a nested call on the same
				// thread allocates its own list instead of clearing this one; it is put back
				// afterwards.
				List<Token2> buffer = tokenBuffer ?? new List<Token2>();
				buffer.Clear();
				tokenBuffer = null;
				ParsedPath parsed = ExpressionParser.Parse(result, buffer);
				// If the rebuilt text parses to tokens equivalent to the stored ones, it is
				// replaced by the renderer's form of those parsed tokens.
				if (parsed.GetTokens() != null && ExpressionParser.AreEquivalent(tokens, parsed.GetTokens()))
				{
					result = ExpressionParser.Render(parsed.GetTokens(), 0, parsed.GetTokens().Length - 1);
				}
				tokenBuffer = buffer;
				return result;
			}
			return string.Empty;
		}

		public ExpressionValue GetExpressionValue(IRunSpaceContext state, ObjectRunSpace objectRunSpace, ElementRunSpace scopedExpressionOwner, UnitType unitTypeFromPropertyStep, int unitIndex, UnitConversionsSet localParameters, bool evaluationFlag, IRuleReporter errorReporter)
		{
			return Evaluate(state, objectRunSpace, scopedExpressionOwner, null, unitTypeFromPropertyStep, unitIndex, localParameters, evaluationFlag, errorReporter);
		}

		public ExpressionValue GetForeignExpressionValue(IRunSpaceContext state, ObjectRunSpace objectRunSpace, ElementRunSpace scopedExpressionOwner, ElementRunSpace foreignScopedExpressionOwner, UnitType unitTypeFromPropertyStep, int unitIndex, UnitConversionsSet localParameters, bool evaluationFlag, IRuleReporter errorReporter)
		{
			return Evaluate(state, objectRunSpace, scopedExpressionOwner, foreignScopedExpressionOwner, unitTypeFromPropertyStep, unitIndex, localParameters, evaluationFlag, errorReporter);
		}

		/// <summary>
		/// With no unit conversion requested, a precomputed constant is returned without running
		/// anything. Otherwise the instructions run in order on a pooled stack. Each Execute moves
		/// the stack pointer and returns a handle whose value is added to the loop index, which is
		/// how an instruction can jump ahead. The result is stack[0], converted from base units
		/// when numeric.
		/// </summary>
		private ExpressionValue Evaluate(IRunSpaceContext state, ObjectRunSpace objectRunSpace, ElementRunSpace scopedExpressionOwner, ElementRunSpace foreignScopedExpressionOwner, UnitType unitTypeFromPropertyStep, int unitIndex, UnitConversionsSet localParameters, bool evaluationFlag, IRuleReporter errorReporter)
		{
			if (instructions == null)
			{
				// 0.0 converts implicitly to ExpressionValue.
				return 0.0;
			}
			if (unitTypeFromPropertyStep == UnitType.Unspecified)
			{
				ExpressionValue value = GetStaticValue(objectRunSpace);
				if (value.ResultType != ExpressionResultType.Any)
				{
					return value;
				}
			}
			if (errorReporter == null)
			{
				// A null reporter is rejected only after the constant path, so constant
				// expressions evaluate without one.
				throw new ArgumentNullException("errorReporter", "ExpressionEvaluator->GetValueOfExpression() - Invalid null 'errorReporter' argument.");
			}
			SimulationRun run = VariateStreamResolver.ResolveStreamSet(objectRunSpace, state);
			int? currentInstruction = null;
			InstructionErrorReporter reporter = new InstructionErrorReporter(errorReporter, this);
			// An InstructionErrorReporter passed in is used as is instead of being wrapped again.
			if (errorReporter is InstructionErrorReporter)
			{
				reporter = (InstructionErrorReporter)errorReporter;
			}
			// The stack holds at least as many slots as there are instructions, even when
			// maxStackDepth is smaller.
			int stackSize = Math.Max(maxStackDepth, instructions.Length);
			// With a simulation run, the stack comes from its pool and is returned in finally;
			// without one, a fresh array is used.
			ExpressionValue[] stack = ((run != null) ? run.AcquireExpressionStack(stackSize, state, objectRunSpace, reporter) : new ExpressionValue[stackSize]);
			try
			{
				int stackPointer = 0;
				for (int i = 0; i < instructions.Length; i++)
				{
					reporter.SetCurrentInstruction(instructions[i]);
					currentInstruction = i;
					Handle handle = instructions[i].Execute(objectRunSpace, state, scopedExpressionOwner, foreignScopedExpressionOwner, ref stackPointer, stack, unitTypeFromPropertyStep, unitIndex, localParameters, evaluationFlag, reporter);
					i += handle.GetValue();
				}
			}
			catch (ExpressionException ex)
			{
				// An ExpressionException is reported against the instruction that was running,
				// using its message, and the loop stops; stack[0] is still returned below.
				reporter.SetCurrentInstruction(instructions[currentInstruction.Value]);
				reporter.ReportError(ex.Message, state, objectRunSpace, foreignScopedExpressionOwner);
			}
			finally
			{
				run?.ReleaseExpressionStack(stack);
			}
			if (stack[0].ResultType == ExpressionResultType.Number)
			{
				// Numeric results are converted from base units to the requested unit type and
				// index, using the run's unit conversions when a run exists.
				return new ExpressionValue(UnitConverter.ConvertFromBase(unitTypeFromPropertyStep, unitIndex, (IUnitFilterSource)run?.GetUnitConversions(), stack[0].GetNumber()));
			}
			return stack[0];
		}

		/// <summary>
		/// Each Makes…Reference query is true when any instruction, or any expression nested in an
		/// instruction, references the given item, and false when there are no instructions.
		/// </summary>
		public bool MakesElementReference(Element element)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesElementReference(element) || instruction.Expressions.Any(e => e.MakesElementReference(element)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesPropertyReference(PropertyDefinition property)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesPropertyReference(property) || instruction.Expressions.Any(e => e.MakesPropertyReference(property)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesPropertyReference(string propertyName, Type expectedType)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesPropertyReference(propertyName, expectedType) || instruction.Expressions.Any(e => e.MakesPropertyReference(propertyName, expectedType)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesStateReference(StateVariable2 state)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesStateReference(state) || instruction.Expressions.Any(e => e.MakesStateReference(state)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesListReference(ListDefinition list)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesListReference(list) || instruction.Expressions.Any(e => e.MakesListReference(list)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesTableReference(Table2 table)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesTableReference(table) || instruction.Expressions.Any(e => e.MakesTableReference(table)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesLookupTableReference(UserFunctionTable function)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesLookupTableReference(function) || instruction.Expressions.Any(e => e.MakesLookupTableReference(function)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesChangeoverMatrixReference(ChangeoverMatrix2 matrix)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesChangeoverMatrixReference(matrix) || instruction.Expressions.Any(e => e.MakesChangeoverMatrixReference(matrix)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesTokenDefinitionReference(TokenDefinition tokenDefinition)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesTokenDefinitionReference(tokenDefinition) || instruction.Expressions.Any(e => e.MakesTokenDefinitionReference(tokenDefinition)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesObjectDefinitionReference(FacilityModel definition)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesObjectDefinitionReference(definition) || instruction.Expressions.Any(e => e.MakesObjectDefinitionReference(definition)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesExpressionFunctionReference(ExpressionFunctionItem function)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesExpressionFunctionReference(function) || instruction.Expressions.Any(e => e.MakesExpressionFunctionReference(function)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesInputParameterReference(InputParameter2 parameter)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesInputParameterReference(parameter) || instruction.Expressions.Any(e => e.MakesInputParameterReference(parameter)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesElementFunctionReference(string functionName)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesElementFunctionReference(functionName) || instruction.Expressions.Any(e => e.MakesElementFunctionReference(functionName)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesTransferPointReference(ExternalNode node)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesTransferPointReference(node) || instruction.Expressions.Any(e => e.MakesTransferPointReference(node)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool MakesScheduleReference(App.Experimentation.WorkSchedule schedule)
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.MakesScheduleReference(schedule) || instruction.Expressions.Any(e => e.MakesScheduleReference(schedule)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool RequiresRunSpaceToEvaluate()
		{
			if (instructions != null)
			{
				foreach (ExpressionNode instruction in instructions)
				{
					if (instruction.RequiresRunSpaceToEvaluate() || instruction.Expressions.Any(e => e.RequiresRunSpaceToEvaluate()))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Collects from every instruction and its nested expressions; nothing is collected when
		/// there are no instructions.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector results)
		{
			if (instructions == null)
			{
				return;
			}
			foreach (ExpressionNode instruction in instructions)
			{
				instruction.CollectReferencedObjects(results);
				foreach (IExpressionEvaluator expression in instruction.Expressions)
				{
					expression.CollectReferencedObjects(results);
				}
			}
		}

		/// <summary>
		/// True only for the exact two-instruction shape of a RunSpaceNode followed by an
		/// ElementReferenceExpression whose element is a property of type TProperty. The first type
		/// is matched exactly, not by subclass.
		/// </summary>
		public bool IsSimpleParentPropertyReference<TProperty>() where TProperty : PropertyDefinition
		{
			if (instructions != null && instructions.Length == 2 && instructions[0].GetType() == typeof(RunSpaceNode))
			{
				if (instructions[1] is ElementReferenceExpression reference && PropertyInstance.IsOfType<TProperty>(reference.Element))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same check for the three-instruction shape RunSpaceNode, TableReference,
		/// ElementReferenceExpression.
		/// </summary>
		public bool IsSimpleTablePropertyReference<TProperty>(Table2 table) where TProperty : PropertyDefinition
		{
			if (instructions != null && instructions.Length == 3 && instructions[0].GetType() == typeof(RunSpaceNode) && instructions[1].GetType() == typeof(TableReference))
			{
				if (instructions[2] is ElementReferenceExpression reference && PropertyInstance.IsOfType<TProperty>(reference.Element))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A table-valued constant is copied and bound to the caller's run space, so the shared
		/// staticValue itself is never changed.
		/// </summary>
		private ExpressionValue GetStaticValue(ObjectRunSpace runSpace)
		{
			if (staticValue.ResultType == ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference)
			{
				RowReferenceInfo rowReference = staticValue.GetTableRef().Copy();
				rowReference.SetRunSpace(runSpace);
				return new ExpressionValue(rowReference);
			}
			return staticValue;
		}

		/// <summary>
		/// Recognises instruction shapes whose value is known without running: a lone number, color
		/// or string literal; a RunSpaceNode plus a TableReference to a bare table; and three
		/// number literals followed by ColorFromRgb. Everything else returns AnyValue, which makes
		/// Evaluate run the instructions.
		/// </summary>
		private static ExpressionValue ComputeStaticValue(ExpressionNode[] instructions)
		{
			if (instructions != null)
			{
				if (instructions.Length == 1)
				{
					if (instructions[0] is NumberLiteralNode numberNode)
					{
						return numberNode.GetValue();
					}
					if (instructions[0] is ColorConstant colorNode)
					{
						// A color constant is stored as its ARGB integer, held as a number.
						return (double)colorNode.GetColor().ToArgb();
					}
					if (instructions[0] is StringLiteralNode stringNode)
					{
						return new ExpressionValue(stringNode.GetText());
					}
				}
				else if (instructions.Length == 2)
				{
					if (instructions[0] is RunSpaceNode && instructions[1] is TableReference tableReference)
					{
						Table2 table = tableReference.BareTable;
						if (table != null)
						{
							// A bare table gives a row reference whose other arguments are null;
							// GetStaticValue binds the run space at each use.
							return new ExpressionValue(new RowReferenceInfo(table, null, null, null));
						}
					}
				}
				else if (instructions.Length == 4 && instructions[3] is ColorFromRgb)
				{
					double? red = (instructions[0] as NumberLiteralNode)?.GetValue();
					double? green = (instructions[1] as NumberLiteralNode)?.GetValue();
					double? blue = (instructions[2] as NumberLiteralNode)?.GetValue();
					if (red.HasValue && green.HasValue && blue.HasValue)
					{
						// The components are truncated to int. A component outside 0–255 is left to
						// the instruction, which reports it when the expression runs.
						int r = (int)red.Value;
						int g = (int)green.Value;
						int b = (int)blue.Value;
						// Example: components 255, 128 and 0 pass the range check and fold to the
						// ARGB value of that opaque color.
						if (r >= 0 && r <= 255 && g >= 0 && g <= 255 && b >= 0 && b <= 255)
							return (double)System.Drawing.Color.FromArgb(r, g, b).ToArgb();
					}
				}
			}
			return ExpressionValue.AnyValue;
		}
	}
}
