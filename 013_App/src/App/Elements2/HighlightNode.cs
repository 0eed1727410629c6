using App.ChartHosting;
using App.Expressions;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;
using System.Drawing;

namespace App.Elements2
{
    /// <summary>
    /// Displays an indicator bitmap with a tooltip in the scene's label layer. Like the floating
    /// text label it has no geometry, is never hit by ray picking, and reports an identity
    /// transform. The bitmap is created when its parameters are first set.
    /// </summary>
    internal class HighlightNode : IBitmapLabel, IDrawingElement, SceneDisplay.ISceneObject
    {
        readonly SceneDisplay scene;
        IPositioned _bitmap;
        IOgreSceneNode parentNode;
        Bitmap bitmap;
        string toolTipText;
        Vector3 position = Vector3.ZERO;

        /// <summary>
        /// The element picking returns for this indicator: the indicator itself, or the group it
        /// was added to.
        /// </summary>
        public IDrawingElement Gbh;

        public HighlightNode( SceneDisplay ctx )
        {
            scene = ctx;
            parentNode = scene.GetSceneManager().RootSceneNode;
            Gbh = this;
        }

        public string GetToolTipText()
        {
            return toolTipText;
        }

        /// <summary>
        /// A new bitmap replaces the shown one at the same position; the same bitmap only changes
        /// the tooltip.
        /// </summary>
        public void SetParameters( Bitmap bitmap, string tooltip )
        {
            toolTipText = tooltip;
            if ( this.bitmap != bitmap )
            {
                this.bitmap = bitmap;
                CreateBitmap();
            }
            scene.RaiseFrame();
        }

        private void CreateBitmap()
        {
            RemoveBitmap();
            if ( bitmap != null )
            {
                _bitmap = scene.GetLabelLayer().CreateBitmap( parentNode, this, bitmap, Gbh );
                _bitmap.Position = position;
            }
        }

        private void RemoveBitmap()
        {
            if ( _bitmap != null )
            {
                scene.GetLabelLayer().RemoveBitmap( _bitmap );
                _bitmap = null;
            }
        }

        /// <summary>
        /// The indicator has no selected look of its own.
        /// </summary>
        public void SetSelected( bool selected )
        {
        }

        public void MoveTo( Vector3 position )
        {
            this.position = position;
            if ( _bitmap != null )
            {
                _bitmap.Position = position;
            }
            scene.RaiseFrame();
        }

        public void Destroy()
        {
            scene?.UnregisterObject( this );
            if ( scene != null )
            {
                RemoveBitmap();
            }
            scene?.RaiseFrame();
        }

        public AgentPopulations.IPositionedObject Object { get; set; }

        /// <summary>
        /// Hiding removes the bitmap; showing creates it again from the last parameters.
        /// </summary>
        public void SetUserLayerVisible( bool visible )
        {
            if ( visible )
            {
                if ( _bitmap == null )
                {
                    CreateBitmap();
                }
            }
            else
            {
                RemoveBitmap();
            }
            scene.RaiseFrame();
        }

        public string MoveableName => null;

        public SceneDisplay.HitResult IntersectedBy( AldaLix.Ray ray, OgreBindingInterfaces.IOgreViewport viewport )
        {
            return SceneDisplay.HitResult.NoHit;
        }

        /// <summary>
        /// A bitmap cannot move to a new parent node, so it is recreated under the new node at
        /// the same position.
        /// </summary>
        public void ReparentTo( IOgreSceneNode newParent )
        {
            parentNode = newParent;
            if ( _bitmap != null )
            {
                CreateBitmap();
                scene.RaiseFrame();
            }
        }

        public IOgreSceneNode ParentSceneNode => parentNode;

        public Vector3 Translation => Vector3.ZERO;
        public Vector3 Scale => Vector3.UNIT_SCALE;
        public Quaternion Orientation => Quaternion.IDENTITY;
    }
}
