/*
 * Indexed collection of libraries sized by NumberOfLibraries, with visitors over external
 * libraries and their references, events for added, changed, removed, activated and problem
 * libraries, and lookup of object definitions.
 */
using System;
using System.Collections.Generic;

namespace Libraries
{
    internal interface ILibraryCollection
    {
        ILibrary this[int index]
        {
            get;
        }

        int NumberOfLibraries { get; }

        void ForEachExternalLibrary(Action<ILibrary> pAction);

        void ForEachExternalLibraryRef(Action<ILibraryReference> pAction);

        event Action<ILibrary> LibraryAdded;

        event Action<ILibrary> LibraryChanged;

        event Action<ILibrary> LibraryRemoved;

        event Action<ILibrary> LibraryActivated;

        event Action<ILibrary, string> LibraryProblem;

        App.Processing.FacilityModel ObjectDefinitionFor(string pName);

        /// <summary>
        /// Both include flags default to false, and T must derive from FacilityModel.
        /// </summary>
        IEnumerable<T> ListOfAll<T>(bool pIncludeInternal = false, bool pIncludeHidden = false) where T : App.Processing.FacilityModel;
    }
}
