/*
 * Random-variate instructions for the stack-based expression evaluator. Every Execute resolves a
 * replication through VariateStreamResolver, pops an optional trailing stream id when the
 * parameter count is one more than the distribution needs, and reads the distribution parameters
 * from consecutive stack slots starting at indexToInsert. It then asks the selected random stream
 * for a sample, writes the sample over the first parameter's slot and lowers stackPosition so that
 * one value remains where the parameters were. A SystemException raised while sampling is sent to
 * errorReporter rather than rethrown, and the stack is still adjusted by the same amount. Discrete
 * and Continuous take any number of value/probability pairs and treat an odd count as pairs plus a
 * stream id.
 */
namespace App.Tokens;

using App.ModelHelper;
using AggregateInstructions;
using App.Elements;
using App.Facility;
using Engine;
using AddInContexts;
using App.Expressions2;
using App.Bindings;
using Csv;
using AutoCompleteProviders;
using AddInRegistry;
using Dorvetec;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using System;


[NamedInstruction(NamedInstructionNamespace.Random, "Erlang")]
internal class ErlangInstruction : RandomFunctionBase
    {
    /// <summary>
    /// The base receives 2 as the distribution's own parameter count; Execute treats a
    /// requiredParameterCount of 3 as the form that also carries a stream id.
    /// </summary>
    public ErlangInstruction(int position) : base(position, 2)
        {
        }

    /// <summary>
    /// Executes the instruction
    /// </summary>
    /// <param name="objectRunSpace">Object run space</param>
    /// <param name="stackPosition">Variable stack position</param>
    /// <param name="valueStack">Value stack</param>
    /// <param name="defaultUnits">Current default units</param>
    /// <param name="modelUnitsPerBaseTimeUnit">Model units per base time unit</param>
    /// <param name="errorReporter">Interface for reporting errors</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        // Stream id 0 is used when the expression does not supply one.
        int intParameter = 0;

        // The replication is resolved before anything is popped; its random streams supply the
        // sample below.
        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        if (requiredParameterCount == 3)
            {
            // The stream id is the last argument, so it sits on top of the stack and must be
            // popped before the distribution parameters can be located.
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                // The negative id is only reported; execution carries on and the id is still
                // passed to GetRSByID below.
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        // The two parameters sit in the two slots below stackPosition. For example, with three
        // arguments in slots 4, 5 and 6 and stackPosition 7, popping the id leaves 6, so
        // indexToInsert is 4 and the parameters are read from 4 and 5.
        int indexToInsert = stackPosition - 2;
        try
            {
            // The sample overwrites the first parameter's slot, which becomes the instruction's
            // result.
            valueStack[indexToInsert] = activeReplication.GetRandomStreams().GetRSByID(intParameter).C((double)valueStack[indexToInsert], (double)valueStack[indexToInsert + 1], outputMessage);
            }
        catch (SystemException e)
            {
            // When sampling fails the slot keeps the first parameter, and the stack drop below
            // still runs so later instructions see the expected depth.
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }

        // One slot is dropped for the two parameters collapsing into one result; in the example
        // stackPosition goes from 6 to 5, leaving the result in slot 4.
        stackPosition--;

        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.Random, "Triangular")]
