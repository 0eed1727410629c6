using Newtonsoft.Json;
using GalteZa;
using BrideLin.DTO;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;

namespace BrideLin.DTO
{
    /// <summary>
    /// A project file that is opened on demand through a delegate rather than holding its contents.
    /// </summary>
    public class FileInfoDTO
    {
        /// <summary>
        /// The relative path from the root of the Project where the original file was saved.
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// A method to open a read-only stream for the project file. You should call 'await Dispose()' on this
        /// object when done using it to clean up any locks or other leftover resources that might be used.
        /// </summary>
        public Func<Task<Stream>> OpenReadAsync { get; set; }
    }

    /// <summary>
    /// Helpers for callers that cannot await.
    /// </summary>
    public static class FileInfoDTOExtensions
    {
        /// <summary>
        /// Blocks until the stream opens, so a caller on a context that the opening task needs can
        /// deadlock; prefer OpenReadAsync where you can.
        /// </summary>
        public static Stream OpenReadSync(this FileInfoDTO file)
        {
            // Returns null, not an exception, when no opener is set, so callers must check the
            // result.
            if (file.OpenReadAsync == null)
                return null;
            // GetResult rethrows the original exception rather than wrapping it; the caller owns
            // and disposes the stream.
            return file.OpenReadAsync().GetAwaiter().GetResult();
        }
    }
}
