using Constraints;

namespace App.FunctionBases
{
    /// <summary>
    /// The outcome of adding a library to the library manager: the library added (CHB), or null
    /// with a message telling why it was refused (another library of the same project is loaded).
    /// </summary>
    internal class LibraryAddResult
    {
        public readonly ILibrary2 CHB;

        private readonly string message;

        public LibraryAddResult(ILibrary2 library)
        {
            this.CHB = library;
        }

        public LibraryAddResult(string message)
        {
            this.message = message;
        }
    }
}
