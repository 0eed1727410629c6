namespace AggregateInstructions;

using App.ModelHelper;
using App.Facility;
using App.Elements;
using App.Expressions2;
using App.Model;
using Engine;
using AddInContexts;
using App.Bindings;
using AutoCompleteProviders;
using Csv;
using Targets;
using System;
using Dorvetec;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;

[NamedInstruction(NamedInstructionNamespace.String, "Length")]
internal class StringLengthInstruction : FunctionNode
{
    /// <summary>
    /// Initializes a new instance of the StringLengthInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringLengthInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 1;
        SetStackEffect(0);
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int indexToInsert = stackPosition - 1;
        valueStack[indexToInsert] = valueStack[indexToInsert].GetString().Length;
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "Contains")]
internal class StringContainsInstruction : FunctionNode
    {
    /// <summary>
    /// Initializes a new instance of the StringContainsInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringContainsInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 2;
        SetStackEffect(-1);
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        --stackPosition;
        int indexToInsert = stackPosition - 1;

        var result = valueStack[indexToInsert].GetString().Contains(valueStack[stackPosition].GetString()) ? 1.0 : 0.0;

        valueStack[indexToInsert] = result;
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "IndexOf")]
internal class StringIndexOfInstruction : FunctionNode
    {
    /// <summary>
    /// Initializes a new instance of the StringIndexOfInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringIndexOfInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 2;
        SetStackEffect(-1);
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        --stackPosition;
        int indexToInsert = stackPosition - 1;
        valueStack[indexToInsert] = valueStack[indexToInsert].GetString().IndexOf(valueStack[stackPosition].GetString()) + 1;
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "Substring")]
internal class StringSubstringInstruction : FunctionNode
{
    private const int parameterCountMax = 3;

    /// <summary>
    /// Initializes a new instance of the StringSubstringInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringSubstringInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 2;
        SetStackEffect(-1);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
        {
        ++parameterCount;
        if (parameterCount == 3)
            {
            requiredParameterCount = 3;
            SetStackEffect(-2);
            return null;
            }
        if (parameterCount > requiredParameterCount)
            {
            return ResourceStrings.AllowedParameterCountExceeded;
            }
        return null;
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        int length = -1;
        // if there is a third parameter, get it
        if (requiredParameterCount == 3)
            {
            length = (int)valueStack[--stackPosition];

            if (length < 0)
                {
                errorReporter.ReportError(ResourceStrings.NegativeSubstringLength, instruction, objectRunSpace, destinationObjectRunSpace);
                }
            }
        int indexToInsert = stackPosition - 2;
        int startIndex = (int)valueStack[indexToInsert + 1].GetNumber();
        if (startIndex < 1)
            {
            errorReporter.ReportError(ResourceStrings.ZeroSubstringStartPosition, instruction, objectRunSpace, destinationObjectRunSpace);
            }
        try
            {
            if (length == -1)
                {
                valueStack[indexToInsert] = new ExpressionValue(valueStack[indexToInsert].GetString().Substring(startIndex - 1));
                }
            else
                {
                valueStack[indexToInsert] = new ExpressionValue(valueStack[indexToInsert].GetString().Substring(startIndex - 1, length));
                }
            }
        catch (Exception ex) when (ex is not OperationCanceledException)
            {
            errorReporter.ReportError(ex.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }
        --stackPosition;
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "FromReal")]
internal class StringFromRealInstruction : FunctionNode
{
    /// <summary>
    /// The maximum parameter count
    /// </summary>
    private const int parameterCountMax = 3;

