/*
 * Carries one published plan's name id and its table filters as a single string, under the
 * AlwaysAvailable permission and marked Auditable(false).
 */
namespace BrideLin.Commands
{
    [Auditable(false)]
    public class EditUserTableFiltersForPublishedPlans : ICommand
    {
        public string PlanNameId { get; set; }
        public string TableFilters { get; set; }

        public string CommandDescription => "Edited user table filters fro published plans";
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
    }
}
