/*
 * Talks to a portal's HTTP API to turn a personal access token into an authorization token, and to
 * stage and optionally publish result files. RequestTokenAsync posts to /api/RequestToken and maps
 * each outcome to either a TokenRequestResponse or an error message with a null result.
 * PublishAsync runs a fixed sequence against /api/command and /api/query, tied together by one
 * Guid: stage, read back the staged result's URL, then publish. Results and failures are mostly
 * reported through the delegates the caller passes in, while a null root URL throws.
 */
using Newtonsoft.Json;
using Querying;
using BrideLin;
using BrideLin.Commands;
using BrideLin.DTO;
using BrideLin.Extensions;
using BrideLin.Queries;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ScriptHost
{
    internal static class PublishService
    {
        /// <summary>
        /// Returns null on every failure after writing a message through writeError. Transport
        /// exceptions go to stopWithException when one is given and are rethrown otherwise.
        /// </summary>
        public static async Task<BrideLin.Extensions.TokenRequestResponse> RequestTokenAsync( HttpClient httpClient, string rootUrl, string personalAccessToken, Action<string> writeError, Action<string> writeInternalError, Action<Exception> stopWithException )
        {

            if ( rootUrl == null )
                throw new ArgumentNullException( nameof( rootUrl ) );

            // Trailing slashes are removed so appending "/api/RequestToken" cannot produce a
            // double slash. For example, "root//" becomes "root/api/RequestToken".
            rootUrl = rootUrl.TrimEnd('/');

            var json = JsonConvert.SerializeObject( new TokenRequest<string>( personalAccessToken, UserAuthPurpose.ApiToken ), Formatting.None );

            using ( HttpContent content = new StringContent( json, Encoding.UTF8, "application/json" ) )
            {
                var fullPath = rootUrl + "/api/RequestToken";

                var request = new HttpRequestMessage( HttpMethod.Post, fullPath ) 
                { 
                    Content = content 
                };

                try
                {
                    using ( var response = await httpClient.SendAsync( request ) )
                    {
                        var statusCode = response.StatusCode;

                        switch ( statusCode )
                        {
                            case HttpStatusCode.OK:
                                {
                                    var responseJson = await response.Content?.ReadAsStringAsync();

                                    try
                                    {
                                        var result = JsonConvert.DeserializeObject<BrideLin.Extensions.TokenRequestResponse>( responseJson );

                                        // A 200 response without a usable token is still a
                                        // failure. The raw JSON and the expected property names go
                                        // to the internal log so the mismatch can be diagnosed.
                                        if ( string.IsNullOrWhiteSpace( result.Token ) )
                                        {
                                            writeError( "Could not get authorization token." );
                                            writeInternalError( "Could not get authorization token." );

                                            writeInternalError( "Returned JSON from server when attempting to get authorization token: " + ( string.IsNullOrWhiteSpace( responseJson ) ? "[None]" : responseJson ) );

                                            var properties = typeof( BrideLin.Extensions.TokenRequestResponse ).GetProperties();

                                            writeInternalError( $"Attempted to deserialize to structure '{typeof( BrideLin.Extensions.TokenRequestResponse ).Name}' with properties '{string.Join( ", ", properties.Select( i => i.Name ) )}'" );

                                            return null;
                                        }

                                        return result;
                                    }
                                    catch ( Exception ex )
                                    {
                                        writeError( "There was a problem parseing the request token ticket response. Message: " + ex.Message );
                                        return null;
                                    }
                                }
                            // The server answers a rejected access token with BadRequest, so that
                            // is the message shown for it.
                            case HttpStatusCode.BadRequest:
                                {
                                    writeError( "Could not authenticate against Dorvetec Portal. The given Personal Access Token is either not correct, expired, or revoked." );
                                    return null;
                                }
                            case HttpStatusCode.NotFound:
                                {
                                    writeError( "Server reported it could not find the endpoint '" + fullPath + "'. Make sure the File -> Settings -> Dorvetec Portal URL is set correctly." );
                                    return null;
                                }
                            case HttpStatusCode.Unauthorized:
                                {
                                    writeError( "Could not get authorization token. Unable to authorize the current user on Dorvetec Portal." );
                                    return null;
                                }
                            default:
                                {
                                    writeError( $"There was a problem communicating with Dorvetec Portal to retrieve an authorization code. Status code: {statusCode}" );
                                    return null;
                                }
                        }
                    }
                }
                catch ( Exception exceptionFromGetAuthToken )
                {
                    // A DNS failure surfaces only as inner exception text. It is matched by that
                    // text so it gets the same wrong-URL message as a 404.
                    if ( exceptionFromGetAuthToken.InnerException?.Message.Contains("The remote name could not be resolved:") ?? false )
                    {
                        writeError( "Server reported it could not find the endpoint '" + fullPath + "'. Make sure the File -> Settings -> Dorvetec Portal URL is set correctly." );
                    }
                    else
                    {
                        writeError( "There was a problem communicating with the server to retrieve an authorization code. Message: " + exceptionFromGetAuthToken.Message );
                    }

                    writeInternalError( "Exception from getting auth token" );
                    
                    // With a stopWithException handler the exception is handed over and null is
                    // returned. Without one, the bare throw rethrows it with its original stack.
                    if ( stopWithException != null )
                        stopWithException( exceptionFromGetAuthToken );
                    else
                        throw;

                    return null;
                }
            }

        } // RequestTokenAsync()

        /// <summary>
        /// Stage the given results and, when requested, publish them
        /// </summary>
        public static async Task PublishAsync( PublishOption option, string rootUrl, Action<string> writeError, Action<string> writePublishUrl, Action<string> writeSucceededPublish, ApiClient factory, string personalAccessToken, Func<Task<string>> getToken, Stream fileStream, string modelToPublish, string publishName, string publishDescription )
        {
            // Steps run in order, and a failure in any of them writes an error and returns, so
            // later steps never run on a failed stage. writeError is called directly and must not
            // be null. writePublishUrl and writeSucceededPublish may be null.
            if ( rootUrl == null )
            {
                throw new ArgumentNullException( nameof( rootUrl ) );
            }

            rootUrl = rootUrl.TrimEnd( '/' );

            // RelativeOrAbsolute also accepts relative strings, so a root such as "portal" passes
            // this check as "portal/api/command".
            if ( !Uri.TryCreate( rootUrl + "/api/command", UriKind.RelativeOrAbsolute, out var commandUrl ) )
            {
                writeError( "The URL " + rootUrl + " is not valid" );
                return;
            }

            if ( !Uri.TryCreate( rootUrl + "/api/query", UriKind.RelativeOrAbsolute, out var queryUrl ) )
            {
                writeError( "The URL " + rootUrl + " is not valid" );
                return;
            }

            // The same Guid is the staging command's Id, the query's UniqueId and the publish
            // command's StagedId. All three steps depend on it matching.
            var publishId = Guid.NewGuid(); // called the staged id

            // Each client lives only for its own step and is disposed before the next one starts.
            using ( var stageCommand = factory.CreateCommandClient( commandUrl, personalAccessToken, getToken, null ) )
            {
                var command = new StageUploadedResults()
                {
                    Id          = publishId,
                    PublishName = publishName,
                    PublishDescription = publishDescription ?? string.Empty,
                    ModelToPublish = modelToPublish,
                    FileStream = fileStream
                };

                // The file stream is sent with the stage command but never disposed here, so the
                // caller keeps ownership of it.
                var stageResponse = await stageCommand.ExecuteAsync( command );

                if ( !stageResponse.Succeeded )
                {
                    writeError( "There was a problem staging files for publishing. Failure message: " + ( stageResponse.FailureMessage ?? "[None]" ) );
                    return;
                }
            }

            using ( var query = factory.CreateStreamClient( queryUrl, personalAccessToken, getToken ) )
            {
                using ( var response = await query.ExecuteAsync<StagedPlanResultDTO>( new GetStagedPlanResultsByGuid() { UniqueId = publishId } ) )
                {
                    // When Items is null the comparison is false, so a null list and an empty list
                    // both take the error path. Only the first item's URL is reported.
                    if ( response.Items?.Length > 0 )
                    {
                        var item = response.Items[0];
                        writePublishUrl?.Invoke( item.PublishUrl );
                    }
                    else
                    {
                        writeError( "There was an unknown problem getting the result of the staged file for publishing." );
                        return;
                    }
                }
            }

            // With Skip the staged results and their URL remain, but the publish command is never
            // sent.
            if ( option == PublishOption.Skip )
            {
                return;
            }

            using ( var publishCommand = factory.CreateCommandClient( commandUrl, personalAccessToken, getToken, null ) )
            {
                // Name, description and model repeat the staging values, with the same
                // null-to-empty default for the description.
                var command = new PublishUploadedResults()
                {
                    StagedId = publishId,
                    PublishPlanOptions = new PublishPlanResultsOptions()
                    {
                        ModelToPublish = modelToPublish,
                        PublishName = publishName,
                        PublishDescription = publishDescription ?? string.Empty
                    }
                };

                var publishResponse = await publishCommand.ExecuteAsync( command );

                if ( publishResponse.Succeeded )
                {
                    // The reported id is read from the command's options object after execution,
                    // not from the response.
                    writeSucceededPublish?.Invoke( command.PublishPlanOptions.PublishId );
                }
                else
                {
                    writeError( "There was a problem publishing. Failure message: " + ( publishResponse.FailureMessage ?? "[None]" ) );
                }
            }

        } // PublishAsync()

        /// <summary>
        /// Trims trailing slashes and appends publishName unencoded. For example, "root/" with
        /// "Plan" gives "root/Published/ByName/Plan".
        /// </summary>
        public static string BuildPublishedUrl( string rootUrl, string publishName )
        {
            if ( rootUrl == null )
            {
                throw new ArgumentNullException( nameof( rootUrl ) );
            }

            rootUrl = rootUrl.TrimEnd( '/' );

            return rootUrl + "/Published/ByName/" + publishName;
        }

        /// <summary>
        /// Controls whether PublishAsync stops after staging. Skip is 0, so a default PublishOption
        /// means staging only.
        /// </summary>
        public enum PublishOption
        {
            Skip = 0,
            Publish = 1
        }

    } // PublishService
}
