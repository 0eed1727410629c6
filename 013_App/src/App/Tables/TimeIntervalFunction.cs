/*
 * Three expression nodes read settings of a time-indexed table, and a fourth reads a column value
 * at the table's current row. Each Execute takes the table reference from the top stack slot,
 * reports an error if it is missing, and otherwise overwrites that slot instead of pushing a new
 * value. TimeIntervalFunction yields the table's interval size converted to the destination time
 * units. TimeOffsetFunction yields the gap between the table's start time and the run space's
 * clock, in hours. ColumnLookupFunction resolves the current row, remaps it through foreign-key
 * row indices when present, and reads one column.
 */
#pragma warning disable CS0612
#pragma warning disable CS0618
using System;

namespace App.Tables
{
    #region Namespaces

    using AddInContexts;
	using AddInRegistry;
	using App.Bindings;
	using App.Definitions;
	using App.Elements;
	using App.Facility;
	using App.Model;
	using App.ModelHelper;
	using App.Properties;
	using AutoCompleteProviders;
	using Csv;
	using Engine;
	using Dorvetec.DorvetecEnums;
	using Targets;
	using ReferenceResolver = App.Definitions.ReferenceResolver;

    #endregion

    internal class TimeIntervalFunction : FunctionNode
    {
        public TimeIntervalFunction(int childCount) : base(childCount) { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace globalToken, ref int valueStackRowIndex,
							  ExpressionValue[] valueStack, UnitType resultUnits, int resultUnitSubType, UnitConversionsSet destinationTimeReference, bool internalUse, IRuleReporter errorReporter = null)
		{
            Int32 pushStackRowIndex = valueStackRowIndex - 1;
            RowReferenceInfo objectReference = valueStack[pushStackRowIndex].GetTableRef();
            // A null reference and a reference with no resolved table both end here, and the slot
            // is left as it was.
            if (objectReference?.a() == null)
            {
                errorReporter.ReportError(ResourceStrings.ki(), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }
            if (!objectReference.a().TimeIndexed)
            {
                errorReporter.ReportError(String.Format(ResourceStrings.Ly(), objectReference.a().Name, PropertyNames.TimeIndexedIntervalName), tokenRunSpace, objectRunSpace, globalToken);
                // A table that is not time-indexed has no interval, so after the report zero is
                // stored in the reference slot.
                valueStack[pushStackRowIndex] = new ExpressionValue(0.0);
                return Handle.Zero;
            }

            // The interval size is held in the table's own time subtype; UnitConverter.A converts
            // it into the time reference the caller requested.
            Double intervalSize = UnitConverter.A(UnitType.Time, objectReference.a().TimeIndexedIntervalUnitSubType, (IUnitFilterSource)destinationTimeReference, (double)objectReference.a().TimeIndexedIntervalSize);

            valueStack[pushStackRowIndex] = (ExpressionValue)intervalSize;

            return Handle.Zero;
		}

        public override Boolean RequiresRunSpaceToEvaluate() { return false; }

        public override String ToInfixString(Func<string> popFunc, ExpressionNode nd) { return this.JoinQualifiedName(popFunc, () => PropertyNames.TimeIndexedIntervalName); }
    }

    /// <summary>
    /// Measures how far the table's start time lies from the clock of the object run space.
    /// </summary>
    internal class TimeOffsetFunction: FunctionNode
    {
        public TimeOffsetFunction(int childCount) : base(childCount) { }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace globalToken, ref int valueStackRowIndex,
							  ExpressionValue[] valueStack, UnitType resultUnits, int resultUnitSubType, UnitConversionsSet destinationTimeReference, Boolean internalUse, IRuleReporter errorReporter = null)
		{
            Int32 pushStackRowIndex = valueStackRowIndex - 1;
            RowReferenceInfo objectReference = valueStack[pushStackRowIndex].GetTableRef();
            if (objectReference?.a() == null)
            {
                errorReporter.ReportError(ResourceStrings.ki(), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }
            if (!objectReference.a().TimeIndexed)
            {
                errorReporter.ReportError(String.Format(ResourceStrings.Ly(), objectReference.a().Name, PropertyNames.TimeIndexedOffsetName), tokenRunSpace, objectRunSpace, globalToken);
                valueStack[pushStackRowIndex] = new ExpressionValue(0.0);
                return Handle.Zero;
            }

            // Always return in hours.
            Double timeSinceStart = (objectReference.a().TimeIndexedStartTime - objectRunSpace!.GetTimeSource().f()).TotalHours;

            // Start time minus current time is positive while the table's start still lies ahead
            // of the clock, and negative once it has passed.
            valueStack[pushStackRowIndex] = (ExpressionValue)timeSinceStart;

            return Handle.Zero;
		}

        public override Boolean RequiresRunSpaceToEvaluate() { return false; }

        public override String ToInfixString(Func<string> popFunc, ExpressionNode nd) { return this.JoinQualifiedName(popFunc, () => PropertyNames.TimeIndexedOffsetName); }
    }

