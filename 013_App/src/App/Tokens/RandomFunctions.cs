/*
 * Stack instructions for the functions named in the Random instruction namespace. Each class
 * registers a name with NamedInstruction and inherits argument counting from RandomFunctionBase: N
 * required arguments plus an optional trailing count. Execute pops that count when given, reads
 * its N arguments from the value stack and passes them to the run's random streams. It writes the
 * returned value over the first argument's slot, leaving the stack N - 1 lower, or N lower when
 * the count was given. A SystemException thrown while drawing is reported through errorReporter
 * and leaves that slot holding the first argument, but the stack index still drops.
 */
using System;
using App.ModelHelper;
using AddInContexts;
using Csv;
using Engine;
using Dorvetec.DorvetecEnums;
using App.Elements;
using Targets;
using App.Bindings;
using App.Facility;
using AutoCompleteProviders;
using AddInRegistry;
using AggregateInstructions;
using Dorvetec.Containers.Instructions;

namespace App.Tokens
{
    /// <summary>
    /// Registered as Exponential, with one required argument and an optional second argument read
    /// as no_samples.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Exponential")]
    class ExponentialFunction : RandomFunctionBase
    {
        public ExponentialFunction(int thr_NumParams) : base(thr_NumParams, 1)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            // Stays 0 unless the optional argument was given.
            int no_samples = 0;

