namespace BrideLin.DTO
{
    /// <summary>
    /// One trait value and whether it is on for the user.
    /// </summary>
    public class UserTraitValueSettingDTO
    {
        /// <summary>
        /// ValueName of UserGrouptrait Value.
        /// </summary>
        public string TraitValueName { get; set; }

        /// <summary>
        /// Whether the value for the trait is currently enabled for the user.
        /// </summary>
        public bool Enabled { get; set; }

    }
}
