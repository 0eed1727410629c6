using System;
using System.IO;
using App.Adapters;
using Microsoft.Win32.SafeHandles;

namespace App.Drawing;
internal class PipeConnection : MessageTransport, IDisposable
{
   readonly string path;
   readonly FileStream readStream, writeStream;

   public PipeConnection(string path)
   {
      this.path = path;
      
      // The single exclusive handle backs both streams. Opening fails if another process already
      // holds the file.
      FileStream stream = new FileStream(GetPath(), FileMode.Open,
       FileAccess.ReadWrite, FileShare.None, 1);

      // A buffer size of 1 leaves writes unbuffered, so each message reaches the pipe without an
      // explicit flush.
      readStream = stream;
      writeStream = stream;
   }

   string GetPath() => path;
   FileStream GetReader() => readStream;
   FileStream GetWriter() => writeStream;

   protected override Stream ReadStream => GetReader();
   protected override Stream WriteStream => GetWriter();

   /// <summary>
   /// The file is already open after construction, so there is nothing to connect or wait for.
   /// </summary>
   public override void Connect() { }

   public override void WaitForConnection() { }
   
   public void Dispose()
   {
      GetReader().Dispose();
      GetWriter().Dispose();
   }
}
