/*
 * Pairs a response name with its average value.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentResponseAverageValueDTO
    {
        public string Name { get; set; }
        public double AverageValue { get; set; }
    }
	#endregion
}
