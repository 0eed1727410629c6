using System;
using Constraints;

namespace App.FunctionBases
{
    /// <summary>
    /// A model's reference to an external library, as read from the model file: the library's id,
    /// its name, and a hint to the path it was loaded from.
    /// </summary>
    internal class LibraryReference : ILibraryReference
    {
        public LibraryReference(Guid libraryId, string name, string pathHint)
        {
            this.LibraryId = libraryId;
            this.Name = name;
            this.PathHint = pathHint;
        }

        public Guid LibraryId { get; }

        public string Name { get; }

        public string PathHint { get; }
    }
}
