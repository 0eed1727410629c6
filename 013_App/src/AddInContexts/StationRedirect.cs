/*
 * An immutable value that points a station redirect at one target, either a Station2 or a
 * TransferNode, with LocationType naming which. Each public constructor sets one target and nulls
 * the other.
 */
using App.Containers;
using App.Facility;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace AddInContexts
{
    internal struct StationRedirect
    {
        /// <summary>
        /// Both targets are null here, and LocationType is the enum's zero value.
        /// </summary>
        public static readonly StationRedirect Empty = new StationRedirect( default( DorvetecEnums.StationRedirectLocationType ), null, null );
        public readonly DorvetecEnums.StationRedirectLocationType LocationType;
        public readonly Station2 StationTarget;
        public readonly TransferNode FacilityTarget;

        public StationRedirect( Station2 station )
        {
            LocationType = DorvetecEnums.StationRedirectLocationType.Station;
            StationTarget = station;
            FacilityTarget = null;
        }

        public StationRedirect( TransferNode node )
        {
            LocationType = DorvetecEnums.StationRedirectLocationType.ParentExternalNode;
            StationTarget = null;
            FacilityTarget = node;
        }

        /// <summary>
        /// Private and used only by Empty, so outside code cannot pair a type with an unmatched
        /// target.
        /// </summary>
        private StationRedirect( DorvetecEnums.StationRedirectLocationType type, Station2 station, TransferNode node )
        {
            LocationType = type;
            StationTarget = station;
            FacilityTarget = node;
        }
    }
}
