/*
 * Pairs a drawing element with an optional list of elements, an offset and an index. The shorter
 * constructors default the list to null, the offset to zero and the index to NoIndex.
 */
using System.Collections.Generic;
using App.ModelHelper;
using AldaLix;

namespace AgentPopulations
{
    internal struct DisplayPlacement
    {
        public IDrawingElement Element;
        public IList<IDrawingElement> Elements;
        public Vector3 Offset;
        public int Index;
        /// <summary>
        /// This is the index stored by the constructors that take no index argument.
        /// </summary>
        public const int NoIndex = -1;

        public DisplayPlacement(IDrawingElement element) : this(element, Vector3.ZERO)
        {
        }

        public DisplayPlacement(IDrawingElement element, Vector3 offset) : this(element, offset, NoIndex)
        {
        }

        public DisplayPlacement(IDrawingElement element, Vector3 offset, int index) : this(element, null, offset, index)
        {
        }

        public DisplayPlacement(IDrawingElement element, IList<IDrawingElement> elements, Vector3 offset, int index)
        {
            Element = element;
            Elements = elements;
            Offset = offset;
            Index = index;
        }

        // Callers read the element, the elements hit with it, the hit point and the hit surface's
        // index under these names as well.
        public IDrawingElement CWQ => Element;

        public IDrawingElement Displayable => Element;

        public IList<IDrawingElement> CWq => Elements;

        public Vector3 CWR => Offset;

        public int CWr => Index;

        /// <summary>
        /// Has a null element, a null list, a zero offset and NoIndex. The cast selects the
        /// single-element constructor.
        /// </summary>
        public static readonly DisplayPlacement None = new DisplayPlacement((IDrawingElement)null);
    }
}
