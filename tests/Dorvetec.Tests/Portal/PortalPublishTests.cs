extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BrideLin.DTO;
using BrideLin.Queries;
using DorvetecApp::App.OwnerGantt;
using DorvetecApp::Querying;
using DorvetecApp::ScriptHost;
using Portal;
using Xunit;

namespace Dorvetec.Tests.Portal
{
    /// <summary>
    /// Publishing a model's results through the App's portal connection, over HTTP to the portal stand-in on
    /// 127.0.0.1: token, staged upload, staged result read back, publish.
    /// </summary>
    public class PortalPublishTests
    {
        static string FreeRoot()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        [Fact]
        public void A_published_model_is_staged_with_its_file_and_published_under_its_name()
        {
            using (var portal = new PortalServer(FreeRoot()))
            using (var connection = new PublishingConnection(new Uri(portal.RootUrl), "personal-access-token"))
            {
                // Over 1 KB, so the upload travels gzipped.
                var file = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();

                var result = connection.PublishModel(new MemoryStream(file), "Model", "Plan A", "weekly plan").Result;

                Assert.True(result.Succeeded, result.Error);
                Assert.Equal(portal.RootUrl + "/Published/ByName/PlanA", result.PublishUrl);
                var published = portal.Published["PlanA"];
                Assert.Equal(file, published.File);
                Assert.Equal("Model", published.Command.ModelToPublish);
                Assert.Equal("weekly plan", published.Command.PublishDescription);
            }
        }

        [Fact]
        public void A_refused_personal_access_token_ends_the_publish_with_the_portal_message_before_any_upload()
        {
            using (var portal = new PortalServer(FreeRoot()))
            using (var connection = new PublishingConnection(new Uri(portal.RootUrl), ""))
            {
                var result = connection.PublishModel(new MemoryStream(new byte[10]), "Model", "Plan A", null).Result;

                Assert.False(result.Succeeded);
                Assert.Contains("Personal Access Token", result.Error);
                Assert.Empty(portal.Commands);
            }
        }

        [Fact]
        public async Task Published_results_are_queried_back_by_their_staged_id_through_the_Apps_query_client()
        {
            using (var portal = new PortalServer(FreeRoot()))
            using (var client = new ApiClient(TimeSpan.FromMinutes(1)))
            {
                var errors = new List<string>();
                string publishUrl = null, publishedId = null;
                var token = (await PublishService.RequestTokenAsync(client.HttpClient, portal.RootUrl, "personal-access-token", errors.Add, errors.Add, null)).Token;

                await PublishService.PublishAsync(PublishService.PublishOption.Publish, portal.RootUrl, errors.Add, url => publishUrl = url, id => publishedId = id,
                    client, token, null, new MemoryStream(new byte[] { 1, 2, 3 }), "Model", "Plan B", "weekly plan");

                Assert.Empty(errors);
                Assert.Equal("PlanB", publishedId);
                Assert.Contains("PlanB", portal.Published.Keys);
                Assert.Equal(portal.RootUrl + "/Published/ByName/PlanB", publishUrl);
                using (var queries = client.CreateStreamClient(new Uri(portal.RootUrl + "/api/query"), token))
                using (var back = await queries.ExecuteUntypedAsync(new GetStagedPlanResultsByGuid { UniqueId = portal.Staged.Keys.Single() }))
                {
                    var staged = (StagedPlanResultDTO)back.Items.Single();
                    Assert.Equal("Model", staged.ModelToPublish);
                    Assert.Equal("weekly plan", staged.PublishDescription);
                    Assert.Equal(publishUrl, staged.PublishUrl);
                }
            }
        }
    }
}
