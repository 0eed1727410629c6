using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Properties;
using App.Definitions;
using AutoCompleteProviders;
using Csv;
using Engine;

namespace App.Tables
{
    #pragma warning disable CS1591
    internal abstract partial class ArrayInitializationBase<TValue, THelper> : StateRunSpace where THelper : IValueComparer<TValue>, new()
    {
        /// <summary>
        /// The constructor only forwards to the base; the value store stays null until
        /// initialization or a copy fills it.
        /// </summary>
        public ArrayInitializationBase(StateValueProperty property, ElementRunSpace element) : base(property, element)
        { }

        protected BlockArray<TValue> Values = null;

        /// <summary>The value store (<see cref="Values"/>), under its short name.</summary>
        protected BlockArray<TValue> fFW
        {
            get => Values;
            set => Values = value;
        }
        private int rowCount;
        private int columnCount;
        /// <summary>
        /// Static in a generic class, so all instances of the same TValue/THelper pair share one
        /// helper.
        /// </summary>
        private static THelper helper = new THelper();

        protected static THelper GetHelper() => helper;

        #region Required Implementations

        protected abstract ExpressionValue GetTableValueForArrayInitialization(PropertyInstance value, ObjectRunSpace runSpace);
        protected abstract ExpressionValue
            GetRepeatGroupValueForArrayInitialization(ResolvedSlot<PropertyInstance> prop, int repeatGroup, ObjectRunSpace runSpace);

        /// <summary>
        ///     Initializes the state of the element. 
        /// </summary>
        internal override void InitializeStateImpl(StateRunSpace.InitializationKind fullReset)
        {
            // A None initialization keeps the stored values; any other kind runs the same step as
            // ResetState.
            if (fullReset != StateRunSpace.InitializationKind.None)
                aC();
        }

        /// <summary>
        ///     Resets the state of the element. 
        /// </summary>
        internal override void ResetState()
        {
            aC();
        }

        /// <summary>
        /// Returns the number of rows in an element
        /// </summary>
        public override int Rows => rowCount;

        /// <summary>
        /// Returns the number of columns in an element
        /// </summary>
        public override int Columns => columnCount;
        #endregion

        private uint GetDimensionCount() => GetElementState().Element.bo();

        /// <summary>
        /// Rebuilds the values from the state's initialisation. The store is sized from the
        /// dimensions (a store of the same size is kept and refilled). A state bound to a table
        /// takes, row by row, the values of the table's columns that count for the array size; a
        /// state bound to a repeating list takes those of the list's rows on this object; any other
        /// state starts each entry at the helper's initial value. Entries are laid out row-major,
        /// as ComputeNormalizedArrayIndex reads them.
        /// </summary>
        private void aC()
        {
            int size = ComputeSize();
            if (size < 0)
            {
                Values = null;
                return;
            }
            if (Values == null || Values.GetCount() != size)
                Values = new BlockArray<TValue>(size, 8192L);

            StateVariable2 element = GetElementState().Element;
            ObjectRunSpace objectRunSpace = RunSpace as ObjectRunSpace ?? RunSpace.ParentObjectRunSpace2;
            Table2 table = element.GetBoundTable();
            RepeatingPropertyDefinition list = element.GetBoundList();
            if (table != null && element.GetOwner() is FacilityModel)
            {
                var columns = new System.Collections.Generic.List<PropertyDefinition>();
                table.GetScopeContext().ForEach(column =>
                {
                    if (IsValidArraySize(column))
                        columns.Add(column);
                });
                var rows = table.GetNameStore().GetItems();
                for (int row = 0; row < rows.Count && row < rowCount; row++)
                {
                    for (int column = 0; column < columns.Count && column < columnCount; column++)
                    {
                        int index = row * columnCount + column;
                        SetValue(index, helper.FromExpressionResult(Values.GetValue(index), GetTableValueForArrayInitialization(rows[row][columns[column].Name], objectRunSpace), -1, this));
                    }
                }
                return;
            }
            if (list != null && element.GetOwner() is FacilityModel)
            {
                ElementRunSpace elementRunSpace = GetRunSpace();
                RepeatGroup group = elementRunSpace.Definition.propertyGroup[list.GroupIndex] as RepeatGroup;
                var columns = new System.Collections.Generic.List<int>();
                int position = 0;
                foreach (PropertyDefinition column in list.ChildDefinitions)
                {
                    if (IsValidArraySize(column))
                        columns.Add(position);
                    position++;
                }
                for (int row = 0; row < rowCount; row++)
                {
                    using (TableCellCursor cursor = group.A(row, null, objectRunSpace, null, DefinitionKind.CRg))
                    {
                        for (int column = 0; column < columns.Count && column < columnCount; column++)
                        {
                            int index = row * columnCount + column;
                            SetValue(index, helper.FromExpressionResult(Values.GetValue(index), GetRepeatGroupValueForArrayInitialization(cursor.GetSlot<PropertyInstance>(columns[column]), row, objectRunSpace), -1, this));
                        }
                    }
                }
                return;
            }
            for (int index = 0; index < size; index++)
                SetValue(index, helper.GetInitialValue(this, objectRunSpace));
        }

