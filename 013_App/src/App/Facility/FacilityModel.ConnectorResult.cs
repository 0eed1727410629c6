namespace App.Facility;

internal partial class FacilityModel
{
    /// <summary>
    /// The result of replacing an object with one of another definition: the replacement
    /// (null when nothing was replaced) and the record that undoes the replacement (handed
    /// back to RestoreState).
    /// </summary>
    internal struct ConnectorResult
    {
        /// <summary>
        /// Nothing was replaced.
        /// </summary>
        public static readonly ConnectorResult None = default(ConnectorResult);

        public AttachedObjectType Replacement;

        public RemovalRecord UndoRecord;

        public RemovalRecord Record => UndoRecord;
    }
}
