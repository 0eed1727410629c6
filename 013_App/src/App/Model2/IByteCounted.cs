namespace App.Model2
{
	/// <summary>
	/// Size is an int, so it can never exceed int.MaxValue bytes.
	/// </summary>
	internal interface IByteCounted
	{
		// Number of bytes.
		int ByteCount { get; }
	}
}
