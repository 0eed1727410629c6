using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace App.Resources;

/// <summary>
/// Synchronous text GET/POST over one process-wide HttpClient, with a separate timeout for each
/// call.
/// </summary>
internal class HttpTextClient
{
    private static readonly HttpClient SharedClient = new();

    private readonly TimeSpan _timeout;
    public HttpTextClient(TimeSpan timeSpan)
    {
        _timeout = timeSpan;
    }

    private static HttpClient Client => SharedClient;

    public string Get(string url)
    {
        // The token cancels both the send and the header read; the body read after it has no
        // timeout of its own. A timeout surfaces as an AggregateException from .Result.
        using (CancellationTokenSource cts = new(_timeout))
        {
            using (var response = Client.GetAsync(url, cts.Token).Result)
            {
                using (var actualContent = response.Content)
                {
                    // The body is returned whatever the status code; a non-success response does
                    // not throw.
                    return actualContent.ReadAsStringAsync().Result;
                }
            }
        }
    }

    public string Post(string url, string content, string mediaType)
    {
        using (CancellationTokenSource cts = new(_timeout))
        {
            StringContent actualContent = new(content);
            actualContent.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            using (var response = Client.PostAsync(url, actualContent, cts.Token).Result)
            {
                using (var responseContent = response.Content)
                {
                    return responseContent.ReadAsStringAsync().Result;
                }
            }
        }
    }
}
