/*
 * Carries what display updates need while agents are placed: an optional update handler, the run
 * space in use, and a stack of queue shapes being processed. ForRunSpace makes a child context
 * that keeps the parent's handler and shares the very same stack, but holds another run space. As
 * a result, IsActive sees shapes entered through any context derived from the same root. Enter
 * pushes a shape, and disposing the returned scope pops it.
 */
using System;
using System.Collections.Generic;
using Displays;
using AldaLix;

namespace AgentPopulations
{
    internal class PlacementContext
    {
        private readonly DisplayUpdateHandler handler;
        private readonly Stack<App.Drawing.QueueShape> activeItems;
        private readonly App.Facility.ObjectRunSpace runSpace;

        public PlacementContext(DisplayUpdateHandler handler)
        {
            this.handler = handler;
            activeItems = new Stack<App.Drawing.QueueShape>();
            // The root context has no run space, so RunSpace and A() both return null on it.
            runSpace = null;
        }

        public App.Facility.ObjectRunSpace RunSpace
        {
            get
            {
                return runSpace;
            }
        }

        public App.Facility.ObjectRunSpace A()
        {
            return runSpace;
        }

        private PlacementContext(PlacementContext parent, App.Facility.ObjectRunSpace runSpace)
        {
            handler = parent.handler;
            activeItems = parent.activeItems;
            this.runSpace = runSpace;
        }

        public void RaiseUpdate(AgentModel.Agent2 agent, Engine.Location2 location, Vector3 offset, Quaternion orientation, Engine.Location2[] points, IDisplayTransform group)
        {
            // With no handler, the update is dropped.
            if (handler != null)
            {
                handler(agent, location, offset, orientation, points, group);
            }
        }

        public void Place(AgentModel.Agent2 agent, Engine.Location2 location, Vector3 offset, Quaternion orientation, Engine.Location2[] points, IDisplayTransform group) => RaiseUpdate(agent, location, offset, orientation, points, group);

        /// <summary>
        /// Does a linear search of the shared stack. It returns true while any enclosing Enter
        /// scope for the item is still undisposed.
        /// </summary>
        public bool IsActive(App.Drawing.QueueShape item)
        {
            return activeItems.Contains(item);
        }

        public IDisposable Enter(App.Drawing.QueueShape item)
        {
            return new StackScope(activeItems, item);
        }

        internal PlacementContext ForRunSpace(App.Facility.ObjectRunSpace runSpace)
        {
            return new PlacementContext(this, runSpace);
        }

        private class StackScope : IDisposable
        {
            private readonly Stack<App.Drawing.QueueShape> stack;

            public StackScope(Stack<App.Drawing.QueueShape> stack, App.Drawing.QueueShape item)
            {
                this.stack = stack;
                this.stack.Push(item);
            }

            /// <summary>
            /// Pops the top entry without checking that it is the item this scope pushed. Scopes
            /// must therefore be disposed in reverse order of entry, as nested using blocks do.
            /// </summary>
            public void Dispose()
            {
                stack.Pop();
            }
        }
    }
}
