/*
 * Wraps one transporter usage record as a schedule item. A record whose EndTime is
 * DateTime.MaxValue counts as still running. It is drawn up to the model's end time and reported
 * as not completed. The visibility value decides whether the item shows the transporter's name and
 * colour or the rider's.
 */
using TooltipBuilder = Annotations.LogEntryBuilder;
namespace Timeline;

using global::GalteZa;

using App.Interop;

using System.ComponentModel;

internal class TransporterUsageItem(
    global::GalteZa.ITransporterUsageRecord record,
    IModelResults modelResults,
    GanttVisibility visibility) : ScheduleItemBase(record)
{
    [System.Runtime.CompilerServices.SpecialName]
    public global::GalteZa.ITransporterUsageRecord GetRecord() => this.record;

    [System.Reflection.Obfuscation(Exclude = true)]
    public System.DateTime StartTime => this.record.StartTime;

    [System.Reflection.Obfuscation(Exclude = true)]
    public System.DateTime EndTime => this.record.EndTime == System.DateTime.MaxValue ?
    this.modelResults.ModelEndTime : this.record.EndTime;

    [System.Reflection.Obfuscation(Exclude = true)]
    [Browsable(false)]
    public override bool IsCompleted => this.record.EndTime != System.DateTime.MaxValue;

    [System.Reflection.Obfuscation(Exclude = true)]
    public override string Text => this.visibility == 0 ? this.record.TransporterName : this.record.RiderName;
    internal override TooltipBuilder GetTooltipInfo() => new(this.record, this.modelResults);
    [System.Reflection.Obfuscation(Exclude = true)]
    public override System.Drawing.Color Color => this.visibility == 0 ?
    this.record.TransporterColor :
    this.record.RiderColor;
    private readonly global::GalteZa.ITransporterUsageRecord record = record;
    private readonly IModelResults modelResults = modelResults;
    private readonly GanttVisibility visibility = visibility;
}
