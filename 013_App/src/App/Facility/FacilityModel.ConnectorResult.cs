namespace App.Facility;

internal partial class FacilityModel
{
    /// <summary>
    /// The result of replacing an object with one of another definition: the replacement
    /// (gME, null when nothing was replaced) and the record that undoes the replacement (gMe,
    /// handed back to RestoreState).
    /// </summary>
    internal struct ConnectorResult
    {
        /// <summary>
        /// Nothing was replaced.
        /// </summary>
        public static readonly ConnectorResult gMF = default(ConnectorResult);

        public AttachedObjectType gME;

        public RemovalRecord gMe;

        public RemovalRecord Record => gMe;
    }
}
