/*
 * Query contract with only a required permission and no description, unlike ICommand.
 */
namespace BrideLin;
public interface IQuery
{
    PermissionEnum RequiredPermission { get; }
}
