using System;

namespace App.OwnerGantt
{
	internal class LogMessageEventArgs : EventArgs
	{
		public readonly string Message;

		public readonly string Prefix;

		public LogMessageEventArgs(string message, string prefix)
		{
			this.Message = message;
			this.Prefix = prefix;
		}
	}

	/// <summary>
	/// Converts unit types both ways; unmatched values map to None on either side.
	/// </summary>
	internal static class UnitTypeConverter
	{
		public static Dorvetec.DorvetecEnums.UnitType ToDorvetecUnitType(GalteZa.DorvetecUnitType unitType)
		{
			switch (unitType)
			{
				case GalteZa.DorvetecUnitType.Second:
					return Dorvetec.DorvetecEnums.UnitType.Seconds;
				case GalteZa.DorvetecUnitType.Minute:
					return Dorvetec.DorvetecEnums.UnitType.Minutes;
				case GalteZa.DorvetecUnitType.Millisecond:
					return Dorvetec.DorvetecEnums.UnitType.Milliseconds;
				case GalteZa.DorvetecUnitType.Hour:
					return Dorvetec.DorvetecEnums.UnitType.Hours;
				case GalteZa.DorvetecUnitType.Day:
					return Dorvetec.DorvetecEnums.UnitType.Days;
				case GalteZa.DorvetecUnitType.Week:
					return Dorvetec.DorvetecEnums.UnitType.Weeks;
				case GalteZa.DorvetecUnitType.Year:
					return Dorvetec.DorvetecEnums.UnitType.Years;
				case GalteZa.DorvetecUnitType.Percent:
					return Dorvetec.DorvetecEnums.UnitType.Percent;
				case GalteZa.DorvetecUnitType.MaximumSimulationTimeUnits:
					return Dorvetec.DorvetecEnums.UnitType.MaximumSimulationTimeUnits;
				case GalteZa.DorvetecUnitType.DistanceUnits:
					return Dorvetec.DorvetecEnums.UnitType.DistanceUnits;
				case GalteZa.DorvetecUnitType.SpeedUnits:
					return Dorvetec.DorvetecEnums.UnitType.SpeedUnits;
				case GalteZa.DorvetecUnitType.WeightUnits:
					return Dorvetec.DorvetecEnums.UnitType.WeightUnits;
				default:
					return Dorvetec.DorvetecEnums.UnitType.None;
			}
		}

		public static GalteZa.DorvetecUnitType ToApiUnitType(Dorvetec.DorvetecEnums.UnitType unitType)
		{
			switch (unitType)
			{
				case Dorvetec.DorvetecEnums.UnitType.Seconds:
					return GalteZa.DorvetecUnitType.Second;
				case Dorvetec.DorvetecEnums.UnitType.Minutes:
					return GalteZa.DorvetecUnitType.Minute;
				case Dorvetec.DorvetecEnums.UnitType.Hours:
					return GalteZa.DorvetecUnitType.Hour;
				case Dorvetec.DorvetecEnums.UnitType.Days:
					return GalteZa.DorvetecUnitType.Day;
				case Dorvetec.DorvetecEnums.UnitType.Weeks:
					return GalteZa.DorvetecUnitType.Week;
				case Dorvetec.DorvetecEnums.UnitType.Years:
					return GalteZa.DorvetecUnitType.Year;
				case Dorvetec.DorvetecEnums.UnitType.MaximumSimulationTimeUnits:
					return GalteZa.DorvetecUnitType.MaximumSimulationTimeUnits;
				case Dorvetec.DorvetecEnums.UnitType.SpeedUnits:
					return GalteZa.DorvetecUnitType.SpeedUnits;
				case Dorvetec.DorvetecEnums.UnitType.Percent:
					return GalteZa.DorvetecUnitType.Percent;
				case Dorvetec.DorvetecEnums.UnitType.DistanceUnits:
					return GalteZa.DorvetecUnitType.DistanceUnits;
				case Dorvetec.DorvetecEnums.UnitType.WeightUnits:
					return GalteZa.DorvetecUnitType.WeightUnits;
				case Dorvetec.DorvetecEnums.UnitType.Milliseconds:
					return GalteZa.DorvetecUnitType.Millisecond;
				default:
					return GalteZa.DorvetecUnitType.Unspecified;
			}
		}
	}
}
