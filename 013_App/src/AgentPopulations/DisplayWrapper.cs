/*
 * Wraps one drawing element in a mutable struct. Element, Displayable and CWV all read the same
 * field, and Displayable can also set it.
 */
using App.ModelHelper;

namespace AgentPopulations
{
    internal struct DisplayWrapper
    {
        public IDrawingElement Element;

        public IDrawingElement Displayable { get { return Element; } set { Element = value; } }

        public IDrawingElement CWV => Element;

        public DisplayWrapper(IDrawingElement element)
        {
            Element = element;
        }
    }
}
