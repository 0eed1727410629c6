/*
 * Sends query objects to one HTTP endpoint as multipart POSTs and turns the replies into paged
 * results. Typed callers go through the generic path; ExecuteUntypedAsync finds the item type from
 * the query's IQuery<> interface and calls the attribute-marked generic method by reflection.
 * SendAsync posts the request, maps failure status codes to exceptions and reads the body in one
 * of two ways: a zip bundle, or a JSON array read in one pass or object by object with progress
 * callbacks. The bearer token is shared state that a 401 reply replaces through the refresh
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Reports;
using RecordExport;
using Microsoft.Extensions.Http;
using Newtonsoft.Json;
using Polly;
using BrideLin;

namespace App.Tables.Columns
{
	internal partial class QueryClient : ApiClientBase, IDisposable
	{
		private readonly Uri _endpoint;

		/// <summary>
		/// Not readonly: a 401 reply replaces it, so only requests sent after that carry the new
		/// token.
		/// </summary>
		private string _authToken;

		/// <summary>
		/// Optional; when null, a 401 reply throws without changing the token.
		/// </summary>
		private readonly Func<Task<string>> _refreshAuthToken;

		/// <summary>
		/// Supplied by the caller; Dispose below is empty, so this class never disposes it.
		/// </summary>
		private readonly HttpClient _httpClient;

		/// <summary>
		/// The first public instance method that carries QueryMethodAttribute, looked up once here;
		/// First throws InvalidOperationException if no such method exists.
		/// </summary>
		private readonly MethodInfo _queryMethod;

		public QueryClient(Uri endpoint, string authToken, Func<Task<string>> refreshAuthToken, HttpClient httpClient)
		{
			this._endpoint = endpoint;
			this._authToken = authToken;
			this._refreshAuthToken = refreshAuthToken;
			this._httpClient = httpClient;
			this._queryMethod = ((IEnumerable<MethodInfo>)GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)).ToArray<MethodInfo>().First((MethodInfo method) => method.GetCustomAttributes(typeof(QueryMethodAttribute), inherit: true).Length != 0);
		}

		public Task<PagedResult<object>> ExecuteUntypedAsync(object query)
		{
			return this.ExecuteUntypedAsync(query, CancellationToken.None, (Func<int, Task>)null);
		}

		public Task<PagedResult<object>> ExecuteUntypedAsync(object query, CancellationToken cancellationToken)
		{
			return this.ExecuteUntypedAsync(query, cancellationToken, (Func<int, Task>)null);
		}

		public async Task<PagedResult<object>> ExecuteUntypedAsync(object query, CancellationToken cancellationToken, Func<int, Task> progressNotification)
		{
			Type dataType = null;
			// The last matching IQuery<> interface wins; dataType stays null if the query
			// implements none.
			foreach (Type queryInterface in query.GetType().GetInterfaces())
			{
				if (queryInterface.IsGenericType && queryInterface.GetGenericTypeDefinition() == typeof(IQuery<>))
				{
					dataType = queryInterface.GetGenericArguments()[0];
				}
			}
			// The call gets the query, token and callback in that order, and its result is treated
			// as a Task<PagedResult<dataType>>.
			object invoked = this._queryMethod.MakeGenericMethod(new Type[] { dataType }).Invoke(this, new object[] { query, cancellationToken, progressNotification });
			Task task = invoked as Task;
			await task;
			Type resultType = typeof(PagedResult<>).MakeGenericType(new Type[] { dataType });
			// Task<T> can't be cast to a typed Task here, so Result is read by reflection after
			// the await has finished.
			object result = typeof(Task<>).MakeGenericType(new Type[] { resultType }).GetProperty("Result").GetValue(task);
			if (result == null)
				return null;
			// AsUntyped is found by name, so renaming it in PagedResult breaks this call.
			return resultType.GetMethod("AsUntyped").Invoke(result, null) as PagedResult<object>;
		}

		public Task<PagedResult<TData>> ExecuteAsync<TData>(IQuery<TData> query)
		{
			return this.ExecuteAsync<TData>(query, CancellationToken.None, (Func<int, Task>)null);
		}

		public Task<PagedResult<TData>> ExecuteAsync<TData>(IQuery<TData> query, CancellationToken cancellationToken)
		{
			return this.ExecuteAsync<TData>(query, cancellationToken, (Func<int, Task>)null);
		}

		private async Task<PagedResult<TData>> SendAsync<TData>(IQuery<TData> query, CancellationToken cancellationToken, Func<int, Task> progressNotification)
		{
			Type queryType = query.GetType();
			// Queries marked this way fail before anything is logged or sent.
			if (queryType.GetCustomAttribute(typeof(DoesNotWorkRemotelyAttribute)) != null)
			{
				throw new InvalidOperationException("Cannot use '" + queryType.Name + "' query over HTTP");
			}
			Console.WriteLine("[" + DateTime.UtcNow.ToShortTimeString() + "] Executing query '" + queryType.Name + "':\n" + FileInfoJsonSerializer.SerializeToJson<IQuery<TData>>(query));
			ApiPayloads.DisableSsl3();
			try
			{
				MultipartFormDataContent content = new MultipartFormDataContent();
				int payloadSize = 0;
				// Each part becomes one string section, named by its kind; payloadSize adds up the
				// name lengths and is passed to StatusCodeException on a 413 reply.
				ApiPayloads.WriteResponseParts(query, part =>
				{
					payloadSize += part.GetName().Length;
					content.Add(new StringContent(part.GetName(), Encoding.UTF8, part.GetContentType()), part.GetKind());
				});
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, this._endpoint) { Content = content })
				{
					request.Headers.Accept.Clear();
					request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					if (!string.IsNullOrWhiteSpace(this._authToken))
					{
						request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this._authToken);
					}
					using (HttpResponseMessage response = await this._httpClient.SendAsync(request, cancellationToken))
					{
						// 413 and 401 are checked before the general success check so they get
						// their own exception types.
						if (response.StatusCode == HttpStatusCode.RequestEntityTooLarge)
						{
							string body = await response.Content?.ReadAsStringAsync() ?? "[No content]";
							throw new StatusCodeException("[" + DateTime.UtcNow.ToShortTimeString() + "] Failed when sending query '" + queryType.Name + "'. Request Entity Too Large. Response:\n\n" + body, payloadSize);
						}
						if (response.StatusCode == HttpStatusCode.Unauthorized)
						{
							// The token is refreshed and stored, but this request is not retried;
							// the exception still reaches the caller.
							if (this._refreshAuthToken != null)
								this._authToken = await this._refreshAuthToken();
							string body = await response.Content?.ReadAsStringAsync() ?? "[No content]";
							throw new UnauthorizedException("[" + DateTime.UtcNow.ToShortTimeString() + "] Failed when sending query '" + queryType.Name + "'. Unauthorized. Response:\n\n" + body);
						}
						if (!response.IsSuccessStatusCode)
						{
							string body = await response.Content?.ReadAsStringAsync() ?? "[No content]";
							throw new InvalidOperationException(string.Format("[{0}] Failed when sending query '{1}'. Status code: {2}. Response:\n\n{3}", DateTime.UtcNow.ToShortTimeString(), queryType.Name, response.StatusCode, body));
						}
						// 204 counts as success, so it is handled after the failure checks and
						// gives a result with null items, count and bundle.
						if (response.StatusCode == HttpStatusCode.NoContent)
						{
							return new PagedResult<TData>(null, null, null);
						}
						int? totalCount = null;
						// The first header value that parses wins; with NumberStyles.Any and
						// invariant culture, "1,234" gives 1234.
						if (response.Headers.TryGetValues("Dorvetec.Portal.QueryResult.TotalCount", out IEnumerable<string> values))
						{
							foreach (string value in values)
							{
								if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out int parsed))
								{
									totalCount = parsed;
									break;
								}
							}
						}
						if (response.Content.Headers.ContentType.MediaType == "application/zip")
						{
							// The bundle becomes the result's disposable, so disposing the
							// PagedResult disposes the bundle.
							ApiPayloads.ResultBundle<TData> bundle = await ApiPayloads.ReadZipArchiveAsync<TData>(await response.Content.ReadAsStreamAsync());
							TData[] bundleItems = bundle?.GetItems()?.ToArray();
							return new PagedResult<TData>(bundleItems, totalCount, bundle);
						}
						using (Stream stream = await response.Content.ReadAsStreamAsync())
						using (StreamReader streamReader = new StreamReader(stream))
						using (JsonTextReader jsonReader = new JsonTextReader(streamReader))
						{
							JsonSerializer serializer = new JsonSerializer();
							serializer.Converters.Add(new ColorJsonConverter());
							TData[] items = null;
							// With a callback, objects are read one at a time so progress can be
							// reported; without one, the array is read in a single call.
							if (progressNotification != null)
							{
								List<TData> list = new List<TData>(64);
								int count = 0;
								while (jsonReader.Read())
								{
									if (jsonReader.TokenType == JsonToken.StartObject)
									{
										// Deserialize leaves the reader on the object's end, so
										// nested objects are not counted as separate items.
										list.Add(serializer.Deserialize<TData>(jsonReader));
										count++;
										// The callback fires every 256 items, so 600 items give
										// calls with 256 and 512 and none for the last 88.
										if (count % 256 == 0)
										{
											Task notification = progressNotification(count);
											if (notification != null)
											{
												await notification;
												// Cancellation is checked only after an awaited
												// notification; a cancelled read returns null
												// instead of a result.
												if (cancellationToken.IsCancellationRequested)
												{
													return null;
												}
											}
										}
									}
								}
								items = list.ToArray();
							}
							else
							{
								items = serializer.Deserialize<TData[]>(jsonReader);
							}
							return new PagedResult<TData>(items, totalCount, null);
						}
					}
				}
			}
			catch (TaskCanceledException ex)
			{
				// Tells a cancellation from the caller's token apart from other ones, such as an
				// HttpClient timeout, which carry their cause in InnerException.
				if (ex.CancellationToken == cancellationToken)
				{
					Trace.TraceError("[" + DateTime.UtcNow.ToShortTimeString() + "] Query '" + queryType.Name + "' execution cancelled because of external cancellation. Message: " + ex.Message);
				}
				else if (ex.InnerException != null)
				{
					Trace.TraceError("[" + DateTime.UtcNow.ToShortTimeString() + "] Query '" + queryType.Name + "' execution cancelled. Message " + ex.Message + ". Inner exception message " + ex.InnerException.Message + ".");
					for (Exception inner = ex.InnerException.InnerException; inner != null; inner = inner.InnerException)
					{
						Trace.TraceError("  Additional inner exception message " + inner.Message);
					}
				}
				else
				{
					Trace.TraceError("[" + DateTime.UtcNow.ToShortTimeString() + "] Query '" + queryType.Name + "' execution cancelled. Message " + ex.Message);
				}
				// All catches log and rethrow with throw, which keeps the stack trace; this catch
				// must come before the general one or it would never run.
				throw;
			}
			catch (Exception ex)
			{
				// This also catches the status-code exceptions thrown above, so they are logged
				// before they propagate.
				Trace.TraceError(string.Format("[{0}] Query '{1}' going to {2} Exception! {3}", DateTime.UtcNow.ToShortTimeString(), queryType.Name, this._endpoint, ex));
				for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
				{
					Trace.TraceError(string.Format("[{0}] Query '{1}' (inner exception) {2}", DateTime.UtcNow.ToShortTimeString(), queryType.Name, inner));
				}
				throw;
			}
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Marks the method that the constructor stores in _queryMethod.
		/// </summary>
		[AttributeUsage(AttributeTargets.Method)]
		private sealed class QueryMethodAttribute : Attribute
		{
		}

		/// <summary>
		/// Reads colors from JSON text; writing is not supported.
		/// </summary>
		private class ColorJsonConverter : JsonConverter
		{
			public override bool CanRead
			{
				get
				{
					return true;
				}
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.String)
				{
					string text = reader.Value?.ToString() ?? string.Empty;
					// Only six-digit hex text is accepted; with no alpha digits the color is opaque.
					// Other values give null.
					if (text.Length == 6)
					{
						// Convert.ToInt32 throws FormatException for six characters that are not
						// hex; "FF8000" gives red 255, green 128 and blue 0.
						return Color.FromArgb(255, Color.FromArgb(Convert.ToInt32(text, 16)));
					}
				}
				return null;
			}

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(Color);
			}
		}
	}
}
