using Dorvetec;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AddInContexts;
using AggregateInstructions;
using App.Bindings;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Csv;
using Engine;
using StepDefinitions;
using Targets;

namespace AggregateInstructions
{
    /// <summary>
    /// This instruction removes any whitespace from the beginning and end of a string.
    /// 
    /// 	ResultType = String(StringType = String)
    /// 	ParameterCount = 1
    /// 	Usage: string.Trim(...)
    /// 
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.String, "Trim")]
    class TrimInstruction : FunctionNode
    {
        /// <summary>
        /// Constructor for Trim instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public TrimInstruction(int instructionId)
            : base(instructionId)
        {
            // One operand in, one result out, so the net stack effect is zero.
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        /// <summary>
        /// Executes the appropriate result for this instruction
        /// </summary>
        /// <param name="objectRunSpace">The run space for this execution</param>
        /// <param name="tokenRunSpace">The token instancce run space for this execution</param>
        /// <param name="valueStack">The value stack for this execution</param>
        /// <returns>Next num instruction to execute</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // The operand stays in place: its slot is overwritten with the trimmed result, so the
            // stack depth is unchanged, matching the stack effect of zero.
            int index1 = stackPointer - 1;

            // Pop and replace the operands
            valueStack[index1] = new ExpressionValue(valueStack[index1].GetString().Trim());

            return Handle.Zero;
        }
    }

    /// <summary>
    /// This instruction creates an empty string.
    /// 
    /// 	ResultType = String(StringType = String)
    /// 	ParameterCount = 0
    /// 	Usage: String.Empty
    /// 
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.String, "Empty")]
    class EmptyStringInstruction : SimpleNode //EMPTY
    {
        /// <summary>
        /// Constructor for Empty instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public EmptyStringInstruction(int instructionId)
        {
            // Precedence is the instruction id scaled by ten; the same scheme appears in the other
            // nodes, with a small offset added for operators.
            SetPrecedence(instructionId * 10);
            SetStackEffect(1);
        }

        /// <summary>
        /// Executes the appropriate result for this instruction
        /// </summary>
        /// <param name="objectRunSpace">The run space for this execution</param>
        /// <param name="tokenRunSpace">The token instance run space for this execution</param>
        /// <param name="valueStack">The value stack for this execution</param>
        /// <returns>Next num instruction to execute</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Push the result
            valueStack[stackPointer++] = new ExpressionValue(string.Empty);

            return Handle.Zero;
        }

        /// <summary>
        /// Returning false marks this constant as computable without a run space, since it only
        /// pushes an empty string.
        /// </summary>
        public override bool RequiresRunSpaceToEvaluate()
        {
            return false;
        }
    }

    /// <summary>
    /// This instruction substitutes all occurrences of a string with another.
    /// 
    /// 	ResultType = String(StringType = String)
    /// 	ParameterCount = 3
    /// 	Usage: string.Replace(...)
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.String, "Replace")]
    class ReplaceInstruction : FunctionNode //Replace
    {
        /// <summary>
        /// Constructor for Replace instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public ReplaceInstruction(int instructionId)
            : base(instructionId)
        {
            // Three operands are consumed and one result remains, so the net stack effect is -2.
            requiredParameterCount = 3;
            SetStackEffect(-2);
        }

        /// <summary>
        /// Executes the appropriate result for this instruction
        /// </summary>
        /// <param name="objectRunSpace">The run space for this execution</param>
        /// <param name="tokenRunSpace">The token instance run space for this execution</param>
        /// <param name="valueStack">The value stack for this execution</param>
        /// <returns>Next num instruction to execute</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Pop the parameters
            stackPointer = stackPointer - 2;
            // After dropping two slots, index points at the replacement string, index - 1 at the
            // search text and index - 2 at the source string, which also receives the result. For
            // a stack of [s, old, new] with stackPointer 3, stackPointer becomes 1 and index
            // becomes 2.
            int index = stackPointer + 1;

            // string.Replace throws ArgumentException when the text to find is empty, and that
            // case is reported here. If the exception is caught, the source string stays in its
            // slot unchanged.
            try
            {
                // find all matches and replace
                valueStack[index - 2] = new ExpressionValue(valueStack[index - 2].GetString().Replace(valueStack[index - 1].GetString(), valueStack[index].GetString()));
            }
            catch (ArgumentException)
            {
                errorReporter.ReportError(ResourceStrings.mo(), tokenRunSpace, objectRunSpace, tokenRun);
            }

            return Handle.Zero;
        }
    }

    /// <summary>
    /// This instruction converts a string to all caps.
    /// 
    /// 	ResultType = String(StringType = String)
    /// 	ParameterCount = 1
    /// 	Usage: string.ToUpper(...)
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.String, "ToUpper")]
    class ToUpperInstruction : FunctionNode //ToUpper
    {
        /// <summary>
        /// At most two parameters are accepted: the string, and an optional flag that selects the
        /// current culture.
        /// </summary>
        private const int MaxParameterCount = 2;

        /// <summary>
        /// Constructor for ToUpper instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public ToUpperInstruction(int instructionId)
            : base(instructionId)
        {
            // The instruction starts with one parameter and an effect of +1. Each call to
            // IncrementParameterCount lowers the effect by one, so after the first parameter is
            // counted it is 0, and after the optional second it is -1.
            requiredParameterCount = 1;
            SetStackEffect(1);
        }

        /// <summary>
        /// Called once for each parsed parameter. It returns an error message once the count passes
        /// MaxParameterCount, and null when the parameter is accepted.
        /// </summary>
        public override string IncrementParameterCount()
        {
            parameterCount++;

            if (parameterCount > MaxParameterCount)
            {
                return ResourceStrings.nE();
            }
            else
            {
                // requiredParameterCount follows the parsed count, which tells Execute whether the
                // culture flag was supplied.
                requiredParameterCount = parameterCount;

                int stackEffect = GetStackEffect();

                SetStackEffect(stackEffect - 1);

                return null;
            }
        }

        /// <summary>
        /// Executes the appropriate result for this instruction
        /// </summary>
        /// <param name="objectRunSpace">The run space for this execution</param>
        /// <param name="tokenRunSpace">The token instance run space for this execution</param>
        /// <param name="valueStack">The value stack for this execution</param>
        /// <returns>Next num instruction to execute</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            bool useLocalCulture = false;

            // The culture flag sits on top of the string, so it has to be popped first. Any number
            // above zero selects the current culture; zero, negative values and NaN select the
            // invariant culture.
            if (requiredParameterCount > 1)
            {
                useLocalCulture = valueStack[--stackPointer].GetNumber() > 0.0;
            }

            var cultureInfo = useLocalCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;

            // After the optional flag has been popped, the string is the top element, and it is
            // overwritten in place.
            int index = stackPointer - 1;
            // Pop the parameters and push the result
            valueStack[index] = new ExpressionValue(valueStack[index].GetString().ToUpper(cultureInfo));

            return Handle.Zero;
        }
    }

    /// <summary>
    /// This instruction converts a string to all lowercase.
    /// 
    /// 	ResultType = String(StringType = String)
    /// 	ParameterCount = 1
    /// 	Usage: string.ToLower(...)
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.String, "ToLower")]
    class ToLowerInstruction : FunctionNode //ToLower
    {
        /// <summary>
        /// Same optional culture flag as ToUpper, with the same limit of two parameters.
        /// </summary>
        private const int MaxParameterCount = 2;

        /// <summary>
        /// Constructor for ToLower instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public ToLowerInstruction(int instructionId)
            : base(instructionId)
        {
            requiredParameterCount = 1;
            SetStackEffect(1);
        }

        /// <summary>
        /// Each accepted parameter lowers the stack effect by one. The third parameter is rejected
        /// with the error message.
        /// </summary>
        public override string IncrementParameterCount()
        {
            parameterCount++;

            if (parameterCount > MaxParameterCount)
            {
                return ResourceStrings.nE();
            }
            else
            {
                requiredParameterCount = parameterCount;

                int stackEffect = GetStackEffect();

                SetStackEffect(stackEffect - 1);

                return null;
            }
        }

        /// <summary>
        /// Executes the appropriate result for this instruction
        /// </summary>
        /// <param name="objectRunSpace">The run space for this execution</param>
        /// <param name="tokenRunSpace">The token instance run space for this execution</param>
        /// <param name="valueStack">The value stack for this execution</param>
        /// <returns>Next num instruction to execute</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            bool useLocalCulture = false;

            // The flag is popped before the string is read. Only a value above zero selects
            // CultureInfo.CurrentCulture.
            if (requiredParameterCount > 1)
            {
                useLocalCulture = valueStack[--stackPointer].GetNumber() > 0.0;
            }

            var cultureInfo = useLocalCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;

            int index = stackPointer - 1;

            // Pop the parameters and push the result
            valueStack[index] = new ExpressionValue(valueStack[index].GetString().ToLower(cultureInfo));

            return Handle.Zero;
        }
    }

    /// <summary>
    /// Base class for the regular expression string functions.
    /// 
    /// 	Usage: String.RegEx.Name(...)
    /// </summary>
    abstract class RegexFunctionBase : FunctionNode
    {
        /// <summary>
        /// Constructor for a regular expression function.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        /// <param name="name">Name of the function</param>
        /// <param name="count">Number of parameters of the function</param>
        public RegexFunctionBase(int instructionId, string name, int count)
            : base(instructionId)
        {
            // The infix text is built from the name rather than taken from an attribute, so each
            // subclass appears as String.RegEx.<name> in errors and in printed expressions.
            InfixText = "String.RegEx." + name;
            requiredParameterCount = count;
            // count operands in and one result out. With count 3 the stack effect is -2.
            SetStackEffect(1 - count);
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            // Without parameters only the qualified name is printed, with no parentheses.
            if (ParameterCount <= 0)
            {
                return InfixText;
            }

            // popFunc yields operands from last to first, so the list is reversed to print them in
            // source order. Three operands a, b, c are popped as c, b, a and printed as "(a,b,c)".
            return string.Format("{0}({1})", InfixText, string.Join(",", Enumerable.Reverse(SequenceHelper.A<string>(() => popFunc(), ParameterCount))));
        }
    }
}

