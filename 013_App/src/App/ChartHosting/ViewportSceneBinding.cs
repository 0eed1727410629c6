/*
 * Forwards a viewport's render events to a map tile renderer that exists only while Setup holds an
 * asset reference. Attach subscribes to the viewport's pre- and post-update events, and each
 * handler passes the call on when a renderer exists. The projection is cached on its own, so a
 * renderer created by a later Setup assignment starts with the most recent projection. A Setup
 * change, or a projection change while a renderer exists, asks the display for a new frame.
 */
using System;
using OgreBindingInterfaces;
using AutoCompleteUi;
using Engine;
using App.ModelHelper;

namespace App.ChartHosting
{
    internal class ViewportSceneBinding : IMap, IDisposable
    {
        private readonly SceneDisplay sceneDisplay;
        private readonly IOgreSceneManager sceneManager;
        /// <summary>
        /// Null whenever no setup is assigned; the Setup setter creates and disposes it.
        /// </summary>
        private IMapRenderer mapRenderer;
        private AssetReference setup;
        /// <summary>
        /// Kept even while no renderer exists, so a new renderer can be given it straight away.
        /// </summary>
        private IProjection projection;

        public ViewportSceneBinding(SceneDisplay display)
        {
            sceneDisplay = display;
            sceneManager = sceneDisplay.GetSceneManager();
        }

        public void Attach(IOgreViewport viewport)
        {
            viewport.PreViewportUpdate += OnPreViewportUpdate;
            viewport.PostViewportUpdate += OnPostViewportUpdate;
        }

        public void Detach(IOgreViewport viewport)
        {
            viewport.PreViewportUpdate -= OnPreViewportUpdate;
            viewport.PostViewportUpdate -= OnPostViewportUpdate;
        }

        private void OnPreViewportUpdate(IOgreViewport viewport)
        {
            if (mapRenderer != null)
            {
                mapRenderer.PreViewportUpdate(viewport);
            }
        }

        private void OnPostViewportUpdate(IOgreViewport viewport)
        {
            if (mapRenderer != null)
            {
                mapRenderer.PostViewportUpdate(viewport);
            }
        }

        public AssetReference Setup
        {
            get
            {
                return setup;
            }
            set
            {
                setup = value;
                // Going from null to a value creates the renderer and hands it the cached
                // projection before the tiles are set up; going from a value to null disposes it.
                // Assigning a non-null value while a renderer exists reuses that renderer and only
                // reloads the tiles.
                if (mapRenderer == null && setup != null)
                {
                    mapRenderer = new MapTileRenderer(sceneDisplay, sceneManager);
                    mapRenderer.UpdateProjection(projection);
                }
                else if (mapRenderer != null && setup == null)
                {
                    mapRenderer.Dispose();
                    mapRenderer = null;
                }

                if (mapRenderer != null)
                {
                    mapRenderer.SetupMapTiles(setup);
                }

                sceneDisplay.RaiseFrame();
            }
        }

        public void UpdateProjection(IProjection newProjection)
        {
            projection = newProjection;
            if (mapRenderer != null)
            {
                mapRenderer.UpdateProjection(projection);
                sceneDisplay.RaiseFrame();
            }
        }

        public void Dispose()
        {
            if (mapRenderer != null)
            {
                mapRenderer.Dispose();
            }
        }
    }
}
