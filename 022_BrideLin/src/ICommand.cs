/*
 * Contract for commands: the permission needed to run one, and a description.
 */
namespace BrideLin;

public interface ICommand
{
    PermissionEnum RequiredPermission { get; }
    string CommandDescription { get; }
}