namespace App.Tokens
{
    /// <summary>
    /// This instruction checks to see if the string contains a regular expression.
    /// 
    /// 	ResultType = Bool(StringType = String)
    /// 	ParameterCount = 2
    /// 	Usage: string.RegEx.Contains(...)
    /// </summary>
    class RegexContains : RegexFunctionBase //RegEx.Contains
    {
        /// <summary>
        /// Constructor for Contains instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public RegexContains(int instructionId)
            : base(instructionId, "Contains", 2)
        {
        }

        /// <summary>
        /// Operands are the input string followed by the pattern. The result, 1.0 or 0.0, replaces
        /// the input string.
        /// </summary>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Pop the parameters
            stackPointer = stackPointer - 1;
            // The pattern is now at stackPointer and the input is at index, one slot below it.
            int index = stackPointer - 1;

            // The five-second timeout bounds the run time of a costly pattern. Invalid patterns
            // throw ArgumentException and are reported together with the message.
            // RegexMatchTimeoutException is caught alongside ArgumentException, so a timeout is reported
            // here as well. On error, the input string stays in the result slot.
            try
            {
                // Pop the operands
                valueStack[index] = (ExpressionValue)(Regex.IsMatch(valueStack[index].GetString(), valueStack[stackPointer].GetString(), RegexOptions.None, TimeSpan.FromSeconds(5)) ? 1.0 : 0.0);
            }
            catch (Exception ae) when (ae is ArgumentException || ae is RegexMatchTimeoutException)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.mO(), InfixText, ae.Message), tokenRunSpace, objectRunSpace, tokenRun);
            }

            return Handle.Zero;
        }
    }

    /// <summary>
    /// This instruction replaces all regular expressions within a string.
    /// 
    /// 	ResultType = String(StringType = String)
    /// 	ParameterCount = 3
    /// 	Usage: string.RegEx.Replace(...)
    /// </summary>
    class RegexReplace : RegexFunctionBase //RegEx.Replace
    {
        /// <summary>
        /// Constructor for Replace instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public RegexReplace(int instructionId)
            : base(instructionId, "Replace", 3)
        {
        }

        /// <summary>
        /// Operands are the input, the pattern and the replacement, in that order. The result
        /// replaces the input.
        /// </summary>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Pop the parameters
            stackPointer = stackPointer - 2;
            // index is the input slot; index + 1 holds the pattern and index + 2 the replacement.
            // Both of those slots lie above the new stack pointer.
            int index = stackPointer - 1;

            // Pattern errors arrive as ArgumentException and timeouts as RegexMatchTimeoutException. The input string is
            // left in place when either happens.
            try
            {
                valueStack[index] = new ExpressionValue(Regex.Replace(valueStack[index].GetString(), valueStack[index + 1].GetString(), valueStack[index + 2].GetString(), RegexOptions.None, TimeSpan.FromSeconds(5)));
            }
            catch (Exception ae) when (ae is ArgumentException || ae is RegexMatchTimeoutException)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.mO(), InfixText, ae.Message), tokenRunSpace, objectRunSpace, tokenRun);
            }

            return Handle.Zero;
        }
    }

}

