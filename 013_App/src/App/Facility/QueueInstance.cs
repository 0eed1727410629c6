/*
 * Per-context instance of a QueueDefinition<T>: it ties the definition to a StateValueList and
 * builds a QueueState<T> for each element run space.
 */
using AgentStatistics;
using App.Elements;
using App.Expressions3;
using App.Model;
using App.Properties;

namespace App.Facility
{
    class QueueInstance<T> : QueueInstanceBase where T : class
    {
        public QueueInstance( QueueDefinition<T> definition, StateValueList context ) : base( definition, context )
        {
        }

        public override StateRunSpace CreateStateRunSpace( ElementRunSpace runSpace )
        {
            return new QueueState<T>( this , runSpace );
        }
    }
}
