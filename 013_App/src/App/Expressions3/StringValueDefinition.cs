/*
 * Provides string handling for table state values in expressions. StringValueDefinition converts
 * between strings and ExpressionValue, leaves values unformatted and reads initial values from the
 * owning StringStateDefinition. It compares strings by plain equality. StringTableValue holds one
 * stored string per state and shows null as empty. StringArrayValue evaluates array initializers
 * and falls back to text when the evaluated value is not already a string.
 */
using System;
using System.Collections.Generic;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Model;
using App.Tables;
using AutoCompleteProviders;
using Engine;
using Dorvetec;

namespace App.Expressions3
{
    internal class StringValueDefinition : IValueComparer<String>, IEqualityComparer<string>
    {
        public string FromExpressionResult(String notUsed, ExpressionValue result, int r, StateRunSpace tableType)
        {
            return result.GetString();
        }

        public ExpressionValue ToExpressionResult(string value, int r, StateRunSpace tableType)
        {
            return new ExpressionValue(value);
        }

        /// <summary>
        /// Strings need no unit or format conversion, so the value is returned as is.
        /// </summary>
        public string FormattedValue(IUnitContext tableIndex, string value, int c, StateRunSpace tableType)
        {
            return value;
        }

        /// <summary>
        /// The state's element must be a StringStateDefinition; its initial value, empty unless
        /// set, is returned.
        /// </summary>
        public string GetInitialValue(StateRunSpace tableType, ObjectRunSpace parentProcessStep)
        {
            return (tableType.GetElementState().Element as StringStateDefinition).GetInitialValue();
        }

        public bool Equals(string x, string y)
        {
            return x == y;
        }

        public int GetHashCode(string obj)
        {
            // A null string throws here, while Equals accepts nulls and treats two nulls as equal.
            return obj.GetHashCode();
        }
    }
    internal class StringTableValue : ExpressionResultConverter<string, StringValueDefinition>
    {
        public StringTableValue(StateRunSpaceFactory stateInstance, ElementRunSpace context) : base(stateInstance, context) { }
        public string GetStoredValue() { return this.storedValue; }
        /// <summary>
        /// Unlike SetTableValue, this setter also notifies subscribers of the change.
        /// </summary>
        public void SetStoredValue(string value) { this.storedValue = value; this.NotifySubscribers(StateRunSpace.ChangeKind.None, -1); }

        /// <summary>
        /// A value never set, or set to null, reads as an empty string.
        /// </summary>
        public override object TableValue(IUnitContext indexes)
        {
            return this.storedValue ?? string.Empty;
        }

        /// <summary>
        /// The direct cast makes a non-string value throw InvalidCastException; null is stored as
        /// null, and no subscriber is notified.
        /// </summary>
        public override void SetTableValue(object value, IUnitContext indexes)
        {
            this.storedValue = (string)value;
        }

        private string storedValue = null;

        public override ExpressionResultType ExpressionType 
        {
            get { return ExpressionResultType.String; }
        }
    }

    internal class StringArrayValue : ArrayInitializationBase<string, StringValueDefinition>
    {
        public StringArrayValue(StateRunSpaceFactory stateInstance, ElementRunSpace context) : base(stateInstance, context) { }
        /// <summary>
        /// A string result from evaluating the property is used directly; otherwise the element
        /// property's HXF text is used, or a null-string value when there is no element property.
        /// </summary>
        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance prop, ObjectRunSpace ps)
        {
            ExpressionValue value = (ExpressionValue)prop.F(null, ps);
            if (value.ResultType == ExpressionResultType.String)
            {
                return value;
            }
            else
            {
                PropertyInstance initValue = prop.GetElementProperty((IRunSpaceContext)null, ps, -1, true, false);
                return initValue != null ? new ExpressionValue(initValue.HXF) : new ExpressionValue((string)null);
            }
        }

        /// <summary>
        /// Same rule for one repeat-group entry at index: a string result is used directly,
        /// otherwise the slot's text evaluation is wrapped.
        /// </summary>
        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int index, ObjectRunSpace ps)
        {
            ExpressionValue value = (ExpressionValue)prop.Evaluate((IRunSpaceContext)null, ps, index);
            if (value.ResultType == ExpressionResultType.String)
            {
                return value;
            }
            else
            {
                String initValue = prop.EvaluateText((IRunSpaceContext)null, ps, index, true, false);
                return initValue != null ? new ExpressionValue(initValue) : new ExpressionValue((string)null);
            }
        }

        public override ExpressionResultType ExpressionType 
        {
            get { return ExpressionResultType.String; }
        }
    }
}
