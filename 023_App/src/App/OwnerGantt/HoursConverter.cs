/*
 * Converts between hours as a double and TimeSpan. FromHours rounds to whole milliseconds and
 * rejects NaN and out-of-range values. ToHours returns the exact tick count scaled to hours, with
 * no rounding.
 */
using System;

namespace App.OwnerGantt
{
	/// <summary>
	/// Helpers for converting between TimeSpans and raw floating point numbers.
	/// </summary>
	internal static class HoursConverter
	{
		#region Private Static Fields
		private const int MillisecondsPerHour = (int)(TimeSpan.TicksPerHour / TimeSpan.TicksPerMillisecond);

		private const long TicksPerMillisecond = TimeSpan.TicksPerMillisecond;

		private const long TicksPerHour = TimeSpan.TicksPerHour;

		private const double HoursPerTick = 1.0 / TimeSpan.TicksPerHour;

		/// <summary>
		/// This bound keeps (long)ms * TicksPerMillisecond inside the range of long.
		/// </summary>
		private const double MaxMilliseconds = long.MaxValue / TimeSpan.TicksPerMillisecond;
		#endregion

		#region Public Static Methods
		public static TimeSpan FromHours(double hours)
		{
			// NaN must be rejected here, because every range comparison below is false for NaN.
			if (double.IsNaN(hours))
			{
				throw new ArgumentException("Cannot convert NaN values", nameof(hours));
			}

			// Round to the nearest millisecond value.
			double ms = (hours * MillisecondsPerHour) + (hours >= 0 ? 0.5 : -0.5);

			// Infinite input also fails this check.
			if (ms > MaxMilliseconds || ms < -MaxMilliseconds)
			{
				throw new OverflowException();
			}

			// Adding ±0.5 and then truncating with the cast rounds halves away from zero: 2.5 ms
			// becomes 3 and -2.5 ms becomes -3.
			return new TimeSpan((long)ms * TicksPerMillisecond);
		}

		public static double ToHours(TimeSpan timeSpan)
		{
			return timeSpan.Ticks * HoursPerTick;
		}
		#endregion
	}
}
