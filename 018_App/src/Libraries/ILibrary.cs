using System.Collections.Generic;
using Dorvetec.Engine.Libraries;

namespace Libraries
{
    /// <summary>
    /// IsFullyLoaded may be false while loading continues; LoadTask lets callers wait for loading
    /// to finish.
    /// </summary>
    internal interface ILibrary
    {
        string Name { get; }

        System.Drawing.Image Icon { get; }

        IList<IExternalObject> Objects { get; }

        bool IsInternal { get; }

        /// <summary>
        /// Points back to the library this one came from.
        /// </summary>
        ILibrary OriginalLibrary { get; }

        bool IsFullyLoaded { get; }

        // Provided so that the IDE can await loading without polling IsFullyLoaded.
        System.Threading.Tasks.Task LoadTask { get; }
    }
}
