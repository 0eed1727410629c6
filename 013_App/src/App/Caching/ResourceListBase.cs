using AgentPopulations;
using App.Model2;
using App.ResourceLogs;
using Commands;
using Resources;
using IResourceFile = Publishing.IResourceFile;

namespace App.Caching
{
    /// <summary>
    /// This is the base class for the classes for resource locations of Dorvetec objects.  Classes derived from this should
    /// override the abstract methods.
    /// </summary>
    /// <typeparam name="T">The type of object that is in this resource location</typeparam>
    internal abstract class ResourceListBase<T> : IObjectListView
        where T : ILibraryItem
    {
        private readonly ProjectController host;
        /// <summary>
        /// The synchronization context from the application.  This is used when marshalling 
        /// results back to the main thread.
        /// </summary>
        private readonly System.Threading.SynchronizationContext syncContext;
        /// <summary>
        /// The callback to be used when adding the info of a loaded resource back on the main thread.
        /// </summary>
        private readonly System.Threading.SendOrPostCallback addInfoCallback;
        private readonly IResourceLoader resourceLoader;

        /// <summary>
        /// Creates a ResourceLocation based on the specified resource locator and project.
        /// </summary>
        /// <param name="context">The context governing the HostApp in which this resource location is created.  Cannot be null.</param>
        /// <param name="resourceLocator">The resource locator designating the location of the resource.</param>
        public ResourceListBase(ProjectController context, IResourceLoader resourceLocator)
        {
            host = context;
            // The context may be null; LoadResource then runs AddInfoOnMainThread on the loader's
            // thread instead of marshalling.
            syncContext = host.GetSyncContext();
            resourceLoader = resourceLocator;

            //Create the delegate to be used for adding the info for a loaded resource back
            //on the main thread
            addInfoCallback = new System.Threading.SendOrPostCallback(AddInfoOnMainThread);

            //Create infos for the existing resources and load the ones added later
            if (resourceLocator != null)
            {
                // Existing resources only get an info here. Their change and removal events are
                // hooked only for resources that arrive later through LoadResource.
                foreach (IResourceFile resource in resourceLocator.Resources)
                {
                    CreateInfo(resource);
                }
                // The handler runs on the loader's worker thread. This is why the two caches are
                // guarded by locks.
                resourceLocator.ResourceAddedOnThread += LoadResource;
            }
        }

        /// <summary>
        /// The list name to show for this resource location.
        /// </summary>
        /// 
        /// <returns>
        /// The name of the resource list for this resource list.
        /// </returns>
        public string ListName
        {
            get { return "Library"; }
        }

        //The lock object for the info cache.
        private readonly object cacheLock = new object();
        //The infos for the resources, by resource.
        private readonly System.Collections.Generic.Dictionary<IResourceFile, ResourceListBase<T>.ResourceItem> infoCache = new
            System.Collections.Generic.Dictionary<IResourceFile, ResourceListBase<T>.ResourceItem>();
        //The lock object for the list of infos
        private readonly object infosLock = new object();
        //The current infos
        private readonly System.Collections.Generic.List<ResourceListBase<T>.ResourceItem> infos = new
            System.Collections.Generic.List<ResourceListBase<T>.ResourceItem>();
        /// <summary>
        /// The host application associated with this host context.
        /// </summary>
        /// 
        /// <value>
        /// The Host application, or <see langword="null" />.
        /// </value>
        protected ProjectController GetHost()
        {
            return host;
        }

        /// <summary>
        /// Creates an info for the resource and adds it to the cache and list.
        /// </summary>
        private ResourceListBase<T>.ResourceItem CreateInfo(IResourceFile resource)
        {
            // One info per resource. A resource reported twice gets a second list entry, and the
            // cache keeps only the newer info.
            var info = new ResourceListBase<T>.ResourceItem(resource, this);

            //Add directly to the resource infos (used in list)
            lock (infosLock)
                infos.Add(info);

            //Add to cache
            lock (cacheLock)
                infoCache[resource] = info;

            return info;
        }

        /// <summary>
        /// Method to receive new object on the UI thread
        /// </summary>
        private void AddInfoOnMainThread(object state)
        {
            // If the state is not a ResourceItem, the cast yields null and the overload below
            // fails on its first dereference.
            AddInfoOnMainThread(state as ResourceListBase<T>.ResourceItem);
        }

        /// <summary>
        /// Adds the given info on the main thread.
        /// </summary>
        /// <param name="info"></param>
        private void AddInfoOnMainThread(ResourceListBase<T>.ResourceItem info)
        {
            //Hook up change events for info
            info.GetResource().ResourceChanged += ChangeResource;
            // Both handlers look the resource up in infoCache with the indexer. They throw if the
            // resource has no cache entry.
            info.GetResource().ResourceRemoved += RemoveResource;

            //If not coupled to a view, then just return.
            if (currentView != null)
                AddRowOnMainThead(info);

        }

        /// <summary>
        ///  Method that loads resource and all related info.  Goes through IResourceLoader object.
        /// </summary>
        private void LoadResource(IResourceFile resource)
        {
            //Return immediately if canceling.
            if (resourceLoader != null && resourceLoader.LoadingIsCancelled)
                return;

            // A failed or throwing load leaves the info in both the list and the cache. It is only
            // kept from reaching the view.
            ResourceListBase<T>.ResourceItem info = null;
            try
            {
                info = CreateInfo(resource);
                // Load swallows no exceptions. A throw from LoadInfoFromResource or from the
                // subclass hooks is caught below.
                info.Load();

                //If load fails, drop the info
                if (!info.IsLoaded())
                    info = null;
            }
            catch (System.Exception)
            {
                info = null;
            }

            //If error, log the error
            if (info == null && host != null)
            {
                // Logging must not throw back into the loader's worker thread, so any failure here
                // is ignored.
                try
                {
                    host.WriteLog(string.Format("There was a problem loading resource '{0}'",
                        resource.FullyQualifiedPathName));
                }
                catch { }
            }

            //Return immediately if canceling.
            if (info == null || (resourceLoader != null && resourceLoader.LoadingIsCancelled))
                return;

            //Post it back on the main thread

            //If we have a syncronization context, post the new references back to the original thread (UI Thread)
            if (syncContext != null)
                syncContext.Send(addInfoCallback, info);
            //If no context, then just do the work on the current thread
            else
                AddInfoOnMainThread(info);
        }

        /// <summary>
        /// Called when a changed resource is detected.  Marks the cached info as unloaded so that it is read again,
        /// and refreshes its row.
        /// </summary>
        private void ChangeResource(IResourceFile resource)
        {
            //Get info, this is guaranteed to be there because it won't change, only be removed.
            //So if it can be changed contextually, it will be available.
            ResourceListBase<T>.ResourceItem info = null;
            // The indexer throws KeyNotFoundException for a resource without an info. The handler
            // relies on every hooked resource having gone through CreateInfo.
            lock (cacheLock)
                info = infoCache[resource];

            //Refresh the info.
            info.Unload();

            //Refresh the info on the main thread
            if (currentView != null)
                currentView.RefreshObject(info.viewObject);
        }

        /// <summary>
        /// Called when a removed resource is detected.  Removes its rows from the view
        /// and its info from the list.
        /// </summary>
        private void RemoveResource(IResourceFile resource)
        {
            //Get the info
            ResourceListBase<T>.ResourceItem info = null;
            // RemoveResource leaves the entry in infoCache, so later changes to the same resource
            // still find it.
            lock (cacheLock)
                info = infoCache[resource];

            //Remove its rows from the view
            if (currentView != null)
                RemoveRow(info);

            //Remove from collection
            lock (infosLock)
                infos.Remove(info);
        }

        /// <summary>
        /// The optional method that gets additional informational rows to be shown for the given 
        /// info/model.  This method is called when a new model info is loaded.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="model">The model.</param>
        protected virtual IBrowsableObject[] GetAdditionalInfosFor(ResourceListBase<T>.ResourceItem info, T model)
        {
            return null;
        }

        /// <summary>
        /// The optional method that gets the tags to be added for the given info/model.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="model">The model.</param>
        protected virtual NamedArguments[] GetTagsFor(ResourceListBase<T>.ResourceItem info, T model)
        {
            return null;
        }

        /// <summary>
        /// Adds the row and any additional infos to the view, if needed.  Must be called
        /// on the main thread.
        /// </summary>
        /// <param name="info">The info.</param>
        private void AddRowOnMainThead(ResourceListBase<T>.ResourceItem info)
        {
            // A non-null viewObject means the rows are already shown. This makes repeated SetView
            // calls and late loads add each row only once.
            if (info.viewObject == null)
            {
                // The resource's own row is added first, and its additional rows directly after
                // it.
                object resourceObject = currentView.AddObject(info);
                info.viewObject = resourceObject;

                //Add the other rows
                IBrowsableObject[] otherInfos = info.GetAdditionalInfos();
                if (otherInfos != null)
                {
                    for (int i = 0; i < otherInfos.Length; i++)
                    {
                        resourceObject = currentView.AddObject(otherInfos[i]);
                        // Row handles are stored by the same index as GetAdditionalInfos, so
                        // RemoveRow can pair them up later.
                        info.additionalInfoObjects[i] = resourceObject;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the row from the view and any additional infos.  Must be called
        /// on the main thread.
        /// </summary>
        private void RemoveRow(ResourceListBase<T>.ResourceItem info)
        {
            // RemoveRow assumes a current view. RemoveResource only calls it when a view has
            // been set.
            object resourceObject = info.viewObject;
            currentView.RemoveObject(resourceObject);
            info.viewObject = null;

            //Remove the other rows
            IBrowsableObject[] otherInfos = info.GetAdditionalInfos();
            if (otherInfos != null)
            {
                for (int i = 0; i < otherInfos.Length; i++)
                    {
                    // The loop relies on additionalInfoObjects having the same length as the infos
                    // array, which LoadAdditionalInfos guarantees.
                    resourceObject = info.additionalInfoObjects[i];
                    currentView.RemoveObject(resourceObject);
                    info.additionalInfoObjects[i] = null;
                }
            }
        }

        /// <summary>
        /// Gets a new T from the given resource.  If this is not overridden, calls LoadFromResource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns></returns>
        protected virtual T LoadInfoFromResource(IResourceFile resource)
        {
            // LoadInfoFromResource serves the row's cached details, while LoadObject always calls
            // LoadFromResource directly. A subclass can override this to return a lighter object
            // for listing.
            return LoadFromResource(resource);
        }

        /// <summary>
        /// The cached resource view that is notified of appearing and disappearing
        /// resources.
        /// </summary>
        private IObjectHost currentView;
        /// <summary>
        /// Called to allow the row object to be presented in the current view.  May be null,
        /// which means the object is only being cached but is not being presented.
        /// </summary>
        /// 
        /// <param name="view">
        /// The view in which rows are being displayed, or <see langword="null" />.
        /// </param>
        public void SetView(IObjectHost view)
        {
            // Rows are added for every info in the list, including ones whose load failed. Those
            // rows load lazily through the properties.
            currentView = view;
            lock (infosLock)
                infos.ForEach(AddRowOnMainThead);
        }

        /// <summary>
        /// Loads the object of the selected info and passes it to <see cref="OnObjectSelected"/>,
        /// which shall open the appropriate controls to show it.
        /// </summary>
        /// <param name="rowObject">The object.</param>
        public virtual void SelectObject(IBrowsableObject rowObject)
        {
            // The cast only succeeds for rows created by this list. Any other IBrowsableObject
            // throws InvalidCastException.
            OnObjectSelected(((ResourceListBase<T>.ResourceItem)(object)rowObject).LoadObject());
        }

        /// <summary>
        /// Not supported for this type of info.
        /// </summary>
        public void EditObject(IBrowsableObject rowObject)
        {
            throw new System.InvalidOperationException("Can't edit objects from a Resource Location");

        }

        /// <summary>
        /// Not supported for this type of info.
        /// </summary>
        public void RemoveObject(IBrowsableObject rowObject)
        {
            throw new System.InvalidOperationException("Can't remove objects from a Resource Location");
        }

        /// <summary>
        /// Loads the given resource and returns the object.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns></returns>
        protected abstract T LoadFromResource(IResourceFile resource);

        /// <summary>
        /// Does the action necessary when an object is selected.  Typically this is opening
        /// the object in the editor.
        /// </summary>
        /// <param name="rowObject">The object that has been selected.</param>
        protected abstract void OnObjectSelected(T rowObject);

        /// <summary>
        /// Caches information about the given object.
        /// </summary>
        internal class ResourceItem : IBrowsableObject
        {
            /// <summary>
            /// Creates a new resource info for a given resource and resource location
            /// </summary>
            /// <param name="resource">The resource that this is an info for.</param>
            /// <param name="owner">The resource location.</param>
            public ResourceItem(IResourceFile resource, ResourceListBase<T> owner)
            {
                // Nothing is loaded here. Reading Name, Description, UniqueID or Tags triggers
                // Load on first use.
                this.resourceList = owner;
                this.resource = resource;
            }

            /// <summary>
            /// The resource for which this is information.
            /// </summary>
            private readonly IResourceFile resource;
            /// <summary>
            /// The resource that this is an info for.
            /// </summary>
            /// 
            /// <value>
            /// The <see cref = "IResourceFile" /> that this is an info for.
            /// </value>
            public IResourceFile GetResource()
            {
                return resource;
            }

            /// <summary>
            /// The object associated with the info row.
            /// </summary>
            internal object viewObject;
            /// <summary>
            /// The resource location to which this info belongs.
            /// </summary>
            private readonly ResourceListBase<T> resourceList;
            /// <summary>
            /// True if this info is loaded.
            /// </summary>
            private bool isLoaded;

            /// <summary>
            /// Retrievable member of information.
            /// </summary>
            /// 
            /// <value>
            /// The Name string of the resource, or <see langword="null" />
            /// </value>
            public string Name
            {
                get
                {
                    Load();
                    return name;
                }
            }

            /// <summary>
            /// The name of the resource.
            /// </summary>
            private string name;
            /// <summary>
            /// The description of the resource.
            /// </summary>
            private string description;
            /// <summary>
            /// Retrievable member of information.
            /// </summary>
            /// 
            /// <value>
            /// The Description string of the resource, or <see langword="null" />
            /// </value>
            public string Description
            {
                get
                {
                    Load();
                    return description;
                }
            }

            /// <summary>
            /// The thumbnail for the resource.
            /// </summary>
            private System.Drawing.Image thumbnail;
            /// <summary>
            /// Gets the thumbnail of the resource at the given size, or <see langword="null" />
            /// </summary>
            /// <param name="owner">The owner.</param>
            /// <param name="width">The width.</param>
            /// <param name="height">The height.</param>
            /// <returns></returns>
            public System.Drawing.Image GetThumbnail(IHostProvider owner, int width, int height)
            {
                // Calling Load first may cache the thumbnail with a null owner. The call below
                // only fills it in if it is still missing.
                Load();

                //Make sure it's loaded
                LoadThumbnail(owner, default);

                //If it's the default size, return the image
                if (width == ResourceItem.DefaultThumbnailSize)
                    return thumbnail;

                //If we have an image, return a resized one.
                if (thumbnail != null)
                {
                    // Every other size produces a new Bitmap on each call. The caller owns it,
                    // while the cached image at the default size is shared.
                    var image = new System.Drawing.Bitmap(width, height);
                    using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(image))
                    {
                        gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        gr.DrawImage(thumbnail, 0, 0, width, height);
                    }

                    return image;
                }

                //Else return null
                return null;
            }

            /// <summary>
            /// Retrievable member of information.
            /// </summary>
            /// 
            /// <value>
            /// The Category string of the resource, or <see langword="null" />
            /// </value>
            public string Category
            {
                get
                {
                    // Example: ".\Agents\Cars" becomes "Agents\Cars" and "\Agents" becomes
                    // "Agents". A null path is returned unchanged.
                    string location = resource.RelativePathFromLoadLocation;

                    //Strip off any starting .\ and leading \
                    if (!string.IsNullOrEmpty(location))
                    {
                        // Only one leading dot is removed, so "..\x" becomes ".\x".
                        if (location[0] == '.')
                            location = location.Remove(0, 1);
                        if (location.Length > 0 && location[0] == '\\')
                            location = location.Remove(0, 1);
                    }

                    return location;
                }
            }

            /// <summary>
            /// The unique ID of the object
            /// </summary>
            private System.Guid uniqueId;
            /// <summary>
            /// Retrievable member of information.
            /// </summary>
            /// 
            /// <value>
            /// A <see cref = "System.Guid" /> or Guid.Empty
            /// </value>
            public System.Guid UniqueID
            {
                get
                {
                    Load();
                    return uniqueId;
                }
            }

            /// <summary>
            /// Retrievable member of information.
            /// </summary>
            /// 
            /// <value>
            /// True if the item is editable.
            /// </value>
            public bool IsEditable
            {
                get { return false; }
            }

            /// <summary>
            /// The tags
            /// </summary>
            private NamedArguments[] tags;
            /// <summary>
            /// Optional member of information.
            /// </summary>
            /// 
            /// <value>
            /// An array of (string, string) KeyValuePairs representing additional information about the object, or
            /// <see langword="null" />.
            /// </value>
            public NamedArguments[] Tags
            {
                get
                {
                    Load();
                    return tags;
                }
            }

            /// <summary>
            /// No property grid object is shown for a resource.
            /// </summary>
            public global::PropertyGrid.IGridObject PropertyGridObject
            {
                get { return null; }
            }

            /// <summary>
            /// Whether additional information was loaded.
            /// </summary>
            private bool additionalInfosLoaded;
            /// <summary>
            /// The additional details to show
            /// </summary>
            private volatile IBrowsableObject[] additionalInfos;
            /// <summary>
            /// The related or sub rows for this info.
            /// </summary>
            internal volatile object[] additionalInfoObjects;
            /// <summary>
            /// Returns infos loaded the resource if available.
            /// </summary>
            /// 
            /// <returns>
            /// An array of <see cref = "IBrowsableObject" /> infos representing additional details about the info object.
            /// </returns>
            internal IBrowsableObject[] GetAdditionalInfos()
            {
                return additionalInfos;
            }

            /// <summary>
            /// Loads the additional infos for the given object, once.
            /// </summary>
            /// <param name="loaded">The loaded.</param>
            private void LoadAdditionalInfos(T loaded)
            {
                // Additional infos are fetched once per item. Unload does not reset this flag, so
                // a changed resource keeps its original extra rows.
                if (!additionalInfosLoaded)
                {
                    additionalInfosLoaded = true;
                    additionalInfos = resourceList.GetAdditionalInfosFor(this, loaded);

                    if (additionalInfos != null)
                        additionalInfoObjects = new object[additionalInfos.Length];
                }
            }
            /// <summary>
            /// The object associated with this resource
            /// </summary>
            /// 
            /// <returns>
            /// A model object or <see langword="null" />
            /// </returns>
            internal T LoadObject()
            {
                return resourceList.LoadFromResource(resource);
            }

            /// <summary>
            /// The object associated with this resource
            /// </summary>
            /// 
            /// <returns>
            /// A model object or <see langword="null" />
            /// </returns>
            internal T LoadInfo()
            {
                return resourceList.LoadInfoFromResource(resource);
            }

            /// <summary>
            /// Method that loads the modelInfo from resource if not already loaded
            /// </summary>
            internal void Load()
            {
                // Without a lock, two threads reading an unloaded item can both run LoadInfo. The
                // second run overwrites the cached fields.
                if (isLoaded == false)
                {
                    T loaded = LoadInfo();
                    // A null result leaves isLoaded false, so every later property read retries
                    // the load.
                    if (loaded != null)
                    {
                        //Read and cache properties
                        name = loaded.Name;
                        description = loaded.Description;
                        uniqueId = loaded.UniqueID;
                        // The thumbnail is cached during Load with a null owner. The loaded object
                        // is kept only if that failed, so a later request with an owner can retry
                        // without reading the resource again.
                        LoadThumbnail(null, loaded);
                        // This relies on LoadThumbnail leaving loadedObject untouched when the
                        // owner is null.
                        if (thumbnail == null)
                            loadedObject = loaded;

                        //Load additional infos
                        LoadAdditionalInfos(loaded);

                        //Load tags
                        tags = resourceList.GetTagsFor(this, loaded);

                        //Mark that data was found
                        isLoaded = true;
                    }
                }
            }

            /// <summary>
            /// Returns true if this info is loaded
            /// </summary>
            internal bool IsLoaded()
            {
                return isLoaded;
            }

            /// <summary>
            /// The default size of the thumbnail that is cached.
            /// </summary>
            private static readonly int DefaultThumbnailSize = 128;

            /// <summary>
            /// Creates the cached thumbnail if it is not there yet.
            /// </summary>
            /// <param name="owner">The owner.</param>
            /// <param name="loaded">The loaded.</param>
            private void LoadThumbnail(IHostProvider owner, T loaded)
            {
                //If image is null, load it from the given object or from the resource
                if (thumbnail == null)
                {
                    //Use the kept object if none was given
                    if (loaded == null)
                        loaded = loadedObject;

                    //Otherwise load it from the resource
                    if (loaded == null)
                        loaded = LoadInfo();

                    //Create the image
                    if (loaded != null)
                        thumbnail = loaded.GetOrCreateThumbnail(owner, DefaultThumbnailSize, DefaultThumbnailSize);

                    //Allow the object to be cleared
                    if (owner != null)
                        loadedObject = default;
                }
            }

            /// <summary>
            /// Clears the local copy of the data and rereads
            /// it from disk
            /// </summary>
            public void Unload()
            {
                //Clear the data
                isLoaded = false;
            }

            /// <summary>
            /// The loaded object, kept until the thumbnail is created for an owner.
            /// </summary>
            private T loadedObject;

        }
    }
}
