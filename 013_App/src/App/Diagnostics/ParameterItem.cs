using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Diagnostics
{
	/// <summary>
	/// The bootstrap samples of one replication: for each input parameter, the samples drawn for
	/// it and the sum and sum of squares of their addends. A run that has one draws the
	/// parameter's values from its samples instead of from the parameter's distribution.
	/// </summary>
	internal class ParameterItem
	{
		private class ParameterSamples
		{
			public double[] Samples;
			public double Sum;
			public double SumOfSquares;
		}

		// Kept in the order the parameters were added.
		private readonly List<string> names = new List<string>();
		private readonly Dictionary<string, ParameterSamples> samplesByName = new Dictionary<string, ParameterSamples>();

		/// <summary>
		/// Stores the samples of a parameter, with the sum and sum of squares of their addends.
		/// Adding a parameter again replaces its samples.
		/// </summary>
		internal void A(string parameterName, double[] samples, double sum, double sumOfSquares)
		{
			if (!samplesByName.ContainsKey(parameterName))
			{
				names.Add(parameterName);
			}
			samplesByName[parameterName] = new ParameterSamples { Samples = samples, Sum = sum, SumOfSquares = sumOfSquares };
		}

		/// <summary>
		/// The samples of a parameter, or null when it has none.
		/// </summary>
		internal double[] A(string parameterName)
		{
			ParameterSamples entry;
			return samplesByName.TryGetValue(parameterName, out entry) ? entry.Samples : null;
		}

		/// <summary>
		/// The samples of a parameter, or null when it has none.
		/// </summary>
		internal double[] GetValues(string parameterName)
		{
			return A(parameterName);
		}

		/// <summary>
		/// Each parameter's name with its samples, in the order they were added.
		/// </summary>
		internal IEnumerable<Tuple<string, double[]>> a()
		{
			return names.Select(name => Tuple.Create(name, samplesByName[name].Samples));
		}

		/// <summary>
		/// The mean of the parameter's addends: their sum over the number of samples.
		/// </summary>
		internal double FirstMoment(string parameterName)
		{
			ParameterSamples entry = samplesByName[parameterName];
			return entry.Sum / entry.Samples.Length;
		}

		/// <summary>
		/// The mean of the squares of the parameter's addends: their sum of squares over the number
		/// of samples.
		/// </summary>
		internal double SecondMoment(string parameterName)
		{
			ParameterSamples entry = samplesByName[parameterName];
			return entry.SumOfSquares / entry.Samples.Length;
		}
	}
}
