/*
 * Numeric state whose value can be set directly or together with a unit of time, length, travel
 * rate, travel acceleration, volume, volume rate, mass or mass rate.
 */
using System;

namespace GalteZa
{
	public interface IRealState : IState
	{
		double Value
		{
			get;
			set;
		}

    /// <summary>
    /// Each obsolete SetValue overload is told apart only by its unit parameter types, and its
    /// attribute names a per-quantity setter such as SetTimeValue as the replacement.
    /// </summary>
    [System.Obsolete("Use SetTimeValue")]
		void SetValue(double value, TimeUnit timeUnit);

    void SetTimeValue(double value, TimeUnit timeUnit);

    [System.Obsolete("Use SetLengthValue")]
    void SetValue(double value, LengthUnit lengthUnit);

    void SetLengthValue(double value, LengthUnit lengthUnit);

    [System.Obsolete("Use SetTravelRateValue")]
    void SetValue(double value, TravelRateUnit travelRateUnit);

    /// <summary>
    /// The travel rate setter takes separate length and time units, whereas the obsolete overload
    /// takes a single TravelRateUnit.
    /// </summary>
    void SetTravelRateValue(double value, LengthUnit lengthUnit, TimeUnit timeUnit);

    /// <summary>
    /// Acceleration has no obsolete counterpart and takes the same pair of length and time units as
    /// travel rate.
    /// </summary>
    void SetTravelAccelerationValue(double value, LengthUnit lengthUnit, TimeUnit timeUnit);

    [System.Obsolete("Use SetVolumeValue")]
    void SetValue(double value, VolumeUnit volumeUnit);

    void SetVolumeValue(double value, VolumeUnit volumeUnit);

    [System.Obsolete("Use SetVolumeRateValue")]
    void SetValue(double value, VolumeUnit volumeUnit, TimeUnit timeUnit);

    void SetVolumeRateValue(double value, VolumeUnit volumeUnit, TimeUnit timeUnit);

    [System.Obsolete("Use SetMassValue")]
    void SetValue(double value, MassUnit massUnit);

    void SetMassValue(double value, MassUnit massUnit);

    [System.Obsolete("Use SetMassRateValue")]
    void SetValue(double value, MassUnit massUnit, TimeUnit timeUnit);

    void SetMassRateValue(double value, MassUnit massUnit, TimeUnit timeUnit);
  }
}
