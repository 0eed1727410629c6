/*
 * Holds only a day pattern name, the value DayExceptionDTO.DayPattern refers to.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class DayPatternDTO
    {
        public string Name { get; set; }
    }
	#endregion
}
