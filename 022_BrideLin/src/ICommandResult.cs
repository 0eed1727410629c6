namespace BrideLin
{
    using Enum;
    using Newtonsoft.Json;

    /// <summary>
    /// Interface to represent response from Dorvetec MessageHandler, sent when issuing commands
    /// </summary>
    public interface ICommandResult
    {
        /// <summary>
        /// Whether the command succeeded.
        /// </summary>
        bool Succeeded { get; }

        /// <summary>
        /// Communication failure event if Status == Failed, else none
        /// </summary>
        string FailureMessage { get; }

        RequestStatus Status { get; }

        /// <summary>
        /// If a new entity was created to fulfill the command, here is the id of the entity
        /// </summary>
        int? CreatedId { get; }
    }

    /// <summary>
    /// Status is always Failed and Succeeded always false; only CreatedId can be changed after
    /// construction.
    /// </summary>
    public class FailedCommandResult : ICommandResult
    {
        string _failureMessage = "";

        public RequestStatus Status { get; } = RequestStatus.Failed;

        public bool Succeeded => false;

        public string FailureMessage => _failureMessage;

        public int? CreatedId { get; set; }

        /// <summary>
        /// The message is stored as given, so a null argument replaces the empty default with null.
        /// </summary>
        public FailedCommandResult(string message)
        {
            _failureMessage = message;
        }
    }
}
