using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using AgentStatistics;
using App.Facility;
using Constraints;
using Dorvetec.Engine.Libraries;

namespace App.FunctionBases
{
    /// <summary>
    /// A library the library manager holds: a kind of library says what objects it describes
    /// and how an object's definition is found by its ID; the base turns the descriptions into
    /// objects that resolve their definitions through it.
    /// </summary>
    internal abstract class LibraryBase : ILibrary2
    {
        private readonly LibraryManager manager;
        private readonly ModelContext context;

        protected LibraryBase(LibraryManager manager, ModelContext context)
        {
            this.manager = manager;
            this.context = context;
        }

        /// <summary>The manager that holds the library and tells others of its changes.</summary>
        public LibraryManager E() => manager;

        /// <summary>The context the library was made in.</summary>
        protected ModelContext Context => context;

        public abstract string Name { get; }

        /// <summary>The project the library comes from; the manager holds one library per project.</summary>
        public abstract Guid? ProjectID { get; }

        public abstract Image Icon { get; }

        public abstract bool IsInternal { get; }

        public abstract bool IsFullyLoaded { get; }

        public abstract Task LoadTask { get; }

        /// <summary>The library itself, unless a kind of library stands in for another.</summary>
        public virtual ILibrary2 OriginalLibrary => this;

        /// <summary>
        /// Made anew from the object descriptions on every read, so it always shows what the
        /// library describes now.
        /// </summary>
        public IList<IExternalObject> Objects
        {
            get
            {
                return GetObjectInfos().Select(info => (IExternalObject)new ExternalObjectAdapter(info, this)).ToList();
            }
        }

        protected abstract IEnumerable<LibraryObjectInfo> GetObjectInfos();

        protected internal abstract FacilityModel ResolveToObject(Guid id);

        protected internal abstract FacilityModel TryResolveToObject(Guid id);
    }
}
