namespace Notifications
{
    /// <summary>
    /// Returns the owning attachment.
    /// </summary>
    internal interface IOwnerProvider
    {
        Outflow.Attachment GetOwner();
    }
}
