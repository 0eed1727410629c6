/*
 * Holds the parameters of an input distribution as private fields with Get/Set method pairs, and
 * builds the text shown as its Summary. Each setter compares the new value, after any clamping,
 * with the stored one, and only on a change stores it and calls
 * GetOwner().Update(FacilityModel.ChangeKind.glt). Most setters also raise a Summary change;
 * SetListIndex and SetNumberOfDataSamples do not. Parameters that carry units keep a separate int
 * units index that is always read together with UnitType, and a GetConverted* helper passes the
 * pair through UnitConverter.A for the sampling and moment code in the other partial files. Show*
 * predicates tie each parameter to the types that use it and act as visibility delegates for the
 * property grid.
 */
using System;

using App.Facility;
using AutoCompleteProviders;
using Csv;
using Resources;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Properties
{
	internal partial class InputDistribution
	{
		#region Properties

		#region Distribution type
		[global::System.Reflection.Obfuscation(Exclude = true)]
		public enum DistributionType
		{
			Beta,
			Binomial,
			Erlang,
			Exponential,
			Gamma,
			Geometric,
			JohnsonSB,
			JohnsonSU,
			LogLogistic,
			LogNormal,
			NegativeBinomial,
			Normal,
			PearsonVI,
			Pert,
			Poisson,
			Triangular,
			Uniform,
			Weibull
		}

		/// <summary>
		/// Starts as Normal. The parameter fields below also start with values, so a new item
		/// already has a complete Normal setup.
		/// </summary>
		private DistributionType distributionType = DistributionType.Normal;

		public DistributionType GetDistributionType()
		{
			return distributionType;
		}
		/// <summary>
		/// Changing the type leaves every parameter field as it is; only which fields the Show*
		/// predicates, Summary, ComputeSample and CalculateMoments read changes. Switching to Gamma
		/// and back to Normal therefore brings back the earlier mean and standard deviation.
		/// </summary>
		public void SetDistributionType(DistributionType value)
		{
			if (distributionType != value)
			{
				distributionType = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		#endregion Distribution type
		#region Distribution units

		/// <summary>
		/// Index into the unit list of the current UnitType. Only LogNormal reads it: its own two
		/// parameters are unitless, and ComputeSample applies this index to the drawn value.
		/// </summary>
		private int distributionUnits_;

		public int GetDistributionUnits()
		{
			return distributionUnits_;
		}
		public void SetDistributionUnits(int value)
		{
			if (distributionUnits_ != value)
			{
				distributionUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				// Passes the literal name "Summary", where the other setters pass
				// PropertyNameResolver<IItemDescriptor>.A(i => i.Summary).
				OnPropertyChanged("Summary");
			}
		}
		/// <summary>
		/// Supplies the choices for the distribution units row in the grid. The owner's event hub
		/// is cast explicitly to IUnitFilterHolder, which throws InvalidCastException if the hub
		/// does not implement that interface.
		/// </summary>
		private string[] DistributionUnitNames()
		{
			return UnitConverter.A(UnitType, (IUnitFilterHolder)GetOwner().GetEventHub(), UnitConverter.lxo.eTW);
		}
		/// <summary>
		/// The units row appears only for LogNormal, and only once a unit type is chosen; for
		/// LogNormal with UnitType Unspecified it stays hidden.
		/// </summary>
		private bool ShowDistributionUnits()
		{
			return (UnitType != UnitType.Unspecified && distributionType == DistributionType.LogNormal);
		}

		#endregion
		#region Random stream

		/// <summary>
		/// Selects the stream that GetSampleValueCore takes from run.GetRandomStreams(), for both
		/// the table lookup and ComputeSample. It is never negative.
		/// </summary>
		private int randomStream_;

		public int GetRandomStreamNumber()
		{
			return randomStream_;
		}
		/// <summary>
		/// Stores into randomStream_, the value GetRandomStreamNumber returns. Negative input is
		/// clamped to 0: -3 stores 0, and if 0 is already stored nothing happens. The int-to-double
		/// conversion in the comparison is exact, so it matches the stored int. No Summary change
		/// is raised, because Summary does not show the stream.
		/// </summary>
		public void SetListIndex(int value)
		{
			if (randomStream_ != Math.Max(0d, value))
			{
				randomStream_ = Math.Max(0, value);
				GetOwner().Update(FacilityModel.ChangeKind.glt);
			}
		}

		#endregion Random stream
		#region Samples

		/// <summary>
		/// Count handed to the bootstrap code by GetNumberOfDataSamplesForBootstrap; kept at 0 or
		/// above.
		/// </summary>
		private int numberOfDataSamples_;

		public int GetNumberOfDataSamples()
		{
			return numberOfDataSamples_;
		}
		/// <summary>
		/// Clamps negatives to 0 in the same way as SetListIndex. It raises no Summary change,
		/// since Summary does not show this count.
		/// </summary>
		public void SetNumberOfDataSamples(int value)
		{
			if (numberOfDataSamples_ != Math.Max(0d, value))
			{
				numberOfDataSamples_ = Math.Max(0, value);
				GetOwner().Update(FacilityModel.ChangeKind.glt);
			}
		}

		#endregion Samples
		#region Mean

		/// <summary>
		/// Shared by Normal, Erlang, Exponential and Poisson. Its units index is meanUnits_, and
		/// both start at values Summary can print right away.
		/// </summary>
		private double mean_ = 1.0;
		private int meanUnits_;

		public double GetMean()
		{
			return mean_;
		}
		/// <summary>
		/// Any value is accepted here, including zero and negatives. The Exponential and Erlang
		/// moment formulas in CalculateMoments use it as given.
		/// </summary>
		public void SetMean(double value)
		{
			if (mean_ != value)
			{
				mean_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		/// <summary>
		/// The four types listed are exactly the cases in ComputeSample that call GetConvertedMean.
		/// </summary>
		private bool ShowTheMean()
		{
			return (distributionType == DistributionType.Normal) ||
				(distributionType == DistributionType.Erlang) ||
				(distributionType == DistributionType.Exponential) ||
				(distributionType == DistributionType.Poisson);
		}
		public int GetMeanUnits()
		{
			return meanUnits_;
		}
		/// <summary>
		/// Stores the index without checking it against the unit list of UnitType. A change
		/// refreshes Summary because FormatWithUnits prints the unit text next to the mean.
		/// </summary>
		public void SetMeanUnits(int value)
		{
			if (meanUnits_ != value)
			{
				meanUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		/// <summary>
		/// Passes UnitType, the units index, the runtime conversion set (null when the owner has no
		/// Runtime) and the raw mean to UnitConverter.A. ComputeSample and CalculateMoments use
		/// this result, while Summary shows the raw mean with its unit text.
		/// </summary>
		private double GetConvertedMean()
		{
			return UnitConverter.A(UnitType, meanUnits_, (IUnitFilterSource)GetUnitConversions(), GetMean());
		}

		#endregion Mean
		#region Standard Deviation

		private double standardDeviation_ = 1.0;
		private int standardDeviationUnits_;

		public double GetStandardDeviation()
		{
			return standardDeviation_;
		}
		/// <summary>
		/// Negative input is stored as 0 rather than rejected: -2 stores 0. Zero itself is
		/// accepted.
		/// </summary>
		public void SetStandardDeviation(double value)
		{
			if (standardDeviation_ != Math.Max(0d, value))
			{
				standardDeviation_ = Math.Max(0d, value);
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		/// <summary>
		/// Only Normal uses this field; LogNormal uses normalStandardDeviationUnitless_ instead.
		/// </summary>
		private bool ShowStandardDeviation()
		{
			return (distributionType == DistributionType.Normal);
		}
		public int GetStandardDeviationUnits()
		{
			return standardDeviationUnits_;
		}
		public void SetStandardDeviationUnits(int value)
		{
			if (standardDeviationUnits_ != value)
			{
				standardDeviationUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private double GetConvertedStandardDeviation()
		{
			return UnitConverter.A(UnitType, standardDeviationUnits_, (IUnitFilterSource)GetUnitConversions(), GetStandardDeviation());
		}

		#endregion Standard Deviation
		#region Scale

		/// <summary>
		/// Positive-only. It is shared by the five types ShowScale lists, each reading it through
		/// GetConvertedScale.
		/// </summary>
		private double scale_ = 1.0;
		private int scaleUnits_;

		public double GetScale()
		{
			return scale_;
		}
		/// <summary>
		/// Values of 0 or below are ignored outright, leaving the old scale in place and sending no
		/// notification. NaN is ignored too, because NaN &gt; 0 is false. Setting -1 while the
		/// scale is 2 keeps 2.
		/// </summary>
		public void SetScale(double value)
		{
			if (scale_ != value && value > 0d)
			{
				scale_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		/// <summary>
		/// JohnsonSU pairs scale with location, PearsonVI with shapeA_ and shapeB_, and the other
		/// three types with shape_.
		/// </summary>
		private bool ShowScale()
		{
			return (distributionType == DistributionType.PearsonVI) ||
				(distributionType == DistributionType.LogLogistic) ||
				(distributionType == DistributionType.Gamma) ||
				(distributionType == DistributionType.JohnsonSU) ||
				(distributionType == DistributionType.Weibull);
		}
		public int GetScaleUnits()
		{
			return scaleUnits_;
		}
		public void SetScaleUnits(int value)
		{
			if (scaleUnits_ != value)
			{
				scaleUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private double GetConvertedScale()
		{
			return UnitConverter.A(UnitType, scaleUnits_, (IUnitFilterSource)GetUnitConversions(), GetScale());
		}

		#endregion Scale
		#region Shape

		/// <summary>
		/// shape_ serves LogLogistic, Gamma and Weibull; shapeA_ and shapeB_ serve PearsonVI only.
		/// All three start at 1 and accept only positive values, by the same rule as SetScale.
		/// </summary>
		private double shape_ = 1.0;
		private double shapeA_ = 1.0;
		private double shapeB_ = 1.0;

		public double GetShape()
		{
			return shape_;
		}
		/// <summary>
		/// Ignores values of 0 or below, and NaN. The Weibull moments divide by this value, and the
		/// LogLogistic moments divide by its square.
		/// </summary>
		public void SetShape(double value)
		{
			if (shape_ != value && value > 0d)
			{
				shape_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private bool ShowShape()
		{
			return (distributionType == DistributionType.LogLogistic) ||
				(distributionType == DistributionType.Gamma) ||
				(distributionType == DistributionType.Weibull);
		}
		public double GetShapeA()
		{
			return shapeA_;
		}
		public void SetShapeA(double value)
		{
			if (shapeA_ != value && value > 0d)
			{
				shapeA_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		private bool ShowShapeA()
		{
			return distributionType == DistributionType.PearsonVI;
		}


		public double GetShapeB()
		{
			return shapeB_;
		}
		public void SetShapeB(double value)
		{
			if (shapeB_ != value && value > 0d)
			{
				shapeB_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		private bool ShowShapeB()
		{
			return distributionType == DistributionType.PearsonVI;
		}


		#endregion Shape
		#region Alpha1

		/// <summary>
		/// alpha1_ is the positive-only first parameter for Beta. alpha1AnyValue_ accepts any sign
		/// and takes its place for JohnsonSB and JohnsonSU in Summary, ComputeSample,
		/// CalculateMoments and the grid row. Both are stored and saved, so switching type keeps
		/// each one.
		/// </summary>
		private double alpha1_ = 1.0;
		private double alpha1AnyValue_ = 1.0;

		public double GetAlpha1()
		{
			return alpha1_;
		}
		public void SetAlpha1(double value)
		{
			if (alpha1_ != value && value > 0d)
			{
				alpha1_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		public double GetAlpha1AnyValue()
		{
			return alpha1AnyValue_;
		}
		/// <summary>
		/// No range check: negative values are kept. In the JohnsonSB moment code a negative value
		/// mirrors the result, flipping the skewness and reflecting the mean.
		/// </summary>
		public void SetAlpha1AnyValue(double value)
		{
			if (alpha1AnyValue_ != value)
			{
				alpha1AnyValue_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}


		/// <summary>
		/// Visibility covers all three types. The grid row itself decides per type which of the two
		/// fields it reads and writes.
		/// </summary>
		private bool ShowAlpha1()
		{
			return (distributionType == DistributionType.Beta) ||
				(distributionType == DistributionType.JohnsonSB) ||
				(distributionType == DistributionType.JohnsonSU);
		}

		#endregion Alpha1
		#region Alpha2

		private double alpha2_ = 1.0;

		public double GetAlpha2()
		{
			return alpha2_;
		}
		/// <summary>
		/// Shared by Beta, JohnsonSB and JohnsonSU. It is positive-only, like the other shape-type
		/// parameters.
		/// </summary>
		public void SetAlpha2(double value)
		{
			if (alpha2_ != value && value > 0d)
			{
				alpha2_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		private bool ShowAlpha2()
		{
			return (distributionType == DistributionType.Beta) ||
				(distributionType == DistributionType.JohnsonSB) ||
				(distributionType == DistributionType.JohnsonSU);
		}

		#endregion Alpha2
		#region ProbabilityOfSuccess

		/// <summary>
		/// Shared by Binomial, Geometric and NegativeBinomial. It starts at 0.5.
		/// </summary>
		private double probabilityOfSuccess_ = 0.5;

		public double GetProbabilityOfSuccess()
		{
			return probabilityOfSuccess_;
		}
		/// <summary>
		/// Clamps to [0, 1] before comparing: 1.7 stores 1 and -0.2 stores 0. The bounds themselves
		/// are accepted; at 0 the Geometric variance in CalculateMoments evaluates to positive
		/// infinity.
		/// </summary>
		public void SetProbabilityOfSuccess(double value)
		{
			if (probabilityOfSuccess_ != Math.Min(1d, Math.Max(0d, value)))
			{
				probabilityOfSuccess_ = Math.Min(1d, Math.Max(0d, value));
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		private bool ShowProbabilityOfSuccess()
		{
			return (distributionType == DistributionType.Binomial) ||
				(distributionType == DistributionType.Geometric) ||
				(distributionType == DistributionType.NegativeBinomial);
		}

		#endregion ProbabilityOfSuccess
		#region NumberOfTrials

		/// <summary>
		/// Binomial only. It starts at 100, so the default summary reads Binomial(0.5,100).
		/// </summary>
		private int numberOfTrials_ = 100;

		public int GetNumberOfTrials()
		{
			return numberOfTrials_;
		}
		/// <summary>
		/// Clamps negatives to 0, so -5 stores 0.
		/// </summary>
		public void SetNumberOfTrials(int value)
		{
			if (numberOfTrials_ != Math.Max(0, value))
			{
				numberOfTrials_ = Math.Max(0, value);
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		private bool ShowNumberOfTrials()
		{
			return distributionType == DistributionType.Binomial;
		}

		#endregion NumberOfTrials
		#region K

		/// <summary>
		/// Erlang only. CalculateMoments divides by it, so only positive values are accepted.
		/// </summary>
		private double k_ = 1.0;

		public double GetK()
		{
			return k_;
		}
		/// <summary>
		/// Rejects values of 0 or below, and NaN, leaving the stored k unchanged.
		/// </summary>
		public void SetK(double value)
		{
			if (k_ != value && value > 0d)
			{
				k_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		private bool ShowK()
		{
			return distributionType == DistributionType.Erlang;
		}

		#endregion K
		#region Minimum

		/// <summary>
		/// minimum_, mode_ and maximum_ are set independently; no setter checks that minimum ≤ mode
		/// ≤ maximum.
		/// </summary>
		private double minimum_;
		private int minimumUnits_;

		public double GetMinimum()
		{
			return minimum_;
		}
		/// <summary>
		/// Accepts any value, including values above the stored maximum.
		/// </summary>
		public void SetMinimum(double value)
		{
			if (minimum_ != value)
			{
				minimum_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		/// <summary>
		/// Minimum and maximum share the same four types; mode joins them only for Pert and
		/// Triangular.
		/// </summary>
		private bool ShowMinimum()
		{
			return (distributionType == DistributionType.JohnsonSB) ||
				(distributionType == DistributionType.Pert) ||
				(distributionType == DistributionType.Triangular) ||
				(distributionType == DistributionType.Uniform);
		}
		public int GetMinimumUnits()
		{
			return minimumUnits_;
		}
		public void SetMinimumUnits(int value)
		{
			if (minimumUnits_ != value)
			{
				minimumUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		/// <summary>
		/// JohnsonSB also uses the converted minimum, as the offset xi and as the base of the range
		/// in CalculateMoments.
		/// </summary>
		private double GetConvertedMinimum()
		{
			return UnitConverter.A(UnitType, minimumUnits_, (IUnitFilterSource)GetUnitConversions(), GetMinimum());
		}

		#endregion Minimum
		#region Maximum

		private double maximum_ = 1.0;
		private int maximumUnits_;

		public double GetMaximum()
		{
			return maximum_;
		}
		public void SetMaximum(double value)
		{
			if (maximum_ != value)
			{
				maximum_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private bool ShowMaximum()
		{
			return (distributionType == DistributionType.JohnsonSB) ||
				(distributionType == DistributionType.Pert) ||
				(distributionType == DistributionType.Triangular) ||
				(distributionType == DistributionType.Uniform);
		}
		public int GetMaximumUnits()
		{
			return maximumUnits_;
		}
		public void SetMaximumUnits(int value)
		{
			if (maximumUnits_ != value)
			{
				maximumUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private double GetConvertedMaximum()
		{
			return UnitConverter.A(UnitType, maximumUnits_, (IUnitFilterSource)GetUnitConversions(), GetMaximum());
		}

		#endregion Maximum
		#region Location

		/// <summary>
		/// Used only by JohnsonSU. Summary prints it without unit text, while ComputeSample and
		/// CalculateMoments use the converted value.
		/// </summary>
		private double location_ = 1.0;
		private int locationUnits_;

		public double GetLocation()
		{
			return location_;
		}
		public void SetLocation(double value)
		{
			if (location_ != value)
			{
				location_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		/// <summary>
		/// Shown only for JohnsonSU, the single type that reads location.
		/// </summary>
		private bool ShowLocation()
		{
			return distributionType == DistributionType.JohnsonSU;
		}
		public int GetLocationUnits()
		{
			return locationUnits_;
		}
		public void SetLocationUnits(int value)
		{
			if (locationUnits_ != value)
			{
				locationUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private double GetConvertedLocation()
		{
			return UnitConverter.A(UnitType, locationUnits_, (IUnitFilterSource)GetUnitConversions(), GetLocation());
		}

		#endregion Location
		#region Normal mean unitless

		/// <summary>
		/// LogNormal's two parameters have no units index. The draw is made with them, and
		/// distributionUnits_ is applied to the result.
		/// </summary>
		private double normalMeanUnitless_ = 1.0;

		public double GetNormalMeanUnitless()
		{
			return normalMeanUnitless_;
		}
		public void SetNormalMeanUnitless(double value)
		{
			if (normalMeanUnitless_ != value)
			{
				normalMeanUnitless_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		//Only valid distribution is Lognormal
		private bool ShowNormalMeanUnitless()
		{
			return distributionType == DistributionType.LogNormal;
		}
		#endregion Normal mean
		#region Normal standard deviation unitless

		private double normalStandardDeviationUnitless_ = 1.0;

		public double GetNormalStandardDeviationUnitless()
		{
			return normalStandardDeviationUnitless_;
		}
		public void SetNormalStandardDeviationUnitless(double value)
		{
			if (normalStandardDeviationUnitless_ != value)
			{
				normalStandardDeviationUnitless_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private bool ShowNormalStandardDeviationUnitless()
		{
			return distributionType == DistributionType.LogNormal;
		}
		#endregion Normal standard deviation

		#region Number of successes

		/// <summary>
		/// NegativeBinomial only. It starts at 50 and is clamped to 0 or above by its setter.
		/// </summary>
		private int numberOfSuccesses_ = 50;

		public int GetNumberOfSuccesses()
		{
			return numberOfSuccesses_;
		}
		public void SetNumberOfSuccesses(int value)
		{
			if (numberOfSuccesses_ != Math.Max(0, value))
			{
				numberOfSuccesses_ = Math.Max(0, value);
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}

		private bool ShowNumberOfSuccesses()
		{
			return distributionType == DistributionType.NegativeBinomial;
		}

		#endregion Number of successes

		#region Mode

		/// <summary>
		/// Pert and Triangular only. It starts at 0.5, between the default minimum 0 and maximum 1.
		/// </summary>
		private double mode_ = 0.5;
		private int modeUnits_;

		public double GetMode()
		{
			return mode_;
		}
		public void SetMode(double value)
		{
			if (mode_ != value)
			{
				mode_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private bool ShowMode()
		{
			return (distributionType == DistributionType.Pert) ||
				(distributionType == DistributionType.Triangular);
		}
		public int GetModeUnits()
		{
			return modeUnits_;
		}
		public void SetModeUnits(int value)
		{
			if (modeUnits_ != value)
			{
				modeUnits_ = value;
				GetOwner().Update(FacilityModel.ChangeKind.glt);
				OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			}
		}
		private double GetConvertedMode()
		{
			return UnitConverter.A(UnitType, modeUnits_, (IUnitFilterSource)GetUnitConversions(), GetMode());
		}

		#endregion Mode

		#region Misc

		/// <summary>
		/// Picks a format per type and fills it from the getters, so it shows stored, unconverted
		/// values. For example, Normal with mean 5, standard deviation 2 and UnitType Unspecified
		/// gives "Normal(5,2)". LogNormal puts the distribution unit text after the closing
		/// parenthesis, and a type not listed yields null. string.Format formats the numbers with
		/// the current culture.
		/// </summary>
		public override string Summary
		{
			get
			{
				switch (distributionType)
				{
					case DistributionType.Beta:
						return string.Format("Beta({0},{1})", GetAlpha1(), GetAlpha2());
					case DistributionType.Binomial:
						return string.Format("Binomial({0},{1})", GetProbabilityOfSuccess(), GetNumberOfTrials());
					case DistributionType.Erlang:
						return string.Format("Erlang({0},{1})", FormatWithUnits(GetMean(), GetMeanUnits()), GetK());
					case DistributionType.Exponential:
						return string.Format("Exponential({0})", FormatWithUnits(GetMean(), GetMeanUnits()));
					case DistributionType.Gamma:
						return string.Format("Gamma({0},{1})", GetShape(), FormatWithUnits(GetScale(), GetScaleUnits()));
					case DistributionType.Geometric:
						return string.Format("Geometric({0})", GetProbabilityOfSuccess());
					case DistributionType.JohnsonSB:
						return string.Format("JohnsonSB({0},{1},{2},{3})", GetAlpha1AnyValue(), GetAlpha2(),
							FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));
					case DistributionType.JohnsonSU:
						return string.Format("JohnsonSU({0},{1},{2},{3})", GetAlpha1AnyValue(), GetAlpha2(),
							GetLocation(), FormatWithUnits(GetScale(), GetScaleUnits()));
					case DistributionType.LogLogistic:
						return string.Format("LogLogistic({0},{1})", GetShape(), FormatWithUnits(GetScale(), GetScaleUnits()));
					case DistributionType.LogNormal:
						return string.Format("Lognormal({0},{1}) {2}", GetNormalMeanUnitless(), GetNormalStandardDeviationUnitless(), UnitConverter.A(UnitType, GetDistributionUnits()));
					case DistributionType.NegativeBinomial:
						return string.Format("NegativeBinomial({0},{1})", GetProbabilityOfSuccess(), GetNumberOfSuccesses());
					case DistributionType.Normal:
						return string.Format("Normal({0},{1})", FormatWithUnits(GetMean(), GetMeanUnits()), FormatWithUnits(GetStandardDeviation(), GetStandardDeviationUnits()));
					case DistributionType.PearsonVI:
						return string.Format("PearsonVI({0},{1},{2})", GetShapeA(), GetShapeB(), FormatWithUnits(GetScale(), GetScaleUnits()));
					case DistributionType.Pert:
						return string.Format("Pert({0},{1},{2})", FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMode(), GetModeUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));
					case DistributionType.Poisson:
						return string.Format("Poisson({0})", FormatWithUnits(GetMean(), GetMeanUnits()));
					case DistributionType.Triangular:
						return string.Format("Triangular({0},{1},{2})", FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMode(), GetModeUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));
					case DistributionType.Uniform:
						return string.Format("Uniform({0},{1})", FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));
					case DistributionType.Weibull:
						return string.Format("Weibull({0},{1})", GetShape(), FormatWithUnits(GetScale(), GetScaleUnits()));
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// With UnitType Unspecified the units index is ignored and only value.ToString() is
		/// returned. Otherwise the result is the value, a space, and the text UnitConverter.A gives
		/// for that index.
		/// </summary>
		private string FormatWithUnits(double value, int units)
		{
			if (UnitType == UnitType.Unspecified)
			{
				return value.ToString();
			}
			return string.Format("{0} {1}", value, UnitConverter.A(UnitType, units));
		}

		/// <summary>
		/// Hides the unit type row for Beta, Binomial, Geometric and NegativeBinomial, whose
		/// parameters have no units index and no distribution units. For every other type the base
		/// decides.
		/// </summary>
		protected override bool ShowUnitType
		{
			get
			{
				DistributionType type = distributionType;
				if (type == DistributionType.Beta || type == DistributionType.Binomial ||
					type == DistributionType.Geometric || type == DistributionType.NegativeBinomial)
				{
					return false;
				}
				return base.ShowUnitType;
			}
		}

		/// <summary>
		/// Each units index counts within the list for UnitType, so all eight are reset to 0 when
		/// the unit type changes. The fields are written directly, skipping their setters, so a
		/// single Summary change is raised instead of eight Update calls. base.OnUnitTypeSet runs
		/// last, after the indexes are already reset.
		/// </summary>
		protected override void OnUnitTypeSet()
		{
			meanUnits_ = 0;
			standardDeviationUnits_ = 0;
			scaleUnits_ = 0;
			modeUnits_ = 0;
			maximumUnits_ = 0;
			minimumUnits_ = 0;
			distributionUnits_ = 0;
			locationUnits_ = 0;
			OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A(i => i.Summary));
			base.OnUnitTypeSet();
		}

		/// <summary>
		/// Returns null when the owner has no Runtime. The GetConverted* helpers pass that null on
		/// to UnitConverter.A, cast to IUnitFilterSource.
		/// </summary>
		private UnitConversionsSet GetUnitConversions()
		{
			if (GetOwner().Runtime == null)
			{
				return null;
			}
			return GetOwner().Runtime.UnitConversions;
		}

		#endregion Misc

		#endregion Properties
	}
}
