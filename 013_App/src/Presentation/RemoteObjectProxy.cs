namespace Presentation
{
    /// <summary>
    /// Stands for an object of the other process that is known only as an object, by its id.
    /// </summary>
    internal class RemoteObjectProxy
    {
        private readonly int objectId;
        private readonly RemotingListener listener;

        public RemoteObjectProxy(int objectId, RemotingListener listener)
        {
            this.objectId = objectId;
            this.listener = listener;
        }

        ~RemoteObjectProxy()
        {
            // Collection of the proxy lets the other process release its object.
            listener?.NotifyReferenceDropped(objectId);
        }

        public int ObjectId() => objectId;
    }
}
