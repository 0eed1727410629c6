using App.ModelHelper;

namespace AgentPopulations
{
    /// <summary>
    /// Holds one drawing element as a value.
    /// </summary>
    internal struct DisplayWrapper
    {
        public IDrawingElement Element;

        public DisplayWrapper(IDrawingElement element)
        {
            Element = element;
        }
    }
}
