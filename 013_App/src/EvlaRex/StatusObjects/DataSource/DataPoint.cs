using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvlaRex.StatusObjects.DataSource
{
	/// <summary>
	/// Object representing a point on a chart status object.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class DataPoint : IEquatable<DataPoint>
	{
		/// <summary>
		/// Gets the data series.
		/// </summary>
		/// <value>The series.</value>
		public string Series { get; set; }

		/// <summary>
		/// Gets the argument.
		/// </summary>
		/// <value>The argument.</value>
		public object Argument { get; set; }

		/// <summary>
		/// Gets the argument double.
		/// </summary>
		/// <value>The argument double.</value>
		public double ArgumentDouble
		{
			get
			{
				object argument = Argument;
				// Only double and int convert. Any other type, including float, long or a string,
				// reads as 0.0.
				if (argument is double)
				{
					double argumentValue = (double)argument;
					return argumentValue;
				}

				if (argument is int)
				{
					int argumentValue = (int)argument;
					return argumentValue;
				}

				return 0.0;
			}
		}

		/// <summary>
		/// Gets the argument string.
		/// </summary>
		/// <value>The argument string.</value>
		public string ArgumentString
		{
			get
			{
				string argumentString = Argument as string;
				if (argumentString != null)
				{
					return argumentString;
				}

				// Non-string arguments read as empty here, so null and a number share this value.
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the argument date time.
		/// </summary>
		/// <value>The argument date time.</value>
		public DateTime ArgumentDateTime
		{
			get
			{
				object argument = Argument;
				if (argument is DateTime)
				{
					DateTime argumentValue = (DateTime)argument;
					return argumentValue;
				}

				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public double Value { get; set; }

		/// <summary>
		/// Gets the value such as a high in a High-Low chart.
		/// </summary>
		public double Value2 { get; set; }

		/// <summary>
		/// Gets the color.
		/// </summary>
		/// <value>The color.</value>
		public int? Color { get; set; }

		/// <summary>
		/// Gets the dummy data.
		/// </summary>
		/// <value>The dummy data.</value>
		public static IEnumerable<DataPoint> DummyData
		{
			get
			{
				// Only the first sample point sets a color; the others leave it null.
				yield return new DataPoint { Series = "Series1", Argument = "Argument1", Value = 1, Value2 = 2, Color = System.Drawing.Color.Purple.ToArgb() };
				yield return new DataPoint { Series = "Series1", Argument = "Argument2", Value = 2, Value2 = 3 };
				yield return new DataPoint { Series = "Series1", Argument = "Argument3", Value = 3, Value2 = 4 };
			}
		}

		/// <summary>
		/// Check if another DataPoint is equal to this one.
		/// </summary>
		/// <param name="other">A DataPoint to compare for equality.</param>
		/// <returns><see langword="true"/> if the other object is equal to this one, <see langword="false"/> otherwise.</returns>
		public bool Equals(DataPoint other)
		{
			if (other == null)
			{
				return false;
			}

			// Value comparisons use ==, so two NaN values never compare equal and such a point is
			// not equal to itself.
			if (other.ArgumentDouble != ArgumentDouble)
			{
				return false;
			}

			if (other.ArgumentDateTime != ArgumentDateTime)
			{
				return false;
			}

			if (other.ArgumentString != ArgumentString)
			{
				return false;
			}

			if (other.Series != Series)
			{
				return false;
			}

			if (other.Value != Value)
			{
				return false;
			}

			if (other.Value2 != Value2)
			{
				return false;
			}

			if (other.Color != Color)
			{
				return false;
			}

			return true;
		}

		#region Object overrides

		/// <summary>
		/// Check if another object is equal to this one.
		/// </summary>
		/// <param name="obj">An object to compare for equality.</param>
		/// <returns><see langword="true"/> if the other object is equal to this one, <see langword="false"/> otherwise.</returns>
		public override bool Equals(object obj)
		{
			DataPoint dataPoint = obj as DataPoint;
			return dataPoint != null && Equals(dataPoint);
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>System.Int32.</returns>
		public override int GetHashCode()
		{
			var hashCode = 17;
			if (Argument != null)
			{
				// Hashes the raw Argument while Equals uses the typed views. So int 2 and double
				// 2.0 compare equal but can hash differently, which matters for dictionary and set
				// lookups.
				hashCode = unchecked(hashCode * 31 + Argument.GetHashCode());
			}

			if (Series != null)
			{
				hashCode = unchecked(hashCode * 31 + Series.GetHashCode());
			}

			if (Color.HasValue)
			{
				hashCode = unchecked(hashCode * 31 + Color.Value.GetHashCode());
			}

			hashCode = unchecked(hashCode * 31 + Value.GetHashCode());
			hashCode = unchecked(hashCode * 31 + Value2.GetHashCode());
			return hashCode;
		}

		#endregion
	}
}
