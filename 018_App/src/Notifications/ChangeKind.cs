/*
 * Three small enums; ChangeKind and StatusKind start at 0, while RestoreKind starts at 1, so Third
 * is 3.
 */
namespace Notifications
{
    public enum ChangeKind
    {
        Enabled,
        Disabled
    }

    public enum StatusKind
    {
        Pending,
        Active,
        Done
    }

    internal enum RestoreKind
    {
        First = 1,
        Second,
        Third
    }
}
