using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.Commands;
using BrideLin.DTO;
using BrideLin.Enum;
using BrideLin.Queries;
using Xunit;

namespace Dorvetec.Tests.Portal
{
    /// <summary>
    /// Publishing results to the portal: stage the upload, read the staged result back by its id,
    /// publish it; the contracts decide what each step carries and which permission gates it.
    /// </summary>
    public class PortalUploadTests
    {
        sealed class RecordingCommandExecutor : ICommandExecutor
        {
            public readonly List<(Type Type, ICommand Command, CommandContext Context)> Calls = new List<(Type, ICommand, CommandContext)>();

            public bool CanExecute => true;

            public Task<ICommandResult> ExecuteAsync<T>(T command, CommandContext commandContext) where T : ICommand
            {
                Calls.Add((typeof(T), command, commandContext));
                return Task.FromResult<ICommandResult>(new FailedCommandResult("refused by the test portal"));
            }

            public void Dispose() { }
        }

        sealed class StagedResultsExecutor : IQueryExecutor
        {
            public readonly Dictionary<Guid, StagedPlanResultDTO> Staged = new Dictionary<Guid, StagedPlanResultDTO>();

            public bool CanQuery => true;

            public Task<QueryResult<TResult>> ExecuteAsync<TResult>(IQuery<TResult> query, QueryContext queryContext)
            {
                var byGuid = (GetStagedPlanResultsByGuid)(object)query;
                var found = Staged.TryGetValue(byGuid.UniqueId, out var staged)
                    ? new QueryResult<TResult>(new[] { (TResult)(object)staged }, 1)
                    : QueryResult<TResult>.NotFound();
                return Task.FromResult(found);
            }

            public void Dispose() { }
        }

        [Fact]
        public async Task Stage_query_and_publish_go_to_the_executor_as_their_own_types_and_meet_by_the_staged_id()
        {
            var stagedId = Guid.NewGuid();
            var stage = new StageUploadedResults { Id = stagedId, PublishName = "Week 12 plan", ModelToPublish = "Model1", PublishDescription = "", FileStream = new MemoryStream(new byte[] { 1, 2, 3 }) };
            var publish = new PublishUploadedResults { StagedId = stagedId, PublishPlanOptions = new PublishPlanResultsOptions { PublishName = "Week 12 plan", ModelToPublish = "Model1", PublishDescription = "" } };
            var commands = new RecordingCommandExecutor();

            var staging = await commands.ExecuteUntypedAsync(stage, "planner");
            var queries = new StagedResultsExecutor();
            queries.Staged[stagedId] = new StagedPlanResultDTO { PublishName = "Week 12 plan", PublishUrl = "http://127.0.0.1/Published/ByName/Week12plan" };
            var staged = queries.Execute(new GetStagedPlanResultsByGuid { UniqueId = stagedId }, "planner");
            await commands.ExecuteUntypedAsync(publish, "planner");

            Assert.Equal(new[] { typeof(StageUploadedResults), typeof(PublishUploadedResults) }, commands.Calls.Select(c => c.Type));
            Assert.Equal("planner", commands.Calls[0].Context.UserContext.Name);
            Assert.False(staging.Succeeded);
            Assert.Equal(RequestStatus.Failed, staging.Status);
            Assert.Equal("refused by the test portal", staging.FailureMessage);
            Assert.Equal("http://127.0.0.1/Published/ByName/Week12plan", staged.Data.Single().PublishUrl);
            Assert.Empty(queries.Execute(new GetStagedPlanResultsByGuid { UniqueId = Guid.NewGuid() }, "planner").Data);
            Assert.Equal("Week12plan", publish.PublishPlanOptions.PublishId);
        }

        [Fact]
        public async Task Untyped_command_dispatch_refuses_a_null_command_and_keeps_each_type_apart()
        {
            var executor = new RecordingCommandExecutor();

            await Assert.ThrowsAsync<ArgumentNullException>(() => executor.ExecuteUntypedAsync(null, "planner"));

            ICommand[] mixed = { new PublishExperimentRun { ExperimentRunId = 7, PublishName = "Run 7" }, new StageUploadedResults(), new PublishExperimentRun { ExperimentRunId = 8, PublishName = "Run 8" } };
            foreach (var command in mixed)
                await executor.ExecuteUntypedAsync(command, "planner");

            Assert.Equal(new[] { typeof(PublishExperimentRun), typeof(StageUploadedResults), typeof(PublishExperimentRun) }, executor.Calls.Select(c => c.Type));
            Assert.Equal(mixed, executor.Calls.Select(c => c.Command));
        }

        [Fact]
        public void Published_ids_keep_only_the_letters_and_digits_of_the_publish_name()
        {
            Assert.Equal("Run7Überblick2024", new PublishExperimentRun { PublishName = "Run #7: Überblick (2024)" }.PublishId);
            Assert.Throws<ArgumentNullException>(() => new PublishPlanResultsOptions().PublishId);
        }

        [Fact]
        public void Upload_commands_are_gated_by_permissions_a_role_can_hold_under_results_administration()
        {
            ICommand[] upload = { new StageUploadedResults(), new PublishUploadedResults(), new PublishExperimentRun() };

            foreach (var command in upload)
            {
                Assert.Contains(command.RequiredPermission, Permissions.ByCategory[PermissionCategoryEnum.ResultsAdministration]);
                Assert.Contains(command.RequiredPermission, Permissions.AllAssignable);
            }
            Assert.DoesNotContain(PermissionEnum.IsBootstrapUser, Permissions.AllAssignable);
            Assert.DoesNotContain(PermissionEnum.IsLicensedUser, Permissions.AllAssignable);
        }
    }
}
