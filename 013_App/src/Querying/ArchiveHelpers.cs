/*
 * Packs commands, queries and result lists into transportable parts and reads them back. Commands
 * and queries are sent as a type-name part plus a JSON part. A command's Stream and NamedStream[]
 * properties travel as separate named entries, gzip-compressed when longer than 1024 bytes. Result
 * lists are written to a zip with one numbered folder per item: the item's JSON goes in
 * "__dto.json" and each referenced file under "__Data". ReadZipEntriesAsync rebuilds such a zip
 * into typed items whose files point at temporary copies, and those copies live until the returned
 * result is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrideLin;
using BrideLin.Commands;
using BrideLin.DTO;
using BrideLin.Queries;
using Csv;

namespace Querying {
  internal static class ArchiveHelpers {
    public const long LargeStreamThreshold = 1024;
    public const string TotalCountKey = "Dorvetec.Portal.QueryResult.TotalCount";
    
    public static readonly string TypeKey = "Type";
    public static readonly string CommandKey = "Command";
    public static readonly string QueryKey = "Query";
    
    /// <summary>
    /// Only changed by Initialize and never reset, so only the first call to Initialize has any
    /// effect.
    /// </summary>
    static bool initialized = false;
    
    public static void Initialize() {
      if (initialized)
        return;
      initialized = true;
    }
    
    /// <summary>
    /// Entry name for a command's Stream property, e.g. "Content" becomes "Content_Data.dat";
    /// OpenPostedStream looks up the same name, with or without ".gz".
    /// </summary>
    public static string GetDataFileName(string name) {
      return name + "_Data.dat";
    }
    
    /// <summary>One text part of a posted form: its field name, its content and the content's media type.</summary>
    public class MessagePart {
      public string Name { get; set; }

      public string Content { get; set; }

      public string MediaType { get; set; }
    }
    
    /// <summary>
    /// A named binary entry to post; a compressed entry carries a ".gz" suffix on its name.
    /// </summary>
    public class StreamEntry {
      public Stream Stream { get; set; }

      public string Name { get; set; }
    }
    
    /// <summary>
    /// Adds one stream as an entry and returns the bytes it counts for: the compressed file size
    /// when compressed, the stream length when passed through, or 0 if the length is unknown. A
    /// null stream adds nothing. For example, a 500-byte stream is added as is and counts 500,
    /// while a 5000-byte stream is gzipped to a temp file and counts its compressed size.
    /// </summary>
    static async Task<int> AddStreamEntryAsync(Stream stream, string streamName, string entryName, Action<StreamEntry> addEntry, Action<string, Stream> readingPostedStream, bool? compress = null) {
      var byteCount = 0;
      if (stream != null) {
        // The callback gets the logical stream name, which for named streams is "Property::Name",
        // not the entry name.
        readingPostedStream?.Invoke(streamName, stream);
        var length = long.MaxValue;
        // A stream that cannot report its length is treated as unbounded, so it is compressed
        // unless compress is explicitly false.
        try { length = stream.Length; } catch { length = long.MaxValue; };
        if (length > 1024 && compress != false) {
          // The read handle is opened first with DeleteOnClose, so the temp file is removed once
          // the entry's stream is closed; the write handle shares the file through FileShare.
          var tempPath = Path.Combine(Path.GetTempPath(), $"Dorvetec_{Guid.NewGuid()}.tmp");
          var readStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
          // Disposing the gzip and write streams here flushes all compressed bytes before the read
          // handle is handed on; the read handle still sits at position 0.
          using (var writeStream = new FileStream(tempPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
          using (var gzip = new GZipStream(writeStream, CompressionLevel.Optimal)) {
            await stream.CopyToAsync(gzip);
            byteCount += (int)writeStream.Length;
          }
          addEntry(new StreamEntry { Stream = readStream, Name = entryName + ".gz" });
        }
        else {
          addEntry(new StreamEntry { Stream = stream, Name = entryName });
          // Only a known length is counted; long.MaxValue marks a length that could not be read.
          if (length != long.MaxValue)
            byteCount += (int)length;
        }
      }
      return byteCount;
    }
    
    /// <summary>
    /// Writes a command as a type-name part, a JSON part and one entry per stream property, and
    /// returns an approximate size. The JSON is counted in characters and the streams in stored
    /// bytes. The readers are ResolveCommand and OpenPostedStream, which must use the same keys and
    /// entry names.
    /// </summary>
    public static async Task<int> WriteObjectWithStreamsAsync(object value, Action<MessagePart> addPart, Action<StreamEntry> addEntry, Action<string, Stream> readingPostedStream = null, bool? compress = null) {
      var byteCount = 0;
      addPart(new MessagePart { Name = TypeKey, Content = value.GetType().Name, MediaType = "text/plain" });
      // No path selector is passed, so FileInfoDTO values are written as their relative paths
      // without collecting files here.
      var json = JsonConvert.SerializeObject(value, new JsonSerializerSettings { ContractResolver = FileInfoJsonSerializer.PathContractResolver.Create((Func<FileInfoDTO, string>)null) });
      byteCount += json.Length;
      addPart(new MessagePart { Name = CommandKey, Content = json, MediaType = "application/json" });
      var type = value.GetType();
      // Each Stream-typed property becomes its own entry named by GetDataFileName.
      foreach (var property in type.GetProperties().Where(p => p.PropertyType == typeof(Stream))) {
        var stream = property.GetValue(value) as Stream;
        var written = await AddStreamEntryAsync(stream, property.Name, GetDataFileName(property.Name), addEntry, readingPostedStream, compress);
          byteCount += written;
      }
      // Only the first NamedStream[] property is sent; a null array sends nothing.
      var namedStreamsProperty = type.GetProperties().Where(p => p.PropertyType == typeof(NamedStream[])).FirstOrDefault();
      if (namedStreamsProperty != null) {
        if (namedStreamsProperty.GetValue(value) is NamedStream[] namedStreams) {
          for (var i = 0; i < namedStreams.Length; i++) {
            var namedStream = namedStreams[i];
            // Each named stream's entry is named by its own Name, with no property prefix, so the
            // names within the array must differ.
            var written = await AddStreamEntryAsync(namedStream.Stream, namedStreamsProperty.Name + "::" + namedStream.Name, namedStream.Name, addEntry, readingPostedStream, compress);
              byteCount += written;
          }
        }
      }
      return byteCount;
    }
    
    /// <summary>
    /// Prefers the compressed entry and wraps it to decompress, then falls back to the plain entry;
    /// returns null if neither exists. The callback sees the raw posted stream, not the
    /// decompressed wrapper.
    /// </summary>
    static Stream OpenPostedStream(string streamName, string entryName, Func<string, Stream> getNamedStreamFunc, Action<string, Stream> readingPostedStream) {
      var compressedName = entryName + ".gz";
      var stream = getNamedStreamFunc(compressedName);
      if (stream != null) {
        readingPostedStream?.Invoke(streamName, stream);
        return new GZipStream(stream, CompressionMode.Decompress);
      }
      var plainName = entryName;
      stream = getNamedStreamFunc(plainName);
      if (stream != null) {
        readingPostedStream?.Invoke(streamName, stream);
        return stream;
      }
      return null;
    }
    
    /// <summary>
    /// Rebuilds a command posted by WriteObjectWithStreamsAsync. On failure it returns null and
    /// sets error. The type is found by simple name among non-generic ICommand types in the
    /// assembly of AddProject, and the first match in GetTypes order wins.
    /// </summary>
    public static ICommand ResolveCommand(Func<string, string> getValue, Func<string, Stream> getNamedStreamFunc, Func<string[]> getStreamNames, Action<string, Stream> readingPostedStream, Action<string> readJsonCommand, out string error) {
      error = null;
      var typeName = getValue(ArchiveHelpers.TypeKey);
      var commandJson = getValue(ArchiveHelpers.CommandKey);
      var types = typeof(AddProject).Assembly.GetTypes();
      Type commandType = null;
      foreach (var type in types) {
        if (!typeof(ICommand).IsAssignableFrom(type) || type.IsGenericType || type.Name != typeName)
          continue;
        commandType = type;
        break;
      }
      if (commandType == null) {
        error = $"Could not resolve '{typeName}' to a valid command";
        return null;
      }
      var command = JsonConvert.DeserializeObject(commandJson, commandType) as ICommand;
      // The raw JSON is reported even when it does not deserialize into a command.
      readJsonCommand?.Invoke(commandJson);
      if (command == null) {
        error = $"Could not resolve '{commandJson}' as valid data for a '{commandType.Name}' command";
        return null;
      }
      foreach (var property in commandType.GetProperties().Where(p => p.PropertyType == typeof(Stream))) {
        var stream = ArchiveHelpers.OpenPostedStream(property.Name, ArchiveHelpers.GetDataFileName(property.Name), getNamedStreamFunc, readingPostedStream);
        // A Stream property with no posted entry keeps whatever value deserialization gave it.
        if (stream != null)
          property.SetValue(command, stream);
      }
      var namedStreamsProperty = commandType.GetProperties().Where(p => p.PropertyType == typeof(NamedStream[])).FirstOrDefault();
      if (namedStreamsProperty != null) {
        var namedStreams = new List<NamedStream>();
        // Every posted stream name becomes a NamedStream with ".gz" stripped. For example,
        // "photo.png.gz" yields the name "photo.png" and a decompressing stream.
        foreach (var streamName in getStreamNames()) {
          var name = streamName;
          if (name.EndsWith(".gz")) {
            name = name.Substring(0, name.Length - 3);
          }
          var stream = ArchiveHelpers.OpenPostedStream(namedStreamsProperty.Name + "::" + name, name, getNamedStreamFunc, readingPostedStream);
          namedStreams.Add(new NamedStream { Name = name, Stream = stream});
        }
        // The array is set whenever the command type has such a property, even if it is empty.
        namedStreamsProperty.SetValue(command, namedStreams.ToArray());
      }
      return command;
    }
    
    /// <summary>
    /// Query counterpart of the command parts: the type name plus JSON under QueryKey, with no
    /// streams; read back by ResolveQuery.
    /// </summary>
    public static void WriteJsonParts(object value, Action<MessagePart> addPart) {
      addPart(new MessagePart { Name = ArchiveHelpers.TypeKey, Content = value.GetType().Name, MediaType = "text/plain" });
      var json = JsonConvert.SerializeObject(value);
      addPart(new MessagePart { Name = ArchiveHelpers.QueryKey, Content = json, MediaType = "application/json" });
    }
    
    /// <summary>
    /// Same lookup as ResolveCommand, but over IQuery types in the assembly of GetModels and with
    /// no stream handling.
    /// </summary>
    public static IQuery ResolveQuery(Func<string, string> getValue, out string error) {
      error = null;
      var typeName = getValue(ArchiveHelpers.TypeKey);
      var queryJson = getValue(ArchiveHelpers.QueryKey);
      var types = typeof(GetModels).Assembly.GetTypes();
      Type queryType = null;
      foreach (var type in types) {
        if (!typeof(IQuery).IsAssignableFrom(type) || type.IsGenericType || type.Name != typeName)
          continue;
        queryType = type;
        break;
      }
      if (queryType == null) {
        error = $"Could not resolve '{typeName}' to a valid query";
        return null;
      }
      var query = JsonConvert.DeserializeObject(queryJson, queryType) as IQuery;
      if (query == null) {
        error = $"Could not resolve '{queryJson}' as valid data for a '{queryType.Name}' query";
        return null;
      }
      return query;
    }
    
    public static async Task WriteZipStreamAsync(IEnumerable<object> items, Stream output, bool leaveOpen) {
      // Writes nothing, not even an empty archive, for null or empty input; Count() enumerates the
      // items once before they are enumerated again below.
      if (items != null && items.Count() != 0) {
        try {
          // The wrapper reports itself as unseekable and tracks the position from the bytes
          // written.
          using var archive = new ZipArchive(new ByteCountingStream(output), ZipArchiveMode.Create, leaveOpen);
          var index = 0;
          using (var enumerator = items.GetEnumerator()) {
            while (enumerator.MoveNext()) {
              var item = enumerator.Current;
              var files = new List<FileInfoDTO>();
              // Serializing collects every FileInfoDTO met in the item while writing each one as
              // its RelativePath, so the JSON refers to the files written below by path.
              var json = JsonConvert.SerializeObject(item, new JsonSerializerSettings { ContractResolver = FileInfoJsonSerializer.PathContractResolver.Create((FileInfoDTO fileInfo) => {
                files.Add(fileInfo);
                return fileInfo.RelativePath;
              }) });
              {
                var dtoEntry = archive.CreateEntry(ArchiveHelpers.GetDtoPath(index));
                using (var entryStream = dtoEntry.Open()) {
                using (var writer = new StreamWriter(entryStream, Encoding.UTF8, 512, true))
                  await writer.WriteAsync(json);
                }
              }
              // Files are written after the item's JSON, under "<index>/__Data/<relative path>".
              foreach (var file in files) {
                if (string.IsNullOrWhiteSpace(file.RelativePath)) {
                  Trace.WriteLine("File given with null or whitespace path.");
                  continue;
                }
                // Paths are checked with '\\' as separator, matching how ReadZipEntriesAsync
                // converts entry paths back to RelativePath.
                if (!FolderAccessChecker.StaysInsideFolder(file.RelativePath, '\\')) {
                  Trace.WriteLine("Cannot use file with path " + file.RelativePath);
                  continue;
                }
                // A file with no way to open it is left out, so its JSON path has no data entry;
                // the reader then logs an unresolved path and yields null.
                if (file.OpenReadAsync == null)
                  continue;
                var fileEntry = archive.CreateEntry(ArchiveHelpers.GetDataEntryPath(index, file.RelativePath));
                var entryStream = fileEntry.Open();
                using (entryStream) {
                  var source = await file.OpenReadAsync();
                  using (source) {
                    // A null source still leaves an empty entry in the archive.
                    if (source != null)
                      await source.CopyToAsync(entryStream);
                  }
                }
              }
              index++;
            }
          }
        }
        catch (Exception ex) {
          // The error and each inner exception are traced before rethrowing, so callers still see
          // the failure.
          Trace.WriteLine("Exception when attempting to WriteZipStreamFromQueryResultAsync! Message: " + ex.Message + ". Stack trace:\n" + ex.StackTrace);
          for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            Trace.WriteLine("   Inner exception message: " + inner.Message + ". Stack trace:\n" + inner.StackTrace);
          throw;
        }
      }
    }
    
    /// <summary>
    /// Only the first item's runtime type is inspected, so the answer assumes all items share that
    /// type.
    /// </summary>
    public static bool ContainsFileInfo(IEnumerable<object> items) {
      if (items == null || items.Count() == 0)
        return false;
      var type = items.First().GetType();
      return ArchiveHelpers.TypeContainsFileInfo(type);
    }
    
    /// <summary>
    /// Recurses through class-typed properties and array element types. Each type is visited at
    /// most once, so self-referencing types terminate.
    /// </summary>
    public static bool TypeContainsFileInfo(Type type) {
      return TypeContainsFileInfo(type, new HashSet<Type>());
    }
    
    /// <summary>
    /// Returns true on the first property typed FileInfoDTO or FileInfoDTO[]. Otherwise it recurses
    /// into class element types of arrays and into class-typed properties, skipping string. For
    /// example, a type with a B[] property, where B has a FileInfoDTO property, yields true. A type
    /// already visited yields false, which ends cycles.
    /// </summary>
    static bool TypeContainsFileInfo(Type type, HashSet<Type> visited) {
      if (!visited.Add(type))
        return false;
      foreach (var property in type.GetProperties()) {
        if (property.PropertyType == typeof(FileInfoDTO) || property.PropertyType == typeof(FileInfoDTO[])) {
          return true;
        }
        if (property.PropertyType.IsArray && property.PropertyType.GetElementType().IsClass && property.PropertyType.GetElementType() != typeof(string)) {
          if (ArchiveHelpers.TypeContainsFileInfo(property.PropertyType.GetElementType(), visited)) {
            return true;
          }
        }
        else if (property.PropertyType.IsClass && property.PropertyType != typeof(string) && ArchiveHelpers.TypeContainsFileInfo(property.PropertyType, visited)) {
          return true;
        }
      }
      return false;
    }
    
    public static string GetDtoPath(int index) {
      // Example: index 3 gives "3/__dto.json"; the Replace makes the separator '/' whatever
      // Path.Combine used.
      return Path.Combine(index.ToString(), ArchiveHelpers.DtoFileName).Replace('\\', '/');
    }
    
    public static string GetDataEntryPath(int index, string relativePath) {
      // Example: index 2 and "sub\\a.txt" give "2/__Data/sub/a.txt".
      return Path.Combine(index.ToString(), ArchiveHelpers.DataFolderName, relativePath).Replace('\\', '/');
    }
    
    public static readonly string DtoFileName = "__dto.json";
    public static readonly string DataFolderName = "__Data";
    
    /// <summary>
    /// Holds extracted items together with the temp-file streams their FileInfoDTOs read from;
    /// items can read files only until Dispose, which closes each stream and then runs the optional
    /// callback.
    /// </summary>
    public class ExtractResult<T0> : IDisposable {
      readonly Stream[] streams;
      readonly Action disposed;

      public ExtractResult(IEnumerable<T0> items, Stream[] streams, Action disposed = null) {
        Items = items;
        this.streams = streams;
        this.disposed = disposed;
      }

      public IEnumerable<T0> Items { get; set; }
      
      public void Dispose() {
        if (streams != null) {
          foreach (var stream in streams) {
            stream.Close();
            stream.Dispose();
          }
        }
        disposed?.Invoke();
      }
    }
    
    /// <summary>
    /// Reverses WriteZipStreamAsync. Entries are grouped by their leading numeric folder, and each
    /// "__dto.json" supplies an item's JSON. Each "__Data" file is copied to a temp file kept open
    /// until the result is disposed. Every item is deserialized before returning, with its
    /// FileInfoDTO paths mapped to the copied files.
    /// </summary>
    public static async Task<ExtractResult<T0>> ReadZipEntriesAsync<T0>(Stream source) {
      var entries = new List<Tuple<string, List<FileInfoDTO>>>();
      var tempStreams = new List<Stream>();
      using (var archive = new ZipArchive(source, ZipArchiveMode.Read, true)) {
        foreach (var zipEntry in archive.Entries) {
          var fullName = zipEntry.FullName;
          // Zip paths use '/', so the containment check uses that separator here.
          if (!FolderAccessChecker.StaysInsideFolder(fullName, '/')) {
            Trace.WriteLine("Could not unzip file with path '" + fullName + "'");
            continue;
          }
          var segments = fullName.Split('/');
          var indexText = segments[0];
          if (int.TryParse(indexText, NumberStyles.Any, CultureInfo.InvariantCulture, out var index)) {
            // Bounding the index by the entry count keeps the list growth below bounded, because a
            // forged index cannot force a huge allocation.
            if (index < 0 || index >= archive.Entries.Count) {
              Trace.WriteLine("Index '" + indexText + "' of '" + fullName + "' is out of range");
              continue;
            }
            // Folders may arrive in any order, so the list is padded with empty slots up to this
            // index.
            while (entries.Count <= index)
              entries.Add(Tuple.Create(null as string, new List<FileInfoDTO>()));
          }
          else {
            Trace.WriteLine("Could not parse '" + indexText + "' as integer index");
            continue;
          }
          var entry = entries[index];
          // The DTO path is matched ignoring case; the data prefix check below is case-sensitive.
          if (string.Compare(fullName, ArchiveHelpers.GetDtoPath(index), true) == 0) {
            string json = null;
            using (var entryStream = zipEntry.Open())
            using (var reader = new StreamReader(entryStream, Encoding.UTF8, false, 512, true))
              json = await reader.ReadToEndAsync();
            // A blank DTO leaves the slot's JSON null.
            if (!string.IsNullOrWhiteSpace(json))
              entries[index] = Tuple.Create(json, entry.Item2);
            continue;
          }
          // A data entry needs at least "index/__Data/file"; shorter paths other than the DTO are
          // skipped.
          if (segments.Length < 3) {
            Trace.WriteLine("Could not get 3 path segments for '" + fullName + "'");
            continue;
          }
          var prefix = Path.Combine(index.ToString(), ArchiveHelpers.DataFolderName).Replace('\\', '/') + "/";
          if (!fullName.StartsWith(prefix)) {
            Trace.WriteLine($"Error, '{fullName}' does not start with expected '{prefix}'");
            continue;
          }
          var relativePath = fullName.Substring(prefix.Length);
          var tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("D"));
          tempPath += ".tmp";
          // Each temp file is deleted when its stream is closed, which happens when the
          // ExtractResult is disposed.
          var tempFile = new FileStream(tempPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 512, FileOptions.DeleteOnClose);
          using (var entryStream = zipEntry.Open())
            await entryStream.CopyToAsync(tempFile);
          // Flushed so that the separate read handles opened by OpenReadAsync see all copied
          // bytes.
          tempFile.Flush();
          tempStreams.Add(tempFile);
          var files = entry.Item2;
          files.Add(new FileInfoDTO {
            RelativePath = relativePath.Replace('/', '\\'),
            OpenReadAsync = () => Task.FromResult<Stream>(new FileStream(tempFile.Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 512, FileOptions.None))
          });
          entries[index] = Tuple.Create(entry.Item1, files);
        }
      }
      // ToArray runs all deserialization now, while the file lists are complete, rather than
      // lazily after return.
      return new ExtractResult<T0>(entries.Select(item => {
        var itemJson = item.Item1;
        var itemFiles = item.Item2.ToArray();
        return JsonConvert.DeserializeObject<T0>(itemJson, new JsonSerializerSettings {
          ContractResolver = FileInfoJsonSerializer.PathContractResolver.WithFileInfoFactory((string path) => {
            // The match is exact and case-sensitive, against files from the same item's folder
            // only.
            foreach (var fileInfo in itemFiles)
              if (fileInfo.RelativePath == path)
                return fileInfo;
            Trace.WriteLine("Could not resolve '" + path + "' to a valid file DTO");
            return null;
          })
        });
      }).ToArray(), tempStreams.ToArray());
    }
    
    /// <summary>
    /// Pass-through stream that tracks a position from the bytes read and written, while reporting
    /// itself as unseekable.
    /// </summary>
    class ByteCountingStream : Stream {
      readonly Stream inner;
      long position;
      public ByteCountingStream(Stream stream) {
        inner = stream;
      }
      public override bool CanRead {
        get {
          return inner.CanRead;
        }
      }
      
      public override bool CanSeek {
        get {
          return false;
        }
      }
      
      public override bool CanWrite {
        get {
          return true;
        }
      }
      
      /// <summary>
      /// Length is taken from the wrapped stream, not from the tracked position.
      /// </summary>
      public override long Length {
        get {
          return inner.Length;
        }
      }
      
      public override long Position {
        get {
          return position;
        }
        set {
          throw new NotSupportedException();
        }
      }
      
      public override void Flush() {
        inner.Flush();
      }
      
      protected override void Dispose(bool disposing) {
        inner.Dispose();
        base.Dispose(disposing);
      }
      
      public override void SetLength(long value) {
        inner.SetLength(value);
      }
      
      public override int Read(byte[] buffer, int offset, int count) {
        var read = inner.Read(buffer, offset, count);
        position += read;
        return read;
      }
      
      public override long Seek(long offset, SeekOrigin origin) {
        switch (origin) {
          case SeekOrigin.Begin:
            position = 0;
            break;
          case SeekOrigin.End:
            position = Length - 1;
            break;
        }
        position += offset;
        return inner.Seek(offset, origin);
      }
      
      public override void Write(byte[] buffer, int offset, int count) {
        // The position advances by the requested count before the write is passed on.
        position += count;
        inner.Write(buffer, offset, count);
      }
    }
  }
}
