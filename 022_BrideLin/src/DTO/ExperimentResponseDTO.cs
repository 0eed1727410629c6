/*
 * Defines one experiment response: its expression, display name, unit type and sub type,
 * objective, description, primary flag and bounds.
 */
using System.ComponentModel;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace BrideLin.DTO
{
    #region DATAOBJECTS
    public class ExperimentResponseDTO
    {
        public string Name { get; set; }
        public string Expression { get; set; }
        public string DisplayName { get; set; }
        public UnitType UnitType { get; set; }
        /// <summary>
        /// Kept as a plain int rather than an enum.
        /// </summary>
        public int DisplayUnitSubType { get; set; }
        public ResponseObjective ObjectiveType { get; set; }
        public string Description { get; set; }
        public bool IsPrimaryResponse { get; set; }
        public double? LowerBound { get; set; }
        /// <summary>
        /// Either bound may be null.
        /// </summary>
        public double? UpperBound { get; set; }
    }
	#endregion
}
