/*
 * Display labels for availability kinds: resource availability and arrival, material, transporter
 * pickup, destination, station, link and node, plus condition expressions. Being const, each
 * string is copied into the code that uses it at compile time.
 */
namespace Csv
{
    static class AvailabilityLabels
    {
        public const string ResourceAvailability = "Resource Availability";
        public const string ResourceArrival = "Resource Arrival";
        public const string MaterialAvailability = "Material Availability";
        public const string TransporterPickup = "Transporter Pickup";
        public const string DestinationAvailability = "Destination Availability";
        public const string StationAvailability = "Station Availability";
        public const string LinkAvailability = "Link Availability";
        public const string NodeAvailability = "Node Availability";
        public const string ConditionExpression = "Condition Expression";
    }
}
