/*
 * Holds one named log expression value whose type is fixed by whichever typed property was last
 * set to a non-null value. Each setter records the matching ExpressionDataFormat and stores the
 * value in Value. Each getter returns the value only when the stored format matches its own type
 * and is null otherwise. At most one typed property therefore reads as non-null at a time.
 */
using Newtonsoft.Json;
using GalteZa;
using System;
using System.Drawing;

namespace BrideLin.DTO
{
    public class LogExpressionValueDTO
    {
        public string Name { get; set; }


        /// <summary>
        /// Null until a typed setter runs, so every typed getter returns null on a fresh instance.
        /// </summary>
        [JsonIgnore()]
        private ExpressionDataFormat? DataFormat { get; set; }

        /// <summary>
        /// Excluded from JSON, so only the typed properties carry the value. It can be changed only
        /// through the typed setters.
        /// </summary>
        [JsonIgnore()]
        public object Value { get; private set; }
        /// <summary>
        /// Setting 2.5 after IntValue was 3 switches the format to Real: RealValue then reads 2.5
        /// and IntValue reads null. Assigning null is ignored and leaves the previous value in
        /// place, so null typed fields read from JSON cannot clear the one non-null field.
        /// </summary>
        public double? RealValue
        {
            get => DataFormat == ExpressionDataFormat.Real && Value != null ? (double?)Value : default;
            set
            {
                if (value.HasValue)
                {
                    DataFormat = ExpressionDataFormat.Real;
                    Value = value;
                }
            }
        }

        public int? IntValue
        {
            get => DataFormat == ExpressionDataFormat.Integer && Value != null ? (int?)Value : default;
            set
            {
                if (value.HasValue)
                {
                    DataFormat = ExpressionDataFormat.Integer;
                    Value = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, the null test here is on the reference itself, so an empty
        /// string is still stored and read back.
        /// </summary>
        public string StringValue
        {
            get => DataFormat == ExpressionDataFormat.String && Value != null ? (string)Value : default;
            set
            {
                if (value != null)
                {
                    DataFormat = ExpressionDataFormat.String;
                    Value = value;
                }
            }
        }

        public bool? BoolValue
        {
            get => DataFormat == ExpressionDataFormat.Boolean && Value != null ? (bool?)Value : default;
            set
            {
                if (value.HasValue)
                {
                    DataFormat = ExpressionDataFormat.Boolean;
                    Value = value;
                }
            }
        }

        public TimeSpan? TimeSpanValue
        {
            get => DataFormat == ExpressionDataFormat.TimeSpan && Value != null ? (TimeSpan?)Value : default;
            set
            {
                if (value.HasValue)
                {
                    DataFormat = ExpressionDataFormat.TimeSpan;
                    Value = value;
                }
            }
        }

        public Color? ColorValue
        {
            get => DataFormat == ExpressionDataFormat.Color && Value != null ? (Color?)Value : default;
            set
            {
                if (value.HasValue)
                {
                    DataFormat = ExpressionDataFormat.Color;
                    Value = value;
                }
            }
        }
        [ExpectedDateTimeKind()]
        public DateTime? DateTimeValue
        {
            get => DataFormat == ExpressionDataFormat.DateTime && Value != null ? (DateTime?)Value : default;
            set
            {
                if (value.HasValue)
                {
                    DataFormat = ExpressionDataFormat.DateTime;
                    Value = value;
                }
            }
        }
    }
}