namespace AggregateInstructions
{
    /// <summary>
    /// This instruction puts a newline onto the stack.
    /// 
    /// 	ResultType = String(StringType = String)
    /// 	ParameterCount = 0
    /// 	Usage: String.NewLine
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.String, "NewLine")]
    class NewLineInstruction : SimpleNode //NewLine
    {
        /// <summary>
        /// Constructor for NewLine instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public NewLineInstruction(int instructionId)
        {
            // Same precedence scheme as the Empty constant. It pushes one value.
            SetPrecedence(instructionId * 10);
            SetStackEffect(1);
        }

        /// <summary>
        /// Executes the appropriate result for this instruction
        /// </summary>
        /// <param name="objectRunSpace">The run space for this execution</param>
        /// <param name="tokenRunSpace">The token instance run space for this execution</param>
        /// <param name="valueStack">The value stack for this execution</param>
        /// <returns>Next num instruction to execute</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Push the result
            valueStack[stackPointer++] = new ExpressionValue(Environment.NewLine);

            return Handle.Zero;
        }

        /// <summary>
        /// Environment.NewLine does not depend on the run space, so this instruction can be
        /// evaluated without one.
        /// </summary>
        public override bool RequiresRunSpaceToEvaluate()
        {
            return false;
        }
    }

    /// <summary>
    /// Compares two sequence numbers.
    /// 
    /// 	ResultType = Integer(StringType = String)
    /// 	ParameterCount = 2
    /// 	Usage: string.CompareSequenceNumbers(...)
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.String, "CompareSequenceNumbers")]
    class SequenceNumberCompare : FunctionNode
    {
        /// <summary>
        /// Constructor for CompareSequenceNumbers instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public SequenceNumberCompare(int instructionId) : base(instructionId)
        {
            // Two operands in and one result out.
            this.requiredParameterCount = 2;
            this.SetStackEffect(-1);
        }

        /// <summary>
        /// Executes the appropriate result for this instruction
        /// </summary>
        /// <param name="objectRunSpace">The run space for this execution</param>
        /// <param name="tokenRunSpace">The token instance run space for this execution</param>
        /// <param name="valueStack">The value stack for this execution</param>
        /// <returns>Next num instruction to execute</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Pop the parameters
            stackPointer = stackPointer - 1;
            // The first sequence number is at index and the second at stackPointer. The result,
            // passed through CompareTo, goes into the first slot.
            int index = stackPointer - 1;

            // Pop the operands
            var str1 = NameParser.A(valueStack[index].GetString());
            // Both strings go through NameParser.A before they are parsed as sequence numbers.
            var str2 = NameParser.A(valueStack[stackPointer].GetString());

            // Convert first token instance
            if (!SequenceNumber.TryParse(str1, out var toBeCompared, out string errorMessage))
            {
                // The failure is reported, but execution continues and still compares whatever
                // TryParse left in toBeCompared.
                errorReporter.ReportError(errorMessage, tokenRunSpace, objectRunSpace, tokenRun);
            }

            // Convert second token instance
            if (!SequenceNumber.TryParse(str2, out SequenceNumber other, out errorMessage))
            {
                errorReporter.ReportError(errorMessage, tokenRunSpace, objectRunSpace, tokenRun);
            }

            // Push the result
            valueStack[index] = (ExpressionValue)(double)toBeCompared.CompareTo(other);

            return Handle.Zero;
        }
    }

    /// <summary>
    /// Base class for the json string functions.
    /// 
    /// 	Usage: String.Json.Name(...)
    /// </summary>
    abstract class JsonFunctionBase : FunctionNode
    {
        /// <summary>
        /// Constructor for a json function.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        /// <param name="name">Name of the function</param>
        /// <param name="count">Number of parameters of the function</param>
        public JsonFunctionBase(int instructionId, string name, int count)
            : base(instructionId)
        {
            // Each subclass appears as String.Json.<name> in errors and in infix text.
            InfixText = "String.Json." + name;
            requiredParameterCount = count;
            SetStackEffect(1 - count);
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            if (ParameterCount <= 0)
            {
                return InfixText;
            }

            // Operands are popped last first, so the list is reversed to print them in written
            // order.
            return string.Format("{0}({1})", InfixText, string.Join(",", Enumerable.Reverse(SequenceHelper.A<string>(() => popFunc(), ParameterCount))));
        }
    }
}

