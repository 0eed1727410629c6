/*
 * Opens an existing file for exclusive read-write access and hands the base stream transport one
 * read stream and one write stream over that single handle. Connect and WaitForConnection do
 * nothing, because the file is already open once construction succeeds.
 */
using Microsoft.Win32.SafeHandles;
using Domain;
using System;
using System.IO;

namespace App.FileTransport
{
    internal class FileTransport2 : StreamTransport, IDisposable
    {
        private readonly string _path;
        private readonly FileStream _readStream;
        private readonly FileStream _writeStream;

        public FileTransport2(string v)
        {
            _path = v;
            // FileMode.Open throws if the file is missing, and FileShare.None makes any other open
            // of the file fail while this handle is held.
            SafeFileHandle x = File.OpenHandle(path: FilePath, mode: FileMode.Open, access: FileAccess.ReadWrite, share: FileShare.None);
            // A buffer size of 1 turns off FileStream buffering, so each read and write goes
            // straight to the handle.
            _readStream = new FileStream(x, FileAccess.Read, 1, false);
            _writeStream = new FileStream(x, FileAccess.Write, 1, false);
        }

        private string FilePath => _path;

        private FileStream InputStream => _readStream;

        private FileStream OutputStream => _writeStream;

        protected override Stream ReadStream => InputStream;

        protected override Stream WriteStream => OutputStream;

        public override void Connect()
        {

        }

        public override void WaitForConnection()
        {

        }

        public void Dispose()
        {
            InputStream.Dispose();
            OutputStream.Dispose();
        }
    }
}
