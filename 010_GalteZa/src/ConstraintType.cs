/*
 * Constraint categories reported through the obsolete IConstraintRecord.ConstraintType property;
 * the list ends with Custom and Unknown.
 */
namespace GalteZa
{
    public enum ConstraintType
    {
        ResourceAvailability,
        ResourceArrival,
        MaterialAvailability,
        TransporterPickup,
        DestinationAvailability,
        StationAvailability,
        LinkAvailability,
        NodeAvailability,
        Custom,
        Unknown
    }
}