internal class TriangularInstruction : RandomFunctionBase
    {
    /// <summary>
    /// Three distribution parameters; a fourth argument is the stream id.
    /// </summary>
    public TriangularInstruction(int position) : base(position, 3)
        {
        }

    /// <summary>
    /// Executes the instruction
    /// </summary>
    /// <param name="objectRunSpace">Object run space</param>
    /// <param name="stackPosition">Variable stack position</param>
    /// <param name="valueStack">Value stack</param>
    /// <param name="defaultUnits">Current default units</param>
    /// <param name="modelUnitsPerBaseTimeUnit">Model units per base time unit</param>
    /// <param name="errorReporter">Interface for reporting errors</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int intParameter = 0;

        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        // A count of four means the stream id was supplied after the three parameters.
        if (requiredParameterCount == 4)
            {
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        // The three parameters occupy the three slots below stackPosition, with the first at
        // indexToInsert.
        int indexToInsert = stackPosition - 3;
        try
            {
            valueStack[indexToInsert] = activeReplication.GetRandomStreams().GetRSByID(intParameter).a((double)valueStack[indexToInsert], (double)valueStack[indexToInsert + 1], (double)valueStack[indexToInsert + 2], outputMessage);
            }
        catch (SystemException e)
            {
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }

        // Three parameters become one result, so two slots are released.
        stackPosition -= 2;

        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.Random, "Pert")]
internal class PertInstruction : RandomFunctionBase
    {
    /// <summary>
    /// Same stack layout as TriangularInstruction: three parameters plus an optional stream id;
    /// only the stream method called differs.
    /// </summary>
    public PertInstruction(int position) : base(position, 3)
        {
        }

    /// <summary>
    /// Executes the instruction
    /// </summary>
    /// <param name="objectRunSpace">Object run space</param>
    /// <param name="stackPosition">Variable stack position</param>
    /// <param name="valueStack">Value stack</param>
    /// <param name="defaultUnits">Current default units</param>
    /// <param name="modelUnitsPerBaseTimeUnit">Model units per base time unit</param>
    /// <param name="errorReporter">Interface for reporting errors</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int intParameter = 0;

        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        if (requiredParameterCount == 4)
            {
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        int indexToInsert = stackPosition - 3;
        try
            {
            // The sample replaces the first of the three parameters.
            valueStack[indexToInsert] = activeReplication.GetRandomStreams().GetRSByID(intParameter).B((double)valueStack[indexToInsert], (double)valueStack[indexToInsert + 1], (double)valueStack[indexToInsert + 2], outputMessage);
            }
        catch (SystemException e)
            {
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }

        // Two slots are released for three parameters collapsing into one value.
        stackPosition -= 2;

        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.Random, "JohnsonSB")]
internal class JohnsonSBInstruction : RandomFunctionBase
    {
    /// <summary>
    /// Four distribution parameters; a fifth argument is the stream id.
    /// </summary>
    public JohnsonSBInstruction(int position) : base(position, 4)
        {
        }

    /// <summary>
    /// Executes the instruction
    /// </summary>
    /// <param name="objectRunSpace">Object run space</param>
    /// <param name="stackPosition">Variable stack position</param>
    /// <param name="valueStack">Value stack</param>
    /// <param name="defaultUnits">Current default units</param>
    /// <param name="modelUnitsPerBaseTimeUnit">Model units per base time unit</param>
    /// <param name="errorReporter">Interface for reporting errors</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int intParameter = 0;

        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        // A count of five means the stream id follows the four parameters.
        if (requiredParameterCount == 5)
            {
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        // For example, with five arguments and stackPosition 10, popping the id leaves 9, so the
        // parameters are read from slots 5 through 8.
        int indexToInsert = stackPosition - 4;
        try
            {
            valueStack[indexToInsert] = activeReplication.GetRandomStreams().GetRSByID(intParameter).A((double)valueStack[indexToInsert], (double)valueStack[indexToInsert + 1], (double)valueStack[indexToInsert + 2], (double)valueStack[indexToInsert + 3], outputMessage);
            }
        catch (SystemException e)
            {
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }

        // Three slots are released; in the example stackPosition goes from 9 to 6, leaving the
        // result in slot 5.
        stackPosition -= 3;

        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.Random, "JohnsonSU")]
