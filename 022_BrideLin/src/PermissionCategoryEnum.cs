/*
 * Categories that PermissionEnum members are tagged with through PermissionCategory. The 14
 * members have no explicit numbers, so each value is its position, 0 to 13, and inserting or
 * reordering shifts every later value. Every category is used by at least one permission.
 */
using System.ComponentModel.DataAnnotations;
namespace BrideLin
{

	public enum PermissionCategoryEnum
	{
		UserRoleAdministration,
		UserGroupsAdministration,
		Auditing,
		Administration,
		UserTraitAdministration,
		UserAdministration,
		LicensingAdministration,
		ModelAdministration,
		ModelDataAdministration,
		ResultsAdministration,
		[Display(Name = "Experiment/Plan/Scenario Administration")]
		ExperimentPlanScenarioAdministration,
		[Display(Name = "Experiment/Plan/Scenario Data Administration")]
		ExperimentPlanScenarioDataAdministration,
		ExperimenterUserAdministration,
		SchedulerMode
	}
}
