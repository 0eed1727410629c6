/*
 * Returns an owning PropertyInstance through GetOwner.
 */
namespace Notifications
{
    internal interface IOwnerProvider
    {
        global::App.Model.PropertyInstance GetOwner();
    }
}
