namespace PropertyGrid;

/// <summary>
/// Used to accumulate the mean projected sample of an input parameter when bootstrapping it in an experiment
/// You only get the mean as the result.  
/// </summary>
class ParameterAccumulator
{
	readonly ValueProviders.InputParameter2 parameter ;

	double sum ;

	int count ;

	public ParameterAccumulator(ValueProviders.InputParameter2 inputParameter)
	{
		parameter = inputParameter;
	}

	/// <summary>
	/// The instance of the input parameter this aggregates 
	/// </summary>
	/// <returns></returns>
	public ValueProviders.InputParameter2 GetParameter(){ return parameter;}

	/// <summary>
	/// Get the average sample value from bootstrapping
	/// </summary>
	/// <value></value>
	public double GetAverage(){ return sum / count;}

	/// <summary>
	/// Returns true if this input is to be included in response sensitivity analysis
	/// </summary>
	/// <returns></returns>
	public bool IsIncludedInSensitivity()
	{
		return parameter.GetIncludeInSensitivity();
	}

	/// <summary>
	/// Add a sample to the accumulating mean
	/// </summary>
	/// <param name="sample"></param>
	public void AddSample(double sample)
	{
		sum += sample;

		count++;
	}
}