    /// <summary>
    /// Initializes a new instance of the StringFromRealInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringFromRealInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 1;
        SetStackEffect(1);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
        {
        ++parameterCount;
        if (parameterCount > parameterCountMax)
            {
            return ResourceStrings.AllowedParameterCountExceeded;
            }
        requiredParameterCount = parameterCount;
        SetStackEffect(GetStackEffect() - 1);

        return null;
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        bool invariant = false;
        if (requiredParameterCount > 2)
            {
            invariant = valueStack[--stackPosition].GetNumber() > 0;
            }

        // default to invariant format
        var cultureInfo = invariant ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

        // default format
        string format = string.Empty;
        if (requiredParameterCount > 1)
        {
            format = valueStack[--stackPosition].GetString();
        }

        int indexToInsert = stackPosition - 1;
        var realNumber = valueStack[indexToInsert].GetNumber();

        try
            {
            valueStack[indexToInsert] = new ExpressionValue(realNumber.ToString(format, cultureInfo));
            }
        catch (Exception ex) when (ex is not OperationCanceledException)
            {
            errorReporter.ReportError(ex.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "ToReal")]
internal class StringToRealInstruction : FunctionNode
{
    /// <summary>
    /// The maximum parameter count
    /// </summary>
    private const int parameterCountMax = 2;

    /// <summary>
    /// Initializes a new instance of the StringToRealInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringToRealInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 1;
        SetStackEffect(1);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
        {
        ++parameterCount;
        if (parameterCount > parameterCountMax)
            {
            return ResourceStrings.AllowedParameterCountExceeded;
            }
        requiredParameterCount = parameterCount;
        SetStackEffect(GetStackEffect() - 1);

        return null;
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        bool invariant = false;
        if (requiredParameterCount > 1)
            {
            invariant = valueStack[--stackPosition].GetNumber() > 0;
            }

        // default to invariant format
        var cultureInfo = invariant ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

        int indexToInsert = stackPosition - 1;
        double parsedResult = 0;
        if (!double.TryParse(valueStack[indexToInsert].ToString(), System.Globalization.NumberStyles.Any, cultureInfo, out parsedResult))
            {
            errorReporter.ReportError(ResourceStrings.InvalidStringFormat, instruction, objectRunSpace, destinationObjectRunSpace);
            return Handle.Zero;
            }

        valueStack[indexToInsert] = parsedResult;
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "FromDateTime")]
internal class StringFromDateTimeInstruction : FunctionNode
{
    /// <summary>
    /// The maximum parameter count
    /// </summary>
    private const int parameterCountMax = 3;

    /// <summary>
    /// Initializes a new instance of the StringFromDateTimeInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringFromDateTimeInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 1;
        SetStackEffect(1);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
    {
        ++parameterCount;
        if (parameterCount > parameterCountMax)
            {
            return ResourceStrings.AllowedParameterCountExceeded;
            }
        requiredParameterCount = parameterCount;
        SetStackEffect(GetStackEffect() - 1);

        return null;
    }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        bool invariant = false;
        if (requiredParameterCount > 2)
        {
            invariant = valueStack[--stackPosition].GetNumber() > 0;
        }

        // default to invariant format
        var cultureInfo = invariant ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

        // default format
        string format = string.Empty;
        if (requiredParameterCount > 1)
        {
            format = valueStack[--stackPosition].GetString();
        }

        int indexToInsert = stackPosition - 1;
        var dateHours = UnitConverter.ToHours(defaultUnits, modelUnitsPerBaseTimeUnit, unitConversions, valueStack[indexToInsert].GetNumber());
        if (objectRunSpace.GetTimeSource().TryGetDateTime(dateHours, out DateTime dateResult))
        {
            try
            {
                valueStack[indexToInsert] = new ExpressionValue(dateResult.ToString(format, cultureInfo));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errorReporter.ReportError(ex.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }
        }
        else
        {
            errorReporter.ReportError(string.Format(ResourceStrings.InvalidArgumentRange, "String.FromDateTime"), instruction, objectRunSpace, destinationObjectRunSpace);
        }

        return Handle.Zero;
    }
}

[NamedInstruction(NamedInstructionNamespace.String, "ToDateTime")]
internal class StringToDateTimeInstruction : FunctionNode
{
    /// <summary>
    /// The maximum parameter count
    /// </summary>
    private const int parameterCountMax = 2;

    /// <summary>
    /// Initializes a new instance of the StringToDateTimeInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringToDateTimeInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 1;
        SetStackEffect(1);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
    {
        ++parameterCount;
        if (parameterCount > parameterCountMax)
        {
            return ResourceStrings.AllowedParameterCountExceeded;
        }
        requiredParameterCount = parameterCount;
        SetStackEffect(GetStackEffect() - 1);

        return null;
    }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        bool invariant = false;
        if (requiredParameterCount > 1)
        {
            invariant = valueStack[--stackPosition].GetNumber() > 0;
        }

        // default to invariant format
        var cultureInfo = invariant ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

        int indexToInsert = stackPosition - 1;
        DateTime parsedResult = DateTime.MinValue;
        if (!DateTime.TryParse(valueStack[indexToInsert].ToString(), cultureInfo, System.Globalization.DateTimeStyles.None, out parsedResult))
            {
            errorReporter.ReportError(ResourceStrings.InvalidStringFormat, instruction, objectRunSpace, destinationObjectRunSpace);
            return Handle.Zero;
            }

        valueStack[indexToInsert] = UnitConverter.FromHours(defaultUnits, modelUnitsPerBaseTimeUnit, unitConversions, (parsedResult - objectRunSpace.GetTimeSource().GetStartDateTime()).TotalHours);
        return Handle.Zero;
    }
}

[NamedInstruction(NamedInstructionNamespace.String, "FromList")]
internal class StringFromListInstruction : FunctionNode
{
    /// <summary>
    /// Initializes a new instance of the StringFromListInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringFromListInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 2;
        SetStackEffect(-1);
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        --stackPosition;

