/*
 * Declares three int-backed enums that choose how a run ends and how its start time is set. Each
 * carries the marker that DorvetecDefaultEnums.AllEnumTypes filters on.
 */
namespace Dorvetec
{
	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	[System.Reflection.Obfuscation(Exclude = true)] 
	public enum RunEndType : int
	{
		Infinite = 0,
		EndingTime = 1,
		RunLength = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	[System.Reflection.Obfuscation(Exclude = true)] 
	public enum RunStartCurrentTimeType : int
	{
		/// <summary>
		/// Values start at 1, so default(RunStartCurrentTimeType) is 0, which has no name in this
		/// type.
		/// </summary>
		Second = 1,
		Minute = 2,
		Hour = 3,
		Day = 4,
		Week = 5,
		Month = 6,
		Year = 7,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	[System.Reflection.Obfuscation(Exclude = true)] 
	public enum RunStartType : int
	{
		Specific = 0,
		UseCurrent = 1,
		TimeZone = 2,
 	}
}
