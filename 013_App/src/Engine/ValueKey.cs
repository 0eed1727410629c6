/*
 * Pairs a ValueComponents element with a double as an immutable key, and two keys are equal only
 * when both parts match. The three getters read the element's primary, secondary and tertiary
 * values.
 */
namespace Engine
{
	using System;

	using Parsing;

	internal struct ValueKey : IEquatable<ValueKey>
	{
		readonly ValueComponents _element;
		public readonly ValueComponents GetElement() { return _element; }

		public double GetPrimaryValue()
		{
			return GetElement().PrimaryValue;
		}

		public double GetSecondaryValue()
		{
			return GetElement().SecondaryValue;
		}

		public double GetTertiaryValue()
		{
			return GetElement().TertiaryValue;
		}

		readonly double _value;
		public readonly double GetValue() { return _value; }

		public ValueKey( ValueComponents element, double value )
		{
			_element = element;
			_value = value;
		}

		public bool Equals( ValueKey other )
		{
			// The doubles are compared with ==, so a key holding NaN never equals another key, and
			// 0.0 equals -0.0.
			return GetElement().Equals( other.GetElement() ) && GetValue() == other.GetValue();
		}

		public static readonly ValueKey Default = new ValueKey( ValueComponents.Default, 0.0 );
	}
}
