/*
 * Shows a transporter usage record from one side, the transporter or the rider as chosen by role,
 * as a model item carrying that side's name and colour. A record whose EndTime is
 * DateTime.MaxValue counts as not completed, and its end is taken from the host's model end time.
 */
using Annotations;
using GalteZa;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using GanttHost = App.Interop.IModelResults;

namespace App.Tables.Columns
{
  internal class TransporterUsageProxy : ModelItem
  {
    private readonly ITransporterUsageRecord record;
    private readonly GanttHost host;

    internal readonly TransporterUsageRole role;

    [Obfuscation]
    public DateTime StartTime => record.StartTime;

    /// <summary>
    /// MaxValue is never returned: an open record ends at ModelEndTime instead of stretching to the
    /// last representable date.
    /// </summary>
    [Obfuscation]
    public DateTime EndTime => record.EndTime == DateTime.MaxValue ? this.host.ModelEndTime : record.EndTime;

    [Obfuscation]
    [Browsable(false)]
    public override bool IsCompleted => record.EndTime != DateTime.MaxValue;

    [Obfuscation]
    public override string Text => role == TransporterUsageRole.Transporter ? record.TransporterName : record.RiderName;

    [Obfuscation]
    public override Color Color => role == TransporterUsageRole.Transporter ? record.TransporterColor : record.RiderColor;

    internal TransporterUsageProxy(ITransporterUsageRecord record, GanttHost host, TransporterUsageRole role)
      : base(record)
    {
      this.record = record;
      this.host = host;
      this.role = role;
    }

    public ITransporterUsageRecord GetItem() => record;

    internal override LogEntryBuilder GetTooltipInfo() => 
     new LogEntryBuilder(this.record, this.host);
  }
}
