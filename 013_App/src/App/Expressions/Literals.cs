using Dorvetec;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using System;
using System.Reflection;
using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using App.Support2;
using AutoCompleteProviders;
using Constraints;
using Engine;
using Targets;

namespace App.Expressions
{
    /// <summary>
    /// This instruction is used to push color constants onto the stack.
    ///
    /// This class is not used by a public API.
    /// </summary>
    class ColorConstant : ExpressionNode //COLOR_NAME
    {
        /// <summary>
        /// Kept so that GetColor can return the color to callers. Execute pushes only its packed
        /// ARGB value.
        /// </summary>
        private readonly System.Drawing.Color color;
        private readonly string name;

        /// <summary>
        /// Constructor for Color instruction.
        /// </summary>
        /// <param name="color">The color pushed by this instruction</param>
        /// <param name="name">The name of the color</param>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public ColorConstant(System.Drawing.Color color, string name, int instructionId)
        {
            this.color = color;
            this.name = name;
            this.SetStackEffect(1);
            this.SetPrecedence(instructionId * 10);
        }

        /// <summary>
        /// The color pushed when the execute function is called.
        /// </summary>
        public System.Drawing.Color GetColor()
        {
            return color;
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
            // Colors live on the stack as the 32-bit ARGB integer converted to double. Opaque
            // colors have alpha 0xFF, which makes that integer negative.
            valueStack[stackPointer++] = (ExpressionValue)(double)color.ToArgb();
            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            // Prints the color name qualified by PropertyNames.ColorName rather than the numeric
            // value, so the source form round-trips.
            return string.Format("{0}.{1}", (object) PropertyNames.ColorName, (object) name);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }
}

namespace AggregateInstructions
{
    /// <summary>
    /// This instruction is used for color constants embedded in a script.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Color, "FromRGB")]
    class ColorFromRgb : FunctionNode //Color.FromRGB
    {
        /// <summary>
        /// Constructor for Color FromRGB instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public ColorFromRgb(int instructionId)
            : base(instructionId)
        {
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
            // The operands are read in the order R, G, B, with R deepest in the stack. They are
            // read before the pointer moves so that all three are still addressable.
            var rValue = valueStack[stackPointer - 3];
            var gValue = valueStack[stackPointer - 2];
            var bValue = valueStack[stackPointer - 1];

            int r = GetValidValue(rValue, "R", errorReporter, objectRunSpace, tokenRunSpace);
            int g = GetValidValue(gValue, "G", errorReporter, objectRunSpace, tokenRunSpace);
            int b = GetValidValue(bValue, "B", errorReporter, objectRunSpace, tokenRunSpace);

            // Three operands collapse into one. The color replaces R's slot, which becomes the top
            // after the pointer drops by two.
            stackPointer -= 2;
            // Color.FromArgb throws ArgumentException for a component outside 0–255, so
            // GetValidValue clamps each component after reporting the range error.
            System.Drawing.Color c = System.Drawing.Color.FromArgb(r, g, b);
            valueStack[stackPointer - 1] = (ExpressionValue)(double)c.ToArgb();

            return Handle.Zero;
        }

        /// <summary>
        /// Reports an error when the component is not Real or lies outside 0–255. The cast to int
        /// truncates toward zero, so 255.9 becomes 255 and -0.5 becomes 0, and neither is reported.
        /// </summary>
        private int GetValidValue(ExpressionValue value, string color, IRuleReporter errorReporter, ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace)
        {
            if (value.ResultType != ExpressionResultType.Number)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.aHC(), color, value.GetString()), tokenRunSpace, objectRunSpace, null);
            }

            int num4 = (int)value.GetNumber();
            if (num4 < 0 || num4 > 255)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.aHC(), color, num4), tokenRunSpace, objectRunSpace, null);
                num4 = Math.Max(0, Math.Min(255, num4));
            }
            return num4;
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }
}

namespace App.Expressions
{
    /// <summary>
    /// This instruction gets a coordinate of a location.
    /// 
    /// 	ResultType = Real
    /// 	ParameterCount = 1
    /// </summary>
    class PositionAccessor : ExpressionNode
    {
        private readonly XorYorZorLatorLong component;

