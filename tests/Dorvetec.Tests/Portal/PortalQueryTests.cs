using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using BrideLin.Enum;
using BrideLin.Queries;
using Xunit;

namespace Dorvetec.Tests.Portal
{
    /// <summary>
    /// Reading from the portal: a query's result type comes from its IQuery&lt;TResult&gt;, so a
    /// caller holding only an IQuery still gets the typed call and an untyped copy of the result.
    /// </summary>
    public class PortalQueryTests
    {
        sealed class AnsweringExecutor : IQueryExecutor
        {
            public readonly List<(Type ResultType, object Query, QueryContext Context)> Calls = new List<(Type, object, QueryContext)>();
            public readonly Dictionary<Type, QueryResult> Answers = new Dictionary<Type, QueryResult>();

            public bool CanQuery => true;

            public Task<QueryResult<TResult>> ExecuteAsync<TResult>(IQuery<TResult> query, QueryContext queryContext)
            {
                Calls.Add((typeof(TResult), query, queryContext));
                return Task.FromResult((QueryResult<TResult>)Answers[typeof(TResult)]);
            }

            public void Dispose() { }
        }

        sealed class UntypedQuery : IQuery
        {
            public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
        }

        [Fact]
        public async Task A_query_held_as_IQuery_runs_as_its_result_type_and_comes_back_untyped()
        {
            var executor = new AnsweringExecutor();
            executor.Answers[typeof(TraitDTO)] = new QueryResult<TraitDTO>(new[] { new TraitDTO(), new TraitDTO() }, 40);
            executor.Answers[typeof(PermissionEnum)] = new QueryResult<PermissionEnum>(new[] { PermissionEnum.QueryTraits, PermissionEnum.StageUploadedResults });
            IQuery traits = new GetTraits();
            IQuery permissions = new GetPermissions();

            var traitRows = executor.Execute(traits, "viewer");
            var permissionRows = await executor.ExecuteUntypedAsync(permissions, new UserContext("viewer", UserType.Standard, UserAuthenticationType.Standard, UserAuthPurpose.Query, System.Net.IPAddress.Loopback));

            Assert.Equal(new[] { typeof(TraitDTO), typeof(PermissionEnum) }, executor.Calls.Select(c => c.ResultType));
            Assert.Same(traits, executor.Calls[0].Query);
            Assert.Equal("viewer", executor.Calls[0].Context.UserContext.Name);
            Assert.Equal(UserAuthPurpose.Query, executor.Calls[1].Context.UserContext.Purpose);
            Assert.Equal(2, traitRows.Data.Length);
            Assert.Equal(40, traitRows.TotalCount);
            Assert.Null(traitRows.Status);
            Assert.Equal(new object[] { PermissionEnum.QueryTraits, PermissionEnum.StageUploadedResults }, permissionRows.Data);
            Assert.Null(permissionRows.TotalCount);
        }

        [Fact]
        public async Task A_query_without_a_result_type_gives_no_result_and_a_failed_one_keeps_its_status()
        {
            var executor = new AnsweringExecutor();
            executor.Answers[typeof(TraitDTO)] = QueryResult<TraitDTO>.Failed();

            Assert.Null(executor.Execute(new UntypedQuery(), "viewer"));
            Assert.Null(await executor.ExecuteUntypedAsync(new UntypedQuery(), "viewer"));
            Assert.Empty(executor.Calls);

            var failed = executor.Execute((IQuery)new GetTraits(), "viewer");
            Assert.Null(failed.Data);
            Assert.Equal(RequestStatus.Failed, failed.Status);
            Assert.Empty(failed);
        }

        [Fact]
        public void A_published_plans_table_rows_need_the_permission_that_lists_its_tables()
        {
            Assert.Equal(new GetPublishedPlanResultTableReports().RequiredPermission, new GetPublishedPlanRunTableRowData().RequiredPermission);
        }

        [Fact]
        public void Results_tell_failed_from_not_found_and_share_reference_arrays_but_box_values()
        {
            var failed = QueryResult<TraitDTO>.Failed();
            var notFound = QueryResult<TraitDTO>.NotFound();
            Assert.Null(failed.Data);
            Assert.Null(failed.ObjectData);
            Assert.Empty(failed);
            Assert.Empty(notFound.Data);
            Assert.Equal(RequestStatus.NotFound, notFound.Status);

            var traits = new[] { new TraitDTO(), new TraitDTO() };
            QueryResult<TraitDTO> rows = traits;
            Assert.Same(traits, rows.ObjectData);
            Assert.Equal(traits, rows.ToArray());
            Assert.Same(traits, (TraitDTO[])rows);

            QueryResult<PermissionEnum> permissions = new[] { PermissionEnum.QueryTraits };
            Assert.Equal(new object[] { PermissionEnum.QueryTraits }, permissions.ObjectData);
        }

        [Fact]
        public void A_paged_query_takes_its_page_in_place_and_an_unpaged_context_has_no_skip_or_take()
        {
            var query = new GetAuditLog { UserFilter = "planner" };

            var paged = query.ForPage(50, 100);

            Assert.Same(query, paged);
            Assert.Equal(50, paged.PageSize);
            Assert.Equal(100, paged.PageOffset);
            Assert.Contains(typeof(IQuery<AuditRecordDTO>), typeof(GetAuditLog).GetInterfaces());

            QueryContext unpaged = "viewer";
            Assert.Null(unpaged.Skip);
            Assert.Null(unpaged.Take);
            Assert.False(unpaged.UserContext.IsSystemAdministrator);
            Assert.Equal(UserAuthPurpose.Any, unpaged.UserContext.Purpose);
        }
    }
}
