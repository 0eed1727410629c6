/*
 * Keeps the application's library list, with the built-in library added first and loaded library
 * files appended after it. It raises added, changed, removed, activated and problem events.
 * Loading builds a LoadableLibrary and waits for it, rejects it when an existing library has the
 * same ProjectID, and otherwise appends it, hands it to the data source and raises LibraryAdded.
 * Lookups by drag-drop id, name or model type walk every library's Objects in list order. The
 * GalteZa view (Count, both of its indexers and enumeration) skips index 0, while
 * NumberOfLibraries and the ILibrary2 indexer include it.
 */
using AddInContexts;
using AddInRegistry;
using App.Elements;
using App.Facility;
using Constraints;
using Containers;
using Csv;
using Parsing;
using Resources;
using Dorvetec.Engine.Libraries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using IResourceFile = Publishing.IResourceFile;
using WatchedResourceBase = Packaging2.LoadableResource;

namespace App.FunctionBases
{
    internal class LibraryManager : ILibraryCollection, GalteZa.ILibraries, IDisposable
    {
        private AddInDataSource dataSource;
        /// <summary>
        /// Holds the BuiltInLibrary at index 0 from construction on; the GalteZa members below
        /// offset by one on the assumption that this entry stays first.
        /// </summary>
        private List<ILibrary2> libraries = new List<ILibrary2>();
        /// <summary>
        /// Filled only by the ReadXml callback and read only by ForEachExternalLibraryRef; nothing
        /// in this class removes entries.
        /// </summary>
        private List<LibraryReference> libraryReferences = new List<LibraryReference>();
        /// <summary>
        /// Event backing fields are null while nothing is subscribed and are swapped by the
        /// compare-and-exchange loops in the event accessors.
        /// </summary>
        private Action<ILibrary2> libraryAdded;
        private Action<ILibrary2> libraryChanged;
        private Action<ILibrary2> libraryRemoved;
        private Action<ILibrary2> libraryActivated;
        private Action<ILibrary2, string> libraryProblem;
        /// <summary>
        /// Shared by WriteXml and ReadXml so that the element written can be found again on read.
        /// </summary>
        private const string LibrariesElementName = "Libraries";

        public LibraryManager(AddInDataSource dataSource)
        {
            this.dataSource = dataSource;
            libraries.Add(new BuiltInLibrary(dataSource, this));
        }

        public AddInDataSource GetHost()
        {
            return dataSource;
        }
        
        /// <summary>
        /// With awaitLoad false, every await in AddLibraryAsync is skipped, so the task it returns
        /// is already completed and task.Result returns without waiting; with true the task is
        /// awaited normally.
        /// </summary>
        public async Task<LibraryAddResult> LoadLibraryAsync(IResourceFile source, IContainerFactoryResolver loadOptions, bool awaitLoad = true, bool suppressUserUpdateNotification = false)
        {
            Task<LibraryAddResult> task = AddLibraryAsync(source, loadOptions, awaitLoad, suppressUserUpdateNotification);
            if (!awaitLoad)
            {
                return task.Result;
            }
            return await task;
        }

        private async Task<LibraryAddResult> AddLibraryAsync(IResourceFile source, IContainerFactoryResolver loadOptions, bool awaitLoad, bool suppressUserUpdateNotification)
        {
            LoadableLibrary library = new LoadableLibrary(source, loadOptions, this, dataSource.ay());
            if (!awaitLoad)
            {
                // The synchronous path blocks the calling thread until the load finishes; the
                // other branch yields instead.
                library.LoadTask.Wait();
            }
            else
            {
                await library.LoadTask;
            }
            // A library that reports no ProjectID is neither added nor disposed, and the result
            // carries a null library.
            System.Guid? projectId = library.ProjectID;
            if (projectId.HasValue)
            {
                // The duplicate check runs against every entry, the built-in library included; for
                // example, loading a second file with the same ProjectID finds the first one and
                // is rejected.
                var existing = libraries.Find((ILibrary2 other) => (other as LibraryBase).ProjectID == library.ProjectID);
                if (existing == null)
                {
                    libraries.Add(library);
                    // Order matters: the library is in the list before TakeInLibrary runs, and
                    // LibraryAdded is raised after it. On the synchronous path the TakeInLibrary
                    // task is not awaited, so LibraryAdded can fire before that task completes.
                    if (awaitLoad)
                    {
                        await dataSource.TakeInLibrary(library, suppressUserUpdateNotification);
                    }
                    else
                    {
                        dataSource.TakeInLibrary(library, suppressUserUpdateNotification);
                    }
                    if (libraryAdded != null)
                    {
                        libraryAdded(library);
                    }
                    return new LibraryAddResult(library);
                }
                (source as IDisposable)?.Dispose();
                // The message is formatted with the rejected source's name first and the existing
                // library's name second.
                return new LibraryAddResult(string.Format(ResourceStrings.pc(), source.Name, existing.Name));
            }
            return new LibraryAddResult((ILibrary2)null);
        }

