namespace Parsing
{
	//====================================================================================================
	/// <summary>
	/// Three factors or extents, one per axis. Multiplying or dividing two scales works axis by
	/// axis.
	/// </summary>
	//====================================================================================================
	internal readonly struct Scale
	{
		//================================================================================================
		internal Scale(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		//================================================================================================
		public readonly double X;

		public readonly double Y;

		public readonly double Z;

		//================================================================================================
		/// <summary>
		/// All three axes 0: no dimensions.
		/// </summary>
		public static readonly Scale Empty = new Scale(0.0, 0.0, 0.0);

		//================================================================================================
		public static Scale operator *(Scale left, Scale right)
		{
			return new Scale(left.X * right.X, left.Y * right.Y, left.Z * right.Z);
		}

		//================================================================================================
		public static Scale operator /(Scale left, Scale right)
		{
			return new Scale(left.X / right.X, left.Y / right.Y, left.Z / right.Z);
		}
	}
}
