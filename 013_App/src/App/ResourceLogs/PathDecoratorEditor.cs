/*
 * Holds one path decorator together with three views built on it at construction. These are the
 * repeat part list view, a polyline view with its display manager, and a scene view over a
 * backdrop line. The getters hand out those same instances every time.
 */
using AgentModel;
using App.Adapters;
using App.Adapters2;
using Commands;
using Displays;
using System;

namespace App.ResourceLogs
{
    internal sealed class PathDecoratorEditor : IObjectHolder<PathDecorator>, IDisposable
    {
        private PathDecorator entity;
        private ProjectController commandManager;
        private SceneView sceneView;
        private PolylineView markedupView;
        private DrawingDecoratorsView pathPresenter;
        #region Constructor

        public PathDecoratorEditor(ProjectController manager, PathDecorator decorator)
        {
            commandManager = manager;
            entity = decorator;
            pathPresenter = new DrawingDecoratorsView(manager, entity);
            markedupView = new PolylineView(new PolylineDisplayManager(entity, manager.GetOptionsLink(), manager.GetServices()));
            // The backdrop and polyline views are built from the manager's services, the same ones
            // the list view's commands use.
            BackdropLine backdrop = new BackdropLine(entity, commandManager.GetServices());
            sceneView = new SceneView(backdrop);
        }

        #endregion

        #region Properties

        public PathDecorator GetDecorator()
        {
            return entity;
        }

        public SceneView GetDecoratorProvider()
        {
            return sceneView;
        }

        public PolylineView GetContentEditor()
        {
            return markedupView;
        }

        public DrawingDecoratorsView GetListView()
        {
            return pathPresenter;
        }

        /// <summary>
        /// The IObjectHolder form of the decorator, the same instance GetDecorator returns.
        /// </summary>
        public PathDecorator Object
        {
            get { return entity; }
        }

        #endregion


        public void Dispose()
        {
            // Only the list view is disposed here; clearing the field makes a second Dispose do
            // nothing.
            if (pathPresenter != null)
            {
                pathPresenter.Dispose();
                pathPresenter = null;
            }
        }
    }
}
