using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using Annotations;
using GalteZa;
using GanttHost = App.Interop.IModelResults;

namespace App.OwnerGantt
{
    /// <summary>
    /// Presents one constraint record as a timeline item. The kind chooses between an
    /// entity-centered label and border color and a facility-and-item label and border color. An
    /// open record has EndTime of MaxValue: its end is drawn at the model's end time and it reports
    /// incomplete. The fill is transparent, so only the border shows the color.
    /// </summary>
    internal class ConstraintView : ModelItem // Constraint
    {
        private readonly IConstraintRecord record;
        private readonly GanttHost host;
        private readonly RowLayerKind kind;
        public readonly bool Highlighted;

        internal ConstraintView(IConstraintRecord record, GanttHost host, RowLayerKind kind, bool highlighted)
            : base(record)
        {
            this.record = record;
            this.host = host;
            this.kind = kind;
            Highlighted = highlighted;
        }

        /// <summary>
        /// This hides the base GetItem and returns the same record, typed as a constraint record.
        /// </summary>
        public IConstraintRecord GetItem()
        {
            return record;
        }

        [Obfuscation(Exclude = true)]
        public DateTime StartTime
        {
            get
            {
                return record.StartTime;
            }
        }

        [Obfuscation(Exclude = true)]
        public DateTime EndTime
        {
            get
            {
                // An open record is drawn up to the model's end instead of to MaxValue.
                if (record.EndTime != DateTime.MaxValue)
                {
                    return record.EndTime;
                }

                return host.ModelEndTime;
            }
        }

        [Obfuscation(Exclude = true)]
        [Browsable(false)]
        public override bool IsCompleted
        {
            get
            {
                // Uses the raw record end, so an open record reports incomplete even though
                // EndTime returns a finite time.
                return record.EndTime != DateTime.MaxValue;
            }
        }

        [Obfuscation(Exclude = true)]
        public override string Text
        {
            get
            {
                if (kind == RowLayerKind.Entity)
                {
                    return record.ConstrainedEntityName;
                }

                // For example, location "Dock" and item "Crane" give "Dock - Crane".
                return record.FacilityLocationName + " - " + record.ConstraintItem;
            }
        }

        internal override LogEntryBuilder GetTooltipInfo()
        {
            // Each call builds a new tooltip from the record and host.
            return new LogEntryBuilder(record, host);
        }

        [Obfuscation(Exclude = true)]
        public override Color BorderColor
        {
            get
            {
                if (kind == RowLayerKind.Entity)
                {
                    return record.ConstrainedEntityColor;
                }

                return record.ConstraintItemColor;
            }
        }

        [Obfuscation(Exclude = true)]
        public override Color Color
        {
            get
            {
                return System.Drawing.Color.Transparent;
            }
        }
    }
}
