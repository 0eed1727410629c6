using System.Linq;

namespace BrideLin.DTO
{
    /// <summary>
    /// Light user record that joins identity fields with user fields from the API database.
    /// </summary>
    public class UserBasicDTO
    {
        /// <summary> The user's Id from the Dorvetec API database</summary>
        public int Id { get; set; }

        /// <summary>Name (username) from IdentityUser</summary>
        public string Name { get; set; }

        /// <summary>Email from IdentityUser</summary>
        public string Email { get; set; }

        /// <summary> First Name from DorvetecUser</summary>
        public string FirstName { get; set; }

        /// <summary>Last Name from DorvetecUser</summary>
        public string LastName { get; set; }

        /// <summary> IsActive from DorvetecUser</summary>
        public bool IsActive { get; set; }
    }
}
