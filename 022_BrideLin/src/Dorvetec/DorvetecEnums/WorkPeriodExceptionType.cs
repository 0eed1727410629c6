namespace Dorvetec.DorvetecEnums
{
	/// <summary>
	/// Whether a work period exception is time off or overtime; only overtime carries a value and a cost multiplier.
	/// </summary>
	public enum WorkPeriodExceptionType : int
	{
		OffShift = 0,
		OnShift = 1,
 	}
}
