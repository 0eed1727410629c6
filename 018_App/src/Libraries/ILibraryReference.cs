/*
 * Identifies a library by Guid, name and a path hint.
 */
using System;

namespace Libraries
{
    public interface ILibraryReference
    {
        Guid Id { get; }

        string Name { get; }

        string PathHint { get; }
    }
}
