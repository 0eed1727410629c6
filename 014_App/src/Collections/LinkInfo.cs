/*
 * Immutable value holding a point built from two integer coordinates, plus a start and an end
 * alignment mode, all exposed through read-only accessor methods rather than properties.
 */
using System.Diagnostics.CodeAnalysis;
using Point2 = App.Model2.Point2;
namespace Collections {
    internal struct LinkInfo {
        [SuppressMessage ("IDE0044", "Initialized in a constructor.")]
        private readonly Point2 origin;
        [SuppressMessage ("IDE0044", "Initialized in a constructor.")]
        private readonly AlignMode startNode;
        [SuppressMessage ("IDE0044", "Initialized in a constructor.")]
        private readonly AlignMode endNode;
        /// <summary>
        /// The two coordinates are combined into a new Point2 here, and callers read them back only
        /// through Origin().
        /// </summary>
        public LinkInfo(int x, int y, AlignMode start, AlignMode end) {
            origin = new Point2(x, y);
            startNode = start;
            endNode = end;
        }
        public readonly Point2 Origin() => origin;
        public readonly AlignMode StartNode() => startNode;
        public readonly AlignMode EndNode() => endNode;
    }
}
