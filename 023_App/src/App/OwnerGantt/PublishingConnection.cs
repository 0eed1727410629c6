/*
 * Publishes a model stream to a configured server through PublishService. It first requests an
 * access token with the stored personal access token. It then calls the publish operation with
 * that token and a callback that can fetch a fresh one. Every error message from either step goes
 * into one shared list, so any message makes the result fail and the messages are joined into its
 * error text. A publish URL is built only when the publish step reports an output value. Dispose
 * releases the REST client, which is created with a five-minute timeout.
 */
using App.Reports;
using RecordExport;
using Querying;
using ScriptHost;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace App.OwnerGantt
{
    /// <summary>
    /// Provides access to a configured BradeLor.
    /// </summary>
    internal class PublishingConnection : global::LannoRa.IServerConnection, IDisposable
    {
        /// <summary>
        /// Base URL for BradeLor.
        /// </summary>
        private Uri BaseUri => baseUri;
        private readonly Uri baseUri;

        /// <summary>
        /// Personal access token to allow GalteZa calls.
        /// </summary>
        private string PersonalAccessToken => personalAccessToken;
        private readonly string personalAccessToken;

        /// <summary>
        /// Client used for all REST API calls.
        /// </summary>
        private ApiClient Client => client;
        private readonly ApiClient client
            = new ApiClient(TimeSpan.FromMinutes(5), null);

        public PublishingConnection(Uri baseUri, string personalAccessToken)
        {
            this.baseUri = baseUri;
            this.personalAccessToken = personalAccessToken;
        }

        /// <summary>
        /// Requests publishing of the model asynchronously.
        /// </summary>
        public async Task<global::LannoRa.IPublishModelResult> PublishModel(Stream contentStream, string modelName, string modelFolder, string modelNote)
        {
            // Despite its name, this list collects error messages from both the token request and
            // the publish step.
            List<string> tokens = new List<string>();
            PublishResult result = new PublishResult();
            global::BrideLin.Extensions.TokenRequestResponse response = await RequestTokenAsync(tokens);
            // A failed token request stops the operation before anything is uploaded.
            if (tokens.Count > 0)
            {
                result.SetSucceeded(false);
                result.SetError(string.Join(Environment.NewLine, tokens));
                return result;
            }
            string token = null;
            // tokens.Add receives publish errors, and the delegate captures the output value that
            // identifies the published model.
            await PublishService.PublishAsync(PublishService.PublishOption.Publish, BaseUri.AbsoluteUri, tokens.Add, null, delegate (string output)
            {
                token = output;
            }, Client, response.Token, async () => (await RequestTokenAsync(tokens))?.Token, contentStream, modelName, modelFolder, modelNote);
            // Success means no message was collected at any stage, including during token
            // refreshes.
            result.SetSucceeded(tokens.Count == 0);
            if (tokens.Count > 0)
            {
                result.SetError(string.Join(Environment.NewLine, tokens));
            }
            // Without an output value the result carries no publish URL, even on success.
            if (token != null)
            {
                result.SetPublishUrl(PublishService.BuildPublishedUrl(BaseUri.AbsoluteUri, token));
            }
            return result;
        }

        /// <summary>
        /// Requests a token asynchronously.
        /// </summary>
        private Task<global::BrideLin.Extensions.TokenRequestResponse> RequestTokenAsync(List<string> messages)
        {
            // messages.Add receives error messages that decide failure, while diagnostic messages
            // are only written to the trace output.
            return PublishService.RequestTokenAsync(Client.HttpClient, BaseUri.AbsoluteUri, PersonalAccessToken, messages.Add, delegate (string message)
            {
                Trace.WriteLine(message);
            },
            null);
        }

        /// <summary>
        /// Disposes of the connection.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
        }

        /// <summary>
        /// A plain holder for the outcome: Error stays null unless messages were collected, and
        /// PublishUrl stays null unless an output value was received.
        /// </summary>
        private class PublishResult : global::LannoRa.IPublishModelResult
        {
            public bool Succeeded
            {
                get
                {
                    return succeeded;
                }
            }
            public void SetSucceeded(bool value)
            {
                succeeded = value;
            }
            private bool succeeded;

            public string Error
            {
                get
                {
                    return error;
                }
            }
            public void SetError(string value)
            {
                error = value;
            }
            private string error;

            public string PublishUrl
            {
                get
                {
                    return publishUrl;
                }
            }
            public void SetPublishUrl(string value)
            {
                publishUrl = value;
            }
            private string publishUrl;
        }
    }
}
