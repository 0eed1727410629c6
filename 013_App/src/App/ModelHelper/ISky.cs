/*
 * Sky settings: its type and material, time with a step in seconds, cloud cover, the day-night
 * cycle, and a location given by latitude and longitude.
 */
using System;

namespace App.ModelHelper
{
	internal interface ISky
	{
		EvlaRex.SkyType Type { get; set; }
		void SetMaterial(AldaLix.IMaterial mat);
		void SetTime(DateTime time, double deltaSeconds);
		double CloudCover { get; set; }
		bool DayNightCycle { get; set; }
		void SetLocation(double latitude, double longitude);
	}
}
