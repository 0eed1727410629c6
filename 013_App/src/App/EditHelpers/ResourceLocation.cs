/*
 * Tracks the files in a folder tree as resource objects by combining a directory scan with
 * file-system watching. ResourceLocation matches files by extension against a comma-separated
 * filter. It keeps each match in a path-keyed dictionary and a list, both guarded by one lock.
 * Create, delete, rename and change events become additions, removals and change notices on the
 * stored ResourceFile objects. The constructor's optional scan adds files silently, while later
 * scans and watcher events raise ResourceAddedOnThread for each file added. SingleFileWatcher
 * applies the change-notice idea to a single file.
 */
using AddInRegistry;
using Commands;
using Csv;
using Resources;
using System;
using System.Collections.Generic;
using System.Threading;
using IResourceFile = Publishing.IResourceFile;
using WatchedResourceBase = Packaging2.LoadableResource;

namespace App.EditHelpers
{
    /// <summary>
    /// Reports changes to exactly one file through the base class's NotifyChanged.
    /// </summary>
    internal class SingleFileWatcher : WatchedResourceBase, System.IDisposable
    {
        private System.IO.FileSystemWatcher watcher;
        public SingleFileWatcher( string path,  System.Threading.SynchronizationContext synchronizationContext,  ILogSink log ) : base( path,  synchronizationContext,  log )
        {
            // The watcher is rooted at the file's folder with the file name as its filter, so only
            // that name raises events; for C:\Data\a.csv it watches C:\Data for a.csv.
            string directory = System.IO.Path.GetDirectoryName( path );
            string fileName = System.IO.Path.GetFileName( path );
            watcher = new System.IO.FileSystemWatcher(directory,  fileName);
            watcher.IncludeSubdirectories = false;
            // Only Changed is subscribed, so deleting or renaming the file raises nothing here.
            watcher.Changed += new System.IO.FileSystemEventHandler(OnChanged);
            try
            {
                watcher.EnableRaisingEvents = true;
            }
            catch ( System.Exception ex )
            {
                // A failure to enable events is passed to A and construction still completes,
                // leaving an object that never reports changes.
                A( "Failed to EnableRaisingEvents on the FileSystemWatcher. Message: " + ex.Message );
            }
        }
        private void OnChanged( object sender,  System.IO.FileSystemEventArgs e )
        {
            NotifyChanged();
        }
        public void Dispose()
        {
            // The null check and reset make a second Dispose call do nothing.
            if ( watcher != null )
            {
                watcher.Dispose();
                watcher = null;
            }
        }
    }
}

