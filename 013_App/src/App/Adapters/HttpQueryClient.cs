/*
 * Sends queries to a remote HTTP endpoint as multipart form posts and turns each response into a
 * QueryResult2. Typed calls go straight to ExecuteQueryAsync. Untyped calls first find the query's
 * IQuery<> data type by reflection and then invoke that same method, which the constructor locates
 * once through QueryMethodAttribute. SendQueryAsync serialises the query into form parts, attaches
 * the current bearer token, maps failure status codes to exceptions, and reads the body either as
 * a zip archive or as a JSON array, item by item when progress is wanted. The auth token is shared
 * mutable state: an Unauthorized reply refreshes it for later calls.
 */
namespace App.Adapters;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal class HttpQueryClient: Querying.IQueryExecutor2, IDisposable
{
    /// <summary>
    /// Marks the method that ExecuteUntypedAsync invokes through reflection; the constructor
    /// searches for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    private sealed class QueryMethodAttribute: Attribute
    {
        public QueryMethodAttribute() { }
    }
    private readonly Uri                   endpoint;
    /// <summary>
    /// Not readonly, because an Unauthorized response replaces it with the value from
    /// refreshAuthToken, so only later requests carry the new token.
    /// </summary>
    private          string?               authToken;
    private readonly Func<Task<string?>>?  refreshAuthToken;
    private readonly HttpClient            httpClient;
    private readonly MethodInfo            queryMethod;
    public HttpQueryClient(Uri endpoint, string? authToken, Func<Task<string?>>? refreshAuthToken, HttpClient httpClient)
    {
        this.endpoint = endpoint;
        this.authToken = authToken;
        this.refreshAuthToken = refreshAuthToken;
        this.httpClient = httpClient;
        var methods = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).ToArray();
        // Picks the first public instance method carrying the attribute, which here is
        // ExecuteQueryAsync. First throws if no method has it, so the attribute must stay on a
        // generic method taking (query, token, progress callback) in that order.
        queryMethod = methods.First(static method => method.GetCustomAttributes(typeof(QueryMethodAttribute), inherit: true).Length > 0);
    }
    
    /// <summary>
    /// Used only for reading responses: it turns six-digit hex strings into fully opaque Colors,
    /// and writing throws.
    /// </summary>
    private class HexColorConverter: Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
        public override object? ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
            {
                var hex = reader.Value?.ToString() ?? string.Empty;
                if (hex.Length == 6)
                {
                    // For "FF8000", Convert.ToInt32 gives 0xFF8000, whose alpha byte is 0, so the
                    // outer FromArgb forces alpha to 255 to produce an opaque orange.
                    return System.Drawing.Color.FromArgb(255, System.Drawing.Color.FromArgb(Convert.ToInt32(hex, 16)));
                }
            }
            
            // Non-string tokens and strings of any other length deserialize as null.
            return null;
        }
        public override bool CanRead => true;
        public override bool CanConvert(Type objectType) => objectType == typeof(System.Drawing.Color);
    }
    public Task<Querying.QueryResult2<object>?> ExecuteUntypedAsync(object query)
    {
        return this.ExecuteUntypedAsync(query, CancellationToken.None, progressNotification: null);
    }
    public Task<Querying.QueryResult2<object>?> ExecuteUntypedAsync(object query, CancellationToken cancellationToken)
    {
        return this.ExecuteUntypedAsync(query, cancellationToken, progressNotification: null);
    }
    public async Task<Querying.QueryResult2<object>?> ExecuteUntypedAsync(object query, CancellationToken cancellationToken, Func<int, Task>? progressNotification)
    {
        var dataType = default(Type?);
        // Does not stop at the first match, so if a query implements several IQuery<> interfaces,
        // the last one listed decides the data type.
        foreach (var queryInterface in query.GetType().GetInterfaces())
        {
            if (queryInterface.IsGenericType && queryInterface.GetGenericTypeDefinition() == typeof(BrideLin.IQuery<>))
            {
                dataType = queryInterface.GetGenericArguments()[0];
            }
        }
        // Closes the generic ExecuteQueryAsync over the discovered data type and calls it with the
        // three arguments in its parameter order.
        var invocationResult = queryMethod.MakeGenericMethod(dataType!).Invoke(this, new object?[]
        {
            query,
            cancellationToken,
            progressNotification
        });
        var task = invocationResult as Task;
        await task!;
        var resultType = typeof(Querying.QueryResult2<>).MakeGenericType(dataType!);
        // Task<T>.Result is read through reflection because the result type is only known at run
        // time; the await above has already completed the task, so reading Result does not block.
        var result = typeof(Task<>).MakeGenericType(resultType).GetProperty(nameof(Task<int>.Result))!.GetValue(task);
        if (result == null)
            return null;
        // Converts the typed result into QueryResult2<object>; a null typed result, such as one
        // from a cancelled progress read, comes back as null.
        return resultType.GetMethod(nameof(Querying.QueryResult2<int>.AsUntyped))!.Invoke(result, null) as Querying.QueryResult2<object>;
    }
    public Task<Querying.QueryResult2<TData>?> ExecuteAsync<TData>(BrideLin.IQuery<TData> query)
    {
        return this.ExecuteQueryAsync(query, CancellationToken.None, progressNotification: null);
    }
    public Task<Querying.QueryResult2<TData>?> ExecuteAsync<TData>(BrideLin.IQuery<TData> query, CancellationToken cancellationToken)
    {
        return this.ExecuteQueryAsync(query, cancellationToken, progressNotification: null);
    }
    [QueryMethod]
    public Task<Querying.QueryResult2<TData>?> ExecuteQueryAsync<TData>(BrideLin.IQuery<TData> query, CancellationToken cancellationToken, Func<int, Task>? progressNotification)
    {
        return this.SendQueryAsync(query, cancellationToken, progressNotification);
    }
    private async Task<Querying.QueryResult2<TData>?> SendQueryAsync<TData>(BrideLin.IQuery<TData> query, CancellationToken cancellationToken, Func<int, Task>? progressNotification)
    {
        var queryType = query.GetType();
        // Queries whose type carries DoesNotWorkRemotelyAttribute are rejected before anything is
        // sent.
        if (queryType.GetCustomAttribute(typeof(BrideLin.DoesNotWorkRemotelyAttribute))  != null)
            throw new InvalidOperationException("Cannot use '" + queryType.Name + "' query over HTTP");

        Console.WriteLine($"[{DateTime.UtcNow.ToShortTimeString()}] Executing query '{queryType.Name}':\n{Querying.FileInfoJsonSerializer.SerializeToJson(query)}");
        Querying.ArchiveHelpers.Initialize();
        try
        {
            var content    = new MultipartFormDataContent();
            var totalBytes = 0;
            // Each JSON part becomes a form field named after the part; totalBytes sums the parts'
            // string lengths so a PayloadTooLargeException can report the request size.
            Querying.ArchiveHelpers.WriteJsonParts(query, part =>
            {
                totalBytes += part.Content.Length;
                content.Add(new StringContent(part.Content, Encoding.UTF8, part.MediaType), part.Name);
            });
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = content
            };
            try
            {
                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The Authorization header is added only when a non-blank token is held.
                if (!string.IsNullOrWhiteSpace(authToken))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

                using var response = await httpClient.SendAsync(request, cancellationToken);
                if (response.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                {
                    var responseText = await response.Content.ReadAsStringAsync() ?? "[No content]";
                    throw new Querying.PayloadTooLargeException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending query '{queryType.Name}'. Request Entity Too Large. Response:\n\n{responseText}",totalBytes);
                }

                // The token is refreshed before the exception is thrown, so the failing call still
                // fails and a caller's retry uses the new token.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (refreshAuthToken != null)
                        authToken = await refreshAuthToken();
                    var responseText = await response.Content.ReadAsStringAsync() ?? "[No content]";
                    throw new Querying.UnauthorizedException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending query '{queryType.Name}'. Unauthorized. Response:\n\n{responseText}");
                }

                // Checked after the 413 and 401 branches, so those status codes get their specific
                // exception types instead of this generic one.
                if (!response.IsSuccessStatusCode)
                {
                    var responseText = await response.Content.ReadAsStringAsync() ?? "[No content]";
                    throw new InvalidOperationException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending query '{queryType.Name}'. Status code: {response.StatusCode}. Response:\n\n{responseText}");
                }

                // 204 yields a result with null items and no disposable, without reading any body.
                if (response.StatusCode == HttpStatusCode.NoContent)
                    return new Querying.QueryResult2<TData>(null!, null, null!);
                var totalCount = default(int?);
                // The first header value that parses as an integer with invariant culture becomes
                // TotalCount, and later values are ignored; if the header is absent or no value
                // parses, TotalCount stays null.
                if (response.Headers.TryGetValues("Dorvetec.Portal.QueryResult.TotalCount",out var headerValues))
                    foreach (var headerValue in headerValues)
                    {
                        if (int.TryParse(headerValue, System.Globalization.NumberStyles.Any
                                       , System.Globalization.CultureInfo.InvariantCulture, out var parsedCount))
                        {
                            totalCount = parsedCount;
                            break;
                        }
                    }
                // A zip body is handed to ArchiveHelpers, and the extracted object becomes the
                // result's disposable, so disposing the result releases it.
                if (response.Content.Headers.ContentType.MediaType == "application/zip")
                {
                    var zipStream = await response.Content.ReadAsStreamAsync();
                    var extracted = await Querying.ArchiveHelpers.ReadZipEntriesAsync<TData>(zipStream);
                    return new Querying.QueryResult2<TData>(extracted?.Items?.ToArray(), totalCount, extracted);
                }
                using var responseStream = await response.Content.ReadAsStreamAsync();
                using var streamReader   = new StreamReader(responseStream);
                using var jsonReader     = new Newtonsoft.Json.JsonTextReader(streamReader);
                var serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Converters.Add(new HexColorConverter());
                
                TData[]? data;
                // With a progress callback, the array is read token by token and each top-level
                // object is deserialized on its own, letting counts be reported during the read.
                if (progressNotification != null)
                {
                    var items = new List<TData>(capacity:64);
                    var count = 0;
                    while (jsonReader.Read())
                    {
                        if (jsonReader.TokenType == Newtonsoft.Json.JsonToken.StartObject)
                        {
                            var item = serializer.Deserialize<TData>(jsonReader);
                            items.Add(item!);
                            count++;
                            // The callback fires only after every 256th item. For 600 items it
                            // receives 256 and 512, and the final 88 items are never reported.
                            if (count % 256 != 0) 
                                continue;
                            var notification = progressNotification(count);
                            if (notification == null)
                                continue;
                            await notification;

                            // Cancellation is checked only after an awaited notification, and it
                            // ends the read with a null result instead of an exception.
                            if (cancellationToken.IsCancellationRequested)
                                return null; 
                        }
                    }
                    data = items.ToArray();
                }
                else data = serializer.Deserialize<TData[]>(jsonReader);
                return new Querying.QueryResult2<TData>(data!, totalCount, null!);
            }
            finally
            {
                request.Dispose();
            }
        }
        catch (TaskCanceledException canceledException)
        {
            // Cancellation is logged differently depending on whether it came from the caller's
            // token or from elsewhere, such as an HttpClient timeout, whose inner exception chain
            // is logged too; the exception is then rethrown unchanged.
            if (canceledException.CancellationToken == cancellationToken)
                System.Diagnostics.Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Query '{queryType.Name}' execution cancelled because of external cancellation. Message: {canceledException.Message}");
            else if (canceledException.InnerException != null)
            {
                System.Diagnostics.Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Query '{queryType.Name}' execution cancelled. Message {canceledException.Message}. Inner exception message {canceledException.InnerException.Message}.");
                for (var inner = canceledException.InnerException.InnerException; inner != null; inner = inner.InnerException)
                    System.Diagnostics.Trace.TraceError("  Additional inner exception message " + inner.Message);
            }
            else
                System.Diagnostics.Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Query '{queryType.Name}' execution cancelled. Message {canceledException.Message}");
            throw;
        }
        catch (Exception exception)
        {
            // This also catches and logs the PayloadTooLarge, Unauthorized and status exceptions
            // thrown above, along with their inner exception chain, before rethrowing them.
            System.Diagnostics.Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Query '{queryType.Name}' going to {endpoint} Exception! {exception}");
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                System.Diagnostics.Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Query '{queryType.Name}' (inner exception) {inner}");
            throw;
        }
    }
    /// <summary>
    /// Releases nothing; the HttpClient passed to the constructor is not disposed here.
    /// </summary>
    public void Dispose() { }
}
