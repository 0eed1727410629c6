/*
 * Draws a flat arrow with a textured stem for one viewport and keeps it at a roughly constant size
 * on screen. The constructor hooks the viewport's pre-update and post-update events and the
 * control's Disposing event. The visuals are built on the first pre-update while Visible is true.
 * They are shown and rescaled just before that viewport renders and hidden right after, so other
 * viewports sharing the scene manager don't draw them. Dispose unhooks the events and destroys the
 * manual object and its node.
 */
using App.ChartHosting;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;
using System;
namespace App
{
    /// <summary>
    /// Draws a blue arrow and stem, useful for pointing out a direction in 3D space.
    /// </summary>
    internal class DirectionHintOverlay : IDisposable
    {

        public DirectionHintOverlay( SceneDisplay uiControl, IOgreViewport view )
        {
            _userControl = uiControl;
            _sceneManager = _userControl.GetSceneManager();
            _viewport = view;
            _userControl.Disposing += OnUserControlDisposing;
            // The handlers are kept in fields so Dispose can remove the same delegate instances
            // that were added.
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
        /// Whether the arrow should be shown or hidden.
        /// </summary>
        public bool Visible
        {
            get
            {
                return active;
            }
            set
            {
                // Only an actual change does any work. Before the first pre-update _sceneNode is
                // still null, so only the flag changes.
                if ( active != value )
                {
                    active = value;
                    if ( _sceneNode != null )
                    {
                        if ( this.active )
                        {
                            _sceneManager.RootSceneNode.AddChild( _sceneNode );
                        }
                        else
                        {
                            // Hiding removes the node from the root, but the manual object is kept
                            // for when it is shown again.
                            _sceneManager.RootSceneNode.RemoveChild( _sceneNode );
                        }
                    }
                    AdjustSize();
                }
            }
        }

        /// <summary>
        /// Actually create the visuals (if not already created).
        /// </summary>
        private void CreateVisuals()
        {
            // Runs its body only once. The object name includes the viewport's target name, so
            // each viewport gets its own object.
            if ( _manualObject == null )
            {
                _manualObject = _sceneManager.CreateManualObject( _viewport.TargetName + "::DirectionHint::ManualArrow" );
                _manualObject.CastShadows = false;

                // Capacity hints: 3 indices and 3 vertices for the arrowhead triangle, plus 6
                // indices and 4 vertices for the two stem triangles.
                _manualObject.EstimateIndexCount( 3 + 6 );
                _manualObject.EstimateVertexCount( 3 + 4 );
                 

                // The two materials are shared by name across every overlay on the engine, so each
                // one is cloned and set up only if it doesn't exist yet.
                if ( !_userControl.GetEngine().GetMaterialManager().Exists( ARROW_MATIRIAL_NAME ) )
                {
                    _userControl.GetEngine().GetMaterialManager().CreateClone( ARROW_MATIRIAL_NAME, MaterialNames.ColorMaterial );
                    _userControl.GetEngine().GetMaterialManager().CreateUniformLitDecal( ARROW_MATIRIAL_NAME, null );
                }
                if ( !_userControl.GetEngine().GetMaterialManager().Exists( STEM_MATIRIAL_NAME ) )
                {
                    _userControl.GetEngine().GetMaterialManager().CreateClone( STEM_MATIRIAL_NAME, MaterialNames.UnlitTextureMaterial );
                    _userControl.GetEngine().GetMaterialManager().CreateUniformLitDecal( STEM_MATIRIAL_NAME, "forwardtext.png" );
                }

                // The arrow.
                ColourValue col = new ColourValue( 0.5, 0.5, 1, 0.75 );
                // Arrowhead: one triangle in the xz plane with its tip at (2, 0, 0), so the arrow
                // points along +X. The index order 0, 2, 1 sets its winding.
                _manualObject.Begin( ARROW_MATIRIAL_NAME );

                // Left point (y up!)
                _manualObject.Position( new Vector3( 1, 0, -1 ) );
                _manualObject.Normal( Vector3.UNIT_Y );
                _manualObject.TextureCoord( 0, 0 );
                _manualObject.Colour( col );
                // Point.
                _manualObject.Position( new Vector3( 2, 0, 0 ) );
                _manualObject.Normal( Vector3.UNIT_Y );
                _manualObject.TextureCoord( 0, 0 );
                _manualObject.Colour( col );
                // Right point.
                _manualObject.Position( new Vector3( 1, 0, 1 ) );
                _manualObject.Normal( Vector3.UNIT_Y );
                _manualObject.TextureCoord( 0, 0 );
                _manualObject.Colour( col );

                _manualObject.Triangle( 0, 2, 1 );

                _manualObject.End();

                // The stem.
                _manualObject.Begin( STEM_MATIRIAL_NAME );

                // top left
                _manualObject.Position( new Vector3( -2, 0, -0.5 ) );
                _manualObject.Normal( Vector3.UNIT_Y );
                _manualObject.TextureCoord( 0, 0 );
                _manualObject.Colour( col );
                // top right
                _manualObject.Position( new Vector3( -2, 0, 0.5 ) );
                _manualObject.Normal( Vector3.UNIT_Y );
                _manualObject.TextureCoord( 0, 1 );
                _manualObject.Colour( col );
                // bottom
                _manualObject.Position( new Vector3( 1, 0, 0.5 ) );
                _manualObject.Normal( Vector3.UNIT_Y );
                _manualObject.TextureCoord( 1, 1 );
                _manualObject.Colour( col );

                _manualObject.Position( new Vector3( 1, 0, -0.5 ) );
                _manualObject.Normal( Vector3.UNIT_Y );
                _manualObject.TextureCoord( 1, 0 );
                _manualObject.Colour( col );

                // The four stem vertices form a quad from x = -2 to 1 and z = -0.5 to 0.5, split
                // into triangles 0-1-2 and 2-3-0. The texture's u runs from 0 at the back to 1 at
                // the arrowhead.
                _manualObject.Triangle( 0, 1, 2 );
                _manualObject.Triangle( 2, 3, 0 );

                _manualObject.End();

                // Placed in the render queue group just below the overlay group.
                _manualObject.RenderQueueGroup = (byte)( _userControl.GetEngine().GetRenderQueueIds().RENDER_QUEUE_OVERLAY - 1 );

                // The node is a child of the root and is never moved, so the arrow sits at the
                // world origin, which is where AdjustSize measures pixel size.
                _sceneNode = _sceneManager.RootSceneNode.CreateChildSceneNode();
                _sceneNode.AttachObject( _manualObject );
            }
        }

        /// <summary>
        /// Set the scale of the scene node so the object has a roughly static pixel size.
        /// </summary>
        private void AdjustSize()
        {
            if ( _sceneNode != null )
            {
                // Scale is the world length of one pixel at the origin, times 25 pixels, times the
                // overlay scale factor. The arrow spans 4 units in x (from -2 to 2), so at an
                // overlay scale of 1 it is about 100 pixels long.
                double scale = CameraGeometry.PixelsToWorldDistance( 1, Vector3.ZERO, _viewport );
                _sceneNode.SetScale( Vector3.UNIT_SCALE * ( scale * PIXEL_SIZE * SceneOverlayManager.OverlayScale.GetScale() ) );
            }
        }

        void HandleViewportUpdate( IOgreViewport viewport )
        {
            // Only worry about when we should be showing or if it applies to our target view.
            if ( viewport != _viewport )
            {
                return;
            }
            // Rescaled every frame, since the camera may have moved since the last render.
            if ( active )
            {
                CreateVisuals();
                _manualObject.Visible = true;
                AdjustSize();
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
            if ( active )
            {
                // CreateVisuals is called here too, so _manualObject is never null when it is
                // hidden.
                CreateVisuals();
                _manualObject.Visible = false;
            }
        }

        public void Dispose()
        {
            Dispose( true );
        }

        private void Dispose( bool disposing )
        {
            // A second call finds _viewport and _manualObject null and does nothing.
            if ( disposing )
            {
                if ( _viewport != null )
                {
                    _viewport.PreViewportUpdate -= _preViewportUpdateAction;
                    _viewport.PostViewportUpdate -= _postViewportUpdateAction;
                    _viewport = null;
                }

                // destroy the scene graph objects we created.

                if ( _manualObject != null )
                {
                    // The object is detached before it is destroyed. The node is removed from its
                    // parent only if it still has one, because Visible = false may already have
                    // removed it.
                    _sceneNode.DetachObject( _manualObject );
                    _sceneManager.DestroyManualObject( _manualObject );
                    _manualObject = null;

                    if ( _sceneNode.ParentSceneNode != null )
                    {
                        _sceneManager.RootSceneNode.RemoveChild( _sceneNode );
                    }
                    _sceneManager.DestroySceneNode( _sceneNode.Name );
                    _sceneNode = null;
                }
            }
        }

        private readonly SceneDisplay _userControl;
        private readonly IOgreSceneManager _sceneManager;
        private IOgreViewport _viewport;
        private Action<IOgreViewport> _preViewportUpdateAction;
        private Action<IOgreViewport> _postViewportUpdateAction;
        private IOgreManualObject _manualObject = null;
        private IOgreSceneNode _sceneNode = null;
        private bool active = false;

        private const string ARROW_MATIRIAL_NAME = "DirectionHint::ArrowMaterial";
        private const string STEM_MATIRIAL_NAME = "DirectionHint::StemMaterial";
        private const double PIXEL_SIZE = 25.0;
    }
}
