/*
 * File storage contract: upload a stream under a path and name, open one for reading, or list
 * paths below a start path.
 */
using System.Collections.Generic;
using System.IO;

namespace Libraries
{
    public interface IFileStore
    {
        void Upload(Stream inputStream, string pPath, string pFileName);

        Stream OpenRead(string pPath, string pFileName);

        IEnumerable<string> GetPathsForLocation(string pStartPath, bool pRecursive);
    }
}