internal class JohnsonSUInstruction : RandomFunctionBase
    {
    /// <summary>
    /// Same layout as JohnsonSBInstruction, but Execute calls the four-argument overload named a
    /// instead of A.
    /// </summary>
    public JohnsonSUInstruction(int position) : base(position, 4)
        {
        }

    /// <summary>
    /// Executes the instruction
    /// </summary>
    /// <param name="objectRunSpace">Object run space</param>
    /// <param name="stackPosition">Variable stack position</param>
    /// <param name="valueStack">Value stack</param>
    /// <param name="defaultUnits">Current default units</param>
    /// <param name="modelUnitsPerBaseTimeUnit">Model units per base time unit</param>
    /// <param name="errorReporter">Interface for reporting errors</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int intParameter = 0;

        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        // A count of five means the stream id was supplied after the four parameters.
        if (requiredParameterCount == 5)
            {
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        int indexToInsert = stackPosition - 4;
        try
            {
            valueStack[indexToInsert] = activeReplication.GetRandomStreams().GetRSByID(intParameter).a((double)valueStack[indexToInsert], (double)valueStack[indexToInsert + 1], (double)valueStack[indexToInsert + 2], (double)valueStack[indexToInsert + 3], outputMessage);
            }
        catch (SystemException e)
            {
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }

        // Three slots are released for four parameters collapsing into one value.
        stackPosition -= 3;

        return Handle.Zero;
        }
    }

/// <summary>
/// Bernoulli random variate, with an optional random stream parameter.
/// </summary>
[NamedInstruction(NamedInstructionNamespace.Random, "Bernoulli", "Boolean")]
internal class BernoulliInstruction : RandomFunctionBase
    {
    /// <summary>
    /// One distribution parameter; a second argument is the stream id.
    /// </summary>
    public BernoulliInstruction(int position) : base(position, 1)
        {
        }

    /// <summary>
    /// Executes the instruction
    /// </summary>
    /// <param name="objectRunSpace">Object run space</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int intParameter = 0;

        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        // Two arguments means the second is the stream id.
        if (requiredParameterCount == 2)
            {
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        // The single parameter is replaced in place, so stackPosition is not lowered again after
        // the optional pop.
        int indexToInsert = stackPosition - 1;
        try
            {
            valueStack[indexToInsert] = activeReplication.GetRandomStreams().GetRSByID(intParameter).Bernoulli((double)valueStack[indexToInsert], outputMessage);
            }
        catch (SystemException e)
            {
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }

        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.Random, "Discrete")]