        /// <summary>
        /// Constructor for the position accessor instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        /// <param name="component">The coordinate to get</param>
        public PositionAccessor(int instructionId, XorYorZorLatorLong component)
        {
            // The +9 offset gives coordinate access the highest precedence among the operators in
            // this file. Negate and Not use +8, Power +7, and Add and Subtract +5.
            this.SetPrecedence(instructionId * 10 + 9);
            this.SetStackEffect(0);
            this.component = component;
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
            int index = stackPointer - 1;
            // The location operand is replaced in place by one coordinate, which gives a stack
            // effect of 0.
            Location2 location = valueStack[index].GetLocation();
            double? coordinate;

            switch (component)
            {
                case XorYorZorLatorLong.X:
                    valueStack[index] = new ExpressionValue(location.biE);
                    break;
                case XorYorZorLatorLong.Y:
                    valueStack[index] = new ExpressionValue(location.bie);
                    break;
                case XorYorZorLatorLong.Z:
                    valueStack[index] = new ExpressionValue(location.biF);
                    break;
                case XorYorZorLatorLong.Latitude:
                    // Latitude and longitude need a work set reached through the object run space.
                    // If any step in the chain is null, the result is NaN rather than an error.
                    coordinate = ((ElementRunSpace)objectRunSpace)?.GetRunSpaceContext()?.GetWorkSet()?.A(location.ToVector3()).Latitude;
                    valueStack[index] = (ExpressionValue)coordinate.GetValueOrDefault(double.NaN);
                    break;
                case XorYorZorLatorLong.Longitude:
                    coordinate = ((ElementRunSpace)objectRunSpace)?.GetRunSpaceContext()?.GetWorkSet()?.A(location.ToVector3()).Longitude;
                    valueStack[index] = (ExpressionValue)coordinate.GetValueOrDefault(double.NaN);
                    break;
            }

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            return this.JoinQualifiedName(popFunc, GetComponentName);
        }

        /// <summary>
        /// The enum member name becomes the printed suffix, such as X or Latitude. Renaming a
        /// member therefore changes the infix text.
        /// </summary>
        private string GetComponentName()
        {
            return component.ToString();
        }

        /// <summary>
        /// The coordinate read by the instruction.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum XorYorZorLatorLong
        {
            X = 0,
            Y = 1,
            Z = 2,
            Latitude = 3,
            Longitude = 4,
        }
    }

    /// <summary>
    /// This instruction adds two operands together.
    /// </summary>
    class AddInstruction : ExpressionNode //ADD
    {
        /// <summary>
        /// Constructor for Add instruction
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public AddInstruction(int instructionId)
        {
            base.SetPrecedence(instructionId * 10 + 5);
            base.SetStackEffect(-1);
        }

        /// <summary>
        /// Execute the instruction
        /// </summary>
        /// <param name="objectRunSpace">The object run space</param>
        /// <param name="tokenRunSpace">The token instance run space</param>
        /// <param name="valueStack">The value stack</param>
        /// <returns>negative if we are done executing the expression sequence</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Pop the operands
            stackPointer = stackPointer - 1;

            ExpressionValue operand1 = valueStack[stackPointer - 1];
            ExpressionValue operand2 = valueStack[stackPointer];

            // The operands must share a type, or the left operand must be typed while the right is
            // Any. In that case the left operand's type decides between numeric addition and
            // string concatenation.
            if (operand1.ResultType == operand2.ResultType || (operand1.ResultType != ExpressionResultType.Any && operand2.ResultType == ExpressionResultType.Any))
            {
                if (operand1.ResultType == ExpressionResultType.Number)
                {
                    valueStack[stackPointer - 1] = (ExpressionValue)(operand1.GetNumber() + operand2.GetNumber());
                }
                else
                {
                    valueStack[stackPointer - 1] = new ExpressionValue(operand1.GetString() + operand2.GetString());
                }
            }
            else if (operand1.ResultType == ExpressionResultType.Any && operand2.ResultType != ExpressionResultType.Any)
            {
                if (operand2.ResultType == ExpressionResultType.Number)
                {
                    valueStack[stackPointer - 1] = (ExpressionValue)(operand1.GetNumber() + operand2.GetNumber());
                }
                else
                {
                    valueStack[stackPointer - 1] = new ExpressionValue(operand1.GetString() + operand2.GetString());
                }
            }
            else
            {
                // Mismatched concrete types, such as Real + String, are reported, and the left
                // operand is left in the result slot.
                errorReporter.ReportError(ResourceStrings.nk(), tokenRunSpace, objectRunSpace, tokenRun);
            }

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the instructions to an infix string.
        /// </summary>
        /// <param name="popFunc">function to get next item from stack</param>
        /// <param name="expression">associated expression</param>
        /// <returns>infix representation of this instruction</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            // The right operand is popped first, so the two values are swapped back into source
            // order.
            string val2 = popFunc.Invoke();
            string val1 = popFunc.Invoke();
            return string.Format("{0} + {1}", val1, val2);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }

