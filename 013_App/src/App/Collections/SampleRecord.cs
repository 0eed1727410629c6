using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace App.Collections
{
	internal readonly struct SampleRecord
	{
		private readonly DateTime _timestamp;
		private readonly float[] _values;
		private readonly float _value;

		public SampleRecord(DateTime timestamp, double[] values, double value)
		{
			_timestamp = timestamp;
			// Each double is narrowed to float, keeping about seven significant digits, so
			// 0.1234567891 becomes 0.12345679; the input array itself is not kept.
			_values = Array.ConvertAll(values, d => (float)d);
			_value = (float)value;
		}

		/// <summary>
		/// A sample with no recorded time (the saved training data keeps only inputs and value).
		/// </summary>
		public SampleRecord(float[] values, float value)
			: this(default(DateTime), values, value)
		{
		}

		public SampleRecord(DateTime timestamp, float[] values, float value)
		{
			_timestamp = timestamp;
			// This overload keeps the caller's array by reference, so later changes to it show in
			// Values and InputValues.
			_values = values;
			_value = value;
		}

        [Display(Name = "Time Stamp (UTC)")]
        public DateTime Timestamp
            => _timestamp;

        /// <summary>
        /// Hidden from property grids; InputValues shows the same data as text.
        /// </summary>
        [Browsable(false)]
        public float[] Values
            => _values;

        [Display(Name = "Actual Value"), DisplayFormat(DataFormatString = "F4")]
        public float Value
            => _value;


        /// <summary>
        /// Formats with the current culture; values 1.5 and 2 display as "1.5000, 2.0000" where the
        /// decimal separator is a period.
        /// </summary>
        [Display(Name = "Input Values")]
        public string InputValues
			=> string.Join(", ", Values.Select(f => f.ToString("F4")));
    }
}
