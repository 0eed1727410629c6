/*
 * Carries the trait selections for one published plan, keyed by its plan name id, as an array of
 * UserTraitSelectionDTO, under AlwaysAvailable and Auditable(false).
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    [Auditable(false)]
    public class EditUserTraitSelectionsForPublishedPlans : ICommand
    {
        public string PlanNameId { get; set; }
        public UserTraitSelectionDTO[] TraitSelections { get; set; }

        public string CommandDescription => "Edited user trait selections for published plans";
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
    }
}