namespace App.ResourceLocations
{
    internal class ResourceLocation : IResourceLoader, System.IDisposable
    {
        private System.IO.FileSystemWatcher watcher;
        /// <summary>
        /// Comma-separated patterns such as "*.png,*.jpg"; MatchesFilter uses only each pattern's
        /// text from its first dot onward.
        /// </summary>
        private string filter;
        private string rootPath;
        private ILogSink log;
        /// <summary>
        /// Controls both whether the watcher sees nested folders and whether LoadDirectory
        /// recurses, so scanning and watching cover the same tree.
        /// </summary>
        private bool includeSubdirectories;
        private System.Threading.SynchronizationContext synchronizationContext;
        private string RootPath
        {
            get
            {
                return rootPath;
            }
        }
        /// <summary>
        /// Both collections change only inside resourcesLock, because watcher callbacks and the
        /// loading thread can add or remove files at the same time.
        /// </summary>
        private Dictionary<string,  ResourceFile> resourcesByPath = new Dictionary<string,  ResourceFile>();
        private List<IResourceFile> resources = new List<IResourceFile>();
        private readonly object resourcesLock = new object();
        /// <summary>
        /// Stays None until a load starts, so LoadingIsCancelled reads false before then.
        /// </summary>
        private System.Threading.CancellationToken loadingToken = System.Threading.CancellationToken.None;
        public ResourceLocation( string path,  string filter,  System.Threading.SynchronizationContext synchronizationContext,  bool loadExisting,  ILogSink log,  bool includeSubdirectories = true )
        {
            rootPath = path;
            this.filter = filter;
            this.log = log;
            this.includeSubdirectories = includeSubdirectories;
            watcher = new System.IO.FileSystemWatcher( path );
            if ( this.includeSubdirectories )
            {
                watcher.IncludeSubdirectories = true;
            }
            this.synchronizationContext = synchronizationContext;
            watcher.Created += new System.IO.FileSystemEventHandler(OnCreated);
            watcher.Deleted += new System.IO.FileSystemEventHandler(OnDeleted);
            watcher.Renamed += new System.IO.RenamedEventHandler(OnRenamed);
            watcher.Changed += new System.IO.FileSystemEventHandler(OnChanged);
            // This scan runs before events are enabled and passes notify false, so existing files
            // are stored without raising ResourceAddedOnThread.
            if ( loadExisting )
            {
                LoadDirectory( path,  false,  System.Threading.CancellationToken.None );
            }
            watcher.EnableRaisingEvents = true;
            Log( string.Format( "Added file resource location on '{0}' with filter '{1}'",  path,  filter ) );
        }
        private void Log( string message )
        {
            if ( log != null )
            {
                log.LogMessage( message );
            }
        }
        /// <summary>
        /// Scans files first, then subfolders depth-first; notify chooses between AddFile, which
        /// raises the added event, and AddResource, which stores silently.
        /// </summary>
        private void LoadDirectory( string directory,  bool notify,  System.Threading.CancellationToken token )
        {
            Log( string.Format( "Loading files in {0}...",  directory ) );
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo( directory );
            System.IO.FileInfo[] files = directoryInfo.GetFiles();
            foreach ( System.IO.FileInfo fileInfo in files )
            {
                // Cancellation is checked before each file and each subfolder, so a cancelled load
                // keeps whatever it had already added.
                if ( token.IsCancellationRequested )
                {
                    return;
                }
                if ( MatchesFilter( fileInfo.FullName ) )
                {
                    if ( notify )
                    {
                        AddFile( fileInfo.FullName );
                        // Yielding after each notified add gives other threads a turn during a
                        // long scan.
                        System.Threading.Thread.Sleep( 0 );
                    }
                    else
                    {
                        AddResource( fileInfo.FullName );
                    }
                    Log( string.Format( "Loaded '{0}'",  fileInfo.FullName ) );
                }
                else
                {
                    Log( string.Format( "Did not load '{0}'",  fileInfo.FullName ) );
                }
            }
            if ( includeSubdirectories )
            {
                System.IO.DirectoryInfo[] subdirectories = directoryInfo.GetDirectories();
                foreach ( System.IO.DirectoryInfo subdirectory in subdirectories )
                {
                    if ( token.IsCancellationRequested )
                    {
                        return;
                    }
                    LoadDirectory( subdirectory.FullName,  notify,  token );
                }
            }
            Log( string.Format( "...Finished loading files in {0}",  directory ) );
        }
        /// <summary>
        /// Runs the notifying scan on a background, lowest-priority thread that does not keep the
        /// process alive, after waiting delayMs.
        /// </summary>
        public void StartLoadingThread( int delayMs,  System.Threading.CancellationToken token )
        {
            LoadThreadState state = new LoadThreadState();
            state.Owner = this;
            state.DelayMs = delayMs;
            state.Token = token;
            // Recorded before the thread starts so LoadingIsCancelled reflects this load at once.
            loadingToken = state.Token;
            new System.Threading.Thread(new System.Threading.ThreadStart(state.Run))
            {
                IsBackground = true,  Priority = System.Threading.ThreadPriority.Lowest
            }.Start();
        }
        /// <summary>
        /// Same scan as the background thread but on the caller's thread, returning only when done
        /// or cancelled.
        /// </summary>
        public void LoadResources( System.Threading.CancellationToken token )
        {
            loadingToken = token;
            Log( string.Format( "Started loading thread for '{0}'",  rootPath ) );
            LoadDirectory( rootPath,  true,  token );
        }
        /// <summary>
        /// Compares the path's extension with each pattern's part from its first dot; with filter
        /// "*.png, *.jpg" the second pattern " *.jpg" yields ".jpg", so C:\a\b.jpg matches.
        /// </summary>
        private bool MatchesFilter( string path )
        {
            string[] patterns = filter.Split(new string[]{ "," },  StringSplitOptions.None);
            for ( int i = 0; i < patterns.Length; i++ )
            {
                string extension = System.IO.Path.GetExtension(   path );
                string patternExtension = patterns[i].Substring( patterns[i].IndexOf( '.' ) );
                // The first pattern for which NameComparer.a returns true ends the search.
                if (NameComparer.a(extension, patternExtension))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Normalises to a full path so that the dictionary key matches the lookups in OnChanged
        /// and RemoveFile.
        /// </summary>
        private ResourceFile AddResource( string path )
        {
            string fullPath = System.IO.Path.GetFullPath( path );
            ResourceFile resourceFile = new ResourceFile( this, fullPath, synchronizationContext );
            lock ( resourcesLock )
            {
                // The indexer replaces any earlier entry stored for the same path.
                resourcesByPath[fullPath] = resourceFile;
                resources.Add( resourceFile );
            }
            return resourceFile;
        }
        private void OnCreated( object sender,  System.IO.FileSystemEventArgs e )
        {
            AddFile( e.FullPath );
        }
        /// <summary>
        /// Invoked directly on the calling thread, a watcher callback or the loading thread, not
        /// through the synchronization context.
        /// </summary>
        private void RaiseResourceAdded( object resource )
        {
            if ( ResourceAddedOnThread != null )
            {
                ResourceAddedOnThread( resource as IResourceFile );
            }
        }
        private void OnChanged( object sender,  System.IO.FileSystemEventArgs e )
        {
            // Only files already tracked get a change notice; changes to untracked matching files
            // are ignored.
            if ( MatchesFilter( e.FullPath ) )
            {
                string fullPath = System.IO.Path.GetFullPath(   e.FullPath );
                ResourceFile resourceFile = null;
                bool found;
                // Only the lookup is locked; NotifyChanged runs outside the lock so handlers
                // cannot block other threads' adds and removes.
                lock ( resourcesLock )
                {
                    found = resourcesByPath.TryGetValue(   fullPath,  out resourceFile );
                }
                if ( found )
                {
                    resourceFile.NotifyChanged();
                }
            }
        }
        private void OnDeleted( object sender,  System.IO.FileSystemEventArgs e )
        {
            RemoveFile( e.FullPath );
        }
        /// <summary>
        /// A rename is treated as remove-then-add, so renaming b.png to b.txt under a "*.png"
        /// filter only removes, and the reverse only adds.
        /// </summary>
        private void OnRenamed( object sender,  System.IO.RenamedEventArgs e )
        {
            RemoveFile( e.OldFullPath );
            AddFile( e.FullPath );
        }
        /// <summary>
        /// Non-matching paths, including new folders whose names lack a listed extension, are only
        /// logged.
        /// </summary>
        private void AddFile( string path )
        {
            if ( MatchesFilter( path ) )
            {
                string fullPath = System.IO.Path.GetFullPath( path );
                ResourceFile resourceFile = AddResource( fullPath );
                RaiseResourceAdded( resourceFile );
                Log( string.Format( "Added '{0}'",  path ) );
            }
            else
            {
                Log( string.Format( "Did not add '{0}'",  path ) );
            }
        }
        private void RemoveFile( string path )
        {
            if ( MatchesFilter( path ) )
            {
                string fullPath = System.IO.Path.GetFullPath( path );
                ResourceFile resourceFile = null;
                lock ( resourcesLock )
                {
                    // Removing an untracked path changes nothing and sends no notice.
                    if ( resourcesByPath.ContainsKey(   fullPath ) )
                    {
                        resourceFile = resourcesByPath[fullPath];
                        resources.Remove( resourceFile );
                        resourcesByPath.Remove( fullPath );
                    }
                }
                if ( resourceFile != null )
                {
                    // NotifyRemoved is called after the lock is released, as in OnChanged.
                    resourceFile.NotifyRemoved();
                }
            }
        }
        /// <summary>
        /// Returns a copy of the list taken under the lock, so watcher threads cannot change it
        /// while a caller enumerates it.
        /// </summary>
        public IEnumerable<IResourceFile> Resources
        {
            get
            {
                lock ( resourcesLock )
                {
                    return resources.ToArray();
                }
            }
        }
        /// <summary>
        /// Raised once for each file added by AddFile, on the thread that added it.
        /// </summary>
        public event System.Action<IResourceFile> ResourceAddedOnThread;
        public bool LoadingIsCancelled
        {
            get
            {
                return loadingToken.IsCancellationRequested;
            }
        }
        /// <summary>
        /// Stops watching only; resources already stored remain in the collections.
        /// </summary>
        public void Dispose()
        {
            if ( watcher != null )
            {
                watcher.Dispose();
                watcher = null;
            }
        }
        /// <summary>
        /// One tracked file; it keeps its owner so it can work out its folder relative to the
        /// owner's root.
        /// </summary>
        private class ResourceFile : WatchedResourceBase
        {
            private ResourceLocation owner;
            public ResourceFile( ResourceLocation owner,  string path,  System.Threading.SynchronizationContext synchronizationContext ) : base( path,  synchronizationContext )
            {
                this.owner = owner;
            }
            /// <summary>
            /// With root C:\Res\ and file C:\Res\Sub\Deep\x.png, both sides lose trailing
            /// separators, the prefix C:\Res\ matches, and the result is Sub\Deep; a file directly
            /// in C:\Res gives null.
            /// </summary>
            public override string RelativePathFromLoadLocation
            {
                get
                {
                    string loadLocation = System.IO.Path.GetFullPath( owner.RootPath ).TrimEnd(   System.IO.Path.DirectorySeparatorChar );
                    string fileDirectory = System.IO.Path.GetFullPath( System.IO.Path.GetDirectoryName(   FullyQualifiedPathName ) ).TrimEnd(   System.IO.Path.DirectorySeparatorChar );
                    if ( System.StringComparer.OrdinalIgnoreCase.Compare(   loadLocation,  fileDirectory ) == 0 )
                    {
                        return null;
                    }
                    // Appending the separator to the prefix stops C:\Resources\x.png from counting
                    // as inside C:\Res; such files return their full folder path.
                    if ( fileDirectory.StartsWith( loadLocation + System.IO.Path.DirectorySeparatorChar,  System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        return fileDirectory.Substring( loadLocation.Length + 1 );
                    }
                    return fileDirectory;
                }
            }
        }
        /// <summary>
        /// Carries the owner, delay and token into the thread started by StartLoadingThread.
        /// </summary>
        private sealed class LoadThreadState
        {
            public ResourceLocation Owner;
            public int DelayMs;
            public System.Threading.CancellationToken Token;
            internal void Run()
            {
                Owner.Log( string.Format( "Started loading thread for '{0}'",  Owner.rootPath ) );
                System.Threading.Thread.Sleep( DelayMs );
                Owner.LoadDirectory( Owner.rootPath,  true,  Token );
            }
        }
    }
}