        /// <summary>
        /// Works on OriginalLibrary and disposes it even when it is not in the list; LibraryRemoved
        /// is raised only when an entry was actually removed, so a second call disposes again but
        /// raises nothing.
        /// </summary>
        public void RemoveLibrary(ILibrary2 library)
        {
            library = library.OriginalLibrary;
            IDisposable disposable = library as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            if (libraries.Contains(library))
            {
                libraries.Remove(library);
                if (libraryRemoved != null)
                {
                    libraryRemoved(library);
                }
            }
        }

        /// <summary>
        /// A library that is not in the list is ignored silently, so LibraryActivated only ever
        /// reports listed libraries.
        /// </summary>
        public void ActivateLibrary(ILibrary2 library)
        {
            library = library.OriginalLibrary;
            if (!libraries.Contains(library))
            {
                return;
            }
            if (libraryActivated != null)
            {
                libraryActivated(library);
            }
        }

        /// <summary>
        /// Raw index into the list, with the built-in library at 0, unlike the GalteZa indexer
        /// which starts after it.
        /// </summary>
        public ILibrary2 this[int index]
        {
            get
            {
                return this.libraries[index];
            }
        }

        public int NumberOfLibraries
        {
            get
            {
                return this.libraries.Count;
            }
        }

        /// <summary>
        /// Visits every library in list order, the built-in one included.
        /// </summary>
        public void ForEachExternalLibrary(Action<ILibrary2> action)
        {
            this.libraries.ForEach(action);
        }

        public void ForEachExternalLibraryRef(Action<ILibraryReference> action)
        {
            this.libraryReferences.ForEach(action);
        }

