/*
 * Carries license flags for one user as nullable bools, so each of the five can be true, false or
 * left null. The whole command is gated by SetUserHasExperimenterLicense.
 */
namespace BrideLin.Commands
{
    public class SetUserLicenseInfo : ICommand
    {
        public string UserId { get; set; }
        public bool? HasUserLicense { get; set; }
        public bool? HasExperimenterLicense { get; set; }
        public bool? HasSchedulerLicense { get; set; }
        public bool? HasOptQuestLicense { get; set; }
        public bool? HasEssentialsLicense { get; set; }

        public string CommandDescription => "Set User Licenses";
        public PermissionEnum RequiredPermission => PermissionEnum.SetUserHasExperimenterLicense;
    }
}