    /// <summary>
    /// This instruction divides two operands.
    /// 
    /// 	ResultType = Real
    /// 	ParameterCount = 2
    /// 	Usage: ... / ...
    /// </summary>
    class DivideInstruction : ExpressionNode
    {

        /// <summary>
        /// Constructor for Divide instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public DivideInstruction(int instructionId)
        {
            this.SetPrecedence(instructionId * 10 + 6);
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

            // Division by zero is reported but still performed, so the result follows IEEE rules:
            // ±Infinity, or NaN for 0/0.
            if (valueStack[stackPointer] == (ExpressionValue)0.0)
            {
                errorReporter.ReportError(ResourceStrings.km(), tokenRunSpace, objectRunSpace, tokenRun);
            }

            valueStack[stackPointer - 1] = (ExpressionValue)((double)valueStack[stackPointer - 1] / (double)valueStack[stackPointer]);

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            string param2 = popFunc.Invoke();
            string param1 = popFunc.Invoke();
            return string.Format("{0} / {1}", param1, param2);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }

    /// <summary>
    /// This instruction negates an operand
    /// 
    /// 	ResultType = Real
    /// 	ParameterCount = 1
    /// 	Usage: -...
    /// </summary>
    class NegateInstruction : ExpressionNode
    {

        /// <summary>
        /// Constructor for Negate instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public NegateInstruction(int instructionId)
        {
            // Unary operators use the +8 offset, which binds tighter than Power at +7.
            this.SetPrecedence(instructionId * 10 + 8);
            this.SetStackEffect(0);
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

            // Negation is applied in place on the top element, so the stack depth does not change.
            valueStack[stackPointer - 1] = (ExpressionValue)(-(double)valueStack[stackPointer - 1]);

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            return "-" + popFunc.Invoke();
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }

        /// <summary>
        /// Indicates whether or not this instruction is a unary operator
        /// </summary>
        public override bool IsUnary
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// This instruction is the logical not.
    /// 
    /// 	ResultType = Boolean
    /// 	ParameterCount = 1
    /// 	Usage: !...
    /// </summary>
    class NotInstruction : ExpressionNode
    {

        /// <summary>
        /// Constructor for Not instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public NotInstruction(int instructionId)
        {
            this.SetPrecedence(instructionId * 10 + 8);
            this.SetStackEffect(0);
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

            // Logical not.
            if (valueStack[stackPointer - 1] == (ExpressionValue)0.0)
            {
                valueStack[stackPointer - 1] = (ExpressionValue)1.0;
            }
            else
            {
                valueStack[stackPointer - 1] = (ExpressionValue)0.0;
            }

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            return "!" + popFunc.Invoke();
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }

        /// <summary>
        /// Indicates whether or not this instruction is a unary operator
        /// </summary>
        public override bool IsUnary
        {
            get { return true; }
        }
    }

    /// <summary>
    /// This instruction subtracts two operands.
    /// 
    /// 	ResultType = Real
    /// 	ParameterCount = 2
    /// 	Usage: ... - ...
    /// </summary>
    class SubtractInstruction : ExpressionNode
    {
        /// <summary>
        /// Constructor for Subtract instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public SubtractInstruction(int instructionId)
        {
            this.SetPrecedence(instructionId * 10 + 5);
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
            // Pop the operands
            stackPointer = stackPointer - 1;

            valueStack[stackPointer - 1] = (ExpressionValue)((double)valueStack[stackPointer - 1] - (double)valueStack[stackPointer]);

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            string param2 = popFunc.Invoke();
            string param1 = popFunc.Invoke();
            return string.Format("{0} - {1}", param1, param2);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }

    /// <summary>
    /// This instruction multiplies operands.
    /// 
    /// 	ResultType = Real
    /// 	ParameterCount = 2
    /// 	Usage: ... * ...
    /// </summary>
    class MultiplyInstruction : ExpressionNode
    {
        /// <summary>
        /// Constructor for Multiply instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public MultiplyInstruction(int instructionId)
        {
            this.SetPrecedence(instructionId * 10 + 6);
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
            // Pop the operands
            stackPointer = stackPointer - 1;

            valueStack[stackPointer - 1] = (ExpressionValue)((double)valueStack[stackPointer - 1] * (double)valueStack[stackPointer]);

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            string param2 = popFunc.Invoke();
            string param1 = popFunc.Invoke();
            return string.Format("{0} * {1}", param1, param2);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }

    /// <summary>
    /// This instruction raises the first operand to the power of the second.
    /// 
    /// 	ResultType = Real
    /// 	ParameterCount = 2
    /// 	Usage: ... ^ ...
    /// </summary>
    class PowerInstruction : ExpressionNode
    {
        /// <summary>
        /// Constructor for Power instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public PowerInstruction(int instructionId)
        {
            this.SetPrecedence(instructionId * 10 + 7);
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
            // Pop the operands
            stackPointer = stackPointer - 1;

            // Power operation
            valueStack[stackPointer - 1] = (ExpressionValue)Math.Pow((double)valueStack[stackPointer - 1], (double)valueStack[stackPointer]);

            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            string param2 = popFunc.Invoke();
            string param1 = popFunc.Invoke();
            return string.Format("{0} ^ {1}", param1, param2);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }

    /// <summary>
    /// This instruction is the logical equality comparison.
    /// 
    /// 	ResultType = Bool
    /// 	ParameterCount = 2
    /// 	Usage: ... == ...
    /// </summary>
    class EqualInstruction : ExpressionNode
    {
        /// <summary>
        /// Constructor for Equal instruction
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public EqualInstruction(int instructionId)
        {
            base.SetPrecedence(instructionId * 10 + 3);
            base.SetStackEffect(-1);
        }

        /// <summary>
        /// Execute the instruction
        /// </summary>
        /// <param name="objectRunSpace">The object run space</param>
        /// <param name="tokenRunSpace">The token instance run space</param>
        /// <param name="valueStack">The value stack</param>
        /// <returns>negative if we are done executing the expression sequence</returns>
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace objectRun, ElementRunSpace tokenRun, ref int stackPointer, ExpressionValue[] valueStack, UnitType rateTimeUnitType, int currentTimeUnitsPerRateUnits, UnitConversionsSet currentSeedStream, bool isExperimenting, IRuleReporter errorReporter)
        {
            // Pop the operands
            stackPointer = stackPointer - 1;
            int index = stackPointer - 1;
            ExpressionValue operand1 = valueStack[index];
            ExpressionValue operand2 = valueStack[stackPointer];

            // Verify source types
            if (!ExpressionValue.IsCompatible(operand1.ResultType, operand2.ResultType))
            {
                errorReporter.ReportError(ResourceStrings.nk(), tokenRunSpace, objectRunSpace, tokenRun);
            }

            // Compare the operands
            // Expression support for add and subtract can result in
            // floating point round-off errors, so real operands are
            // compared according to the configured floating point
            // comparison mode.
            if (operand1.ResultType == ExpressionResultType.Number
                && operand2.ResultType == ExpressionResultType.Number)
            {
                double operand1Val = operand1.GetNumber(), operand2Val = operand2.GetNumber();
                // The comparison mode and the two tolerances come from the model that owns this
                // run space, so the same expression can give different results in different
                // models.
                var exprRoot = (FacilityModel)(object)objectRunSpace.Definition.dVy;
                switch (exprRoot.GetComparisonMode())
                {
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact:
                        {
                            valueStack[index] = (ExpressionValue)(operand1Val == operand2Val ? 1.0 : 0.0);
                            break;
                        }
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Approximate:
                        {
                            valueStack[index] = (ExpressionValue)(FloatComparer.A(operand1Val, operand2Val, exprRoot.EP(), exprRoot.Ep()) ? 1.0 : 0.0);
                            break;
                        }
                    // Warn mode returns the exact result and emits a warning only when the exact
                    // and approximate answers disagree, so a model can be checked before it
                    // switches modes.
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Warn:
                        {
                            bool exactWarnResult = operand1Val == operand2Val;
                            bool approxWarnResult = FloatComparer.A(operand1Val, operand2Val, exprRoot.EP(), exprRoot.Ep());
                            // This condition is true exactly when the exact and approximate
                            // answers differ.
                            if ((exactWarnResult && !approxWarnResult) || (!exactWarnResult && approxWarnResult))
                            {
                                FloatingPointComparisonWarnings.ReportComparisonWarning(objectRunSpace, tokenRunSpace, Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.Equal, operand1Val, operand2Val, exactWarnResult, this, errorReporter);
                            }
                            valueStack[index] = (ExpressionValue)(exactWarnResult ? 1.0 : 0.0);
                            break;
                        }
                }
            }
            else
            {
                // Push the result onto the stack
                valueStack[index] = (ExpressionValue)(operand1 == operand2 ? 1.0 : 0.0);
            }
            return Handle.Zero;
        }