namespace App.Tokens
{
    /// <summary>
    /// This instruction counts the children of the token located by the json pattern.
    /// 
    /// 	ResultType = Real
    /// 	ParameterCount = 2
    /// 	Usage: String.Json.Count(...)
    /// </summary>
    class JsonCount : JsonFunctionBase //"String.Json.Count"
    {
        /// <summary>
        /// Constructor for Count instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public JsonCount(int instructionId) : base(instructionId, "Count", 2) { }

        public override Handle Execute(
            ObjectRunSpace objectRunSpace,
            IRunSpaceContext tokenRunSpace,
            ElementRunSpace objectRun,
            ElementRunSpace tokenRun,
            ref int stackPointer,
            ExpressionValue[] valueStack,
            UnitType rateTimeUnitType,
            int currentTimeUnitsPerRateUnits,
            UnitConversionsSet currentSeedStream,
            bool isExperimenting,
            IRuleReporter errorReporter)
        {
            // The JSONPath pattern is on top of the stack, with the JSON text below it. The count
            // replaces the JSON text.
            --stackPointer;
            int index = stackPointer - 1;

            var str = valueStack[index].GetString();
            var pattern = valueStack[stackPointer].GetString();
            // JObject.Parse accepts only a JSON object at the root, so an array or a scalar
            // document throws and is reported. When the path matches nothing, the count is 0.
            // Cancellation exceptions are not caught here and propagate.
            try
            {
                // Pop and replace the operands
                valueStack[index] = new ExpressionValue((double)(((Newtonsoft.Json.Linq.JToken)Newtonsoft.Json.Linq.JObject.Parse(str))
                    .SelectToken(pattern)?.Count() ?? 0));
            }
            catch (Exception err) when (err is not OperationCanceledException)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.mn(), InfixText, err.Message), tokenRunSpace, objectRunSpace, tokenRun);
            }
            return Handle.Zero;
        }
    }

    /// <summary>
    /// This instruction gets the value of the token located by the json pattern.
    /// 
    /// 	ResultType = String
    /// 	ParameterCount = 2
    /// 	Usage: String.Json.Value(...)
    /// </summary>
    class JsonValue : JsonFunctionBase //"String.Json.Value"
    {
        /// <summary>
        /// Constructor for Value instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public JsonValue(int instructionId) : base(instructionId, "Value", 2) { }

        public override Handle Execute(
            ObjectRunSpace objectRunSpace,
            IRunSpaceContext tokenRunSpace,
            ElementRunSpace objectRun,
            ElementRunSpace tokenRun,
            ref int stackPointer,
            ExpressionValue[] valueStack,
            UnitType rateTimeUnitType,
            int currentTimeUnitsPerRateUnits,
            UnitConversionsSet currentSeedStream,
            bool isExperimenting,
            IRuleReporter errorReporter)
        {

            // The pattern is popped, and the JSON text slot receives the selected value.
            --stackPointer;
            int index = stackPointer - 1;

            var str = valueStack[index].GetString();
            var pattern = valueStack[stackPointer].GetString();
            // A missing token yields a null string value. Parse and path errors are reported, and
            // the JSON text is left in place. OperationCanceledException is not caught.
            try
            {
                // Pop and replace the operands
                valueStack[index] = new ExpressionValue(((Newtonsoft.Json.Linq.JToken)Newtonsoft.Json.Linq.JObject.Parse(str))
                    .SelectToken(pattern)?.ToString());
            }
            catch (Exception err) when (err is not OperationCanceledException)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.mn(), InfixText, err.Message), tokenRunSpace, objectRunSpace, tokenRun);
            }
            return Handle.Zero;
        }
    }

}
