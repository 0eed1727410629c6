using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    /// <summary>
    /// One trait of a group; Name is required when validated.
    /// </summary>
    public class UserGroupTraitBasicDTO
    {
        /// <summary> Id of the trait (from API database).</summary>
        public int TraitId { get; set; }
        /// <summary>Name of the trait.</summary>
        [Required]
        public string Name { get; set; }
        /// <summary> Description of the trait.</summary>
        public string Description { get; set; }
        /// <summary>Value of the trait.</summary>
        public string Value { get; set; }
    }
}