        private int ToZeroBased(int index)
        {
            return index - 1;
        }

        public int GetFlatIndex(uint[] indices, StateRunSpace state)
        {
            return GetElementState().Element.A(indices, state);
        }

        /// <summary>
        /// Returns -1 when there are no dimensions. Otherwise it multiplies all lengths and records
        /// the first two as Rows and Columns, e.g. lengths 3, 4, 2 give size 24, Rows 3, Columns 4.
        /// </summary>
        private int ComputeSize()
        {
            if (GetDimensionCount() > 0)
            {
                // compute the size of a dimensioned array.
                int size = 1;
                for (uint dimension = 0; dimension < GetElementState().Element.bo(); dimension++)
                {
                    uint length = GetElementState().Element.A(dimension, this);
                    if (dimension == 0)
                        rowCount = (int)length;
                    else if (dimension == 1)
                        columnCount = (int)length;
                    size *= (int)length;
                }

                return size;
            }
            else
                return -1;
        }

        protected bool IsValidArraySize(PropertyDefinition column)
        {
            return GetElementState().Element.ColumnCountsForArraySize(column);
        }

        /// <summary>
        /// Unlike SetValueAt, a write before the store exists is dropped silently rather than
        /// thrown.
        /// </summary>
        protected virtual void SetValue(int index, TValue Value)
        {
            if (Values == null)
                // The values have not been initialized yet
                return;

            // Base the conversion of the specific type
            Values.SetValue(index, Value);
        }

        protected override void CopyFromCore(StateRunSpace src)
        {
            ArrayInitializationBase<TValue, THelper> Element = src as ArrayInitializationBase<TValue, THelper>;
            if (Element.Values != null)
            {
                // The existing store is reused when both report the same A() result; otherwise a
                // new store is built from the source's. A source without values leaves this one
                // untouched.
                if (Values != null && Values.GetCount() == Element.Values.GetCount())
                    Values.CopyFrom(Element.Values);
                else
                    Values = new BlockArray<TValue>(Element.Values);
            }
        }

        /// <summary>
        /// The array as a whole has no single value: reads give AnyValue and writes are ignored.
        /// Entries go through the *At members.
        /// </summary>
        public override ExpressionValue ExpressionValue
        {
            get => Engine.ExpressionValue.AnyValue;
            set { }
        }
        public override void SetExpressionValueWithoutRunSpaceNotifications(ExpressionValue value) { }

        /// <summary>
        /// The initial value the helper gives, read in the object run space as for a single value.
        /// </summary>
        public override ExpressionValue InitialValue => helper.ToExpressionResult(helper.GetInitialValue(this, RunSpace as ObjectRunSpace ?? RunSpace.ParentObjectRunSpace2), -1, this);

        public override string FormattedValue(IUnitContext Context) => null;

