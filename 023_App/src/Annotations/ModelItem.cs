/*
 * Pairs a source record with an optional user reference and supplies default display values that
 * derived classes override: an empty fill color, a border color that follows the fill color, empty
 * text, a completed state and no tooltip. Timelines read these values through their ColorFor,
 * TextFor and related methods. The user reference holds the handle a chart returned for the item.
 * Property-change notification is raised only when code calls RaisePropertyChanged.
 */
using System.Reflection;

namespace Annotations
{
    internal class ModelItem
        : global::System.ComponentModel.INotifyPropertyChanged
    {
        #region Initialization

        /// <summary>
        /// Only derived classes can construct an item, and each one fixes its wrapped record here.
        /// </summary>
        protected ModelItem(object item)
        {
            this.SetItem(item);
        }

        #region Item

        public object GetItem()
        {
            return this.item;
        }

        private void SetItem(object value)
        {
            this.item = value;
        }

        private object item;

        #region Properties for derived classes

        #region UserProperties

        [Obfuscation(Exclude = true)]
        public virtual global::System.Drawing.Color Color
        {
            get
            {
                return System.Drawing.Color.Empty;
            }
        }

        #endregion

        [Obfuscation(Exclude = true)]
        public virtual global::System.Drawing.Color BorderColor
        {
            get
            {
                // The default border reads the virtual Color, so a subclass that overrides only
                // Color gets the same border color.
                return Color;
            }
        }

        [Obfuscation(Exclude = true)]
        public virtual string Text
        {
            get
            {
                return string.Empty;
            }
        }

        [Obfuscation(Exclude = true)]
        public virtual bool IsCompleted
        {
            get
            {
                // Items count as finished unless a subclass reports an open end.
                return true;
            }
        }

        internal virtual LogEntryBuilder GetTooltipInfo()
        {
            return null;
        }

        #endregion

        #endregion

        #region UserReference

        public object GetUserReference()
        {
            return this.userReference;
        }

        /// <summary>
        /// Timelines store the chart's handle for this item here, and UpdateItemVisibility later
        /// passes it back to the chart.
        /// </summary>
        internal void SetUserReference(object value)
        {
            this.userReference = value;
        }

        private object userReference;

        #endregion

        #endregion

        #region INotifyPropertyChanged Implementation

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the call does nothing instead of throwing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
