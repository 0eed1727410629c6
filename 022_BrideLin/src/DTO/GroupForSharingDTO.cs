/*
 * Carries a group's numeric Id and display Name.
 */
namespace BrideLin.DTO
{
    public class GroupForSharingDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
