/*
 * Shows one cell of a time-indexed table column as a schedule item. Its text is the cell
 * property's value. Its start and end times are read live from the owning table's row at the
 * stored index, which TimeIndexedRowList renumbers as rows are inserted or deleted.
 */
using TooltipBuilder = Annotations.LogEntryBuilder;
namespace Timeline;

using Resources;
using App.Interop;


internal class TimeIndexedRowItem : ScheduleItemBase
{
    internal TimeIndexedRowItem(TimeIndexedRowList owner,
                GalteZa.IProperty property,
                int rowIndex,
                object cellThing) : base(cellThing)
    {
        this.owner = owner;
        this.property = property;
        this.rowIndex = rowIndex;
    }
    /// <summary>
    /// Both times are derived from the index, so both raise change notices when it moves.
    /// </summary>
    internal void UpdateRowIndex(int index)
    {
        rowIndex = index;
        RaisePropertyChanged(PropertyNameResolver<TimeIndexedRowItem>.A(p => p.StartTime));
        RaisePropertyChanged(PropertyNameResolver<TimeIndexedRowItem>.A(p => p.EndTime));
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public System.DateTime StartTime => owner.table.Rows[rowIndex].
    TimeIndexedStartTime;

    [System.Reflection.Obfuscation(Exclude = true)]
    public System.DateTime EndTime => owner.table.Rows[rowIndex].
    TimeIndexedEndTime;

    [System.Reflection.Obfuscation(Exclude = true)]
    public override string Text => property.Value;
    /// <summary>
    /// The row number in the tooltip is 1-based, so index 0 shows as row 1.
    /// </summary>
    internal override TooltipBuilder GetTooltipInfo() => new(owner.table,
                                                 owner.column,
                                                 rowIndex + 1,
                                                 StartTime,
                                                 EndTime,
                                                 Text);
    private readonly TimeIndexedRowList owner;
    private readonly global::GalteZa.IProperty property;
    private int rowIndex;
}
