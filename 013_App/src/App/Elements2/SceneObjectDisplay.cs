/*
 * A scene object whose only visual is a label in the scene's label layer. It has no geometry and
 * reports no hit for ray intersection. The label is created lazily through Augment under the
 * current parent node, and each visible change asks the scene for a new frame. Reparenting
 * rebuilds the label under the new node and keeps its text and position. Destroy unregisters the
 * object and removes the label.
 */
using App.ChartHosting;
using App.Expressions;
using App.Model2;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace App.Elements2
{
    internal class SceneObjectDisplay : ITextBounds, IDrawingElement, SceneDisplay.ISceneObject, IGeometrySource2
    {
        readonly SceneDisplay scene;
        ILabel _augment;
        IOgreSceneNode parentNode;

        readonly VisibilityMode visibilityMode;

        /// <summary>
        /// Passed to the label layer as the element that owns the label. The constructor sets it to
        /// this instance; because the field is public and writable, a new value affects only labels
        /// created afterwards.
        /// </summary>
        public IDrawingElement selfDisplayable;
        private readonly IDrawingElement associatedDisplayable;

        public SceneObjectDisplay( SceneDisplay ctx, VisibilityMode parent, IDrawingElement associatedDisplayable = null )
        {
            scene = ctx;
            parentNode = scene.GetSceneManager().RootSceneNode;
            visibilityMode = parent;
            selfDisplayable = this;
            this.associatedDisplayable = associatedDisplayable;
        }

        ILabel Augment
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get
            {
                // Every member that goes through Augment creates the label if it is missing,
                // including after Destroy, so a later MoveTo or SetParameters brings up a fresh
                // label.
                if ( _augment == null )
                    _augment = scene.GetLabelLayer().CreateLabel( parentNode, selfDisplayable, visibilityMode );

                return _augment;
            }
        }

        public IDrawingElement AssociatedDisplayable => associatedDisplayable;

        public void SetParameters( string parameters )
        {
            // A frame is requested only when the text actually changes.
            if ( Augment.Text != parameters )
            {
                Augment.Text = parameters;
                scene.RaiseFrame();
            }
        }

        public Rectangle GetBounds( IConstructionHost viewport )
        {
            // Returns Rectangle.Empty unless the viewport is an IViewHost, a label exists and its
            // bounds are non-empty. The label's corner is converted to screen coordinates, and the
            // int casts truncate fractions, e.g. an X of 10.7 becomes 10.
            if ( viewport is IViewHost qmViewport && _augment != null )
            {
                RectangleF bounds = _augment.GetBounds( qmViewport );
                if ( bounds != RectangleF.Empty )
                {
                    return new Rectangle(
                        qmViewport.PointToScreen( new Point( (int)bounds.X, (int)bounds.Y ) ),
                        new Size( (int)bounds.Width, (int)bounds.Height )
                    );
                }                
            }

            return Rectangle.Empty;
        }

        public void SetSelected( bool selected )
        {
            Augment.ShowAsSelected( selected );
            scene.RaiseFrame();
        }

        public void MoveTo( Vector3 position )
        {
            Augment.Position = position;
            scene.RaiseFrame();
        }

        public void Destroy()
        {
            scene?.UnregisterObject( this );
            scene?.GetLabelLayer().RemoveLabel( _augment );
            // Clearing the field makes any later Augment access create a new label instead of
            // using the removed one.
            _augment = null;
            scene?.RaiseFrame();
        }

        public AgentPopulations.IPositionedObject Object { get; set; }

        public void SetUserLayerVisible( bool visible )
        {
            Augment.Visible = visible;
            scene.RaiseFrame();
        }

        public string MoveableName => null;

        public SceneDisplay.HitResult IntersectedBy( AldaLix.Ray ray, OgreBindingInterfaces.IOgreViewport viewport )
        {
            return SceneDisplay.HitResult.NoHit;
        }

        public void ReparentTo( IOgreSceneNode newParent )
        {
            parentNode = newParent;
            // Without a label, only the parent is recorded, and the label created later attaches
            // to it.
            if ( _augment != null )
            {
                string savedText = _augment.Text;
                Vector3 savedPos = _augment.Position;

                scene.GetLabelLayer().RemoveLabel( _augment );
                _augment = scene.GetLabelLayer().CreateLabel( newParent, selfDisplayable, visibilityMode );
                _augment.Position = savedPos;
                _augment.Text = savedText;

                scene.RaiseFrame();
            }
        }

        public IOgreSceneNode ParentSceneNode => parentNode;

        public int NumberOfGeometry => 0;

        public GeometryData GetGeometryData( int geometryIdx, IList<PNTCVert> vertices, IList<ushort> indices )
        {
            // NumberOfGeometry is 0, so every index is out of range.
            throw new ArgumentOutOfRangeException( nameof( geometryIdx ) );
        }

        public Vector3 Translation => Vector3.ZERO;
        public Vector3 Scale => Vector3.UNIT_SCALE;
        public Quaternion Orientation => Quaternion.IDENTITY;
    }
}
