/*
 * Sends a command to a remote endpoint as a multipart HTTP POST and turns the JSON reply into a
 * command result. ExecuteAsync writes the command's text parts and streams into form content
 * through ArchiveHelpers, adds a bearer token when one is held, and maps error status codes to
 * exceptions. A 401 reply stores a refreshed token for later calls. Cancellations are logged and
 * end in null or a failed result instead of an exception.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GalteZa.Extensions;
using BrideLin;
using BrideLin.Enum;
using System.Net.Http.Headers;
using System.Text;
using System;

namespace App.Adapters
{
	internal partial class CommandClient : Querying.ICommandExecutor, IDisposable
	{
		private readonly Uri _uri;
		/// <summary>
		/// Not readonly because the refresh callback replaces it after a 401, so every later
		/// request carries the new token.
		/// </summary>
		private string _authToken;
		private readonly Func<Task<string>> _refreshAuthToken;
		private readonly HttpClient _httpClient;
		private readonly Querying.RemoteClientOptions _options;

		public CommandClient(Uri uri, string authToken, Func<Task<string>> refreshAuthToken, HttpClient httpClient, Querying.RemoteClientOptions options)
		{
			_uri = uri;
			_authToken = authToken;
			_refreshAuthToken = refreshAuthToken;
			_httpClient = httpClient;
			_options = options;
		}

		Querying.RemoteClientOptions Options { get { return _options; } }

		/// <summary>
		/// Overload that cannot be cancelled by the caller.
		/// </summary>
		public Task<ICommandResult> ExecuteAsync<T>(T command)
			where T : ICommand
		{
			return ExecuteAsync(command, CancellationToken.None);

		}

		public async Task<ICommandResult> ExecuteAsync<T>(T command, CancellationToken cancellationToken)
			where T : ICommand
		{
			// Commands whose type carries DoesNotWorkRemotely are rejected before any
			// serialization or network work.
			if (typeof(T).GetCustomAttribute<DoesNotWorkRemotelyAttribute>() != null)
				throw new InvalidOperationException($"Cannot use '{typeof(T).Name}' command over HTTP");

			Querying.ArchiveHelpers.Initialize();

			try
			{
				var formData = new MultipartFormDataContent();
				// Text parts become UTF-8 StringContent with their media type; stream parts become
				// StreamContent with the name used as both field name and file name. The returned
				// value is used only as the limit of PayloadTooLargeException.
				var statusCode = await Querying.ArchiveHelpers.WriteObjectWithStreamsAsync(command,
						p => formData.Add(new StringContent(p.Content, Encoding.UTF8, p.MediaType), p.Name),
						r => formData.Add(new StreamContent(r.Stream), r.Name, r.Name),
						Options?.FileHandler, Options?.Strict);

				var requestMessage = new HttpRequestMessage(HttpMethod.Post, _uri) { Content = formData };

				requestMessage.Headers.Accept.Clear();
				requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

				// With a null or whitespace token the request goes out without an Authorization
				// header.
				if (!string.IsNullOrWhiteSpace(_authToken))
					requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
				using (var httpResponse = await _httpClient.SendAsync(requestMessage, cancellationToken))
				{
					// Checks run in the order 413, 401, then any other non-success code; each
					// reads the body, falling back to "[No content]" when Content is null.
					if (httpResponse.StatusCode == System.Net.HttpStatusCode.RequestEntityTooLarge)
					{
						var response = await (httpResponse.Content?.ReadAsStringAsync()) ?? "[No content]";
						throw new Querying.PayloadTooLargeException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. Request Entity Too Large. Response:\n\n{response}", statusCode);
					}
					else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
					{
						// The new token only helps later calls; this call still throws
						// UnauthorizedException, so the caller must retry.
						if (_refreshAuthToken != null)
							_authToken = await _refreshAuthToken();
						var response = await (httpResponse.Content?.ReadAsStringAsync()) ?? "[No content]";
						throw new Querying.UnauthorizedException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. Unauthorized. Response:\n\n{response}");
					}
					else if (!httpResponse.IsSuccessStatusCode)
					{
						var response = await (httpResponse.Content?.ReadAsStringAsync()) ?? "[No content]";
						throw new InvalidOperationException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. Status code: {httpResponse.StatusCode}. Response:\n\n{response}");
					}
					if (httpResponse.Content == null)
						throw new InvalidOperationException($"[{DateTime.UtcNow.ToShortTimeString()}] Failed when sending command '{typeof(T).Name}'. No content in response.");
					var content = await httpResponse.Content.ReadAsStringAsync();
					// Fields missing from the JSON keep their defaults in the private result type.
					var result = JsonConvert.DeserializeObject<MyCommandResult>(content);

					return result;
				}
			}
			// this part is such an interesting mess when cancellation happens
			// you can catch TaskCanceledException here
			// but it can also be thrown inside of the REST API client logic and/or server logic
			// and wrapped into HttpRequestException
			catch (TaskCanceledException canceledEx)
			{
				// Separates the caller's token from other cancellations, such as the HttpClient
				// timeout, which also surfaces as TaskCanceledException. Every branch only logs
				// and then returns null.
				if (canceledEx.CancellationToken == cancellationToken)
				{
					Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled because of external cancellation. Message: {canceledEx.Message}");

				}
				else if (canceledEx.InnerException != null)
				{
					Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled. Message {canceledEx.Message}. Inner exception message {canceledEx.InnerException.Message}.");
					// Starts one level down because the first inner exception is already in the
					// message above.
					for (var innerException = canceledEx.InnerException.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						Trace.TraceError($"  Additional inner exception message {innerException.Message}");
					}
				}
				else
				{
					Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled. Message {canceledEx.Message}");

				}

				return null;

			}
			catch (Exception ex)
			{
				// Any other exception lands here, including the ones thrown above for bad status
				// codes. If the caller has cancelled, it becomes a failed result instead of
				// propagating.
				if (cancellationToken.IsCancellationRequested)
				{
					Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' execution cancelled because of external cancellation. Exception! {ex}");

					return new MyCommandResult
					{
						Succeeded = false,
						Status = RequestStatus.Failed,
						FailureMessage = "Cancellation of action",
					};
				}

				Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' going to {_uri} Exception! {ex}");
				for (var innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
				{
					Trace.TraceError($"[{DateTime.UtcNow.ToShortTimeString()}] Command '{typeof(T).Name}' (inner exception) {innerException}");
				}

				// A bare throw keeps the original stack trace after the whole inner chain has been
				// logged.
				throw;
			}
		}

		/// <summary>
		/// Releases nothing; the shared HttpClient is not disposed here.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Concrete result used both for JSON deserialization and for the failed result built on
		/// cancellation.
		/// </summary>
		[ObfuscationAttribute(Exclude = true)]
		class MyCommandResult : ICommandResult
		{
			public bool Succeeded { get; set; }
			public string FailureMessage { get; set; }
			public RequestStatus Status { get; set; }
			public int? CreatedId { get; set; }
		}
	}
}
