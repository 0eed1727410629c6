/*
 * Names an expression with a lower and an upper bound, either of which may be null.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentConstraintDTO
    {
        public string Name { get; set; }
        public string Expression { get; set; }
        public double? LowerBound { get; set; }
        public double? UpperBound { get; set; }
    }
	#endregion
}
