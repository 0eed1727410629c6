// Stand-in for the results portal that the App publishes to, which is not this project's server: an HTTP server
// on the address it is given (127.0.0.1). It answers the token request (/api/RequestToken), keeps the commands
// posted to /api/command and answers the queries posted to /api/query from what it kept, with the contracts of
// 022 and the form layout the App's CommandClient and HttpQueryClient send (Type, Command or Query, the
// commands' streams as "<Property>_Data.dat" entries, gzipped as ".gz").
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.Commands;
using BrideLin.DTO;
using BrideLin.Enum;
using BrideLin.Queries;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Portal
{
    /// <summary>Results staged for publishing, with the file posted for them.</summary>
    public sealed class StagedResults
    {
        public StageUploadedResults Command { get; set; }

        public byte[] File { get; set; }
    }

    public sealed class PortalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly HashSet<string> issuedTokens = new HashSet<string>();

        /// <summary>Starts serving at the given root address (e.g. http://127.0.0.1:5080/).</summary>
        public PortalServer(string rootUrl)
        {
            RootUrl = rootUrl.TrimEnd('/');
            listener.Prefixes.Add(RootUrl + "/");
            listener.Start();
            Task.Run(ServeAsync);
        }

        public string RootUrl { get; }

        /// <summary>Every command received, in order.</summary>
        public List<ICommand> Commands { get; } = new List<ICommand>();

        /// <summary>Staged results by their id.</summary>
        public Dictionary<Guid, StagedResults> Staged { get; } = new Dictionary<Guid, StagedResults>();

        /// <summary>Published results by their publish id.</summary>
        public Dictionary<string, StagedResults> Published { get; } = new Dictionary<string, StagedResults>();

        async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => AnswerAsync(context));
            }
        }

        async Task AnswerAsync(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (context.Request.HttpMethod != "POST")
                    Write(response, HttpStatusCode.NotFound, "text/plain", "Not found");
                else if (path.EndsWith("/api/RequestToken", StringComparison.OrdinalIgnoreCase))
                    AnswerTokenRequest(context);
                else if (!IsAuthorized(context.Request))
                    Write(response, HttpStatusCode.Unauthorized, "text/plain", "Unauthorized");
                else if (path.EndsWith("/api/command", StringComparison.OrdinalIgnoreCase))
                    AnswerCommand(response, await ReadFormAsync(context.Request));
                else if (path.EndsWith("/api/query", StringComparison.OrdinalIgnoreCase))
                    AnswerQuery(response, await ReadFormAsync(context.Request));
                else
                    Write(response, HttpStatusCode.NotFound, "text/plain", "Not found");
            }
            catch (Exception ex)
            {
                Write(response, HttpStatusCode.BadRequest, "text/plain", ex.Message);
            }
        }

        /// <summary>
        /// A token for any personal access token that is given; an empty one is refused as the portal refuses a
        /// wrong one (400).
        /// </summary>
        void AnswerTokenRequest(HttpListenerContext context)
        {
            string json;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                json = reader.ReadToEnd();
            var key = JsonConvert.DeserializeAnonymousType(json, new { Key = "" })?.Key;
            if (string.IsNullOrWhiteSpace(key))
            {
                Write(context.Response, HttpStatusCode.BadRequest, "text/plain", "No personal access token");
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            lock (gate)
                issuedTokens.Add(token);
            Write(context.Response, HttpStatusCode.OK, "application/json", JsonConvert.SerializeObject(new { Token = token }));
        }

        bool IsAuthorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer "))
                return false;
            lock (gate)
                return issuedTokens.Contains(header.Substring("Bearer ".Length));
        }

        /// <summary>The posted form's text values and its file entries, by field name.</summary>
        sealed class PostedForm
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        }

        static async Task<PostedForm> ReadFormAsync(HttpListenerRequest request)
        {
            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            var form = new PostedForm();
            foreach (var part in (await content.ReadAsMultipartAsync()).Contents)
            {
                var name = part.Headers.ContentDisposition.Name.Trim('"');
                if (part.Headers.ContentDisposition.FileName != null)
                    form.Files[name] = await part.ReadAsByteArrayAsync();
                else
                    form.Values[name] = await part.ReadAsStringAsync();
            }
            return form;
        }

        /// <summary>Stream properties travel as file entries, not in the JSON.</summary>
        sealed class NoStreamsResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= typeof(Stream).IsAssignableFrom(property.PropertyType);
                return property;
            }
        }

        static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { ContractResolver = new NoStreamsResolver() };

        static Type ContractType(Type contract, string name) =>
            typeof(ICommand).Assembly.GetTypes().FirstOrDefault(t => contract.IsAssignableFrom(t) && !t.IsGenericType && t.Name == name);

        /// <summary>A command's file entry, unzipped when it was posted gzipped.</summary>
        static byte[] PostedFile(PostedForm form, string property)
        {
            var entry = property + "_Data.dat";
            if (form.Files.TryGetValue(entry + ".gz", out var zipped))
            {
                using (var unzipped = new MemoryStream())
                {
                    using (var gzip = new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress))
                        gzip.CopyTo(unzipped);
                    return unzipped.ToArray();
                }
            }
            return form.Files.TryGetValue(entry, out var plain) ? plain : null;
        }

        void AnswerCommand(HttpListenerResponse response, PostedForm form)
        {
            var type = ContractType(typeof(ICommand), form.Values["Type"]);
            if (type == null)
            {
                Write(response, HttpStatusCode.BadRequest, "text/plain", $"Could not resolve '{form.Values["Type"]}' to a valid command");
                return;
            }
            var command = (ICommand)JsonConvert.DeserializeObject(form.Values["Command"], type, ReadSettings);
            string failure = null;
            lock (gate)
            {
                Commands.Add(command);
                if (command is StageUploadedResults stage)
                    Staged[stage.Id] = new StagedResults { Command = stage, File = PostedFile(form, nameof(StageUploadedResults.FileStream)) };
                else if (command is PublishUploadedResults publish)
                {
                    if (Staged.TryGetValue(publish.StagedId, out var staged))
                        Published[publish.PublishPlanOptions.PublishId] = staged;
                    else
                        failure = $"No results are staged under '{publish.StagedId}'";
                }
            }
            Write(response, HttpStatusCode.OK, "application/json", JsonConvert.SerializeObject(new
            {
                Succeeded = failure == null,
                FailureMessage = failure,
                Status = failure == null ? RequestStatus.Succeeded : RequestStatus.NotFound,
            }));
        }

        void AnswerQuery(HttpListenerResponse response, PostedForm form)
        {
            var type = ContractType(typeof(IQuery), form.Values["Type"]);
            if (type != typeof(GetStagedPlanResultsByGuid))
            {
                Write(response, HttpStatusCode.BadRequest, "text/plain", $"Could not resolve '{form.Values["Type"]}' to a valid query");
                return;
            }
            var query = (GetStagedPlanResultsByGuid)JsonConvert.DeserializeObject(form.Values["Query"], type);
            StagedPlanResultDTO[] items;
            lock (gate)
                items = Staged.TryGetValue(query.UniqueId, out var staged)
                    ? new[] { new StagedPlanResultDTO
                    {
                        ModelNames = new[] { staged.Command.ModelToPublish },
                        PublishName = staged.Command.PublishName,
                        ModelToPublish = staged.Command.ModelToPublish,
                        PublishDescription = staged.Command.PublishDescription,
                        PublishUrl = RootUrl + "/Published/ByName/" + new PublishPlanResultsOptions { PublishName = staged.Command.PublishName }.PublishId,
                    } }
                    : new StagedPlanResultDTO[0];
            response.Headers["Dorvetec.Portal.QueryResult.TotalCount"] = items.Length.ToString();
            Write(response, HttpStatusCode.OK, "application/json", JsonConvert.SerializeObject(items));
        }

        static void Write(HttpListenerResponse response, HttpStatusCode status, string mediaType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = (int)status;
            response.ContentType = mediaType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
