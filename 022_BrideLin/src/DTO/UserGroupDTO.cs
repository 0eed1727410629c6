using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BrideLin.DTO
{
    /// <summary>
    /// Group editing shape; roles and traits appear in two forms under shared display names.
    /// </summary>
    public class UserGroupDTO
    {
        /// <summary> Id from the API database</summary>
        public int Id { get; set; }

        /// <summary> Name of the group.  This is also the API roleName</summary>
        public string Name { get; set; }


        public string Description { get; set; }


        [Display(Name = "Members")]
        public string[] Users { get; set; }

        /// <summary>
        /// Holds the same roles as RoleNames, as ids.
        /// </summary>
        [Display(Name = "Roles")]
        public int[] RoleIds { get; set; }

        [Display(Name = "Roles")]
        public string[] RoleNames { get; set; }

        [Display(Name = "Group Traits")]
        public NameValuePairDTO[] Traits { get; set; }
        
        /// <summary>
        /// Traits flattened to strings, shown under the same header as Traits.
        /// </summary>
        [Display(Name = "Group Traits")]
        public string[] TraitsNameValue { get; set; }
    }
}
