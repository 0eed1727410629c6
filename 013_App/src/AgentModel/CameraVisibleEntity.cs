/*
 * A Polyline that raises ObjectRenderingInCamera when the engine renders its entity and the
 * rendering camera can see it. When the engine entity is created, a listener holding only a weak
 * reference back to this object is registered with it. On destruction that registration is removed
 * using the stored handle before the base teardown runs. Each rendering callback is forwarded to
 * NotifyIfVisible, which fires only when an entity exists, someone has subscribed and the camera
 * reports the entity visible.
 */
using App.ChartHosting;
using App.Elements2;
using App.ModelHelper;
using System;

namespace AgentModel
{
    internal class CameraVisibleEntity : Polyline, IRenderingNotifier
    {
        object renderingListenerHandle;

        public CameraVisibleEntity( SceneDisplay ctx ) : base( ctx )
        {
        }

        protected override void OnCreatedEntity( OgreBindingInterfaces.IOgreEntity createdEntity )
        {
            base.OnCreatedEntity( createdEntity );

            // The returned handle is kept so that OnDestroyingEntity can remove exactly this
            // listener.
            renderingListenerHandle = createdEntity.SetRenderingListener( new WeakRenderingListener( this ) );
        }

        protected override void OnDestroyingEntity( OgreBindingInterfaces.IOgreEntity destroyingEntity )
        {
            destroyingEntity.ClearRenderingListener( renderingListenerHandle );
            renderingListenerHandle = null;
            base.OnDestroyingEntity( destroyingEntity );
        }

        protected override uint VisibilityFlags => 0x00000010;

        private void NotifyIfVisible( OgreBindingInterfaces.IOgreCamera camera )
        {
            if ( GetEntity() != null && ObjectRenderingInCamera != null && camera.IsVisible( GetEntity() ) )
            {
                ObjectRenderingInCamera( this, EventArgs.Empty );
            }
        }

        public event EventHandler ObjectRenderingInCamera;

        private class WeakRenderingListener : OgreBindingInterfaces.IOgreEntityRenderingListener
        {
            /// <summary>
            /// The weak reference lets the display object be collected while the engine still holds
            /// the listener; after collection, callbacks do nothing.
            /// </summary>
            private WeakReference owner;

            public WeakRenderingListener( CameraVisibleEntity entity )
            {
                owner = new WeakReference( entity );
            }

            public void ObjectRendering( OgreBindingInterfaces.IOgreCamera camera )
            {
                if ( owner.Target is CameraVisibleEntity entity )
                {
                    entity.NotifyIfVisible( camera );
                }
            }
        }
    }
}
