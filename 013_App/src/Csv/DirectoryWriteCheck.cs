namespace Csv
{
    using System;
    using System.IO;

    /// <summary>
    /// Folder checks and handles: whether a folder can be written to (the documents folder at
    /// start, the shader cache), a name made safe to save under, and the handles a temp folder is
    /// kept in use by and deleted under.
    /// </summary>
    internal static class DirectoryWriteCheck
    {
        /// <summary>The file inside a temp folder that its handles open.</summary>
        private const string HandleFileName = ".inuse";

        /// <summary>
        /// Writes a small file into the folder and deletes it again. Gives null when that works,
        /// else the message of what failed.
        /// </summary>
        public static string GetWriteError(string path)
        {
            try
            {
                string probe = Path.Combine(path, "writecheck-" + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllBytes(probe, new byte[] { 1 });
                File.Delete(probe);
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The file name with each character a file name may not hold replaced by '_'.
        /// </summary>
        public static string ReplaceInvalidFileNameChars(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = fileName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Opens a handle that keeps the folder in use while it is held: others may read and write
        /// its handle file, but no delete lock can be taken on it. Throws when the folder is gone.
        /// </summary>
        public static IDisposable OpenHandle(string path)
        {
            return new FileStream(Path.Combine(path, HandleFileName), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        /// <summary>
        /// Takes the folder for deleting: opens its handle file alone, so this fails (IOException)
        /// while another handle keeps the folder in use, and throws DirectoryNotFoundException when
        /// the folder is gone. The handle file goes when the lock is released.
        /// </summary>
        public static IDisposable AcquireDeleteLock(string path)
        {
            return new FileStream(Path.Combine(path, HandleFileName), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Delete, 4096, FileOptions.DeleteOnClose);
        }
    }
}
