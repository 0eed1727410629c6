/*
 * Base class for chart item proxies. It holds the wrapped record and an opaque user reference that
 * the grid sets through its SetUserReference after the item is added. It also exposes virtual
 * display properties with neutral defaults (empty colour, empty text, completed) that subclasses
 * override. The grid base reads these properties through ColorFor, BorderColorFor, TextFor and
 * similar methods.
 */
using TooltipBuilder = Annotations.LogEntryBuilder;
namespace App.Interop
{
    using global::System.Drawing;
    using global::System.Reflection;
    using global::System.ComponentModel;

    /// <summary>
    /// Base class for gantt item proxies. A proxy wraps the record it represents and the user reference
    /// assigned to it by the gantt chart.
    /// </summary>
    internal class ScheduleItemBase : INotifyPropertyChanged
    {
        private object record;
        private object userReference;

        protected ScheduleItemBase(object item)
        {
            SetRecord(item);
        }

        public object GetRecord()
        {
            return this.record;
        }

        private void SetRecord(object item)
        {
            this.record = item;
        }

        public object GetUserReference()
        {
            return this.userReference;
        }

        internal void SetUserReference(object value)
        {
            this.userReference = value;
        }

        [Obfuscation(Exclude = true)]
        public virtual Color Color => Color.Empty;
        /// <summary>
        /// The border defaults to the fill Color, so a subclass that only overrides Color gets a
        /// matching border.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public virtual Color BorderColor => Color;
        [Obfuscation(Exclude = true)]
        public virtual string Text => string.Empty;
        [Obfuscation(Exclude = true)]
        public virtual bool IsCompleted => true;

        internal virtual TooltipBuilder GetTooltipInfo()
        {
            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when it has subscribers, and propertyName is passed through
        /// unchanged.
        /// </summary>
        internal void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