internal class DiscreteInstruction : RandomFunctionBase
    {
    public DiscreteInstruction(int position) : base(position, 2)
        {
        }

    /// <summary>
    /// Override to make extra parameters allowed.
    /// </summary>
    public override string IncrementParameterCount()
        {
        // No upper limit is enforced and null is always returned, so any parameter count is
        // accepted here.
        parameterCount++;
        // 2 parameters is default
        if (parameterCount > 2)
            {
            // Each parameter past two raises the count Execute will pop and lowers the recorded
            // stack effect by one.
            requiredParameterCount = parameterCount;
            int parameterPosition = GetStackEffect();
            SetStackEffect(parameterPosition - 1);
            }
        return null;
        }

    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int intParameter = 0;
        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        // Integer division counts complete pairs; an odd remainder means a trailing stream id. For
        // example, 5 parameters gives pairCount 2 and 2 * 2 < 5, so the fifth is popped as the id.
        int pairCount = requiredParameterCount / 2;
        if (pairCount * 2 < requiredParameterCount)
            {
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        ExpressionValue[] values;
        // With a replication the values array is rented from it and handed back after sampling;
        // without one a plain array is allocated.
        if (activeReplication != null)
            {
            values = activeReplication.RentExpressionArray(pairCount);
            }
        else
            {
            values = new ExpressionValue[pairCount];
            }
        var probabilities = new double[pairCount];
        var withProb = new double[pairCount];
        // Pairs are popped from the top down, so index pairCount - 1 is filled first. In each pair
        // the second argument goes to withProb and the first to values.
        for (int i = pairCount - 1; i >= 0; i--)
            {
            withProb[i] = (double)valueStack[--stackPosition];
            values[i] = valueStack[--stackPosition];
            // Only numeric first elements are copied into probabilities; for non-numeric values
            // that array keeps zeros and is not used.
            if (values[i].ResultType == ExpressionResultType.Number)
                {
                probabilities[i] = (double)values[i];
                }
            }

        try
            {
            if (activeReplication == null)
                {
                errorReporter.ReportError("Could not resolve random variate streams", instruction, objectRunSpace, destinationObjectRunSpace);
                // With no replication NaN becomes the result, so the expression still yields one
                // value on the stack.
                valueStack[stackPosition] = (ExpressionValue)double.NaN;
                }
            else if (values[0].ResultType != ExpressionResultType.Number)
                {
                // When the first value is not a number, the ExpressionValue overload is used so
                // non-numeric values can be returned as the result.
                valueStack[stackPosition] = activeReplication.GetRandomStreams().GetRSByID(intParameter).Discrete<ExpressionValue>(values, withProb, outputMessage);

                }
            else
                {
                // With a numeric first value, the double array built from the values is sampled.
                valueStack[stackPosition] = activeReplication.GetRandomStreams().GetRSByID(intParameter).Discrete(probabilities, withProb, outputMessage);
                }
            }
        catch (SystemException e)
            {
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }
        // The rented array goes back to the replication whether sampling succeeded, failed or was
        // skipped.
        if (activeReplication != null)
            {
            activeReplication.ReturnExpressionArray(values);
            }

        // After all pairs are popped, stackPosition points at the slot of the first value, where
        // the result was written; incrementing keeps that one result on the stack.
        ++stackPosition;

        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.Random, "Continuous")]
internal class ContinuousInstruction : RandomFunctionBase
    {
    public ContinuousInstruction(int position) : base(position, 2)
        {
        }

    /// <summary>
    /// Override to make extra parameters allowed.
    /// </summary>
    public override string IncrementParameterCount()
        {
        // No upper limit is enforced and null is always returned, so any parameter count is
        // accepted here.
        parameterCount++;
        // 2 parameters is default
        if (parameterCount > 2)
            {
            // Each parameter past two raises the count Execute will pop and lowers the recorded
            // stack effect by one.
            requiredParameterCount = parameterCount;
            int parameterPosition = GetStackEffect();
            SetStackEffect(parameterPosition - 1);
            }
        return null;
        }

    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int intParameter = 0;

        SimulationRun activeReplication = VariateStreamResolver.ResolveStreamSet(objectRunSpace, instruction);

        // As in DiscreteInstruction, an odd parameter count means the last argument is a stream
        // id; for example, 4 parameters gives two pairs and no id.
        int pairCount = requiredParameterCount / 2;
        if (pairCount * 2 < requiredParameterCount)
            {
            intParameter = (int)valueStack[--stackPosition];
            if (intParameter < 0)
                {
                errorReporter.ReportError(string.Format(ResourceStrings.ContinuousRSNotConfiguredType, intParameter), instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }

        var values = new double[pairCount];
        var probabilities = new double[pairCount];
        // Pairs are popped from the top down; in each pair the second argument is stored as the
        // probability and the first as the value.
        for (int i = pairCount - 1; i >= 0; i--)
            {
            probabilities[i] = (double)valueStack[--stackPosition];
            values[i] = (double)valueStack[--stackPosition];
            }

        try
            {
            // The result goes into the slot of the first value, which stackPosition now indexes.
            valueStack[stackPosition] = activeReplication.GetRandomStreams().GetRSByID(intParameter).Continuous(values, probabilities, outputMessage);
            }
        catch (SystemException e)
            {
            errorReporter.ReportError(e.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }

        // Incrementing leaves exactly one value where the pairs and optional stream id had been.
        ++stackPosition;

        return Handle.Zero;
        }
    }
