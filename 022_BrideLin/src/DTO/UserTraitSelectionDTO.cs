/*
 * Groups the value settings for one user trait under its name.
 */
namespace BrideLin.DTO
{
    public class UserTraitSelectionDTO
    {
        public string TraitName { get; set; }
        public UserTraitValueSettingDTO[] ValueSettings { get; set; }
    }
}
