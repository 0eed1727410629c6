/*
 * Three column functions, each deriving from TableColumnFunction, supply a row count, a per-row
 * numeric callback, a table name and an infix rendering. RowColumnFunction visits every item of
 * tableBase.a().bz().d(). LinkedRowColumnFunction does the same when the run space context ignores
 * primary foreign keys. Otherwise it computes a row count and opens a RowFence for each index.
 * RangeColumnFunction looks up a RepeatGroup in the run space definition and reads each row
 * through a disposable TableCellCursor. All three render their infix text the same way.
 */
namespace AgentModel;

using App.Properties;
using App.Facility;
using App.Elements;
using App.Tokens;
using Engine;
using AddInContexts;
using App.Bindings;
using App.Definitions;
using App.ModelHelper;
using Csv;
using System;
using System.Linq;
using AutoCompleteProviders;
using App.Model;

/// <summary>
/// Counts and visits rows without consulting the run space context, so no row is filtered out.
/// </summary>
internal class RowColumnFunction : TableColumnFunction
{
    public RowColumnFunction(NumericPropertyDefinition tableRef, int parentTokenIndex) : base(tableRef, parentTokenIndex)
    {
    }

    protected override int RowCount(RowReferenceInfo tableBase, IRunSpaceContext tokenRunSpace, ObjectRunSpace element, ElementRunSpace tableElementRunSpace, bool isForwardPathOnly)
    {
        // Only tableBase is used; the other arguments are ignored, and the result is the Count of
        // that collection.
        return tableBase.a().bz().d().Count;
    }

    protected override void ForEachRow(Action<double> action, RowReferenceInfo tableBase, IRunSpaceContext tokenRunSpace, ObjectRunSpace element,
        ElementRunSpace tableElementRunSpace, bool isForwardPathOnly)
    {
        foreach (TableRow row in tableBase.a().bz().d())
        {
            // The direct cast throws InvalidCastException if the cell at GetPrecedence() is not a
            // NumericProperty.
            NumericProperty f = (NumericProperty)row[GetPrecedence()];
            // Values reach action in collection order, evaluated against element. The linked
            // variant passes tableBase.GetRunSpace() in this position instead.
            action(f.A(tokenRunSpace, element, tableElementRunSpace, null, isForwardPathOnly));
        }
    }

    protected override string GetTableName(RowReferenceInfo tableBase)
    {
        return tableBase.a().Name;
    }

    public override string ToInfixString(Func<string> popFunc, ExpressionNode parameters)
    {
        return base.JoinQualifiedName(popFunc, () =>
        {
            // InfixText is set as a side effect inside the lambda, so it only holds this text once
            // JoinQualifiedName invokes the lambda.
            InfixText = $"{Column.Name}.{PropertyNames.RandomRowName}";
            if (ParameterCount <= 0)
            {
                return InfixText;
            }

            // The strings from SequenceHelper.A are reversed before being joined with commas, so
            // whatever order they arrive in is flipped in the output.
            return
                $"{InfixText}({string.Join(",", SequenceHelper.A(() => popFunc(), ParameterCount).Reverse())})";
        });
    }
}

/// <summary>
/// Row visiting depends on the run space context: either all rows, or a computed count walked
/// through row fences.
/// </summary>
internal class LinkedRowColumnFunction : TableColumnFunction
{
    public LinkedRowColumnFunction(NumericPropertyDefinition tableRef, int parentTokenIndex) : base(tableRef, parentTokenIndex)
    {
    }

    protected override int RowCount(RowReferenceInfo entity, IRunSpaceContext tokenRunSpace, ObjectRunSpace element, ElementRunSpace tableElementRunSpace,
        bool isForwardPathOnly)
    {
        // The cast requires element to be an ElementRunSpace. When foreign keys are ignored, the
        // count matches RowColumnFunction.
        if (((ElementRunSpace)element).GetRunSpaceContext().IsPrimaryForeignKeyIgnored())
        {
            return entity.a().bz().d().Count;
        }

        // The TableRows of the entity's element run space are preferred when it exists. Otherwise
        // the count comes from the token and table run spaces.
        if (entity.GetElementRunSpace() != null)
        {
            return entity.a().A(entity.GetElementRunSpace().TableRows, entity.GetRunSpace());
        }

        return entity.a().A(tokenRunSpace, tableElementRunSpace, entity.GetRunSpace());
    }

