/*
 * Wraps resource state records as chart bars. A StateBar uses the border color of the automatic
 * state. A StateChangeBar switches to the fill color of the actual state when it differs from the
 * automatic one. Open records, which end at DateTime.MaxValue, are drawn up to the model end and
 * reported as not completed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using GalteZa;
using Annotations;
using GanttHost = App.Interop.IModelResults;

namespace App.Tables.Columns
{
    internal class StateBar : ModelItem
    {
        private readonly IResourceStateRecord record;
        private readonly GanttHost host;

        internal StateBar(IResourceStateRecord record, GanttHost host)
            : base(record)
        {
            this.record = record;
            this.host = host;
        }

        public new IResourceStateRecord GetItem()
        {
            return record;
        }

        [Obfuscation(Exclude = true)]
        public DateTime StartTime
        {
            get { return record.StartTime; }
        }

        [Obfuscation(Exclude = true)]
        public DateTime EndTime
        {
            get
            {
                // DateTime.MaxValue marks an open record, so the bar stops at the model end.
                if (record.EndTime == DateTime.MaxValue)
                    return host.ModelEndTime;
                return record.EndTime;
            }
        }

        [Obfuscation(Exclude = true)]
        [Browsable(false)]
        public override bool IsCompleted
        {
            get { return record.EndTime != DateTime.MaxValue; }
        }

        internal override LogEntryBuilder GetTooltipInfo()
        {
            return new LogEntryBuilder(record, host);
        }

        [Obfuscation(Exclude = true)]
        public override Color Color
        {
            get { return StatusColors.GetBorderColor(record.AutoStateName); }
        }
    }

    internal class StateChangeBar : StateBar
    {
        public StateChangeBar(IResourceStateRecord record, GanttHost host)
            : base(record, host)
        {
        }

        [Obfuscation(Exclude = true)]
        public override Color Color
        {
            get
            {
                // Plain == compares the strings ordinally and is case-sensitive. When the names
                // match, the bar keeps the automatic state's border color; otherwise it uses the
                // fill color of StateName.
                if (GetItem().StateName == GetItem().AutoStateName)
                    return base.Color;
                return StatusColors.GetFillColor(GetItem().StateName);
            }
        }
    }
}
