/*
 * Abstract queue property base that adds no members of its own, passing the queue definition and
 * state list to StateValueProperty.
 */
using AgentStatistics;
using App.Expressions3;
using App.Model;

namespace App.Properties
{
    internal abstract class QueueInstanceBase : StateValueProperty
    {
        public QueueInstanceBase(QueueDefinitionBase definition, StateValueList context) : base(definition, context)
        {
        }
    }
}
