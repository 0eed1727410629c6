/*
 * Abstract base for queue definitions: table values are never kept between runs, and subclasses
 * must supply the queue kind and the insert and remove permissions.
 */
using App.Model;
using Dorvetec.Containers;

namespace App.Properties
{
    abstract class QueueDefinitionBase : StateVariable2
    {
        public QueueDefinitionBase( string name, bool optionA, bool optionB ) : base( name, optionA, optionB )
        {
        }

        public override bool AllowKeepTableValuesBetweenRuns
        {
            get
            {
                return false;
            }
        }

        public abstract QueueStateType QueueStateType { get; }

        public abstract bool CanInsert { get; set; }

        public abstract bool CanRemove { get; set; }
    }
}