        ListReference2 list = valueStack[stackPosition - 1].GetList();
        ListObject listObject;
        bool isHandled = false;
        if (list.ListType() == Dorvetec.ListType.String)
            {
            listObject = list.List() as ListObject;
            if (listObject != null)
                {
                int index = (int)valueStack[stackPosition].GetNumber();
                if (index >= 0 && index < listObject.ListData.Count)
                    {
                    valueStack[stackPosition - 1] = new ExpressionValue(((TableRow)listObject.ListData[index])[0].Value);
                    isHandled = true;
                    }
                else
                    {
                    errorReporter.ReportError(string.Format(ResourceStrings.IndexOutOfRange, "String.FromList"), instruction, objectRunSpace, destinationObjectRunSpace);
                    isHandled = true;
                    }
                }
            }
        if (!isHandled)
            {
            errorReporter.ReportError(string.Format(ResourceStrings.InvalidListTypeFormat, list.Name, "String.FromList", Dorvetec.ListType.String.ToString()), instruction, objectRunSpace, destinationObjectRunSpace);
            }
        return Handle.Zero;
        }
    }

/// <summary>
/// Returns a formatted string from an argument list.
/// </summary>
[NamedInstruction(NamedInstructionNamespace.String, "Format")]
internal class StringFormatInstruction : FunctionNode
{
    /// <summary>
    /// Initializes a new instance of the StringFormatInstruction class.
    /// </summary>
    /// <param name="position">The instruction position</param>
    public StringFormatInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 1;
        SetStackEffect(0);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
        {
        ++parameterCount;
        if (parameterCount > requiredParameterCount)
            {
            requiredParameterCount = parameterCount;
            int parameterPosition = GetStackEffect();
            SetStackEffect(parameterPosition - 1);
            }
        return null;
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        object[] values = new object[requiredParameterCount - 1];
        for (int i = values.Length - 1; i >= 0; i--)
            {
            var vValue = valueStack[--stackPosition];
            if (vValue.ResultType == ExpressionResultType.String)
                {
                values[i] = vValue.ToString();
                }
            else
                {
                values[i] = vValue.GetNumber();
                }
            }
        int indexToInsert = stackPosition - 1;
        ExpressionValue vFormat = valueStack[indexToInsert];
        string format = vFormat.GetString();
        string stringResult = null;

        try
            {
            stringResult = String.Format(format, values);
            }
        catch (Exception ex) when (ex is not OperationCanceledException)
            {
            errorReporter.ReportError(ex.Message, instruction, objectRunSpace, destinationObjectRunSpace);
            }
        valueStack[indexToInsert] = new ExpressionValue(stringResult);
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "Compare")]
internal class StringCompareInstruction : FunctionNode
{
    /// <summary>
    /// The maximum parameter count
    /// </summary>
    private const int parameterCountMax = 3;

