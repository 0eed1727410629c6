/*
 * Command outcome; CreatedId is nullable and, unlike the rest, settable.
 */
namespace BrideLin;
public interface ICommandResult
{
    bool Succeeded { get; }
    string FailureMessage { get; }
    BrideLin.Enum.RequestStatus Status { get; }
    int? CreatedId { get; set; }
}
