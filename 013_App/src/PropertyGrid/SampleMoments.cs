namespace PropertyGrid;

/// <summary>
/// A structure for delivering mean, CV and sample SD values.
/// Used by CalculateMoments.
/// </summary>
struct SampleMoments
{
	public readonly double FirstMoment ;
	public readonly double SecondMoment ;
	public readonly double ThirdMoment ;
	public SampleMoments(double first, double second, double third)
	{
		FirstMoment = first;
		SecondMoment = second;
		ThirdMoment = third;
	}

	/// <summary>
	/// NaN marks moments that were never computed, so they cannot be taken for real zeros.
	/// </summary>
	public static readonly SampleMoments Empty = new(double.NaN, double.NaN, double.NaN);
}
