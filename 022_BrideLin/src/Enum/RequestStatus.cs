/*
 * Outcome of a request; Succeeded is 0 and the default, and the others follow as 1 to 3.
 */
namespace BrideLin.Enum
{
    public enum RequestStatus
    {
        Succeeded = 0,
        Failed,
        Unauthorized,
        NotFound
    }
}
