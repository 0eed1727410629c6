using System.Reflection;
using System.Threading.Tasks;

namespace Presentation
{
    /// <summary>
    /// A task that stands for a task of the other process; the listener completes it when the
    /// other side reports the task's completion.
    /// </summary>
    internal class RemoteTask<T> : Task<T>
    {
        /// <summary>
        /// Marks the task as a promise waiting for activation, so it cannot be started and does not
        /// run the placeholder delegate.
        /// </summary>
        const int WaitingForActivation = 0x02000000;
        const int PromiseTask = 0x400;

        public RemoteTask(RemotingListener listener, int objectId) : base(() => default(T)!)
        {
            Listener = listener;
            ObjectId = objectId;
            // Sets a private runtime field by reflection; if the field is not found the call is
            // skipped and the flags are left as they were.
            GetType().GetField("m_stateFlags", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(this, WaitingForActivation | PromiseTask);
        }

        ~RemoteTask()
        {
            // Collection of the task releases the remote object with this id.
            Listener?.NotifyReferenceDropped(ObjectId);
        }

        public int ObjectId { get; }

        public RemotingListener Listener { get; }
    }
}
