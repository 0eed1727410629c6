/*
 * File handle with a name, a path and a last write time that opens a stream for reading, writing,
 * or both.
 */
using System;
using System.IO;

namespace GalteZa
{
    public interface IFileReference
    {
        string Name { get; }

        string Path { get; }

        Stream OpenRead();

        Stream OpenWrite();

        Stream OpenReadWrite();

        DateTime LastWriteTime { get; }
    }
}
