/*
 * Sends a command to a remote server as one HTTP POST of multipart form data and turns the JSON
 * reply into a command result. SendCommandAsync rejects command types marked as not working
 * remotely. It fills the form through ApiPayloads callbacks, adds a bearer header when a token is
 * set, maps failure status codes to exceptions and reads a success body into MyCommandResult. A
 * cancelled task is logged and gives null; other errors are logged with their inner-exception
 * chain and rethrown, unless the caller's token was cancelled, which gives a failed result
 * instead.
 */
using App.Reports;
using Newtonsoft.Json;
using RecordExport;
using BrideLin;
using BrideLin.Enum;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace App.Tables.Columns
{
    partial class CommandClient : ClientBase, IDisposable
    {
        public CommandClient(Uri serverEndpoint, string? authToken, Func<Task<string>>? refreshAuthToken, HttpClient httpClient, ClientOptions? options)
        {
            _serverEndpoint = serverEndpoint;
            _authToken = authToken;
            _httpClient = httpClient;
            _refreshAuthToken = refreshAuthToken;
            _options = options;
        }

        ClientOptions? Options
        {
            get { return _options; }
        }

        /// <summary>
        /// Passes CancellationToken.None, so the caller cannot cancel a call made this way.
        /// </summary>
        public Task<ICommandResult> ExecuteAsync<T>(T command) where T : BrideLin.ICommand
        {
            return ExecuteAsync(command, CancellationToken.None);
        }

        public async Task<ICommandResult?> SendCommandAsync<T>(T command, CancellationToken cancellationToken) where T : ICommand
        {
            // The check reads an attribute from the static type T through reflection on each call.
            // This throw comes before the try block, so it is neither logged nor turned into a
            // result.
            if (typeof(T).GetCustomAttribute<BrideLin.DoesNotWorkRemotelyAttribute>() != null) {
                throw new InvalidOperationException($"Cannot use '{typeof(T).Name}' command over HTTP");
            }
            ApiPayloads.DisableSsl3();

            try {
                // Use our own serializer to handle incoming and outgoing
                var form = new MultipartFormDataContent();

                // Each blob item becomes a UTF-8 string part named by its kind. Each stream item
                // becomes a file part that uses its name as both the form field name and the file
                // name. The returned value is kept only to be carried by the StatusCodeException
                // on a 413 reply.
                var t = await ApiPayloads.WriteObjectStreamsAsync(command,
                    (blobItem) => {
                        form.Add(new StringContent(blobItem.GetName(), Encoding.UTF8, blobItem.GetContentType()), blobItem.GetKind());
                    },
                    (streamItem) => {
                        form.Add(new StreamContent(streamItem.GetStream()), streamItem.GetName(), streamItem.GetName());
                    },
                    Options?.GetLogCallback(), Options?.GetVerbose()
                );

                var request = new HttpRequestMessage(HttpMethod.Post, _serverEndpoint) {
                    Content = form,
                };

                // Clearing first leaves JSON as the only accepted media type, matching the
                // Newtonsoft.Json parsing below.
                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // A null, empty or whitespace token sends the request with no Authorization header
                // at all.
                if (!string.IsNullOrWhiteSpace(_authToken)) {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
                }

                using (var response = await _httpClient.SendAsync(request, cancellationToken)) {
                    // A 413 and a 401 each get their own exception type so callers can tell them
                    // apart, and any other non-success code becomes a plain
                    // InvalidOperationException; the body text goes into the message, or "[No
                    // content]" when reading it gives null.
                    switch (response.StatusCode) {
                        case HttpStatusCode.RequestEntityTooLarge: {
                            var content = (await response.Content?.ReadAsStringAsync()) ?? "[No content]";
                            throw new StatusCodeException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. Request Entity Too Large. Response:\n\n{content}", t);
                        }
                        case HttpStatusCode.Unauthorized: {
                            var content = (await response.Content?.ReadAsStringAsync()) ?? "[No content]";
                            throw new UnauthorizedException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. Unauthorized. Response:\n\n{content}");
                        }
                        default: {
                            if (response.IsSuccessStatusCode == false) {
                                var content = (await response.Content?.ReadAsStringAsync()) ?? "[No content]";
                                throw new InvalidOperationException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. Status code: {response.StatusCode}. Response:\n\n{content}");
                            }
                            break;
                        }
                    }

                    if (response.Content == null) {
                        throw new InvalidOperationException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. No content in response.");
                    }

                    // A body holding the JSON literal null yields null as the result.
                    var rval = Newtonsoft.Json.JsonConvert.DeserializeObject<MyCommandResult>(await response.Content.ReadAsStringAsync());
                    return rval;
                }
            }
            catch(TaskCanceledException e) {
                // Comparing the exception's token with the caller's tells external cancellation
                // apart from other cancellations, such as the HttpClient timeout. Every branch
                // only traces the details, and the method then returns null.
                if (e.CancellationToken == cancellationToken) {
                    Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled because of external cancellation. Message: {e.Message}");
                }
                else if (e.InnerException != null) {
                    Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled. Message {e.Message}. Inner exception message {e.InnerException.Message}.");
                    // Starts below the first inner exception, which the line above already traced,
                    // and walks the chain to its end.
                    for (var ex = e.InnerException.InnerException; ex != null; ex = ex.InnerException) {
                        Trace.TraceError($"  Additional inner exception message {ex.Message}");
                    }
                }
                else {
                    Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled. Message {e.Message}");
                }

                return null;
            }
            catch (Exception ex) {
                // Once the caller's token is cancelled, any exception is swallowed and reported as
                // a failed result with a critical error status.
                if (cancellationToken.IsCancellationRequested) {
                    Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled because of external cancellation. Exception! {ex}");

                    // although there is a dependency, we can't tell if the external event was cancelled or the kinetics canceled it
                    // for now, will stay with this impl, but it may cause problems in certain cases and we will need to revisit.
                    return new MyCommandResult() { 
                        Succeeded = false, 
                        Status = RequestStatus.FailedWithCriticalError, 
                        FailureMessage = "Cancellation of action"
                    };
                }

                Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' going to {_serverEndpoint} Exception! {ex.ToString()}");
                // ex.ToString() already includes the inner exceptions, so each one is traced a
                // second time on its own line.
                for (var e = ex.InnerException; e != null; e = e.InnerException) {
                    Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' (inner exception) {e.ToString()}");
                }

                throw;
            }
        }

        /// <summary>
        /// The HttpClient is shared and is disposed by ServerClient, not here.
        /// </summary>
        public void Dispose()
        {
            // Do nothing for now as this is just a remote endpoint.
        }

        #region Implementation details
        /// <summary>
        /// Concrete type the JSON reply is read into; Newtonsoft.Json fills the settable properties
        /// by name, so renaming them changes how the server reply maps.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        class MyCommandResult : ICommandResult
        {
            public bool Succeeded { get; set; }
            public string? FailureMessage { get; set; }
            public RequestStatus Status { get; set; }
            public int? CreatedId { get; set; }
        }
        #endregion

        readonly Uri _serverEndpoint;
        string? _authToken;
        readonly HttpClient _httpClient;
        readonly Func<Task<string>>? _refreshAuthToken;
        readonly ClientOptions? _options;
    }
}