    protected override void ForEachRow(Action<double> action, RowReferenceInfo tableBase, IRunSpaceContext tokenRunSpace, ObjectRunSpace element,
        ElementRunSpace tableElementRunSpace, bool isForwardPathOnly)
    {
        // These branches mirror RowCount, so the number of values passed to action agrees with the
        // reported count.
        if (((ElementRunSpace)element).GetRunSpaceContext().IsPrimaryForeignKeyIgnored())
        {
            foreach (TableRow row in tableBase.a().bz().d())
            {
                NumericProperty f = (NumericProperty)row[GetPrecedence()];
                action(f.A(tokenRunSpace, tableBase.GetRunSpace(), tableElementRunSpace, null, isForwardPathOnly));
            }
        }
        else
        {
            int rows;
            if (tableBase.GetElementRunSpace() != null)
            {
                rows = tableBase.a().A(tableBase.GetElementRunSpace().TableRows, tableBase.GetRunSpace());
            }
            else
            {
                rows = tableBase.a().A(tokenRunSpace, tableElementRunSpace, tableBase.GetRunSpace());
            }

            ElementRunSpace parentEntity = null;
            // The fence receives a parent entity only when the context uses the property parent;
            // otherwise it receives null.
            if (((ElementRunSpace)element).GetRunSpaceContext().IsPropertyParentUsed())
            {
                parentEntity = tableElementRunSpace;
            }

            // index runs from 1 to rows, but the fence receives index - 1. For example, rows = 3
            // passes FenceSpec values 0, 1 and 2.
            for (int index = 1; index <= rows; index++)
            {
                // The fence is opened per row and disposed before the next one. The table row read
                // is the one it reports through Count, not the loop index.
                using (RowFence rowIdentifier = ((ElementRunSpace)element).GetRunSpaceContext().GetFencePool().Initialize(tokenRunSpace, tableBase.GetElementRunSpace(), tableBase.GetElementRunSpace() != null, tableBase.a(), element, parentEntity, null, (FenceSpec)(index - 1)))
                {
                    NumericProperty f = (NumericProperty)tableBase.a().bz().d()[rowIdentifier.Count][GetPrecedence()];
                    action(f.A(tokenRunSpace, tableBase.GetRunSpace(), tableElementRunSpace, null, isForwardPathOnly));
                }
            }
        }
    }

    protected override string GetTableName(RowReferenceInfo tableBase)
    {
        return tableBase.a().Name;
    }

    public override string ToInfixString(Func<string> popFunc, ExpressionNode parameters)
    {
        return base.JoinQualifiedName(popFunc, () =>
        {
            InfixText = $"{Column.Name}.{PropertyNames.RandomRowName}";
            if (ParameterCount <= 0)
            {
                return InfixText;
            }

            return
                $"{InfixText}({string.Join(",", SequenceHelper.A(() => popFunc(), ParameterCount).Reverse())})";
        });
    }
}

/// <summary>
/// The row source is a RepeatGroup taken from Definition.dVz at GetRepeatingProperty().dup. The
/// cast throws if that entry is of another type.
/// </summary>
internal class RangeColumnFunction : TableColumnFunction
{
    public RangeColumnFunction(NumericPropertyDefinition tableRef, int parentTokenIndex) : base(tableRef, parentTokenIndex)
    {
    }

    protected override int RowCount(RowReferenceInfo tableBase, IRunSpaceContext tokenRunSpace, ObjectRunSpace element, ElementRunSpace tableElementRunSpace,
        bool isForwardPathOnly)
    {
        RepeatGroup dt = (RepeatGroup)tableBase.GetRunSpace().Definition.dVz[tableBase.GetRepeatingProperty().dup];
        // The element argument is overwritten: ParentObjectRunSpace2 is used when it is non-null,
        // else the table's own run space.
        element = tableBase.GetRunSpace().ParentObjectRunSpace2 ?? tableBase.GetRunSpace();
        return dt.A(tokenRunSpace, element, tableElementRunSpace);
    }

    protected override void ForEachRow(Action<double> action, RowReferenceInfo tableBase, IRunSpaceContext tokenRunSpace, ObjectRunSpace element,
        ElementRunSpace tableElementRunSpace, bool isForwardPathOnly)
    {
        // This repeats RowCount's lookup and element choice, so the loop bound equals the reported
        // count.
        RepeatGroup dt = (RepeatGroup)tableBase.GetRunSpace().Definition.dVz[tableBase.GetRepeatingProperty().dup];
        element = tableBase.GetRunSpace().ParentObjectRunSpace2 ?? tableBase.GetRunSpace();
        int rows = dt.A(tokenRunSpace, element, tableElementRunSpace);
        // r is zero-based and is passed both to the cursor and to Evaluate.
        for (int r = 0; r < rows; ++r)
        {
            // Each cursor is disposed before the next row is opened.
            using (TableCellCursor row = dt.A(r, tokenRunSpace, element, tableElementRunSpace, DefinitionKind.CRg))
            {
                ResolvedSlot<NumericProperty> f = row.GetSlot<NumericProperty>(GetPrecedence());
                action(f.Evaluate(tokenRunSpace, element, r));
            }
        }
    }

    protected override string GetTableName(RowReferenceInfo tableBase)
    {
        // The name comes from the repeating property rather than from a().Name, as in the other
        // two classes.
        return tableBase.GetRepeatingProperty().Name;
    }

    public override string ToInfixString(Func<string> popFunc, ExpressionNode parameters)
    {
        // The rendering is identical to the other classes: with ParameterCount 0 or less, only
        // "column.RandomRowName" is returned.
        return base.JoinQualifiedName(popFunc, () =>
        {
            InfixText = $"{Column.Name}.{PropertyNames.RandomRowName}";
            if (ParameterCount <= 0)
            {
                return InfixText;
            }

            return
                $"{InfixText}({string.Join(",", SequenceHelper.A(() => popFunc(), ParameterCount).Reverse())})";
        });
    }
}
