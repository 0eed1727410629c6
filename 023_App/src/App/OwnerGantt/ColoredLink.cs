/*
 * Model item for a link between two Gantt data names, with its own color and no row object behind
 * it. Color reads as Transparent while the link is hidden. SetVisible changes the flag and raises
 * a property change for Color so bound views read it again.
 */
using System.Drawing;
using Annotations;

namespace App.OwnerGantt
{
    class ColoredLink : ModelItem
    {
        private string fromGanttDataName;
        private string toGanttDataName;

        private Color color;
        private bool showNA;

        internal ColoredLink(string fromGanttDataName, string toGanttDataName, Color color, bool showNA) : base(null)
        {
            this.From = fromGanttDataName;
            this.To = toGanttDataName;
            this.color = color;
            this.showNA = showNA;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string From
        {
            get => fromGanttDataName;
            private set => fromGanttDataName = value;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string To
        {
            get => toGanttDataName;
            private set => toGanttDataName = value;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override Color Color => showNA ? color : Color.Transparent;

        /// <summary>
        /// Returns the visibility flag that Color depends on.
        /// </summary>
        public bool GetItem => showNA;

        public void SetVisible(bool bShowNA)
        {
            showNA = bShowNA;
            RaisePropertyChanged(nameof(Color));
        }
    }
}
