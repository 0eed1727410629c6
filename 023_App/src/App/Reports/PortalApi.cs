/*
 * Talks to a web portal over HTTP in three ways: it trades a personal access token for an
 * authorization token, it stages an uploaded file and can then publish it, and it builds the
 * browse URL of a published item by name. Each method trims trailing slashes from the root URL
 * before adding routes, so "root/" and "root" give the same endpoints. Most failures go to the
 * caller's OnError callback, and the method then returns null or stops early. Publishing hangs on
 * one Guid: the file is staged under it, the staged record is queried by it, and then it is
 * published.
 */
using Newtonsoft.Json;
using BrideLin;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BrideLin.Commands;
using BrideLin.Queries;
using BrideLin.DTO;
using BrideLin.Extensions;
using App.Tables.Columns;
using RecordExport;

namespace App.Reports
{
	static class PortalApi
	{
		/// <summary>
		/// StageOnly stops after the publish URL has been reported; StageAndPublish also sends the
		/// publish command.
		/// </summary>
		public enum PublishMode
		{
			StageOnly,
			StageAndPublish
		}

		#region AUTHORIZATION STUFF
		/// <summary>
		/// Posts the access token and purpose as JSON to root/api/RequestToken. It returns the
		/// deserialized response only when its Token is non-blank, and any other outcome yields
		/// null. OnError and OnStatus are called without null checks, so the caller must supply
		/// them. OnException may be null, and then exceptions are rethrown.
		/// </summary>
		public static async Task<TokenRequestResponse> RequestTokenAsync( HttpClient Client, string rootUrl, string PersonalAccessToken, Action<string> OnError, Action<string> OnStatus, Action<Exception> OnException )
		{
			if ( rootUrl == null )
			{
				throw new ArgumentNullException( nameof( rootUrl ) );
			}
			rootUrl = rootUrl.TrimEnd( '/' );

			var obj = new
			{
				Key = PersonalAccessToken,
				AuthorizationPurpose = BrideLin.UserAuthPurpose.WebInterface
			};
			string objStr = JsonConvert.SerializeObject( obj );
			using ( var content = new StringContent( objStr, Encoding.UTF8, "application/json" ) )
			{
				string requestApiRoute = null;
				try
				{
					requestApiRoute = $"{rootUrl}/api/RequestToken";
#pragma warning disable CA2000 // Dispose objects before losing scope
					// The content belongs to the enclosing using block, which is why the dispose
					// warning is turned off for this request.
					var request = new HttpRequestMessage( HttpMethod.Post, requestApiRoute )
					{
						Content = content,
					};
#pragma warning restore CA2000 // Dispose objects before losing scope
					using ( var response = await Client.SendAsync( request ) )
					{
						switch ( response.StatusCode )
						{
							case System.Net.HttpStatusCode.OK:
								var returnStr = await ( response.Content?.ReadAsStringAsync() );
								try
								{
									var tokenResponseObj = JsonConvert.DeserializeObject<TokenRequestResponse>( returnStr );
									// A blank token usually means the server's JSON did not match
									// this type, so the raw reply and the expected property names
									// are sent to status output to help diagnose it.
									if ( string.IsNullOrWhiteSpace( tokenResponseObj.Token ) )
									{
										OnError( "Could not get authorization token." );
										OnStatus( "Could not get authorization token." );
										OnStatus( "Returned JSON from server when attempting to get authorization token: " + ( string.IsNullOrWhiteSpace( returnStr ) ? "[None]" : returnStr ) );
										OnStatus( "Attempted to deserialize to structure '" + ( typeof( TokenRequestResponse ).Name ) + "' with properties '" + string.Join( ", ", typeof( TokenRequestResponse ).GetProperties().Select( x => x.Name ) ) + "'" );
										return null;
									}
									return tokenResponseObj;
								}
								catch ( Exception e )
								{
									OnError( "There was a problem parseing the request token ticket response. Message: " + e.Message );
									return null;
								}
							// A 400 means the access token was rejected, and a 404 points at a
							// wrong portal URL setting.
							case System.Net.HttpStatusCode.BadRequest:
								OnError( "Could not authenticate against Dorvetec Portal. The given Personal Access Token is either not correct, expired, or revoked." );
								return null;
							case System.Net.HttpStatusCode.NotFound:
								OnError( $"Server reported it could not find the endpoint '{requestApiRoute}'. Make sure the File -> Settings -> Dorvetec Portal URL is set correctly." );
								return null;
							case System.Net.HttpStatusCode.Unauthorized:
								OnError( "Could not get authorization token. Unable to authorize the current user on Dorvetec Portal." );
								return null;
							// Forbidden, PaymentRequired and any unlisted code all get the generic
							// message with the status code.
							case System.Net.HttpStatusCode.Forbidden:
							case System.Net.HttpStatusCode.PaymentRequired:
							default:
								OnError( $"There was a problem communicating with Dorvetec Portal to retrieve an authorization code. Status code: {response.StatusCode}" );
								return null;
						}
					}
				}
				catch ( Exception e )
				{
					// A host that cannot be resolved shows up only in the inner exception's
					// message, and it gets the same URL-setting hint as a 404.
					if ( e.InnerException?.Message.Contains( "The remote name could not be resolved:" ) ?? false )
					{
						OnError( $"Server reported it could not find the endpoint '{requestApiRoute}'. Make sure the File -> Settings -> Dorvetec Portal URL is set correctly." );
					}
					else
					{
						OnError( "There was a problem communicating with the server to retrieve an authorization code. Message: " + e.Message );
					}
					OnStatus( "Exception from getting auth token" );
					// With a handler, the exception is passed on and null is returned. Without
					// one, it is rethrown after OnError and OnStatus have run.
					if ( OnException != null )
					{
						OnException( e );
					}
					else
					{
						throw;
					}
					return null;
				}
			}
		}
		#endregion

