using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Parsing;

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

		private const string ParameterElement = "BootstrapParameter";

		private const string SampleElement = "Sample";

		/// <summary>
		/// Writes each parameter, in the order added, as a BootstrapParameter element (its name, sum
		/// and sum of squares) holding a Sample element per sample.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			foreach (string name in names)
			{
				ParameterSamples entry = samplesByName[name];
				writer.WriteStartElement(ParameterElement);
				XmlHelper.WriteStringAttribute(writer, "Name", name);
				XmlHelper.WriteAttribute(writer, "Sum", entry.Sum, double.NaN);
				XmlHelper.WriteAttribute(writer, "SumOfSquares", entry.SumOfSquares, double.NaN);
				foreach (double sample in entry.Samples)
				{
					writer.WriteStartElement(SampleElement);
					XmlHelper.WriteAttribute(writer, "Value", sample, double.NaN);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads a parameter WriteXml wrote when the reader is on one; false, reading nothing, for
		/// any other element.
		/// </summary>
		internal bool TryReadXml(XmlReader reader)
		{
			string name = null;
			double sum = 0.0;
			double sumOfSquares = 0.0;
			List<double> samples = new List<double>();
			bool read = XmlHelper.ReadElement(reader, ParameterElement, delegate (XmlReader attributeReader)
			{
				XmlHelper.ReadAttribute(attributeReader, "Name", delegate (string value) { name = value; });
				XmlHelper.ReadAttribute(attributeReader, "Sum", delegate (double value) { sum = value; });
				XmlHelper.ReadAttribute(attributeReader, "SumOfSquares", delegate (double value) { sumOfSquares = value; });
			},
			delegate (XmlReader sampleReader)
			{
				return XmlHelper.ReadElement(sampleReader, SampleElement, delegate (XmlReader attributeReader)
				{
					XmlHelper.ReadAttribute(attributeReader, "Value", delegate (double value) { samples.Add(value); });
				}, (XmlHelper.ElementHandler)null);
			});
			if (read && name != null)
			{
				A(name, samples.ToArray(), sum, sumOfSquares);
			}
			return read;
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
