/*
 * Declares InputDistribution as an InputParameter2 and moves its parameters to and from XML.
 * WriteXmlBody writes one child element holding every parameter, with units indexes written as
 * text through WriteUnitsAttribute. ReadDistributionBody reads the same names back through the
 * setters, so their clamps and positive-only rules apply on load. ReadInputParameter creates an
 * instance only for elements named InputParameterDistribution.
 */
using System.Xml;

using AddInContexts;
using App.Facility;
using Csv;
using Parsing;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Properties
{
	internal partial class InputDistribution : InputParameter2
	{
		public InputDistribution(FacilityModel facility) : base(facility)
		{
		}

		/// <summary>
		/// New items take their name prefix from the child element name.
		/// </summary>
		protected override string NamePrefix
		{
			get { return ChildNodeName; }
		}

		public override string ObjectType
		{
			get { return ResourceStrings.QZ(); }
		}

		public override int IconIndex
		{
			get { return 18; }
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.QZ();
		}

		#region Document writing

		private const string DistributionXmlName = "InputParameterDistribution";
		private const string ChildNodeName = "Distribution";

		public override string XmlElementName
		{
			get { return DistributionXmlName; }
		}

		/// <summary> Writes the distribution to the XML</summary>
		/// <param name="w">Where to write it</param>
		public override void WriteXmlBody(XmlWriter w)
		{
			// All parameters are written whatever the type, so values belonging to other types
			// survive a save and load.
			w.WriteStartElement(ChildNodeName);
			XmlHelper.A(w, "DistributionType", distributionType);
			XmlHelper.A(w, "RandomStream", GetRandomStreamNumber(), 0);
			XmlHelper.A(w, "NumberOfDataSamples", GetNumberOfDataSamples(), 0);
			XmlHelper.A(w, "Mean", mean_, 0.0);
			WriteUnitsAttribute(w, "MeanUnits", meanUnits_);
			XmlHelper.A(w, "StandardDeviation", standardDeviation_, 0.0);
			WriteUnitsAttribute(w, "StandardDeviationUnits", standardDeviationUnits_);
			XmlHelper.A(w, "Scale", scale_, 0.0);
			WriteUnitsAttribute(w, "ScaleUnits", scaleUnits_);
			XmlHelper.A(w, "Shape", shape_, 0.0);
			XmlHelper.A(w, "ShapeA", shapeA_, 0.0);
			XmlHelper.A(w, "ShapeB", shapeB_, 0.0);
			XmlHelper.A(w, "Alpha1", alpha1_, 0.0);
			XmlHelper.A(w, "Alpha1AnyValue", alpha1AnyValue_, 0.0);
			XmlHelper.A(w, "Alpha2", alpha2_, 0.0);
			XmlHelper.A(w, "ProbabilityOfSuccess", probabilityOfSuccess_, 0.0);
			XmlHelper.A(w, "NumberOfTrials", numberOfTrials_, 0);
			XmlHelper.A(w, "K", k_, 0.0);
			XmlHelper.A(w, "Minimum", minimum_, 0.0);
			WriteUnitsAttribute(w, "MinimumUnits", minimumUnits_);
			XmlHelper.A(w, "Maximum", maximum_, 0.0);
			WriteUnitsAttribute(w, "MaximumUnits", maximumUnits_);
			XmlHelper.A(w, "Location", location_, 0.0);
			WriteUnitsAttribute(w, "LocationUnits", locationUnits_);
			XmlHelper.A(w, "NormalMeanUnitless", normalMeanUnitless_, 0.0);
			XmlHelper.A(w, "NormalStandardDeviationUnitless", normalStandardDeviationUnitless_, 0.0);
			XmlHelper.A(w, "NumberOfSuccesses", numberOfSuccesses_, 0);
			XmlHelper.A(w, "Mode", mode_, 0.0);
			WriteUnitsAttribute(w, "ModeUnits", modeUnits_);
			WriteUnitsAttribute(w, "DistributionUnits", distributionUnits_);
			w.WriteEndElement();
		}
		/// <summary>
		/// Writes a units entry only when the index is not 0 and a unit type is set; an omitted
		/// entry leaves the field at 0 on load. The index is stored as the text UnitConverter.A
		/// returns, and ReadDistributionBody maps that text back with UnitConverter.A(UnitType,
		/// value, false).
		/// </summary>
		private void WriteUnitsAttribute(XmlWriter w, string attributeName, int unitType)
		{
			if (unitType != 0 && UnitType != UnitType.Unspecified)
			{
				XmlHelper.B(w, attributeName, UnitConverter.A(UnitType, unitType));
			}
		}

		#endregion

		#region Document reading

		/// <summary> Reads the distribution body from the XML document and sets the state
		/// of the object accordingly </summary>
		/// <param name="reader">The reader to get the distribution from.</param>
		public override bool ReadXmlBody(XmlReader reader, LoadContext context)
		{
			// ReadDistributionBody is handed to XmlHelper.A together with the child element name
			// that WriteXmlBody writes.
			return XmlHelper.A(reader, ChildNodeName, new XmlHelper.ElementReadAction(ReadDistributionBody), null);
		}

		/// <summary>
		/// Returns null for any other element name. On a match, the new instance is added to
		/// facility.GetInputParameters() before ReadXml fills it.
		/// </summary>
		internal static InputDistribution ReadInputParameter(XmlReader reader, LoadContext context, FacilityModel facility)
		{
			if (reader.Name == DistributionXmlName)
			{
				InputDistribution distribution = new InputDistribution(facility);
				facility.GetInputParameters().Add(distribution);
				distribution.ReadXml(reader, context);
				return distribution;
			}

			return null;
		}

		private void ReadDistributionBody(XmlReader reader)
		{
			// Defaults for the older NormalMean and NormalStandardDeviation entries, kept until
			// all their callbacks have run.
			NormalParameterState state = new NormalParameterState();
			state.owner = this;
			state.normalMeanValue = 0.0;
			state.normalMeanUnits = 0;
			state.normalStandardDeviationValue = 0.0;
			state.normalStandardDeviationUnits = 0;

			// The type is assigned to the field directly, not through SetDistributionType, so
			// loading it calls no Update and raises no Summary change. Every other value below
			// goes through its setter: a stored Scale of 0 is skipped and leaves 1.0, and a
			// ProbabilityOfSuccess of 1.5 loads as 1.
			XmlHelper.A(reader, "DistributionType", delegate (DistributionType value)
			{
				distributionType = value;
			});
			XmlHelper.A(reader, "RandomStream", delegate (int value)
			{
				SetListIndex(value);
			});
			XmlHelper.A(reader, "NumberOfDataSamples", delegate (int value)
			{
				SetNumberOfDataSamples(value);
			});
			XmlHelper.A(reader, "Mean", delegate (double value)
			{
				SetMean(value);
			});
			// The units text is mapped with the UnitType in effect when this callback runs.
			XmlHelper.A(reader, "MeanUnits", delegate (string value)
			{
				SetMeanUnits(UnitConverter.A(UnitType, value, false));
			});
			XmlHelper.A(reader, "StandardDeviation", delegate (double value)
			{
				SetStandardDeviation(value);
			});
			XmlHelper.A(reader, "StandardDeviationUnits", delegate (string value)
			{
				SetStandardDeviationUnits(UnitConverter.A(UnitType, value, false));
			});
			XmlHelper.A(reader, "Scale", delegate (double value)
			{
				SetScale(value);
			});
			XmlHelper.A(reader, "ScaleUnits", delegate (string value)
			{
				SetScaleUnits(UnitConverter.A(UnitType, value, false));
			});
			XmlHelper.A(reader, "Shape", delegate (double value)
			{
				SetShape(value);
			});
			XmlHelper.A(reader, "ShapeA", delegate (double value)
			{
				SetShapeA(value);
			});
			XmlHelper.A(reader, "ShapeB", delegate (double value)
			{
				SetShapeB(value);
			});
			XmlHelper.A(reader, "Alpha1", delegate (double value)
			{
				SetAlpha1(value);
			});
			XmlHelper.A(reader, "Alpha1AnyValue", delegate (double value)
			{
				SetAlpha1AnyValue(value);
			});
			XmlHelper.A(reader, "Alpha2", delegate (double value)
			{
				SetAlpha2(value);
			});
			XmlHelper.A(reader, "ProbabilityOfSuccess", delegate (double value)
			{
				SetProbabilityOfSuccess(value);
			});
			XmlHelper.A(reader, "NumberOfTrials", delegate (int value)
			{
				SetNumberOfTrials(value);
			});
			XmlHelper.A(reader, "K", delegate (double value)
			{
				SetK(value);
			});
			XmlHelper.A(reader, "Minimum", delegate (double value)
			{
				SetMinimum(value);
			});
			XmlHelper.A(reader, "MinimumUnits", delegate (string value)
			{
				SetMinimumUnits(UnitConverter.A(UnitType, value, false));
			});
			XmlHelper.A(reader, "Maximum", delegate (double value)
			{
				SetMaximum(value);
			});
			XmlHelper.A(reader, "MaximumUnits", delegate (string value)
			{
				SetMaximumUnits(UnitConverter.A(UnitType, value, false));
			});
			XmlHelper.A(reader, "Location", delegate (double value)
			{
				SetLocation(value);
			});
			XmlHelper.A(reader, "LocationUnits", delegate (string value)
			{
				SetLocationUnits(UnitConverter.A(UnitType, value, false));
			});
			// Older entries are only recorded here; they are applied to the unitless fields once
			// all four have been read.
			XmlHelper.A(reader, "NormalMean", delegate (double value)
			{
				state.normalMeanValue = value;
			});
			XmlHelper.A(reader, "NormalMeanUnits", delegate (string value)
			{
				state.normalMeanUnits = UnitConverter.A(state.owner.UnitType, value, false);
			});
			XmlHelper.A(reader, "NormalStandardDeviation", delegate (double value)
			{
				state.normalStandardDeviationValue = value;
			});
			XmlHelper.A(reader, "NormalStandardDeviationUnits", delegate (string value)
			{
				state.normalStandardDeviationUnits = UnitConverter.A(state.owner.UnitType, value, false);
			});

			// Combines the older normal entries with their units into the unitless fields. This
			// runs even when those entries are absent, using value 0.0 and index 0.
			SetNormalMeanUnitless(UnitConverter.A(UnitType, state.normalMeanUnits, (IUnitFilterSource)GetUnitConversions(),
				state.normalMeanValue));
			SetNormalStandardDeviationUnitless(UnitConverter.A(UnitType, state.normalStandardDeviationUnits,
				(IUnitFilterSource)GetUnitConversions(), state.normalStandardDeviationValue));
			// Read after the step above, so a NormalMeanUnitless entry replaces whatever the older
			// entries produced.
			XmlHelper.A(reader, "NormalMeanUnitless", delegate (double value)
			{
				SetNormalMeanUnitless(value);
			});
			XmlHelper.A(reader, "NormalStandardDeviationUnitless", delegate (double value)
			{
				SetNormalStandardDeviationUnitless(value);
			});
			XmlHelper.A(reader, "NumberOfSuccesses", delegate (int value)
			{
				SetNumberOfSuccesses(value);
			});
			XmlHelper.A(reader, "Mode", delegate (double value)
			{
				SetMode(value);
			});
			XmlHelper.A(reader, "ModeUnits", delegate (string value)
			{
				SetModeUnits(UnitConverter.A(UnitType, value, false));
			});
			XmlHelper.A(reader, "DistributionUnits", delegate (string value)
			{
				SetDistributionUnits(UnitConverter.A(UnitType, value, false));
			});
		}


		#endregion
	}
}
