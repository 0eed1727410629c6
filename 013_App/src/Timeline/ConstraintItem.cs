/*
 * Chart proxy for a single constraint record. It reports the record's start and end times,
 * clamping an open end to the model end time, and chooses its text and border colour by range
 * mode, taking them either from the constrained entity or from the facility location and
 * constraint item. The fill is transparent, so only the border carries colour, and tooltips are
 * built from the record together with the model.
 */
using TooltipBuilder = Annotations.LogEntryBuilder;
namespace Timeline
{
    using global::System;
    using global::System.Drawing;
    using GalteZa;
    using App.Interop;
    using global::System.Reflection;
    using Browsable = global::System.ComponentModel.BrowsableAttribute;

    internal class ConstraintItem : ScheduleItemBase
    {
        // References to important system objects
        private readonly IConstraintRecord constraintRecord;
        private readonly IModelResults model;
        private readonly GanttRangeMode rangeMode;
        public readonly bool isLocationMode;

        internal ConstraintItem(
            IConstraintRecord record,
            IModelResults model,
            GanttRangeMode rangeMode,
            bool isLocationMode)
            : base(record)
        {
            this.constraintRecord = record;
            this.model = model;
            this.rangeMode = rangeMode;
            this.isLocationMode = isLocationMode;
        }

        /// <summary>
        /// The new modifier hides the base GetRecord with a typed return. Callers holding a
        /// ScheduleItemBase reference get the base untyped version, which returns the same record
        /// passed to the base constructor.
        /// </summary>
        public new IConstraintRecord GetRecord()
        {
            return this.constraintRecord;
        }

        [Obfuscation(Exclude = true)]
        public DateTime StartTime => this.constraintRecord.StartTime;
        /// <summary>
        /// DateTime.MaxValue marks an end that has not been reached, and such an item is drawn up
        /// to the model end time. For example, a record ending at MaxValue in a model that ends at
        /// 18:00 is drawn to 18:00.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public DateTime EndTime => this.constraintRecord.EndTime == DateTime.MaxValue ? this.model.ModelEndTime : this.constraintRecord.EndTime;
        /// <summary>
        /// Completion checks the raw record end, not the clamped EndTime above, so a clamped item
        /// still reports as in progress.
        /// </summary>
        [Obfuscation(Exclude = true), Browsable(false)]
        public override bool IsCompleted => this.constraintRecord.EndTime != DateTime.MaxValue;

        [Obfuscation(Exclude = true)]
        public override string Text
        {
            get
            {
                // In ByStreamItem mode the constrained entity's name is shown; in any other mode
                // the text is "location - item".
                if (this.rangeMode == GanttRangeMode.ByStreamItem)
                {
                    return this.constraintRecord.ConstrainedEntityName;
                }
                return string.Format("{0} - {1}", this.constraintRecord.FacilityLocationName, this.constraintRecord.ConstraintItem);
            }
        }

        internal override TooltipBuilder GetTooltipInfo()
        {
            return new TooltipBuilder(this.constraintRecord, this.model);
        }

        [Obfuscation(Exclude = true)]
        public override Color BorderColor
        {
            get
            {
                if (this.rangeMode == GanttRangeMode.ByStreamItem)
                {
                    return this.constraintRecord.ConstrainedEntityColor;
                }
                return this.constraintRecord.ConstraintItemColor;
            }
        }

        /// <summary>
        /// The fill is always transparent, so the mode-dependent BorderColor is the item's only
        /// visible colour.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public override Color Color
        {
            get
            {
                return Color.Transparent;
            }
        }
    }
}