        /// <summary>
        /// Lock-free subscribe: read the current delegate, build the combined one, and store it
        /// only if the field still holds what was read; if another thread changed it in between,
        /// retry with the new value so no subscriber is lost. The other four events use the same
        /// loop.
        /// </summary>
        public event Action<ILibrary2> LibraryAdded
        {
            add
            {
                Action<ILibrary2> action = this.libraryAdded;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Combine(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryAdded, value2, action2);
                }
                while (action != action2);
            }
            // Delegate.Remove drops the last occurrence of the handler; removing one that was
            // never added leaves the delegate unchanged and the exchange succeeds at once.
            remove
            {
                Action<ILibrary2> action = this.libraryAdded;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Remove(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryAdded, value2, action2);
                }
                while (action != action2);
            }
        }

        public event Action<ILibrary2> LibraryChanged
        {
            add
            {
                Action<ILibrary2> action = this.libraryChanged;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Combine(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryChanged, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Action<ILibrary2> action = this.libraryChanged;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Remove(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryChanged, value2, action2);
                }
                while (action != action2);
            }
        }
        public event Action<ILibrary2> LibraryRemoved
        {
            add
            {
                Action<ILibrary2> action = this.libraryRemoved;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Combine(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryRemoved, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Action<ILibrary2> action = this.libraryRemoved;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Remove(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryRemoved, value2, action2);
                }
                while (action != action2);
            }
        }
        public event Action<ILibrary2> LibraryActivated
        {
            add
            {
                Action<ILibrary2> action = this.libraryActivated;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Combine(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryActivated, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Action<ILibrary2> action = this.libraryActivated;
                Action<ILibrary2> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2> value2 = (Action<ILibrary2>)Delegate.Remove(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2>>(ref this.libraryActivated, value2, action2);
                }
                while (action != action2);
            }
        }
        public event Action<ILibrary2, string> LibraryProblem
        {
            add
            {
                Action<ILibrary2, string> action = this.libraryProblem;
                Action<ILibrary2, string> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2, string> value2 = (Action<ILibrary2, string>)Delegate.Combine(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2, string>>(ref this.libraryProblem, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Action<ILibrary2, string> action = this.libraryProblem;
                Action<ILibrary2, string> action2;
                do
                {
                    action2 = action;
                    Action<ILibrary2, string> value2 = (Action<ILibrary2, string>)Delegate.Remove(action2, value);
                    action = System.Threading.Interlocked.CompareExchange<Action<ILibrary2, string>>(ref this.libraryProblem, value2, action2);
                }
                while (action != action2);
            }
        }

        /// <summary>
        /// The library is not checked against the list, so any library passed in is reported; with
        /// no subscribers nothing happens.
        /// </summary>
        public void NotifyLibraryChanged(ILibrary2 library)
        {
            if (libraryChanged != null)
            {
                libraryChanged(library);
            }
        }

        /// <summary>
        /// Same null-guarded raise as NotifyLibraryChanged, carrying a message with the library.
        /// </summary>
        internal void NotifyLibraryProblem(ILibrary2 library, string message)
        {
            if (libraryProblem != null)
            {
                libraryProblem(library, message);
            }
        }

        /// <summary>
        /// Returns the definition of the first object in list order whose DragDropID matches. The
        /// result is null when nothing matches, and also when the match's ObjectDefinition is null.
        /// </summary>
        public FacilityModel ObjectDefinitionFor(string dragDropId)
        {
            foreach (ILibrary2 item in libraries)
            {
                foreach (IExternalObject obj in item.Objects)
                {
                    if (obj.DragDropID == dragDropId)
                    {
                        return obj.ObjectDefinition;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Name comparison is ordinal and case-sensitive, so "Pump" does not find "pump"; with
        /// duplicate names the first library in list order wins.
        /// </summary>
        public FacilityModel FindObjectDefinitionByName(string name)
        {
            foreach (ILibrary2 item in libraries)
            {
                foreach (IExternalObject obj in item.Objects)
                {
                    if (obj.Name == name)
                    {
                        return obj.ObjectDefinition;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call, so callers get a snapshot that later library changes do
        /// not alter.
        /// </summary>
        public IEnumerable<T> ListOfAll<T>(bool excludeInternal, bool includePartiallyLoaded) where T : FacilityModel
        {
            System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
            foreach (ILibrary2 item in libraries)
            {
                if (item.IsFullyLoaded || includePartiallyLoaded)
                {
                    // A library is skipped only when it is internal and excludeInternal is true;
                    // for example, the built-in library (IsInternal true) is included when
                    // excludeInternal is false.
                    if (!(item.IsInternal & excludeInternal))
                    {
                        foreach (IExternalObject obj in item.Objects)
                        {
                            // A null definition fails the is-T test, so objects that do not
                            // resolve are left out rather than added as null.
                            if (obj.ObjectDefinition is T)
                            {
                                list.Add(obj.ObjectDefinition as T);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The Libraries element is opened at the first library that gets written, so no element at
        /// all appears when every library is internal or is one of the two names skipped below.
        /// </summary>
        internal void WriteXml(XmlWriter writer, XmlWriteContext context)
        {
            if (libraries != null && libraries.Count > 0)
            {
                bool flag = false;
                libraries.ForEach(delegate (ILibrary2 library)
                {
                    // Both name checks ignore case, so "standard library" is skipped as well.
                    if (!library.IsInternal && string.Compare(library.Name, "Standard Library", ignoreCase: true) != 0 && string.Compare(library.Name, "Flow Library", ignoreCase: true) != 0)
                    {
                        if (!flag)
                        {
                            writer.WriteStartElement(LibrariesElementName);
                            flag = true;
                        }
                        (library as LoadableLibrary).A(writer, context);
                    }
                });
                if (flag)
                {
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Each LibraryReference the read reports is appended to libraryReferences, and the list is
        /// never cleared, so reading twice keeps both sets; the bool from XmlHelper.A is returned
        /// unchanged.
        /// </summary>
        internal bool ReadXml(XmlReader reader, LoadContext context)
        {
            return XmlHelper.A(reader, LibrariesElementName, null, (XmlReader elementReader) => (LoadableLibrary.A(reader, context, delegate (LibraryReference reference)
            {
                libraryReferences.Add(reference);
            })));
        }

        /// <summary>
        /// Excludes the built-in entry: the built-in library plus two loaded libraries gives 2.
        /// </summary>
        public int Count
        {
            get
            {
                return libraries.Count - 1;
            }
        }

        /// <summary>
        /// Maps index i to list entry i + 1, so 0 is the first loaded library. An entry that is not
        /// a GalteZa.ILibrary throws ArgumentOutOfRangeException, and so does an index past the
        /// end, through the List indexer.
        /// </summary>
        GalteZa.ILibrary GalteZa.IDorvetecCollection<GalteZa.ILibrary>.this[int index] 
        {
            get
            {
                var library = libraries[index + 1] as GalteZa.ILibrary;
                if (library == null)
                {
                    throw new ArgumentOutOfRangeException();
                }
                return library;
            }
        }

        /// <summary>
        /// A null name throws ArgumentNullException, and an empty or whitespace name throws
        /// ArgumentException.
        /// </summary>
        public GalteZa.ILibrary this[string name] 
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException();
                }
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException();
                }
                // Skip(1) keeps the built-in library out of name lookups; the result is null when
                // nothing matches or when the match is not a GalteZa.ILibrary.
                var library = libraries.Skip(1).FirstOrDefault((ILibrary2 item) => NameComparer.a(item.Name, name));
                return library as GalteZa.ILibrary;
            }
        }

        /// <summary>
        /// Null options fall back to Default. The method first blocks until every pending
        /// LoadableLibrary load is done. It then loads with awaitLoad false, so the call completes
        /// synchronously. The result's CHB value is cast with as, so anything that is not a
        /// GalteZa.ILibrary comes back as null.
        /// </summary>
        public GalteZa.ILibrary LoadFromFile(string fileName, GalteZa.LoadLibraryOptions options)
        {
            options = options ?? GalteZa.LoadLibraryOptions.Default;
            WaitForLoadTasks();
            return LoadLibraryAsync(new LibraryLoadRequest(fileName, System.Threading.SynchronizationContext.Current), global::Packaging2.PackageFormatProvider.GetDefault(), false, options.SuppressUserUpdateNotification).Result.CHB as GalteZa.ILibrary;
        }

        internal void WaitForLoadTasks()
        {
            // An empty array returns at once; if any load task faulted, Task.WaitAll rethrows in
            // an AggregateException.
            Task.WaitAll(libraries.OfType<LoadableLibrary>().Select((LoadableLibrary library) => library.LoadTask).ToArray());
        }

        /// <summary>
        /// Accepts only objects that also implement ILibrary2 and throws ArgumentException for
        /// anything else; the rest matches RemoveLibrary, including the switch to OriginalLibrary.
        /// </summary>
        public void Unload(GalteZa.ILibrary library)
        {
            ILibrary2 loadedLibrary = library as ILibrary2;
            if (loadedLibrary != null)
            {
                RemoveLibrary(loadedLibrary);
                return;
            }
            throw new ArgumentException("Invalid library reference", "library");
        }

        /// <summary>
        /// Lists the entries after index 0 that implement GalteZa.ILibrary and passes over others
        /// without error, whereas the indexer throws for them.
        /// </summary>
        public IEnumerator<GalteZa.ILibrary> GetEnumerator()
        {
            return libraries.Skip(1).OfType<GalteZa.ILibrary>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Disposes every library that is IDisposable, the built-in one too if it is, then empties
        /// the list without raising LibraryRemoved.
        /// </summary>
        public void Dispose()
        {
            foreach (ILibrary2 item in libraries)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            this.libraries.Clear();
        }

        /// <summary>
        /// Pairs a file name with a SynchronizationContext for the resource base type; LoadFromFile
        /// passes SynchronizationContext.Current, which is null on threads that have none.
        /// </summary>
        private class LibraryLoadRequest : WatchedResourceBase
        {
            public LibraryLoadRequest(string fileName, System.Threading.SynchronizationContext context)
                : base(fileName, context)
            {
            }
        }
    }
}