		#region Publish Results

		/// <summary>
		/// Runs up to three phases in order, each with its own client that is disposed before the
		/// next phase starts: stage, query the staged record for its URL, then publish if asked. A
		/// failure in any phase calls OnError and returns, so later phases never run. FileStream is
		/// read during staging but is not disposed here.
		/// </summary>
		public static async Task PublishUploadedFilesAsync( PublishMode PublishMode, string rootUrl, Action<string> OnError, Action<string> OnPublishUrl, Action<string> OnPublished, ServerClient ExecutorFactory, string AuthToken, Func<Task<string>> TokenProvider, Stream FileStream, string ModelToPublish, string PublishName, string PublishDescription )
		{
			if ( rootUrl == null )
			{
				throw new ArgumentNullException( nameof( rootUrl ) );
			}
			rootUrl = rootUrl.TrimEnd( '/' );

			// Both endpoint URIs are checked before any request is sent. RelativeOrAbsolute also
			// accepts strings that are not absolute URLs.
			if ( !Uri.TryCreate( rootUrl + "/api/command", UriKind.RelativeOrAbsolute, out var commandUri ) ||
				!Uri.TryCreate( rootUrl + "/api/query", UriKind.RelativeOrAbsolute, out var queryUri ) )
			{
				OnError( $"The URL {rootUrl} is not valid" );
				return;
			}

			// This new Guid is the only link between the staging, query and publish phases.
			Guid guidForPublishing = Guid.NewGuid();

			using ( CommandClient commandClient = ExecutorFactory.CreateCommandClient( commandUri, AuthToken, TokenProvider, null ) )
			{
				var command = new StageUploadedResults()
				{
					Id = guidForPublishing,
					PublishName = PublishName,
					PublishDescription = PublishDescription ?? string.Empty,
					ModelToPublish = ModelToPublish,
					FileStream = FileStream
				};

				var commandResult = await commandClient.ExecuteAsync( command );
				if ( !commandResult.Succeeded )
				{
					OnError( "There was a problem staging files for publishing. Failure message: " + ( commandResult.FailureMessage ?? "[None]" ) );
					return;
				}
			}

			using ( QueryClient queryClient = ExecutorFactory.CreateCommandClient( queryUri, AuthToken, TokenProvider ) )
			{
				var getStagedResultsByGuidQuery = new GetStagedPlanResultsByGuid()
				{
					UniqueId = guidForPublishing
				};
				using ( var result = await queryClient.ExecuteAsync<StagedPlanResultDTO>( getStagedResultsByGuidQuery ) )
				{
					// Only the first staged item is used. A null or empty result counts as a
					// failure.
					if ( result.GetItems() != null && result.GetItems().Length > 0 )
					{
						var stagedResult = result.GetItems()[0];
						// The URL is reported before publishing starts, so in StageAndPublish it
						// is still reported even if publishing later fails.
						OnPublishUrl?.Invoke( stagedResult.PublishUrl );
					}
					else
					{
						OnError( "There was an unknown problem getting the result of the staged file for publishing." );
						return;
					}
				}
			}

			if ( PublishMode == PublishMode.StageAndPublish )
			{
				using ( CommandClient commandClient = ExecutorFactory.CreateCommandClient( commandUri, AuthToken, TokenProvider, null ) )
				{
					var publishResultsCommand = new PublishUploadedResults()
					{
						StagedId = guidForPublishing
					};
					publishResultsCommand.PublishPlanOptions = new PublishPlanResultsOptions()
					{
						ModelToPublish = ModelToPublish,
						PublishName = PublishName,
						PublishDescription = PublishDescription ?? string.Empty
					};

					var result = await commandClient.ExecuteAsync( publishResultsCommand );
					if ( result.Succeeded )
					{
						// PublishId is read from the options object after the command has run.
						OnPublished?.Invoke( publishResultsCommand.PublishPlanOptions.PublishId );
					}
					else
					{
						OnError( "There was a problem publishing. Failure message: " + ( result.FailureMessage ?? "[None]" ) );
						return;
					}
				}
			}
		}

		/// <summary>
		/// Joins the trimmed root and the name as given, without URL encoding. For example, "root/"
		/// and "Plan" give "root/Published/ByName/Plan".
		/// </summary>
		public static string BuildPublishedByNameUrl( string rootUrl, string publishName )
		{
			if ( rootUrl == null )
			{
				throw new ArgumentNullException( nameof( rootUrl ) );
			}
			rootUrl = rootUrl.TrimEnd( '/' );
			return rootUrl + "/Published/ByName/" + publishName;
		}
		#endregion
	}
}
