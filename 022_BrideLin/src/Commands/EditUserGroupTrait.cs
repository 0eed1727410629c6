/*
 * Pairs a numeric trait id with its string value, and does not implement ICommand.
 */
namespace BrideLin.Commands
{
    public class EditUserGroupTrait
    {
        public int TraitId { get; set; }
        public string Value { get; set; }
    }
}
