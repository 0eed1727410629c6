/*
 * Moves commands, queries and their attached streams between objects and name-keyed transport
 * parts. It also packs result objects and the files they reference into zip archives, and reads
 * them back. On the sending side an object becomes a type-name part, a JSON part and one entry per
 * Stream or NamedStream property, with large streams gzipped into self-deleting temp files. The
 * parsing side looks up the type name by reflection, deserializes the JSON and reattaches streams
 * by the same naming rules, so both sides must agree on DataFileName, the ".gz" suffix and the
 * "Prop::name" labels. In an archive each item gets a numbered folder holding a JSON manifest and
 * a data subfolder; reading copies the data entries into temp files that the returned ResultBundle
 * keeps alive until it is disposed.
 */
using Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Querying;

namespace RecordExport
{
    internal static class ApiPayloads
    {
        /// <summary>
        /// Process-wide flag so that DisableSsl3 does its work only on the first call.
        /// </summary>
        private static bool ssl3Disabled = false;
        /// <summary>
        /// Threshold in bytes (1024). AddStreamEntryAsync gzips streams longer than this, or of
        /// unknown length, unless compression is turned off.
        /// </summary>
        public const long InMemoryLimit = 1024 * 1;
        public const string TotalCountKey = "Dorvetec.Portal.QueryResult.TotalCount";
        /// <summary>
        /// Shared by writer and parser: a Stream property named "Content" travels as
        /// "Content_Data.dat", or as "Content_Data.dat.gz" when compressed.
        /// </summary>
        public static string DataFileName(string propertyName) => propertyName + "_Data.dat";
        /// <summary>
        /// Clears only the Ssl3 bit from the process-wide ServicePointManager protocol set and
        /// leaves any other enabled protocols as they are.
        /// </summary>
        public static void DisableSsl3()
        {
            if (ssl3Disabled)
                return;
            if (ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3))
            {
                ServicePointManager.SecurityProtocol &= ~(SecurityProtocolType.Ssl3);
            }
            ssl3Disabled = true;
        }
        /// <summary>
        /// Hands one stream to onEntry, either unchanged or as a gzipped temp-file copy. It returns
        /// the byte count to add to the caller's total: the compressed file length, the known
        /// source length, or 0 when the length cannot be read. A null source gives no entry and 0.
        /// </summary>
        private static async Task<int> AddStreamEntryAsync(Stream source, string streamName, string entryName, Action<StreamEntry> onEntry, Action<string, Stream> readingPostedStream, bool? shouldCompress = null)
        {
            int count = 0;
            if (source != null)
            {
                readingPostedStream?.Invoke(streamName, source);
                // A stream that cannot report Length (non-seekable streams throw) is treated as
                // unbounded, which sends it down the compression path.
                long length = Int64.MaxValue;
                try
                {
                    length = source.Length;
                }
                catch
                {
                    length = Int64.MaxValue;
                }
                // Only an explicit false turns compression off, and true does not force it. A
                // 500-byte stream stays plain even with true, while a 5000-byte stream with null
                // becomes an entry named "<entryName>.gz".
                if (length > InMemoryLimit && shouldCompress != false)
                {
                    string tempFilePath = Path.Combine(Path.GetTempPath(), string.Format("Dorvetec_{0}.tmp", Guid.NewGuid()));
                    // The entry will carry this handle. With DeleteOnClose the temp file is
                    // removed once the consumer closes it, and the sharing flags let the second,
                    // write-only handle open the same file.
                    FileStream tempContentReadStream = new FileStream(tempFilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Delete | FileShare.Read | FileShare.Write,
                        4096, FileOptions.DeleteOnClose);
                    // Writing through a separate handle leaves the read handle at position 0, so
                    // the consumer reads the compressed bytes from the start.
                    using (FileStream tempFileWriteStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Write, FileShare.Delete | FileShare.Read | FileShare.Write))
                    using (GZipStream compressor = new GZipStream(tempFileWriteStream, CompressionLevel.Optimal))
                    {
                        await source.CopyToAsync(compressor);
                        count += (int)tempFileWriteStream.Length;
                    }
                    var compressedEntry = new StreamEntry();
                    compressedEntry.SetStream(tempContentReadStream);
                    compressedEntry.SetName(entryName + ".gz");
                    // Ownership of the temp stream passes to whoever consumes the entry; nothing
                    // in this method closes it.
                    onEntry(compressedEntry);
                    tempContentReadStream = null;
                }
                else
                {
                    var plainEntry = new StreamEntry();
                    plainEntry.SetStream(source);
                    plainEntry.SetName(entryName);
                    // In the plain case the caller's own stream is passed on unchanged, so it is
                    // read from its current position.
                    onEntry(plainEntry);
                    if (length != Int64.MaxValue)
                        count += (int)length;
                }
            }
            return count;
        }
        public static async Task<int> WriteObjectStreamsAsync(object payload, Action<ResponsePart> onPart, Action<StreamEntry> onEntry, Action<string, Stream> readingPostedStream = null, bool? shouldCompress = null)
        {
            int count = 0;
            string json = null;
            var typePart = new ResponsePart();
            typePart.SetName(payload.GetType().Name);
            typePart.SetContentType("text/plain");
            // The part's name carries the runtime type's simple name, which ParseCommand matches
            // against command type names.
            typePart.SetKind(TypeKey);
            onPart(typePart);
            // The typed cast selects which Create overload receives the null callback.
            var contractResolver = FileInfoJsonSerializer.PathContractResolver.Create((Func<BrideLin.DTO.FileInfoDTO, string>)null);
            json = JsonConvert.SerializeObject(payload, new JsonSerializerSettings() { ContractResolver = contractResolver });
            count += json.Length;
            var jsonPart = new ResponsePart();
            // The JSON text itself travels in the part's name field.
            jsonPart.SetName(json);
            jsonPart.SetContentType("application/json");
            jsonPart.SetKind(CommandKey);
            onPart(jsonPart);
            var type = payload.GetType();
            // Only properties declared exactly as Stream are picked up; a property typed as a
            // subclass such as MemoryStream is skipped.
            foreach (var prop in type.GetProperties().Where(prop => prop.PropertyType == typeof(Stream)))
            {
                Stream stream = prop.GetValue(payload) as Stream;
                count += await AddStreamEntryAsync(stream, prop.Name, DataFileName(prop.Name), onEntry, readingPostedStream, shouldCompress);
            }
            // construct of any NamedStreams
            var firstNamedStreamProp = type.GetProperties().Where(prop => prop.PropertyType == typeof(BrideLin.Commands.NamedStream[])).FirstOrDefault();
            if (firstNamedStreamProp != null)
            {
                // A null array fails the pattern match and yields no entries.
                if (firstNamedStreamProp.GetValue(payload) is BrideLin.Commands.NamedStream[] namedStreams)
                {
                    for (int index = 0; index < namedStreams.Length; index++)
                    {
                        BrideLin.Commands.NamedStream namedStream = namedStreams[index];
                        // An element whose Stream is null produces no entry and adds 0 to the
                        // count.
                        count += await AddStreamEntryAsync(namedStream.Stream, firstNamedStreamProp.Name + "::" + namedStream.Name, namedStream.Name, onEntry, readingPostedStream, shouldCompress);
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Tries the compressed name "&lt;baseName&gt;.gz" first and wraps that stream in a
        /// decompressing GZipStream, then falls back to the plain name. readingPostedStream sees
        /// the raw posted stream, not the decompressed view. Returns null if neither name is
        /// present.
        /// </summary>
        private static Stream OpenPostedStream(string streamLabel, string baseName, Func<string, Stream> getNamedStreamFunc, Action<string, Stream> readingPostedStream)
        {
            string streamName = baseName + ".gz";
            Stream content = getNamedStreamFunc(streamName);
            if (content != null)
            {
                readingPostedStream?.Invoke(streamLabel, content);
                return new GZipStream(content, CompressionMode.Decompress);
            }
            streamName = baseName;
            content = getNamedStreamFunc(streamName);
            if (content != null)
            {
                readingPostedStream?.Invoke(streamLabel, content);
                return content;
            }
            return null;
        }
        /// <summary>
        /// Rebuilds a command sent by WriteObjectStreamsAsync: it finds the type by name,
        /// deserializes the JSON, then attaches the posted streams. On failure it returns null and
        /// sets error; on success error stays null.
        /// </summary>
        public static BrideLin.ICommand ParseCommand(Func<string, string> getValue, Func<string, Stream> getNamedStreamFunc, Func<string[]> getStreamNames, Action<string, Stream> readingPostedStream, Action<string> readJsonCommand, out string error)
        {
            error = null;
            string typeTag = getValue(TypeKey);
            string commandTag = getValue(CommandKey);

            // Candidates come only from the assembly that defines AddProject. Non-generic types
            // implementing ICommand are compared by simple name, case-sensitively, and the first
            // match wins, so same-named commands in different namespaces cannot be told apart.
            var assemblyTypes = typeof(BrideLin.Commands.AddProject).Assembly.GetTypes();
            Type commandType = null;
            foreach (Type assemblyType in assemblyTypes)
            {
                if (typeof(BrideLin.ICommand).IsAssignableFrom(assemblyType) && !assemblyType.IsGenericType)
                {
#pragma warning disable CA1307
                    if (assemblyType.Name == typeTag)
#pragma warning restore CA1307
                    {
                        commandType = assemblyType;
                        break;
                    }
                }
            }
            if (commandType == null)
            {
                error = "Could not resolve '" + typeTag + "' to a valid command";
                return null;
            }
            // JSON text "null" deserializes to null and takes the error branch below.
            BrideLin.ICommand cmd = JsonConvert.DeserializeObject(commandTag, commandType) as BrideLin.ICommand;
            // Runs before the null check, so it also sees JSON that is then rejected.
            readJsonCommand?.Invoke(commandTag);
            if (cmd == null)
            {
                error = "Could not resolve '" + commandTag + "' as valid data for a '" + commandType.Name + "' command";
                return null;
            }
            // construct of any streams
            foreach (var prop in commandType.GetProperties().Where(prop => prop.PropertyType == typeof(Stream)))
            {
                // When neither name was posted, the property keeps whatever value deserialization
                // left in it.
                Stream content = OpenPostedStream(prop.Name, DataFileName(prop.Name), getNamedStreamFunc, readingPostedStream);
                if (content != null)
                {
                    prop.SetValue(cmd, content);
                }
            }
            // construct of any NamedStreams
            var firstNamedStreamProp = commandType.GetProperties().Where(prop => prop.PropertyType == typeof(BrideLin.Commands.NamedStream[])).FirstOrDefault();
            if (firstNamedStreamProp != null)
            {
                var list = new List<BrideLin.Commands.NamedStream>();
                // Every posted stream name becomes an element. A trailing ".gz" is stripped, so
                // "photo.png.gz" and "photo.png" both yield the Name "photo.png", and
                // OpenPostedStream then prefers the compressed one.
                foreach (string originalStreamName in getStreamNames())
                {
                    string streamName = originalStreamName;
                    if (streamName.EndsWith(".gz"))
                        streamName = streamName.Substring(0, streamName.Length - ".gz".Length);
                    Stream content = OpenPostedStream(firstNamedStreamProp.Name + "::" + streamName, streamName, getNamedStreamFunc, readingPostedStream);
                    list.Add(new BrideLin.Commands.NamedStream() { Name = streamName, Stream = content });
                }
                // Replaces any array the JSON carried with the list built from the posted streams,
                // even when that list is empty.
                firstNamedStreamProp.SetValue(cmd, list.ToArray());
            }
            return cmd;
        }
        /// <summary>
        /// Writes a result object as two parts, the type name and then the JSON tagged with
        /// QueryKey. It uses default serializer settings and writes no stream entries.
        /// </summary>
        public static void WriteResponseParts(object payload, Action<ResponsePart> onPart)
        {
            var typePart = new ResponsePart();
            typePart.SetName(payload.GetType().Name);
            typePart.SetContentType("text/plain");
            typePart.SetKind(TypeKey);
            onPart(typePart);
            string json = JsonConvert.SerializeObject(payload);
            var jsonPart = new ResponsePart();
            jsonPart.SetName(json);
            jsonPart.SetContentType("application/json");
            jsonPart.SetKind(QueryKey);
            onPart(jsonPart);
        }
        /// <summary>
        /// Rebuilds a query from the TypeKey and QueryKey values. It searches the assembly that
        /// defines GetModels for a non-generic IQuery with the same simple name, and the first
        /// match wins. Returns null and sets error when the name is unknown or the JSON
        /// deserializes to null.
        /// </summary>
        public static BrideLin.IQuery ParseQuery(Func<string, string> getValue, out string error)
        {
            error = null;
            string typeTag = getValue(TypeKey);
            string queryTag = getValue(QueryKey);

            var assemblyTypes = typeof(BrideLin.Queries.GetModels).Assembly.GetTypes();
            Type queryType = null;
            foreach (Type assemblyType in assemblyTypes)
            {
                if (typeof(BrideLin.IQuery).IsAssignableFrom(assemblyType) && !assemblyType.IsGenericType)
                {
                    if (assemblyType.Name == typeTag)
                    {
                        queryType = assemblyType;
                        break;
                    }
                }
            }
            if (queryType == null)
            {
                error = "Could not resolve '" + typeTag + "' to a valid query";
                return null;
            }
            BrideLin.IQuery q = JsonConvert.DeserializeObject(queryTag, queryType) as BrideLin.IQuery;
            if (q == null)
            {
                error = "Could not resolve '" + queryTag + "' as valid data for a '" + queryType.Name + "' query";
                return null;
            }
            return q;
        }
        /// <summary>
        /// Decides for the whole sequence from the runtime type of its first item alone; null or
        /// empty gives false. Count() and First() each enumerate the sequence, so a lazy sequence
        /// is evaluated twice.
        /// </summary>
        public static bool ContainsFileDtos(IEnumerable<object> items)
        {
            if ((items == null) || (items.Count() == 0))
                return false;
            return TypeContainsFileDtos(items.First().GetType());
        }
        /// <summary>
        /// Public entry point that starts a fresh visited set for each call.
        /// </summary>
        public static bool TypeContainsFileDtos(Type type)
        {
            return TypeContainsFileDtos(type, new HashSet<Type>());
        }
        // Each type is visited at most once, so self-referencing types terminate.
        static bool TypeContainsFileDtos(Type type, HashSet<Type> visited)
        {
            // An already-visited type reports false here. This only ends this branch, because the
            // first visit of the type decides its answer.
            if (!visited.Add(type))
                return false;
            foreach (var prop in type.GetProperties())
            {
                // Direct hit: a property typed FileInfoDTO or FileInfoDTO[].
                if ((prop.PropertyType == typeof(BrideLin.DTO.FileInfoDTO)) || (prop.PropertyType == typeof(BrideLin.DTO.FileInfoDTO[])))
                {
                    return true;
                }
                // Arrays whose element type is a class other than string are searched through that
                // element type, and other class-typed properties are searched directly. Value
                // types and strings are never searched.
                if (prop.PropertyType.IsArray && prop.PropertyType.GetElementType().IsClass && prop.PropertyType.GetElementType() != typeof(string))
                {
                    if (TypeContainsFileDtos(prop.PropertyType.GetElementType(), visited))
                        return true;
                }
                else if (prop.PropertyType.IsClass && prop.PropertyType != typeof(string))
                {
                    if (TypeContainsFileDtos(prop.PropertyType, visited))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Part-kind keys shared by the writers and parsers, for the type-name part, the command
        /// JSON and the query JSON.
        /// </summary>
        public static readonly string TypeKey = "Type";
        public static readonly string CommandKey = "Command";
        public static readonly string QueryKey = "Query";
        /// <summary>
        /// Reads an archive laid out by WriteZipArchiveAsync and returns one deserialized T per
        /// numbered folder. Each data entry is copied to a temp file that stays open in the
        /// returned ResultBundle, and the FileInfoDTO objects the JSON refers to open new read
        /// handles on those files.
        /// </summary>
        public static async Task<ResultBundle<T>> ReadZipArchiveAsync<T>(Stream source)
        {
            // Slot i holds folder i's manifest JSON (null until read) and its file DTOs.
            List<Tuple<string, List<BrideLin.DTO.FileInfoDTO>>> allList = new List<Tuple<string, List<BrideLin.DTO.FileInfoDTO>>>();
            List<Stream> tempFileStreams = new List<Stream>();
            // leaveOpen is true, so disposing the archive does not close source.
            using (ZipArchive archive = new ZipArchive(source, ZipArchiveMode.Read, true))
            {
                foreach (var entry in archive.Entries)
                {
                    var fullName = entry.FullName;
                    // Entries whose path the folder check rejects are traced and skipped.
                    if (!Csv.FolderAccessChecker.StaysInsideFolder(fullName, '/'))
                    {
                        Trace.WriteLine("Could not unzip file with path '" + fullName + "'");
                        continue;
                    }
                    var entryPieces = fullName.Split(new char[] { '/' });
                    var firstPiece = entryPieces[0];
                    int index;
                    if (Int32.TryParse(firstPiece, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out index))
                    {
                        // Indexes are bounded by the number of entries, which caps how far the
                        // slot list can grow.
                        if (index < 0 || index >= archive.Entries.Count)
                        {
                            Trace.WriteLine("Index '" + firstPiece + "' is out of range");
                            continue;
                        }
                        // Pads the list with empty slots up to index; for example, a first entry
                        // "2/__dto.json" creates slots 0, 1 and 2.
                        while (allList.Count <= index)
                            allList.Add(Tuple.Create<string, List<BrideLin.DTO.FileInfoDTO>>(null, new List<BrideLin.DTO.FileInfoDTO>()));
                    }
                    else
                    {
                        Trace.WriteLine("Could not parse '" + firstPiece + "' as integer index");
                        continue;
                    }
                    var tuple = allList[index];
                    // The manifest is matched case-insensitively against "<index>/__dto.json".
                    if (String.Compare(fullName, ManifestPathFor(index), true) == 0)
                    {
                        string json = null;
                        using (var zipEntryReadStream = entry.Open())
                        using (var zipEntryStreamReader = new StreamReader(zipEntryReadStream, System.Text.Encoding.UTF8, false, 512, true))
                        {
                            json = await zipEntryStreamReader.ReadToEndAsync();
                        }
                        // Blank manifest text leaves the slot's JSON at null.
                        if (!String.IsNullOrWhiteSpace(json))
                            allList[index] = Tuple.Create<string, List<BrideLin.DTO.FileInfoDTO>>(json, tuple.Item2);
                        continue;
                    }
                    if (entryPieces.Length < 3)
                    {
                        Trace.WriteLine("Could not get 3 path segments for '" + fullName + "'");
                        continue;
                    }
                    // The expected prefix is "<index>/__Data/". Unlike the manifest comparison,
                    // this one is case-sensitive.
                    var folderPrefix = Path.Combine(index.ToString(), DataFolderName).Replace('\\', '/') + "/";
                    if (!fullName.StartsWith(folderPrefix))
                    {
                        Trace.WriteLine("Error, '" + fullName + "' does not start with expected '" + folderPrefix + "'");
                        continue;
                    }
                    var relativePath = fullName.Substring(folderPrefix.Length);

                    string tempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("D"));
                    tempFilePath += ".tmp";
                    // DeleteOnClose removes the file when this handle closes, which happens when
                    // the ResultBundle is disposed.
                    FileStream tempContentReadStream = new FileStream(tempFilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 512, FileOptions.DeleteOnClose);
                    using (var zipEntryReadStream = entry.Open())
                    {
                        await zipEntryReadStream.CopyToAsync(tempContentReadStream);
                    }
                    tempContentReadStream.Flush();
                    tempFileStreams.Add(tempContentReadStream);

                    var list = tuple.Item2;
                    // The relative path is stored with backslashes; for example,
                    // "0/__Data/img/a.png" gives "img\a.png", which the resolver below matches
                    // against manifest paths. Each OpenReadAsync call opens a new read handle, and
                    // FileShare.Delete is required because the file is already open with
                    // DeleteOnClose.
                    list.Add(new BrideLin.DTO.FileInfoDTO() { RelativePath = relativePath.Replace('/', '\\'), OpenReadAsync = () => Task.FromResult<Stream>(new FileStream(tempContentReadStream.Name, FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read | FileShare.Write, 512)) });
                    allList[index] = Tuple.Create<string, List<BrideLin.DTO.FileInfoDTO>>(tuple.Item1, list);
                }
            }

            // ToArray runs all deserialization before the method returns. Each slot gets its own
            // resolver that maps manifest paths to that slot's DTOs by exact, case-sensitive
            // comparison and returns null for unknown paths. A slot with no manifest text passes
            // null JSON to the deserializer.
            var resultInterface = new ResultBundle<T>(allList.Select(tuple =>
            {
                var json = tuple.Item1;
                var files = tuple.Item2.ToArray();
                var contractResolver = FileInfoJsonSerializer.PathContractResolver.WithFileInfoFactory(new Func<string, BrideLin.DTO.FileInfoDTO>(path =>
                {
                    foreach (var item in files)
                    {
                        if (item.RelativePath == path)
                            return item;
                    }
                    Trace.WriteLine("Could not resolve '" + path + "' to a valid file DTO");
                    return null;
                }));
                T result = JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings() { ContractResolver = contractResolver });
                return result;
            }).ToArray(), tempFileStreams.ToArray());
            return resultInterface;
        }
        /// <summary>
        /// Writes each item as "&lt;n&gt;/__dto.json" plus its referenced files under
        /// "&lt;n&gt;/__Data/", numbering items from 0 in enumeration order. A null or empty
        /// sequence writes nothing and leaves destination untouched.
        /// </summary>
        public static async Task WriteZipArchiveAsync(IEnumerable<object> items, Stream destination, bool leaveOpen)
        {
            if ((items != null) && (items.Count() != 0))
            {
                try
                {
                    // The wrapper hides seeking from ZipArchive and reports the bytes written as
                    // Position. When leaveOpen is false, disposing the archive disposes the
                    // wrapper, which in turn disposes destination.
                    using (var archive = new ZipArchive(new CountingStream(destination), ZipArchiveMode.Create, leaveOpen))
                    {
                        int count = 0;
                        foreach (var item in items)
                        {
                            var discoveredFiles = new List<BrideLin.DTO.FileInfoDTO>();
                            // The resolver records every FileInfoDTO met during serialization and
                            // writes its RelativePath in its place, which is the path
                            // ReadZipArchiveAsync later matches.
                            var itemContractResolver = FileInfoJsonSerializer.PathContractResolver.Create(new Func<BrideLin.DTO.FileInfoDTO, string>(file =>
                            {
                                discoveredFiles.Add(file);
                                return file.RelativePath;
                            }));
                            var json = JsonConvert.SerializeObject(item, new JsonSerializerSettings() { ContractResolver = itemContractResolver });
                            // The manifest entry is written and closed before any data entry is
                            // created, because ZipArchive in create mode allows only one open
                            // entry at a time.
                            var entry = archive.CreateEntry(ManifestPathFor(count));
                            using (var stream = entry.Open())
                            using (var writer = new StreamWriter(stream, System.Text.Encoding.UTF8, 512, true))
                            {
                                await writer.WriteAsync(json);
                            }
                            foreach (var dto in discoveredFiles)
                            {
                                // A file with a blank path, a path the folder check rejects, or no
                                // OpenReadAsync is skipped, although the manifest still names it.
                                if (String.IsNullOrWhiteSpace(dto.RelativePath))
                                {
                                    Trace.WriteLine("File given with null or whitespace path.");
                                    continue;
                                }
                                if (!Csv.FolderAccessChecker.StaysInsideFolder(dto.RelativePath, '\\'))
                                {
                                    Trace.WriteLine("Cannot use file with path " + dto.RelativePath);
                                    continue;
                                }
                                if (dto.OpenReadAsync == null)
                                    continue;
                                // For example, item 1 with "img\a.png" becomes
                                // "1/__Data/img/a.png".
                                var entry2 = archive.CreateEntry(DataPathFor(count, dto.RelativePath));
                                using (var stream = entry2.Open())
                                using (var fileSource = (await dto.OpenReadAsync()))
                                {
                                    // A null source stream still leaves an empty entry in the
                                    // archive.
                                    if (fileSource != null)
                                        await fileSource.CopyToAsync(stream);
                                }
                            }
                            ++count;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message and stack of the exception and of every inner exception are
                    // traced before rethrowing.
                    Trace.WriteLine("Exception when attempting to WriteZipStreamFromQueryResultAsync! Message: " + ex.Message + ". Stack trace:\n" + ex.StackTrace);
                    Exception inner = ex.InnerException;
                    while (inner != null)
                    {
                        Trace.WriteLine("   Inner exception message: " + inner.Message + ". Stack trace:\n" + inner.StackTrace);
                        inner = inner.InnerException;
                    }
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }
        }
        public static readonly string ManifestFileName = "__dto.json";
        public static readonly string DataFolderName = "__Data";
        /// <summary>
        /// Path.Combine followed by slash normalization; index 0 gives "0/__dto.json" on any
        /// platform.
        /// </summary>
        public static string ManifestPathFor(int index) => System.IO.Path.Combine(index.ToString(), ManifestFileName).Replace('\\', '/');
        public static string DataPathFor(int index, string relativePath) => System.IO.Path.Combine(index.ToString(), DataFolderName, relativePath).Replace('\\', '/');
        /// <summary>
        /// Holds one transport part. Its name holds either a type name or JSON text, and the
        /// writers here set its kind to TypeKey, CommandKey or QueryKey.
        /// </summary>
        public class ResponsePart
        {
            private string name;
            private string contentType;
            private string kind;
            public string GetName()
            {
                return name;
            }
            public void SetName(string value)
            {
                name = value;
            }
            public string GetContentType()
            {
                return contentType;
            }
            public void SetContentType(string value)
            {
                contentType = value;
            }
            public string GetKind()
            {
                return kind;
            }
            public void SetKind(string value)
            {
                kind = value;
            }
        }
        /// <summary>
        /// Pairs a stream with the name it is posted under, such as "Content_Data.dat" or
        /// "Content_Data.dat.gz".
        /// </summary>
        public class StreamEntry
        {
            private System.IO.Stream stream;
            private string name;
            public System.IO.Stream GetStream()
            {
                return stream;
            }
            public void SetStream(System.IO.Stream value)
            {
                stream = value;
            }
            public string GetName()
            {
                return name;
            }
            public void SetName(string value)
            {
                name = value;
            }
        }
        /// <summary>
        /// Wraps the archive destination, reports CanSeek as false, and tracks Position by counting
        /// the bytes written or read through it. Disposing it always disposes the wrapped stream.
        /// </summary>
        private class CountingStream : System.IO.Stream
        {
            private readonly System.IO.Stream inner;
            private long position;
            public CountingStream(System.IO.Stream innerStream)
            {
                inner = innerStream;
            }
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            /// <summary>
            /// Position can be read but not set.
            /// </summary>
            public override long Position { get => position; set => throw new System.NotSupportedException(); }
            public override bool CanRead => inner.CanRead;
            public override long Length => inner.Length;
            /// <summary>
            /// The bytes are counted before they are forwarded to the wrapped stream.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                position += count;
                inner.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                inner.Flush();
            }

            /// <summary>
            /// The wrapped stream is disposed unconditionally; whether this wrapper is disposed at
            /// all is decided by the leaveOpen value passed to ZipArchive.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                inner.Dispose();
                base.Dispose(disposing);
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                switch (origin)
                {
                    case System.IO.SeekOrigin.Begin:
                        position = 0;
                        break;
                    case System.IO.SeekOrigin.End:
                        position = Length - 1;
                        break;
                }
                position += offset;
                return inner.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                inner.SetLength(value);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = inner.Read(buffer, offset, count);
                position += read;
                return read;
            }
        }
        /// <summary>
        /// Holds the deserialized items together with the temp streams that back their file DTOs.
        /// Dispose closes every temp stream, so the files written by ReadZipArchiveAsync are
        /// deleted, and then runs the optional callback. File DTOs should therefore be opened
        /// before disposal.
        /// </summary>
        public class ResultBundle<T0> : System.IDisposable
        {
            private System.Collections.Generic.IEnumerable<T0> items;
            private readonly System.IO.Stream[] tempStreams;
            private readonly System.Action disposedCallback;
            public ResultBundle(System.Collections.Generic.IEnumerable<T0> items, System.IO.Stream[] tempStreams, System.Action disposed = null)
            {
                this.SetItems(items);
                this.tempStreams = tempStreams;
                disposedCallback = disposed;
            }
            public System.Collections.Generic.IEnumerable<T0> GetItems()
            {
                return items;
            }
            public void SetItems(System.Collections.Generic.IEnumerable<T0> value)
            {
                items = value;
            }
            public void Dispose()
            {
                if (tempStreams != null)
                {
                    foreach (var stream in tempStreams)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }
                // The callback runs only after all temp streams are closed.
                disposedCallback?.Invoke();
            }
        }
    }
}
