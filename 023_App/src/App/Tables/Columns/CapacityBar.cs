/*
 * Wraps one capacity record as a chart bar for a resource row. The row creates each bar in
 * AddCapacity and passes in the utilized capacity of the bar it placed before this one, plus a
 * link back to itself. Because of that link, GetMaxCapacity reads the row's running maximum at the
 * moment it is called, not the value it had when the bar was created.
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
    internal class CapacityBar : ModelItem
    {
        private readonly IResourceCapacityRecord record;
        private readonly ResourceRow row;
        private readonly GanttHost host;
        private readonly double initialUtilization;

        internal CapacityBar(IResourceCapacityRecord record, ResourceRow row, GanttHost host, double initialUtilization)
            : base(record)
        {
            this.record = record;
            this.row = row;
            this.host = host;
            this.initialUtilization = initialUtilization;
        }

        /// <summary>
        /// Returns the utilization captured at creation. That is the CapacityUtilized of the bar
        /// the row placed just before this one, or NaN for the first bar after the row's layers
        /// were cleared.
        /// </summary>
        public new double GetItem()
        {
            return initialUtilization;
        }

        public new IResourceCapacityRecord GetUserReference()
        {
            return record;
        }

        public double GetMaxCapacity()
        {
            return row.maxCapacity;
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
                // An end of DateTime.MaxValue marks an open record, so the bar is drawn up to the
                // model end and IsCompleted reports false.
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
            get { return Color.Bisque; }
        }
    }
}
