/*
 * Turns scene-wide LiSPSM shadows on or off depending on whether any registered viewport has
 * ShadowsEnabled, and sets per-camera shadow state around each render. Adding or removing a
 * viewport hooks or unhooks its pre- and post-update events and re-evaluates. The technique is
 * created when first needed and shut down, with SetupNoShadows, once no viewport wants shadows.
 * Pre-update sets the shadow far distance and switches the material scheme; post-update restores
 * the default scheme, so the two act as a pair.
 */
namespace App
{
    using App.ChartHosting;
    using OgreBindingInterfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    sealed class ShadowController : IDisposable
    {
        /// <summary>
        /// Init runs once on creation; UpdateCamera and EndUpdateCamera bracket each render of a
        /// shadowed viewport; Shutdown runs when the technique is dropped or disposed.
        /// </summary>
        interface IShadowTechnique
        {
            void Init();

            void UpdateCamera(IOgreCamera camera);

            void EndUpdateCamera(IOgreCamera camera);

            void Shutdown();
        }

        class LispsmShadowTechnique : IShadowTechnique
        {
            private readonly SceneDisplay display;

            private OgreBindingInterfaces.IOgreSceneManager sceneManager;

            public LispsmShadowTechnique(SceneDisplay hosting, OgreBindingInterfaces.IOgreSceneManager sceneManager)
            {
                this.display = hosting;
                this.sceneManager = sceneManager;
            }

            public void Init()
            {
                // Configures the scene manager for LiSPSM shadows using the caster material named
                // here.
                this.sceneManager.SetupLiSPSMShadows("Dorvetec/shadow_caster");
            }

            public void UpdateCamera(IOgreCamera camera)
            {
                // The far distance is twice the distance to the ground hit, e.g. 50 gives 100; it
                // is only assigned when it changes.
                double num = CameraGeometry.DistanceToGroundHit(camera) * 2.0;
                if (this.sceneManager.ShadowFarDistance != num)
                {
                    this.sceneManager.ShadowFarDistance = num;
                }
                // The scheme stays switched for this render only; EndUpdateCamera restores it.
                camera.SetViewportMaterialScheme("LISPSM_SHADOW");
            }

            public void EndUpdateCamera(IOgreCamera camera)
            {
                camera.SetViewportMaterialScheme(this.display.GetEngine().GetMaterialManager().DefaultSchemeName);
            }

            /// <summary>
            /// Has nothing to release; scene-level teardown comes from SetupNoShadows in
            /// UpdateShadowTechnique.
            /// </summary>
            public void Shutdown()
            {
            }
        }

        private SceneDisplay display;

        private IShadowTechnique shadowTechnique;

        /// <summary>
        /// Duplicates are not rejected; adding a viewport twice subscribes its handlers twice.
        /// </summary>
        private List<OgreBindingInterfaces.IOgreViewport> viewports;

        public ShadowController(SceneDisplay hosting)
        {
            this.viewports = new List<OgreBindingInterfaces.IOgreViewport>();
            this.display = hosting;
        }

        /// <summary>
        /// Acts only on a change of state: it creates the technique when some viewport wants
        /// shadows and none exists, and drops it when none do. Otherwise it does nothing.
        /// </summary>
        private void UpdateShadowTechnique()
        {
            bool flag = this.viewports.Any((OgreBindingInterfaces.IOgreViewport viewport) => viewport.ShadowsEnabled);
            if (flag && this.shadowTechnique == null)
            {
                this.shadowTechnique = new LispsmShadowTechnique(this.display, this.display.GetSceneManager());
                this.shadowTechnique.Init();
                return;
            }
            if (!flag && this.shadowTechnique != null)
            {
                this.shadowTechnique.Shutdown();
                this.shadowTechnique = null;
                // The display or its scene manager may already be gone, for example during
                // teardown.
                if (this.display != null && this.display.GetSceneManager() != null)
                {
                    this.display.GetSceneManager().SetupNoShadows();
                }
            }
        }

        public void AddViewport(OgreBindingInterfaces.IOgreViewport view)
        {
            this.viewports.Add(view);
            view.PreViewportUpdate += this.OnPreViewportUpdate;
            view.PostViewportUpdate += this.OnPostViewportUpdate;
            // Handlers are attached before re-evaluating, so the first frame already gets shadow
            // setup.
            this.UpdateShadowTechnique();
        }

        public void RemoveViewport(OgreBindingInterfaces.IOgreViewport view)
        {
            this.viewports.Remove(view);
            view.PreViewportUpdate -= this.OnPreViewportUpdate;
            view.PostViewportUpdate -= this.OnPostViewportUpdate;
            this.UpdateShadowTechnique();
        }

        /// <summary>
        /// Re-evaluates across all registered viewports, not only the one passed.
        /// </summary>
        internal void RefreshShadows(OgreBindingInterfaces.IOgreViewport view)
        {
            this.UpdateShadowTechnique();
        }

        // The viewport calls it by this name when its ShadowsEnabled flag has changed.
        internal void UpdateShadows(OgreBindingInterfaces.IOgreViewport view) => this.RefreshShadows(view);

        /// <summary>
        /// Called before the viewport renders a frame: the shadow technique is brought in line with
        /// the viewports' ShadowsEnabled flags first (RefreshShadows), so a flag changed since the
        /// last frame takes effect in this one.
        /// </summary>
        internal void PrepareViewport(OgreBindingInterfaces.IOgreViewport view) => this.RefreshShadows(view);

        public void OnPreViewportUpdate(OgreBindingInterfaces.IOgreViewport view)
        {
            // Requires both an active technique and shadows on this viewport, so unshadowed
            // viewports keep their scheme while others render shadows.
            if (this.shadowTechnique != null && view.ShadowsEnabled)
            {
                this.shadowTechnique.UpdateCamera(view.Camera);
            }
        }

        public void OnPostViewportUpdate(OgreBindingInterfaces.IOgreViewport view)
        {
            // Uses the same condition as pre-update, so the scheme is restored only where it was
            // switched.
            if (this.shadowTechnique != null && view.ShadowsEnabled)
            {
                this.shadowTechnique.EndUpdateCamera(view.Camera);
            }
        }

        public void Dispose()
        {
            // Shuts down an active technique; with none active there is nothing to do.
            if (this.shadowTechnique != null)
            {
                this.shadowTechnique.Shutdown();
            }
        }
    }
}
