/*
 * Implements the numeric functions an expression can call as stack instructions. Each class is
 * tagged with a NamedInstructionAttribute in the Math namespace plus its name. A constructor sets
 * how many arguments the node takes in requiredParameterCount and how far it moves the stack
 * through SetStackEffect. Round, Max and Min raise these counts in IncrementParameterCount as
 * arguments are counted, so that must finish before Execute, which reads requiredParameterCount.
 * Execute finds its arguments in the top slots of the shared valueStack, with the last argument on
 * top. It writes the result into the first argument's slot and lowers stackTop by one per extra
 * argument. Each Execute returns Handle.Zero.
 */
using System;

namespace AggregateInstructions {

    /// <summary>
    /// Abs keeps one argument and a stack effect of zero, so the result replaces the argument in
    /// place and stackTop does not change: -3.5 becomes 3.5.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Abs")]
    internal class AbsFunction : Targets.FunctionNode {

        /// <summary>
        /// The precedenceLevel is passed to the FunctionNode base unchanged. The node itself only
        /// sets its argument count and stack effect.
        /// </summary>
        public AbsFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // stackTop points one past the top value, so the single argument sits at stackTop - 1.
            // With stackTop 4 that is slot 3.
            int top = stackTop - 1;
            // Abs of NaN stays NaN, and Abs of negative infinity is positive infinity.
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Abs((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Sin, Cos and Tan take radians, as System.Math does, so Sin(Math.PI / 2) gives 1.0. An
    /// infinite or NaN argument gives NaN.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Sin")]
    internal class SinFunction : Targets.FunctionNode {

        public SinFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Sin((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Cos")]
    internal class CosFunction : Targets.FunctionNode {

        public CosFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            // Cos(0) gives 1.0. The result always lies between -1 and 1 for finite input.
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Cos((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Tan")]
    internal class TanFunction : Targets.FunctionNode {

        public TanFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            // Tan near PI / 2 returns a very large finite value rather than infinity, because PI /
            // 2 cannot be stored exactly in a double.
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Tan((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// ASin and ACos accept only -1 to 1. Outside that range the slot receives NaN and nothing is
    /// reported.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "ASin")]
    internal class ASinFunction : Targets.FunctionNode {

        public ASinFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            // The result is in radians, from -PI/2 to PI/2. For example, ASin(1) is about 1.5708.
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Asin((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "ACos")]
    internal class ACosFunction : Targets.FunctionNode {

        public ACosFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            // ACos returns 0 to PI, so ACos(-1) is about 3.1416.
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Acos((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "ATan")]
    internal class ATanFunction : Targets.FunctionNode {

        public ATanFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            // ATan is defined for every input, and ATan of positive infinity is PI/2, so the
            // result stays within -PI/2 to PI/2.
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Atan((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Round takes the value and, optionally, a count of decimal digits. The node starts out unary,
    /// and IncrementParameterCount switches it to binary when a second argument arrives.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Round")]
    internal class RoundFunction : Targets.FunctionNode {

        private const int MaxParameterCount = 2;

        public RoundFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        /// <summary>
        /// Called once per argument, raising parameterCount by one each time. When the count
        /// reaches 2, the node becomes binary with stack effect -1 because the digits argument is
        /// consumed. Any count above two makes the method return the ResourceStrings value instead
        /// of null, the only non-null return. A single argument leaves the constructor settings in
        /// place.
        /// </summary>
        public override string IncrementParameterCount() {
            parameterCount += 1;
            if (parameterCount == 2) {
                requiredParameterCount = 2;
                SetStackEffect(-1);
            }
            else if (parameterCount > requiredParameterCount) {
                return AddInContexts.ResourceStrings.nE();
            }
            return null;
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // -1 marks the one-argument form. A valid digits value is 0 to 15, so it can never
            // collide with this marker.
            int digits = -1;
            if (requiredParameterCount == 2) {
                // The digits argument is the last one and so sits on top. The pre-decrement pops
                // it, leaving stackTop one past the value to round.
                Engine.ExpressionValue digitsValue = valueStack[--stackTop];
                // A non-number digits argument is reported, but execution continues: GetNumber is
                // still read from it and the range check below still applies.
                if (digitsValue.ResultType != Dorvetec.ExpressionResultType.Number) {
                    errorReporter.ReportError(AddInContexts.ResourceStrings.nf(), context, objectRunSpace, elementRunSpace);
                }
                double digitsNumber = digitsValue.GetNumber();
                // Math.Round accepts 0 to 15 digits. An out-of-range value is reported, and the
                // value below it is left unrounded.
                if (double.IsNaN(digitsNumber) || double.IsInfinity(digitsNumber) || digitsNumber < 0.0 || digitsNumber > 15.0) {
                    errorReporter.ReportError(AddInContexts.ResourceStrings.nf(), context, objectRunSpace, elementRunSpace);
                    return App.ModelHelper.Handle.Zero;
                }
                // Convert.ToInt32 rounds a fractional digit count to the nearest integer, with
                // ties going to even. So 2.5 becomes 2 and 2.6 becomes 3, and Round(1.23456, 2.6)
                // gives 1.235.
                digits = System.Convert.ToInt32(digitsNumber);
            }

            int top = stackTop - 1;
            // The one-argument form uses System.Math.Round's default ties-to-even midpoint rule,
            // so 2.5 gives 2 and 3.5 gives 4.
            if (digits == -1) {
                valueStack[top] = (Engine.ExpressionValue)(System.Math.Round((double)valueStack[top]));
            }
            else {
                // Round(3.14159, 2) gives 3.14. The result depends on the binary value stored, not
                // on the decimal text typed.
                valueStack[top] = (Engine.ExpressionValue)(System.Math.Round((double)valueStack[top], digits));
            }

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Sqrt(16) gives 4. A negative argument gives NaN with no report.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Sqrt")]
    internal class SqrtFunction : Targets.FunctionNode {

        public SqrtFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Sqrt((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Log is the natural logarithm: Log(Math.E) is 1, Log(0) is negative infinity, and a negative
    /// argument gives NaN.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Log")]
    internal class LogFunction : Targets.FunctionNode {

        public LogFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Log((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Log10 uses base 10, so Log10(1000) gives 3. Zero and negative arguments give the same
    /// infinity and NaN results as Log.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Log10")]
    internal class Log10Function : Targets.FunctionNode {

        public Log10Function(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Log10((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Exp raises e to the argument. Arguments above roughly 709.78 overflow to positive infinity,
    /// and very negative ones underflow to 0.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Exp")]
    internal class ExpFunction : Targets.FunctionNode {

        public ExpFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Exp((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Floor rounds toward negative infinity, so Floor(-2.5) is -3 while Floor(2.5) is 2.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Floor")]
    internal class FloorFunction : Targets.FunctionNode {

        public FloorFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Floor((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Ceiling rounds toward positive infinity, so Ceiling(-2.5) is -2 and Ceiling(2.1) is 3.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Ceiling")]
    internal class CeilingFunction : Targets.FunctionNode {

        public CeilingFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Ceiling((double)valueStack[top]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Pow is fixed at two arguments with stack effect -1. It does not override
    /// IncrementParameterCount as Round, Max and Min do.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Pow")]
    internal class PowFunction : Targets.FunctionNode {

        public PowFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 2;
            SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // Lowering stackTop first makes stackTop index the exponent, which is the last
            // argument, and makes top index the base below it. With 2 and 3 in slots 0 and 1 and
            // stackTop 2, stackTop becomes 1, top becomes 0, and slot 0 receives Pow(2, 3) = 8.
            stackTop = stackTop - 1;
            int top = stackTop - 1;
            // The exponent slot keeps its old value above the new top. Only stackTop marks it as
            // free.
            valueStack[top] = (Engine.ExpressionValue)(System.Math.Pow((double)valueStack[top], (double)valueStack[stackTop]));

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Remainder uses the C# % operator on doubles, which keeps the dividend's sign rather than
    /// taking a floor modulo. So -7 % 3 gives -1, 7 % -3 gives 1, and any value % 0 gives NaN.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Remainder")]
    internal class RemainderFunction : Targets.FunctionNode {

        public RemainderFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 2;
            SetStackEffect(-1);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // The slot layout is the same as in Pow: the dividend is the first argument at top,
            // and the divisor is the second at the new stackTop.
            stackTop = stackTop - 1;
            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)((double)valueStack[top] % (double)valueStack[stackTop]);

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }


    /// <summary>
    /// IsNaN yields 1.0 for NaN and 0.0 otherwise, the same numeric truth values the comparison
    /// operators produce. Infinity counts as not NaN.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "IsNaN")]
    internal class IsNaNFunction : Targets.FunctionNode {

        public IsNaNFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 1;
            SetStackEffect(0);
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            int top = stackTop - 1;
            valueStack[top] = (Engine.ExpressionValue)(double.IsNaN((double)valueStack[top]) ? 1.0 : 0.0);

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Max starts at two arguments with stack effect -1 and grows with each further argument.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Max")]
    internal class MaxFunction : Targets.FunctionNode {

        public MaxFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 2;
            SetStackEffect(-1);
        }

        /// <summary>
        /// Each argument beyond the current requiredParameterCount raises the count to match and
        /// lowers the stack effect by one more. Three arguments therefore end with
        /// requiredParameterCount 3 and stack effect -2. Unlike Round, no count is rejected, and
        /// the method always returns null.
        /// </summary>
        public override string IncrementParameterCount() {
            parameterCount += 1;
            if (parameterCount > requiredParameterCount) {
                requiredParameterCount = parameterCount;
                int stackEffect = GetStackEffect();
                SetStackEffect(stackEffect - 1);
            }
            return null;
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // Folds from the top down, requiredParameterCount - 1 times. For Max(4, 9, 2) with
            // stackTop 3, slot 1 first gets Max(2, 9) = 9 and stackTop becomes 2. Then slot 0 gets
            // Max(9, 4) = 9 and stackTop becomes 1.
            for (int i = 1; i < requiredParameterCount; i++) {
                stackTop = stackTop - 1;
                int top = stackTop - 1;
                // System.Math.Max returns NaN if either value is NaN, so one NaN argument makes
                // the whole result NaN.
                valueStack[top] = (Engine.ExpressionValue)(System.Math.Max((double)valueStack[stackTop], (double)valueStack[top]));
            }

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }

    /// <summary>
    /// Min grows its argument count exactly as Max does; only the per-pair operation differs.
    /// </summary>
    [App.ModelHelper.NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, "Min")]
    internal class MinFunction : Targets.FunctionNode {

        public MinFunction(int precedenceLevel)
            : base(precedenceLevel) {
            requiredParameterCount = 2;
            SetStackEffect(-1);
        }

        public override string IncrementParameterCount() {
            parameterCount += 1;
            if (parameterCount > requiredParameterCount) {
                requiredParameterCount = parameterCount;
                int stackEffect = GetStackEffect();
                SetStackEffect(stackEffect - 1);
            }
            return null;
        }

        public override App.ModelHelper.Handle Execute(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext context, App.Elements.ElementRunSpace callerRunSpace, App.Elements.ElementRunSpace elementRunSpace, ref int stackTop, Engine.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, AutoCompleteProviders.UnitConversionsSet unitConversions, bool flag, App.Bindings.IRuleReporter errorReporter) {

            // For Min(5, 1, 3) with stackTop 3, slot 1 first gets Min(3, 1) = 1, then slot 0 gets
            // Min(1, 5) = 1, leaving stackTop at 1.
            for (int i = 1; i < requiredParameterCount; i++) {
                stackTop = stackTop - 1;
                int top = stackTop - 1;
                valueStack[top] = (Engine.ExpressionValue)(System.Math.Min((double)valueStack[stackTop], (double)valueStack[top]));
            }

            return App.ModelHelper.Handle.Zero;
        }

        public override App.ModelHelper.DisplayMode Classification => App.ModelHelper.DisplayMode.Option0;
    }
}
