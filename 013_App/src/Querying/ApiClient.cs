/*
 * Builds one HttpClient through a private DI container and hands it to the command and stream
 * clients it creates. Disposing it disposes both the HttpClient and the container, which ends
 * every client created from it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Polly;

namespace Querying
{
	internal class ApiClient : IDisposable
	{
		private const string ClientName = "Standard";
		private readonly HttpClient _httpClient;
		private readonly ServiceProvider _serviceProvider;

		public ApiClient(TimeSpan? timeout = default, object httpClient = null)
		{
			var services = new ServiceCollection();

			// Up to 5 retries on transient errors; Polly numbers attempts 1 to 5, giving waits of
			// 500, 1000, 2000, 4000 and 8000 ms.
			services.AddHttpClient(ClientName)
			.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
			{
				UseDefaultCredentials = true
			})
			.AddTransientHttpErrorPolicy(p => p.WaitAndRetryAsync(5, i => TimeSpan.FromMilliseconds(250 * Math.Pow(2, i))));

			_serviceProvider = services.BuildServiceProvider();

			var factory = Services.GetRequiredService<IHttpClientFactory>();

			// A value that is not an HttpClient is ignored and the factory client is used; a
			// supplied client gets no retry policy.
			_httpClient = httpClient as HttpClient ?? factory.CreateClient(ClientName);
			if (!timeout.HasValue)
				timeout = TimeSpan.FromSeconds(200);
			// Setting Timeout throws once a client has sent a request; the error is ignored and
			// the client keeps its timeout.
			try
			{
				HttpClient.Timeout = timeout.Value;
			}
			catch
			{
				;
			}
		}

		public HttpClient HttpClient { get { return _httpClient; } }

		private ServiceProvider Services { get { return _serviceProvider; } }

		public App.Adapters.CommandClient CreateCommandClient(Uri uri, string authToken, Func<Task<string>> refreshAuthToken = null, RemoteClientOptions options = null)
		{
			return new App.Adapters.CommandClient(uri, authToken, refreshAuthToken, HttpClient, options);
		}

		public App.Adapters.HttpQueryClient CreateStreamClient(Uri uri, string authToken, Func<Task<string>> refreshAuthToken = null)
		{
			return new App.Adapters.HttpQueryClient(uri, authToken, refreshAuthToken, HttpClient);
		}

		public void Dispose()
		{
			HttpClient.Dispose();
			Services.Dispose();
		}
	}
}