        public override object TableValue(IUnitContext Context) => null;
        public override void SetTableValue(object value, IUnitContext Context) { }
        /// <summary>
        /// Returns NoIndex when the index count differs from the dimension count, when there are no
        /// dimensions, or when any index falls outside its length.
        /// </summary>
        public override StateRunSpace.ArrayIndex ComputeNormalizedArrayIndex(IndexExpression[] indices, IRunSpaceContext context, ObjectRunSpace runSpace, StateRunSpace state,
            IRuleReporter reporter)
        {
            /* Get the dimension of the array and return the array index */
            if (indices.Length == GetElementState().Element.bo())
            {
                if (GetDimensionCount() > 0)
                {
                    if (GetDimensionCount() == 1)
                    {
                        // An index of 0 or less becomes negative, and the uint cast wraps it to a
                        // huge value, so the bound check below rejects it.
                        uint position = (uint)ToZeroBased(indices[0].ResolveIndex(0, context, runSpace, state, reporter));
                        if (position >= GetElementState().Element.A(0, this))
                            return StateRunSpace.ArrayIndex.NoIndex; // invalid
                        return new StateRunSpace.ArrayIndex((int)position);
                    }
                    else
                    {
                        // Row-major layout: the last dimension has stride 1 and each earlier
                        // stride is the product of the lengths after it. For lengths 3 and 4,
                        // indices (2, 3) become (1, 2) and give 1*4 + 2 = 6.
                        uint flatIndex = 0;
                        uint[] strides = new uint[GetElementState().Element.bo()];
                        strides[GetElementState().Element.bo() - 1] = 1;

                        for (int i = (int)GetElementState().Element.bo() - 1; i >= 0; i--)
                        {
                            uint length = GetElementState().Element.A((uint)i, this);
                            uint offset = (uint)ToZeroBased(indices[i].ResolveIndex(i, context, runSpace, state, reporter)); // is 0 based, but input is not.
                            if (offset >= length)
                                return StateRunSpace.ArrayIndex.NoIndex; // invalid

                            flatIndex += offset * strides[i];
                            // The stride of the next dimension is set here, before the loop
                            // reaches that dimension.
                            if (i > 0)
                                strides[i - 1] = length * strides[i];
                        }

                        return new StateRunSpace.ArrayIndex((int)flatIndex);
                    }
                }
            }

            return StateRunSpace.ArrayIndex.NoIndex;
        }

        public override ExpressionValue GetValueAt(StateRunSpace.ArrayIndex index, int unitIndex)
        {
            if (Values == null)
                throw new GalteZa.DorvetecRuntimeException(string.Format(ResourceStrings.kC(), this.Name));

            return helper.ToExpressionResult(Values.GetValue(index.Index), unitIndex, this);
        }

        public override void SetValueAt(StateRunSpace.ArrayIndex index, int unitIndex, ExpressionValue value)
        {
            // The array may not have been initialized yet, so error if we make it here and the values are null.
            if (Values == null)
                throw new GalteZa.DorvetecRuntimeException(string.Format(ResourceStrings.kD(), this.Name));

            // Base the conversion of the specific type
            TValue currentVal = Values.GetValue(index.Index);
            // The current entry is passed in so the helper can base the conversion on it.
            // Listeners are notified only after the write.
            Values.SetValue(index.Index, helper.FromExpressionResult(currentVal, value, unitIndex, this));

            // Notify run space listeners
            NotifySubscribersWithKey(index, StateRunSpace.ChangeKind.None, -1);
        }

        public override void SetValueWithoutRunSpaceNotificationsAt(StateRunSpace.ArrayIndex index, int unitIndex, ExpressionValue value)
        {
            // Base the conversion of the specific type
            TValue currentVal = Values.GetValue(index.Index);
            Values.SetValue(index.Index, helper.FromExpressionResult(currentVal, value, unitIndex, this));
        }

        public override string FormattedValueAt(IUnitContext Context, uint[] indices, int unitIndex)
        {
            int index = GetFlatIndex(indices, this);
            return helper.FormattedValue(Context, Values.GetValue(index), unitIndex, this);
        }
    }
}
