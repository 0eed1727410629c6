/*
 * Abstract queue-state owner type; its constructor forwards owner and context unchanged to its
 * base.
 */
using Dorvetec.Containers;

namespace ParameterGrid
{
    public abstract class QueueStateBase : o.StateInstanceBase
    {
        public QueueStateBase(ElementOwner _facade, Statistics.ParameterContext context) : base(_facade, context) { }
    }
}