        /// <summary>
        /// Converts the instructions to an infix string.
        /// </summary>
        /// <param name="popFunc">function to get next item from stack</param>
        /// <param name="expression">associated expression</param>
        /// <returns>infix representation of this instruction</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            string a2 = popFunc.Invoke();
            string a1 = popFunc.Invoke();
            return string.Format("{0} == {1}", a1, a2);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }

    /// <summary>
    /// This instruction is the greater than or equal comparison.
    /// 
    /// 	ResultType = Bool
    /// 	ParameterCount = 2
    /// 	Usage: ... >= ...
    /// </summary>
    class GreaterOrEqualInstruction : ExpressionNode
    {

        /// <summary>
        /// Constructor for GreaterOrEqual instruction.
        /// </summary>
        /// <param name="instructionId">Identifier of this instruction.</param>
        public GreaterOrEqualInstruction(int instructionId)
        {
            // The +4 offset places >= between equality at +3 and addition at +5.
            this.SetPrecedence(instructionId * 10 + 4);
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
            // Pop the operands
            stackPointer = stackPointer - 1;
            int index = stackPointer - 1;
            ExpressionValue operand1 = valueStack[index];
            ExpressionValue operand2 = valueStack[stackPointer];

            // Verify source types
            if (operand1.ResultType != operand2.ResultType)
            {
                errorReporter.ReportError(ResourceStrings.nk(), tokenRunSpace, objectRunSpace, tokenRun);
            }

            if (operand1.ResultType == ExpressionResultType.Number
                && operand2.ResultType == ExpressionResultType.Number)
            {
                double operand1Val = operand1.GetNumber(), operand2Val = operand2.GetNumber();
                var exprRoot = (FacilityModel)(object)objectRunSpace.Definition.dVy;
                switch (exprRoot.GetComparisonMode())
                {
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact:
                        {
                            valueStack[index] = (ExpressionValue)(operand1Val >= operand2Val ? 1.0 : 0.0);
                            break;
                        }
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Approximate:
                        {
                            // A value counts as greater or equal when it is strictly greater or
                            // within tolerance, so a slightly smaller value can still pass.
                            valueStack[index] = (ExpressionValue)(operand1Val > operand2Val || FloatComparer.A(operand1Val, operand2Val, exprRoot.EP(), exprRoot.Ep()) ? 1.0 : 0.0);
                            break;
                        }
                    case Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Warn:
                        {
                            bool exactWarnResult = operand1Val >= operand2Val;
                            // The warning fires when tolerance changes the answer, for example
                            // when the left operand is just below the right but within tolerance.
                            bool approxWarnResult = operand1Val > operand2Val || FloatComparer.A(operand1Val, operand2Val, exprRoot.EP(), exprRoot.Ep());
                            if ((exactWarnResult && !approxWarnResult) || (!exactWarnResult && approxWarnResult))
                            {
                                FloatingPointComparisonWarnings.ReportComparisonWarning(objectRunSpace, tokenRunSpace, Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonOperatorType.GreaterThanOrEqual, operand1Val, operand2Val, exactWarnResult, this, errorReporter);
                            }
                            // Warn mode returns the exact result so that behaviour stays unchanged
                            // while the warnings are emitted.
                            valueStack[index] = (ExpressionValue)(exactWarnResult ? 1.0 : 0.0);
                            break;
                        }
                }
            }
            else
            {
                // Non-Real operands use the >= operator of ExpressionValue.
                valueStack[index] = (ExpressionValue)(operand1 >= operand2 ? 1.0 : 0.0);
            }
            return Handle.Zero;
        }

        /// <summary>
        /// Converts the expression that the instruction represents to an infix string
        /// </summary>
        /// <param name="popFunc">A function to call to get the next result</param>
        /// <param name="expression">The current expression object</param>
        /// <returns>String representation of the expression</returns>
        public override string ToInfixString(Func<string> popFunc, ExpressionNode expression)
        {
            string param2 = popFunc.Invoke();
            string param1 = popFunc.Invoke();
            return string.Format("{0} >= {1}", param1, param2);
        }

        public override DisplayMode Classification
        {
            get { return DisplayMode.Option0; }
        }
    }
}
