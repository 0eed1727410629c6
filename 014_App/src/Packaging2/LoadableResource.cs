/*
 * Base for a resource identified by a file path, which it opens through FileOpener and for which
 * it raises change and removal events on a given SynchronizationContext. Callers signal with
 * NotifyChanged or NotifyRemoved from any thread. The matching worker then runs wherever the
 * context posts it and invokes subscribers with this resource.
 */
using System;
using System.IO;
using Containers;
using Publishing;

namespace Packaging2
{
    internal abstract class LoadableResource : IResourceFile
    {
        private string myName;
        private System.Threading.SynchronizationContext myContext;
        private System.Threading.SendOrPostCallback myResourceCollectionChangedDelegate;
        private System.Threading.SendOrPostCallback myResourceRemovedDelegate;
        private Resources.ILogSink myLog;

        public LoadableResource(string relativePath, System.Threading.SynchronizationContext context)
            : this(relativePath, context, null)
        {
        }

        public LoadableResource(string relativePath, System.Threading.SynchronizationContext context, Resources.ILogSink log)
        {
            myName = relativePath;
            myContext = context;
            myLog = log;
            // Bound once here and reused for every Post.
            myResourceCollectionChangedDelegate = ResourceCollectionChangedWorker;
            myResourceRemovedDelegate = ResourceRemovedWorker;
        }

        protected void Log(string message)
        {
            if (myLog != null)
            {
                myLog.LogMessage(message);
            }
        }

        public string Name
        {
            get
            {
                // For C:\r\img.png this gives img, while FullyQualifiedPathName returns the stored
                // path unchanged.
                return Path.GetFileNameWithoutExtension(myName);
            }
        }

        public string FullyQualifiedPathName
        {
            get
            {
                return myName;
            }
        }

        public virtual string RelativePathFromLoadLocation
        {
            get
            {
                return null;
            }
        }

        public Stream OpenReadStream()
        {
            try
            {
                // FileOpener returns null for a missing or unopenable file and may return a
                // gzip-decompressing stream for some extensions. Any IOException that escapes it
                // is logged and also turned into null.
                return FileOpener.OpenForRead(myName);
            }
            catch (IOException e)
            {
                Log(string.Format("Failed to open file '{0}' with exception '{1}'", myName, e.Message));
                return null;
            }
        }



        public event Action<IResourceFile> ResourceChanged;


        public event Action<IResourceFile> ResourceRemoved;


        public void NotifyChanged()
        {
            // Posting does not wait for handlers to run, and a null context makes this throw.
            myContext.Post(myResourceCollectionChangedDelegate, this);
        }

        private void ResourceCollectionChangedWorker(object state)
        {
            // Subscribers are read at delivery time, so handlers removed before the post runs are
            // not called.
            if (ResourceChanged != null)
            {
                ResourceChanged(state as IResourceFile);
            }
        }
        public void NotifyRemoved()
        {
            myContext.Post(myResourceRemovedDelegate, this);
        }

        // The short names the App's watchers call.
        protected void A(string message) => Log(message);

        private void ResourceRemovedWorker(object state)
        {
            if (ResourceRemoved != null)
            {
                ResourceRemoved(state as IResourceFile);
            }
        }
    }
}
