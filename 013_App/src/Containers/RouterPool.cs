/*
 * Keeps freed NodeRouter objects in a singly linked list threaded through their Next links and
 * reuses them: Rent pops the head or builds a new router, then starts it with the request, and
 * Return resets a router before pushing it.
 */
using AddInRegistry;
using App.Properties;

namespace Containers
{
    internal class RouterPool
    {
        private NodeRouter head;

        public RouterPool()
        {
        }

        public NodeRouter Rent(RoutingRequest iO, RepeatGroup backgroundRunSpaceVariable, RepeatGroup governingRunSpaceVariable)
        {
            NodeRouter om;
            if (head == null)
            {
                om = new NodeRouter();
            }
            else
            {
                om = head;
                head = om.Next();
                om.Next(null);
            }

            om.Start(iO, backgroundRunSpaceVariable, governingRunSpaceVariable);
            return om;
        }

        /// <summary>
        /// Does the same as Rent.
        /// </summary>
        public NodeRouter Start(RoutingRequest iO, RepeatGroup backgroundRunSpaceVariable, RepeatGroup governingRunSpaceVariable) => Rent(iO, backgroundRunSpaceVariable, governingRunSpaceVariable);

        public void Return(NodeRouter pooledObject)
        {
            pooledObject.Reset();
            pooledObject.Next(head);
            head = pooledObject;
        }

    }
}
