/*
 * Shows a half-transparent square billboard beside the scene's bounding box for one viewport. The
 * billboard set is built on the first pre-update while Visible is true, made visible just before
 * that viewport renders and hidden right after. Its position comes from the scene bounds, which
 * are recomputed only after MarkBoundsDirty or Refresh and only once those bounds are finite. The
 * result is cached and applied to the billboard and to the set's explicit bounds. Dispose unhooks
 * the events and destroys the set, and it also runs when the control is disposing.
 */
using App.ChartHosting;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;
using System;
namespace App
{
    /// <summary>
    /// Displays a billboarded marker placed beside the bounds
    /// of the scene content.
    /// </summary>
    internal class SizeHintOverlay : IDisposable
    {
        public SizeHintOverlay( SceneDisplay uiControl, IOgreViewport view )
        {
            _userControl = uiControl;
            uiControl.Disposing += OnUserControlDisposing;
            _sceneManager = uiControl.GetSceneManager();
            _viewport = view;
            // Stored so Dispose removes the same delegate instances that were added.
            _preViewportUpdateAction = HandleViewportUpdate;
            _postViewportUpdateAction = HandleViewportPostUpdate;
            _viewport.PreViewportUpdate += _preViewportUpdateAction;
            _viewport.PostViewportUpdate += _postViewportUpdateAction;
        }

        void OnUserControlDisposing( IModelScene scene )
        {
            Dispose();
        }

