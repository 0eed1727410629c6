// Stand-in for the protected-content wrapper of signed project containers, encrypted trace files
// (".enc") and protected clipboard text. The protection's cipher and keys are not part of this
// source, so nothing is wrapped or unwrapped here: writing protected content is refused, and a
// stream opened for reading is handed on as it is, so plain projects and files open as before.
using System;
using System.IO;

namespace Containers
{
    internal static class StreamWrappers
    {
        /// <summary>
        /// Wraps a stream for writing protected content: always refused.
        /// </summary>
        internal static Stream A(Stream stream)
        {
            throw new NotSupportedException("Protected content cannot be written: the protection is not available.");
        }

        /// <summary>
        /// Wraps a stream for reading: the content is read as stored.
        /// </summary>
        internal static Stream a(Stream stream)
        {
            return stream;
        }
    }
}
