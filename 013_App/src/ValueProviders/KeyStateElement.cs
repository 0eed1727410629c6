namespace ValueProviders;

using global::System;
using global::App.Properties;
using global::App.Facility;
using global::App.Elements;
using global::App.Expressions3;
using global::App.Model;
using global::App.Support;
using global::App.Tables;
using StateRunSpaceFactory = global::App.Properties.StateRunSpaceFactory;

#nullable disable

internal class KeyStateElement : IntegerCell
{
    public KeyStateElement(StateRunSpaceFactory factory, ElementRunSpace runSpace) : base(factory, runSpace)
    {
    }

    /// <summary>Points the key at a row of its table (a zero-based row index).</summary>
    public void C(int row) => SetIntegerValue(row);

    public StateValueProperty p() => GetElementState();

    public new SortKey O() => GetDoubleValue();



    /// <summary>
    /// Returns a key for the table row this state refers to, or an empty key when there is none.
    /// </summary>

    public SortKey GetDoubleValue()
    {
        int i = GetIntegerValue();
        // A negative index means no row, so the caller gets SortKey.Empty.
        if (i >= 0)
        {
            // The element must be a TableKeyProperty; any other element makes the member access
            // throw.
            Table2 table = (GetElementState().Element as TableKeyProperty).ParentTable;
            if (table != null)
            {
                return new SortKey(table, i);
            }
        }
        return SortKey.Empty;
    }



    // NotifyRunSpaceSubscribersOfChangeCore
    /// <summary>
    /// Invalidates the run space of the referenced table before notifying subscribers.
    /// </summary>

    protected override void NotifyRunSpaceSubscribersOfChangeCore(StateRunSpace.ChangeKind kind, int index, StateRunSpace.ArrayIndex arrayIndex)
    {
        if (GetRunSpace() is RunSpaceInfo runSpaceInfo)
        {
            // The parent definition must be a TableStateDefinition, or the cast throws before anything is
            // invalidated.
            Table2 table = ((TableStateDefinition)runSpaceInfo.Definition.ParentDefinition).Table().GetTable();
            // Invalidation comes before the base notification, so subscribers run after the
            // table's run space is marked invalid.
            runSpaceInfo.ParentObjectRunSpace2.TableRunSpaces[table.GetRunIndex()].Invalidate();
        }
        base.NotifyRunSpaceSubscribersOfChangeCore(kind, index, arrayIndex);
    }



    // ExportTableValue
    /// <summary>
    /// Provides a value to export to tables in experiment reporting.
    /// Returns the integer value of this state together with the key name of the row it refers to.
    /// </summary>

    public override object ExportTableValue()
    {
        TableKeyProperty keyProperty = GetElementState().Element as TableKeyProperty;
        // The integer text is the fallback name. For example, value 7 against a five-row table
        // exports "7".
        string n = GetIntegerValue().ToString();
        int i = GetIntegerValue();
        if (keyProperty.ParentTable != null && keyProperty.Column != null && i >= 0 && i < keyProperty.ParentTable.GetNameStore().GetRows().Count)
        {
            try
            {
                // An ArgumentException from the lookup gives "(Unknown)" instead of failing the
                // export.
                n = (string)keyProperty.ParentTable.GetNameStore().GetRows()[i].GetValue(keyProperty.Column.Name);
            }
            catch (ArgumentException)
            {
                n = "(Unknown)";
            }
        }
        return new IndexedName(GetIntegerValue(), n);
    }
}
