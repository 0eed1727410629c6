/*
 * Event arguments that carry a resource's automatic state before and after a change; both values
 * are set at construction and only read afterwards.
 */
using K = Dorvetec;

namespace Containers
{
    internal class ResourceStateChangeArgs : System.EventArgs
    {
        private readonly K.Engine.Resources.ResourceAutoState previousState;
        private readonly K.Engine.Resources.ResourceAutoState currentState;
        /// <summary>
        /// Values are stored as given, with no check that they differ.
        /// </summary>
        public ResourceStateChangeArgs(K.Engine.Resources.ResourceAutoState previous, K.Engine.Resources.ResourceAutoState current)
        {
            previousState = previous;
            currentState = current;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public K.Engine.Resources.ResourceAutoState PreviousState()
        {
            return previousState;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public K.Engine.Resources.ResourceAutoState CurrentState()
        {
            return currentState;
        }
    }
}