            // The run is resolved again on each call from the object run space and run space.
            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            // requiredParameterCount is 2 only after IncrementParameterCount counted the optional
            // argument and raised it from 1.
            if (requiredParameterCount == 2)
            {
                // The optional count is on top and is popped first. The cast truncates toward
                // zero, so -0.5 becomes 0 and passes, while -1.2 becomes -1 and is reported.
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            // With one argument, the argument is on top and the result replaces it, so stackIndex
            // is not lowered further.
            int StackPainter = stackIndex - 1;

            try
            {
                // no_samples goes to A on the streams, and the argument and requireResultExactly
                // go to A on what that returns.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).A((double)valueStack[StackPainter], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                // The exception's message is reported and the argument stays in its slot.
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as Poisson; it handles arguments like Exponential, with B as the final call.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Poisson")]
    class PoissonFunction : RandomFunctionBase
    {
        public PoissonFunction(int thr_NumParams) : base(thr_NumParams, 1)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            // 2 only when the optional count argument was counted.
            if (requiredParameterCount == 2)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            // Example: with the argument at 3 and no count, stackIndex is 4. With a count it is 5
            // first, and the pop above brings it to 4.
            int StackPainter = stackIndex - 1;

            try
            {
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).B((double)valueStack[StackPainter], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                // On failure the argument remains, and stackIndex already excludes the count.
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as Geometric, with one required argument and an optional count; the final call is
    /// b.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Geometric")]
    class GeometricFunction : RandomFunctionBase
    {
        public GeometricFunction(int thr_NumParams) : base(thr_NumParams, 1)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 2)
            {
                // Same truncating pop and negative check of the optional count as in Exponential.
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 1;

            try
            {
                // The single argument on top is replaced by the returned value.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).b((double)valueStack[StackPainter], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as LogLogistic, with two required arguments and an optional third count.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "LogLogistic")]
    class LogLogisticFunction : RandomFunctionBase
    {
        public LogLogisticFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            // 3 only once the optional third argument was counted.
            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            // With two arguments, the first is at stackIndex - 2 and the second just above it.
            int StackPainter = stackIndex - 2;

            try
            {
                // Both arguments are passed in stack order, first then second.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).a((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            // The second argument's slot is dropped, so the stack falls by one whether the draw
            // succeeded or not; for example, 6 becomes 5.
            --stackIndex;
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as Binomial, with two required arguments, the second passed as an int, and an
    /// optional count.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Binomial")]
    class BinomialFunction : RandomFunctionBase
    {
        public BinomialFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 2;

            try
            {
                // Math.Floor rounds down before the int cast, so 4.7 gives 4 and -2.5 gives -3.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).A((double)valueStack[StackPainter], (int)(Math.Floor((double)valueStack[StackPainter + 1])), requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            // Dropping the second slot leaves the result on top, at the first argument's old slot.
            --stackIndex;
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as NegativeBinomial; it handles arguments like Binomial, with a as the final
    /// call.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "NegativeBinomial")]
    class NegativeBinomialFunction : RandomFunctionBase
    {
        public NegativeBinomialFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 2;

            try
            {
                // Flooring the second argument means 10.99 is passed as 10.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).a((double)valueStack[StackPainter], (int)(Math.Floor((double)valueStack[StackPainter + 1])), requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            --stackIndex;
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as PearsonVI, with three required arguments and an optional fourth count.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "PearsonVI")]
    class PearsonVIFunction : RandomFunctionBase
    {
        public PearsonVIFunction(int thr_NumParams) : base(thr_NumParams, 3)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            // 4 only after the optional count was counted.
            if (requiredParameterCount == 4)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            // Three arguments occupy stackIndex - 3 to stackIndex - 1; with stackIndex 7 they are
            // at 4, 5 and 6.
            int StackPainter = stackIndex - 3;

            try
            {
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).A((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], (double)valueStack[StackPainter + 2], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            // Two slots are dropped, so 7 becomes 5, leaving the result at 4 on top.
            stackIndex -= 2;
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as Uniform, with two required arguments and an optional count.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Uniform")]
    class UniformFunction : RandomFunctionBase
    {
        public UniformFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            // Worked stack: [.., 3, 7] with stackIndex 10 puts 3 at 8 and 7 at 9. With a count,
            // [.., 3, 7, 5] starts at 11, and popping 5 brings it back to 10.
            int StackPainter = stackIndex - 2;

            try
            {
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).A((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            // The stack returns to 9 with the result at 8.
            --stackIndex;
            return Handle.Zero;
        }
    }


    /// <summary>
    /// Registered as Gamma, with two required arguments and an optional count.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Gamma")]
    class GammaFunction : RandomFunctionBase
    {
        public GammaFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 2;

            try
            {
                // The two arguments at StackPainter and StackPainter + 1 go to B with
                // requireResultExactly.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).B((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            // One slot is dropped after the call, even when the draw failed.
            --stackIndex;
            return Handle.Zero;
        }
    }

    /// <summary>
    /// Registered as Normal, with two required arguments and an optional count; the final call is
    /// c.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Normal")]
    class NormalFunction : RandomFunctionBase
    {
        public NormalFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 2;

            try
            {
                // The first argument's slot receives the result; the second is discarded by the
                // decrement below.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).c((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            --stackIndex;
            return Handle.Zero;
        }
    }

    /// <summary>
    /// Registered as LogNormal, with two required arguments and an optional count; the final call
    /// is D.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "LogNormal")]
    class LogNormalFunction : RandomFunctionBase
    {
        public LogNormalFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 2;

            try
            {
                // Arguments are read as doubles in stack order before the slot is overwritten.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).D((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            --stackIndex;
            return Handle.Zero;
        }
    }

    /// <summary>
    /// Registered as Weibull, with two required arguments and an optional count; the final call is
    /// d.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Weibull")]
    class WeibullFunction : RandomFunctionBase
    {
        public WeibullFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 2;

            try
            {
                // On a SystemException the first argument remains in this slot.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).d((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            --stackIndex;
            return Handle.Zero;
        }
    }

    /// <summary>
    /// Registered as Beta, with two required arguments and an optional count. Its final call is b,
    /// the same name Geometric uses with one argument.
    /// </summary>
    [NamedInstruction(NamedInstructionNamespace.Random, "Beta")]
    class BetaFunction : RandomFunctionBase
    {
        public BetaFunction(int thr_NumParams) : base(thr_NumParams, 2)
        { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int exponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int no_samples = 0;

            SimulationRun rsum = VariateStreamResolver.ResolveStreamSet(objectRunSpace, runSpace);

            if (requiredParameterCount == 3)
            {
                if ((no_samples = (int)((double)valueStack[--stackIndex])) < 0)
                    errorReporter.ReportError(String.Format(ResourceStrings.lN(), no_samples), runSpace, objectRunSpace, contextObject2);
            }

            int StackPainter = stackIndex - 2;

            try
            {
                // Both arguments are passed as doubles, first then second.
                valueStack[StackPainter] = (ExpressionValue)rsum.GetRandomStreams().A(no_samples).b((double)valueStack[StackPainter], (double)valueStack[StackPainter + 1], requireResultExactly);
            }
            catch (System.SystemException E)
            {
                errorReporter.ReportError(E.Message, runSpace, objectRunSpace, contextObject2);
            }
            // Dropping the second slot leaves the stack one lower than on entry without a count,
            // or two lower with one.
            --stackIndex;
            return Handle.Zero;
        }
    }
}
