/*
 * Carries a logged message and its prefix to event handlers in two readonly fields set once by the
 * constructor. Also converts unit kinds between the add-in API enum and the model enum with two
 * switches that mirror each other.
 */
using System;

namespace App.OwnerGantt
{
	/// <summary>
	/// Prefix may be null; PrefixedMessageLogger raises this with the message before its prefix is
	/// added.
	/// </summary>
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
	/// Converts unit kinds both ways, each to the kind of the same name (the add-in API's Mass and
	/// MassFlowRate are the model's Weight and WeightFlowRate); unmatched values map to Unspecified
	/// on either side.
	/// </summary>
	internal static class UnitTypeConverter
	{
		/// <summary>
		/// A value outside the listed cases, such as an integer cast to the enum, falls to default
		/// and becomes Unspecified rather than throwing.
		/// </summary>
		public static Dorvetec.DorvetecEnums.UnitType ToDorvetecUnitType(GalteZa.DorvetecUnitType unitType)
		{
			switch (unitType)
			{
				case GalteZa.DorvetecUnitType.Unspecified:
					return Dorvetec.DorvetecEnums.UnitType.Unspecified;
				case GalteZa.DorvetecUnitType.Time:
					return Dorvetec.DorvetecEnums.UnitType.Time;
				case GalteZa.DorvetecUnitType.TravelRate:
					return Dorvetec.DorvetecEnums.UnitType.TravelRate;
				case GalteZa.DorvetecUnitType.Length:
					return Dorvetec.DorvetecEnums.UnitType.Length;
				case GalteZa.DorvetecUnitType.Currency:
					return Dorvetec.DorvetecEnums.UnitType.Currency;
				case GalteZa.DorvetecUnitType.CurrencyPerTimeUnit:
					return Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit;
				case GalteZa.DorvetecUnitType.Volume:
					return Dorvetec.DorvetecEnums.UnitType.Volume;
				case GalteZa.DorvetecUnitType.Mass:
					return Dorvetec.DorvetecEnums.UnitType.Weight;
				case GalteZa.DorvetecUnitType.VolumeFlowRate:
					return Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate;
				case GalteZa.DorvetecUnitType.MassFlowRate:
					return Dorvetec.DorvetecEnums.UnitType.WeightFlowRate;
				case GalteZa.DorvetecUnitType.TravelAcceleration:
					return Dorvetec.DorvetecEnums.UnitType.TravelAcceleration;
				case GalteZa.DorvetecUnitType.Area:
					return Dorvetec.DorvetecEnums.UnitType.Area;
				case GalteZa.DorvetecUnitType.AreaRate:
					return Dorvetec.DorvetecEnums.UnitType.AreaRate;
				// A member added to either enum needs a case in both switches, or it silently
				// converts to Unspecified.
				default:
					return Dorvetec.DorvetecEnums.UnitType.Unspecified;
			}
		}

		public static GalteZa.DorvetecUnitType ToApiUnitType(Dorvetec.DorvetecEnums.UnitType unitType)
		{
			switch (unitType)
			{
				case Dorvetec.DorvetecEnums.UnitType.Unspecified:
					return GalteZa.DorvetecUnitType.Unspecified;
				case Dorvetec.DorvetecEnums.UnitType.Time:
					return GalteZa.DorvetecUnitType.Time;
				case Dorvetec.DorvetecEnums.UnitType.TravelRate:
					return GalteZa.DorvetecUnitType.TravelRate;
				case Dorvetec.DorvetecEnums.UnitType.Length:
					return GalteZa.DorvetecUnitType.Length;
				case Dorvetec.DorvetecEnums.UnitType.Currency:
					return GalteZa.DorvetecUnitType.Currency;
				case Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit:
					return GalteZa.DorvetecUnitType.CurrencyPerTimeUnit;
				case Dorvetec.DorvetecEnums.UnitType.Volume:
					return GalteZa.DorvetecUnitType.Volume;
				case Dorvetec.DorvetecEnums.UnitType.Weight:
					return GalteZa.DorvetecUnitType.Mass;
				case Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate:
					return GalteZa.DorvetecUnitType.VolumeFlowRate;
				case Dorvetec.DorvetecEnums.UnitType.WeightFlowRate:
					return GalteZa.DorvetecUnitType.MassFlowRate;
				case Dorvetec.DorvetecEnums.UnitType.TravelAcceleration:
					return GalteZa.DorvetecUnitType.TravelAcceleration;
				case Dorvetec.DorvetecEnums.UnitType.Area:
					return GalteZa.DorvetecUnitType.Area;
				case Dorvetec.DorvetecEnums.UnitType.AreaRate:
					return GalteZa.DorvetecUnitType.AreaRate;
				default:
					return GalteZa.DorvetecUnitType.Unspecified;
			}
		}
	}
}