    internal class ColumnLookupFunction : FunctionNode
    {
        /// <summary>
        /// The column to read: its dup value indexes the property within a row, and its Name
        /// appears in messages and infix text.
        /// </summary>
        private readonly PropertyDefinition dur;
        public ColumnLookupFunction(PropertyDefinition dur, int childCount) : base(childCount)
        {
            this.dur = dur;
            // The looked-up value replaces the table reference, so the stack depth is unchanged.
            this.SetStackEffect(0);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext tokenRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace globalToken, ref int valueStackRowIndex, ExpressionValue[] valueStack, UnitType resultUnits, int resultUnitSubType, UnitConversionsSet destinationTimeReference, bool internalUse, IRuleReporter errorReporter = null)
		{
            Int32 pushStackRowIndex = valueStackRowIndex - 1;
            RowReferenceInfo objectReference = valueStack[pushStackRowIndex].GetTableRef();
            if (objectReference?.a() == null)
            {
                errorReporter.ReportError(ResourceStrings.ki(), tokenRunSpace, objectRunSpace, globalToken);
                return Handle.Zero;
            }
            if (!objectReference.a().TimeIndexed)
            {
                errorReporter.ReportError(String.Format(ResourceStrings.Ly(), objectReference.a().Name, this.dur.Name + "." + PropertyNames.TimeIndexedValueName), tokenRunSpace, objectRunSpace, globalToken);
            }

            // The current row is computed against the run space carried by the reference itself.
            int recordNumber = objectReference.a().A(objectReference.GetRunSpace(), tokenRunSpace, tableElementRunSpace, destinationTimeReference);
            // A negative row is reported and a zero value is pushed instead.
            if (recordNumber < 0)
            {
                errorReporter.ReportError(String.Format(ResourceStrings.mS(), objectReference.a().Name + "." + this.dur.Name, PropertyNames.TimeIndexedValueName, objectReference.a().Name), tokenRunSpace, objectRunSpace, globalToken);
                valueStack[pushStackRowIndex] = new ExpressionValue(0.0);
                return Handle.Zero;
            }

            // When foreign keys exist, the row position is remapped through row indices. These
            // come from the element run space's TableRows when the reference carries one, and
            // otherwise from a set resolved for the current stream set.
            if (objectReference.a().bZ().HasForeignKeys())
			{
				RefSetCache rti = null;
				if (objectReference.GetElementRunSpace()!=null)
				{
					rti = objectReference.GetElementRunSpace()!.TableRows;
				}
				else
				{
					SimulationRun recordSet = VariateStreamResolver.ResolveStreamSet(objectRunSpace, tokenRunSpace);
					rti = ReferenceResolver.Resolve(objectReference.a(), objectRunSpace, tokenRunSpace, tableElementRunSpace, recordSet, DefinitionFlags.CRB, "Do");
				}

                int[] streamOverride = rti?.GetRowIndices(objectReference.a(), objectRunSpace);
                if (streamOverride != null)
				{
                    // The position indexes into the mapping: with indices 4, 7 and 2, a current
                    // row of 1 reads stored row 7.
                    recordNumber = streamOverride[recordNumber];
				}
			}
			// The property at the column's dup index in that row is evaluated in the reference's
			// run space.
			var result = (ExpressionValue)objectReference.a().bz().d()[recordNumber][this.dur.dup].A(tokenRunSpace, objectReference.GetRunSpace(), tableElementRunSpace, globalToken, internalUse);
            NumericPropertyDefinition duration = (object)this.dur as NumericPropertyDefinition;
            // Only numeric columns with a declared unit type are converted from base units to the
            // requested result units; all other values pass through unchanged.
            if (duration != null && duration.GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.Unspecified)
            {
                result = (ExpressionValue)UnitConverter.ConvertFromBase(resultUnits, resultUnitSubType, (IUnitFilterSource)destinationTimeReference, (double)result);
            }

            valueStack[pushStackRowIndex] = result;

            return Handle.Zero;
		}

        public override Boolean RequiresRunSpaceToEvaluate() { return true; }

        public override String ToInfixString(Func<string> popFunc, ExpressionNode nd) { return this.JoinQualifiedName(popFunc, this.InfixName); }

        /// <summary>
        /// Builds the qualified text from the column name and the time-indexed value name for
        /// printing the expression.
        /// </summary>
        private String InfixName() { return string.Format("{0}.{1}", this.dur.Name, PropertyNames.TimeIndexedValueName); }
    }
}