        /// <summary>
        /// Whether the size hint should be shown or hidden.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _active;
            }
            set
            {
                if ( _active != value )
                {
                    _active = value;
                    // The set is attached directly to the root node. Before CreateVisuals has run,
                    // only the flag changes.
                    if ( _billboardSet != null )
                    {
                        if ( _active )
                        {
                            _sceneManager.RootSceneNode.AttachObject( _billboardSet );
                        }
                        else
                        {
                            _sceneManager.RootSceneNode.DetachObject( _billboardSet );
                        }
                    }
                    // Any change forces the position to be recomputed on the next pre-update.
                    MarkBoundsDirty();
                }
            }
        }

        /// <summary>
        /// Actually create the visuals (if not already created).
        /// </summary>
        private void CreateVisuals()
        {
            if ( _billboardSet == null )
            {
                _billboardSet = _sceneManager.CreateBillboardSet( _viewport.TargetName + "::SizeHintBillboard" );
                _billboardSet.RenderQueueGroup = (byte)( _userControl.GetEngine().GetRenderQueueIds().RENDER_QUEUE_OVERLAY - 1 );
                _billboardSet.Visible = false;
                // The icon size of 1.7 is twice POST_RENDER_ICON_RADIUS, so the square reaches
                // 0.85 from its centre to each edge.
                _billboardSet.SetDefaultDimensions( POST_RENDER_ICON_SIZE, POST_RENDER_ICON_SIZE );
                _billboardSet.MaterialName = MaterialNames.PersonImageMaterial;
                _billboardSet.QueryFlags = 128u;
                _billboardSet.CastShadows = false;
                _billboard = _billboardSet.CreateBillboard( Vector3.ZERO );
                _billboard.Color = System.Drawing.Color.FromArgb( 128, System.Drawing.Color.White );

                // Attached here only if Visible was already true, because the setter skipped
                // attaching while the set didn't exist.
                if ( _active )
                {
                    _sceneManager.RootSceneNode.AttachObject( _billboardSet );
                }

                // Applies a position that Refresh may have computed before the set existed.
                PositionVisual();
            }
        }

        /// <summary>
        /// Recalculate sizes and positions.  Not cheap.
        /// </summary>
        public void Refresh()
        {
            // Forces a recompute even when the bounds were not marked dirty.
            MarkBoundsDirty();
            UpdateSize();
        }

        /// <summary>
        /// Recalculate the position from the scene bounds if they were marked dirty.
        /// </summary>
        private void UpdateSize()
        {
            if ( _shouldRecalculateBounds )
            {
                AxisAlignedBox bounds = CameraGeometry.ComputeSceneBounds( _sceneManager.RootSceneNode );
                // With non-finite bounds nothing changes and the flag stays set, so the next
                // update tries again.
                if ( bounds.IsFinite )
                {
                    // The marker sits just past the largest x, resting on y = 0 and centred in z.
                    // Example: max x 10 and centre z 3 give (10.85, 0.85, 3), a box from (10, 0,
                    // 2.15) to (11.7, 1.7, 3.85), and an outer radius of 0.85·√3 ≈ 1.47.
                    _targetPosition = new Vector3( bounds.Maximum.x + POST_RENDER_ICON_RADIUS, POST_RENDER_ICON_RADIUS, bounds.Center.z );
                    _visualBounds = new AxisAlignedBox();
                    Vector3 iconDirectionOffset = Vector3.UNIT_SCALE * POST_RENDER_ICON_RADIUS;
                    _visualBounds.Merge( _targetPosition + iconDirectionOffset );
                    _visualBounds.Merge( _targetPosition - iconDirectionOffset );
                    _visualOuterRadius = iconDirectionOffset.Length;
                    PositionVisual();
                    _shouldRecalculateBounds = false;
                }
            }
        }

        /// <summary>
        /// Set the scene visual into place if the cached bounds are valid.
        /// </summary>
        private void PositionVisual()
        {
            // Skipped while the cached box is not finite. The set receives these explicit bounds
            // together with the outer radius.
            if ( _visualBounds.IsFinite )
            {
                if ( _billboard != null )
                {
                    _billboard.Position = _targetPosition;
                }
                if ( _billboardSet != null )
                {
                    _billboardSet.SetBounds( _visualBounds, _visualOuterRadius );
                }
            }
        }

        public void MarkBoundsDirty()
        {
            _shouldRecalculateBounds = true;
        }

        void HandleViewportUpdate( IOgreViewport viewport )
        {
            // Only worry about when we should be showing or if it applies to our target view.
            if ( viewport != _viewport )
            {
                return;
            }
            if ( _active )
            {
                CreateVisuals();
                _billboardSet.Visible = true;
                // Called after CreateVisuals so a freshly computed position reaches the billboard.
                UpdateSize();
            }
        }

        void HandleViewportPostUpdate( IOgreViewport viewport )
        {
            // Only worry about when we should be showing or if it applies to our target view.
            if ( viewport != _viewport )
            {
                return;
            }
            // Now hide after rendering, but keep the visuals around.
            if ( _active )
            {
                CreateVisuals();
                _billboardSet.Visible = false;
            }
        }

        public void Dispose()
        {
            Dispose( true );
        }

        private void Dispose( bool disposing )
        {
            // A second call finds _viewport and _billboardSet null and does nothing.
            if ( disposing )
            {
                if ( _viewport != null )
                {
                    _viewport.PreViewportUpdate -= _preViewportUpdateAction;
                    _viewport.PostViewportUpdate -= _postViewportUpdateAction;
                    _viewport = null;
                }

                // destroy the scene graph objects we created.

                if ( _billboardSet != null )
                {
                    // The billboard is removed before its set is destroyed.
                    _billboardSet.RemoveBillboard( _billboard );
                    _billboard = null;

                    _sceneManager.DestroyBillboardSet( _billboardSet );
                    _billboardSet = null;
                }
            }
        }

        private readonly SceneDisplay _userControl;
        private readonly IOgreSceneManager _sceneManager;
        private IOgreViewport _viewport;
        private Action<IOgreViewport> _preViewportUpdateAction;
        private Action<IOgreViewport> _postViewportUpdateAction;
        private IOgreBillboardSet _billboardSet = null;
        private IOgreBillboard _billboard = null;
        private bool _active = false;
        private bool _shouldRecalculateBounds = true;
        private Vector3 _targetPosition = Vector3.ZERO;
        private AxisAlignedBox _visualBounds = new AxisAlignedBox();
        private double _visualOuterRadius;


        private const double POST_RENDER_ICON_SIZE = 1.7;
        private const double POST_RENDER_ICON_RADIUS = 0.85;
    }
}