    /// <summary>
    /// Initializes a new instance of the StringCompareInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringCompareInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 2;
        SetStackEffect(1);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
        {
        ++parameterCount;
        if (parameterCount > parameterCountMax)
            {
            return ResourceStrings.AllowedParameterCountExceeded;
            }
        requiredParameterCount = parameterCount;
        SetStackEffect(GetStackEffect() - 1);
        return null;
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        bool noCase = false;
        if (requiredParameterCount > 2)
        {
            noCase = valueStack[--stackPosition].GetNumber() > 0;
        }
        System.StringComparison stringComparison = (noCase ? StringComparison.CurrentCulture : StringComparison.InvariantCulture);
        --stackPosition;
        int indexToInsert = stackPosition - 1;
        valueStack[indexToInsert] = (double)string.Compare(valueStack[indexToInsert].GetString(), valueStack[stackPosition].GetString(), stringComparison);
        return Handle.Zero;
        }
    }

[NamedInstruction(NamedInstructionNamespace.String, "CompareIgnoreCase")]
internal class StringCompareIgnoreCaseInstruction : FunctionNode
{
    /// <summary>
    /// The maximum parameter count
    /// </summary>
    private const int parameterCountMax = 3;

    /// <summary>
    /// Initializes a new instance of the StringCompareIgnoreCaseInstruction class.
    /// </summary>
    /// <param name="position">The instruction position.</param>
    public StringCompareIgnoreCaseInstruction(int position)
        : base(position)
        {
        requiredParameterCount = 2;
        SetStackEffect(1);
        }

    /// <summary>
    /// Increments the parameter count.
    /// </summary>
    public override string IncrementParameterCount()
        {
        ++parameterCount;
        if (parameterCount > parameterCountMax)
            {
            return ResourceStrings.AllowedParameterCountExceeded;
            }
        requiredParameterCount = parameterCount;
        SetStackEffect(GetStackEffect() - 1);
        return null;
        }

    /// <summary>
    /// Executes the instruction.
    /// </summary>
    /// <param name="stackPosition">The current stack position.</param>
    /// <param name="valueStack">The value stack.</param>
    /// <param name="defaultUnits">The default time units.</param>
    /// <param name="modelUnitsPerBaseTimeUnit">The model units per base time unit.</param>
    /// <param name="errorReporter">The current error reporter.</param>
    public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction, ElementRunSpace currentObjectRunSpace, ElementRunSpace destinationObjectRunSpace, ref int stackPosition, ExpressionValue[] valueStack, UnitType defaultUnits, int modelUnitsPerBaseTimeUnit, UnitConversionsSet unitConversions, bool outputMessage, IRuleReporter errorReporter)
        {
        bool noCase = false;
        if (requiredParameterCount > 2)
        {
            noCase = valueStack[--stackPosition].GetNumber() > 0;
        }
        System.StringComparison stringComparison = (noCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.InvariantCultureIgnoreCase);
        --stackPosition;
        int indexToInsert = stackPosition - 1;
        valueStack[indexToInsert] = (double)string.Compare(valueStack[indexToInsert].GetString(), valueStack[stackPosition].GetString(), stringComparison);
        return Handle.Zero;
        }
    }
