/*
 * Immutable carrier handed to a notifiable selection rule, holding the target's execution context
 * and the reason for the notification, as built by SelectionRuleEntry.Notify.
 */
using GalteZa;
using GalteZa.Extensions;

namespace AddInLoader;

internal class SelectionRuleNotification : ISelectionRuleNotification
{
    private readonly IExecutionContext context;
    private readonly SelectionRuleNotificationReason reason;

    public SelectionRuleNotification(IExecutionContext context, SelectionRuleNotificationReason reason)
    {
        this.context = context;
        this.reason = reason;
    }

    public IExecutionContext Context => this.context;

    public SelectionRuleNotificationReason Reason => this.reason;
}
