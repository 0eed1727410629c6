/*
 * Builds one HttpClient for talking to the server and hands it to every command and query client
 * it creates. The constructor sets up a private service provider with a named client that uses
 * default credentials and retries transient errors; a caller-supplied HttpClient is used in its
 * place when one is given. The client and provider live as long as this object, and Dispose
 * releases both.
 */
using App.Tables.Columns;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RecordExport
{
    class ServerClient : IDisposable
    {
        const string StandardHttpClient = "Standard";

        public ServerClient(TimeSpan? timeSpan = null, object? httpClient = null)
        {
            var serviceCollection = new ServiceCollection();
            // Polly numbers retries from 1, so the up to five waits are 500, 1000, 2000, 4000 and
            // 8000 ms. This policy applies only to clients made by the factory, not to one passed
            // in.
            serviceCollection
                .AddHttpClient(StandardHttpClient)
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler {
                    UseDefaultCredentials = true
                })
                .AddTransientHttpErrorPolicy(pb => pb.WaitAndRetryAsync(5, retry => TimeSpan.FromMilliseconds(250 * Math.Pow(2, retry))));

            _serviceProvider = serviceCollection.BuildServiceProvider();

            var httpClientFactory = _serviceProvider.GetRequiredService<IHttpClientFactory>();

            // The parameter is typed object, so anything that is not an HttpClient, null included,
            // falls back to the factory client.
            _httpClient = httpClient as HttpClient ?? httpClientFactory.CreateClient(StandardHttpClient);

            // Set a reasonable HTTP timeout before returning.

            if (timeSpan == null) {
                timeSpan = TimeSpan.FromSeconds(200.0);
            }

            try {
                GetHttpClient().Timeout = timeSpan.Value;
            }
            catch {
                // Some HttpClients might not permit this to be set (like when passing a custom client in from out of process)
            }
        }

        public HttpClient GetHttpClient()
        {
            return _httpClient;
        }

        ServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
        }

        public CommandClient CreateCommandClient(Uri serverEndpoint, string? authToken, Func<Task<string>>? refreshAuthToken = null, ClientOptions? options = null)
        {
            return new CommandClient(serverEndpoint, authToken, refreshAuthToken, GetHttpClient(), options);
        }

        public QueryClient CreateCommandClient(Uri serverEndpoint, string? authToken, Func<Task<string>>? refreshAuthToken = null)
        {
            return new QueryClient(serverEndpoint, authToken, refreshAuthToken, GetHttpClient());
        }

        public void Dispose()
        {
            // Disposes the HttpClient even when the caller passed it in, so command and query
            // clients made here can no longer send afterwards.
            GetHttpClient().Dispose();
            ServiceProvider.Dispose();

            return;
        }

        readonly HttpClient _httpClient;
        readonly ServiceProvider _serviceProvider = default!;
    }
}
