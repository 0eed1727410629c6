namespace Notifications
{
    /// <summary>
    /// Visit request: eligibility is checked first, then acceptance is reported, then completion or
    /// cancellation.
    /// </summary>
    public interface IVisitRequest
    {
        /// <summary>
        /// Specifies the reason why a token has been selected for a vehicle
        /// </summary>
        VisitReason VisitRequestReason { get; }

        /// <summary>
        /// Highest priority that has been associated with this visit request (this is critical if multiple
        /// transfers specified the same pick up visit request - then value should be the maximum priority of
        /// all transfers that request any pickup services) 
        /// This is provided for debugging only, to identify what the source pickup and drop off visit priority values are.
        /// </summary>
        double VisitRequestPriority { get; }
        /// <summary>
        /// The node chosen for the visit.
        /// </summary>
        u.ModelNode VisitSelection { get; }
        /// <summary>
        /// Eligibility check for plan visit selection, which also takes a search index entry.
        /// </summary>
        bool IsEligibleForPlanVisitSelection(App.Tokens.TokenRunSpace tokenRunspace, u.AgentMember objectRunspace, RouteOption pSearchIndexEntry);
        bool IsEligibleForSelectVisitSelection(App.Tokens.TokenRunSpace tokenRunspace, u.AgentMember objectRunspace);
        /// <summary>
        /// Reports that the request was accepted for this token and object.
        /// </summary>
        void NotifyVisitRequestAccepted(App.Tokens.TokenRunSpace tokenRunspace, u.AgentMember objectRunspace);
        void NotifyVisitRequestCompleted();
        void NotifyVisitRequestCancelled();
    }

    /// <summary>
    /// Eligible is 0 and is the default value.
    /// </summary>
    public enum VisitReason
    {
        Eligible,
        Ineligible
    }
}
