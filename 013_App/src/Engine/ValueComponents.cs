namespace Engine
{
	using System;

	/// <summary>
	/// The three values of one entry of an object's size list: primary, secondary and tertiary.
	/// </summary>
	internal readonly struct ValueComponents : IEquatable<ValueComponents>
	{
		public readonly double PrimaryValue;

		public readonly double SecondaryValue;

		public readonly double TertiaryValue;

		public ValueComponents( double primaryValue, double secondaryValue, double tertiaryValue )
		{
			PrimaryValue = primaryValue;
			SecondaryValue = secondaryValue;
			TertiaryValue = tertiaryValue;
		}

		/// <summary>
		/// Equal when all three values are exactly equal.
		/// </summary>
		public bool Equals( ValueComponents other )
		{
			return PrimaryValue == other.PrimaryValue && SecondaryValue == other.SecondaryValue && TertiaryValue == other.TertiaryValue;
		}

		/// <summary>
		/// All three values 0.
		/// </summary>
		public static readonly ValueComponents Default = new ValueComponents( 0.0, 0.0, 0.0 );
	}
}
