/*
 * Turns the stored parameters into numbers for the simulation: single samples, bootstrap samples,
 * and the theoretical variance and third and fourth central moments. It also builds the property
 * grid rows that edit those parameters. GetSampleValueCore first looks for a recorded data table
 * under this Name and otherwise calls ComputeSample, which dispatches on distributionType to a
 * method of the chosen RandomNumberSource. CalculateMoments uses closed forms per type; JohnsonSB
 * relies on a nested numerical routine and Weibull on GammaFunctions.Gamma2. For LogLogistic and
 * PearsonVI, CalculateMoments and GetSumOfSamplesAddend both switch at a shape of 4, so both
 * describe the same transformed quantity.
 */
using System;

using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Elements;
using App.Facility;
using App.Model;
using AutoCompleteProviders;
using Csv;
using Engine;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Properties
{
	#region Dynamic results

	internal partial class InputDistribution
	{
		/// <summary>
		/// A non-null table for Name takes precedence over the distribution. An entry is picked by
		/// multiplying the stream's b() result by the table length and truncating: if b() returned
		/// 0.62 with 5 entries, 3.1 truncates to index 3. The Math.Min step keeps the index at most
		/// data.Length - 1 when the product reaches the length. This path does not look at
		/// forceSample.
		/// </summary>
		protected override ExpressionValue GetSampleValueCore(IRunSpaceContext context,
			ObjectRunSpace objectRunSpace,
			ElementRunSpace element,
			ElementRunSpace scopeElement,
			bool forceSample,
			UnitConversionsSet unitConversions,
			IRuleReporter errorReporter)
		{
			SimulationRun run = GetSampleRunSpace(objectRunSpace, context);

			//  Do the old-fashioned sim table if there is one
			if (run.GetRecorderFactory() != null)
			{
				double[] data = run.GetRecorderFactory().A(Name);
				if (data != null)
				{
					int index = (int)(run.GetRandomStreams().A(GetRandomStreamNumber()).b() * data.Length);
					index = Math.Min(index, data.Length - 1);
					return (ExpressionValue)data[index];
				}
			}

			// Both paths take the stream from the same number, so changing the random stream
			// setting affects the table lookup and ComputeSample alike.
			RandomNumberSource random = run.GetRandomStreams().A(GetRandomStreamNumber());
			return (ExpressionValue)ComputeSample(random, forceSample);
		}

		#region helpers

		/// <summary> Returns a sampled value from the distribution.</summary>
		/// <returns> The sampled value.</returns>
		/// <param name="random">An RNG</param>
		/// <param name="forceSample">If true, randomness is disabled: the distribution's expected value is returned and the stream does not advance</param>
		public double ComputeSample(RandomNumberSource random,
			bool forceSample)
		{
			// Parameters with a units index go through GetConverted*, while probabilities, counts,
			// shapes and the alphas are passed raw. LogNormal reverses that order: it draws from
			// the unitless pair first and then passes the draw through UnitConverter.A with
			// distributionUnits_.
			switch (distributionType)
			{
				case DistributionType.Beta: return random.b(alpha1_, alpha2_, forceSample);
				case DistributionType.Binomial: return random.A(probabilityOfSuccess_, numberOfTrials_, forceSample);
				case DistributionType.Erlang: return random.C(GetConvertedMean(), k_, forceSample);
				case DistributionType.Exponential: return random.A(GetConvertedMean(), forceSample);
				case DistributionType.Gamma: return random.B(shape_, GetConvertedScale(), forceSample);
				case DistributionType.Geometric: return random.b(probabilityOfSuccess_, forceSample);
				case DistributionType.JohnsonSB: return random.A(alpha1AnyValue_, alpha2_, GetConvertedMinimum(), GetConvertedMaximum(), forceSample);
				case DistributionType.JohnsonSU: return random.a(alpha1AnyValue_, alpha2_, GetConvertedLocation(), GetConvertedScale(), forceSample);
				case DistributionType.LogLogistic: return random.a(shape_, GetConvertedScale(), forceSample);
				case DistributionType.LogNormal: return UnitConverter.A(UnitType, distributionUnits_, (IUnitFilterSource)GetUnitConversions(),
					random.D(normalMeanUnitless_, normalStandardDeviationUnitless_, forceSample));
				case DistributionType.NegativeBinomial: return random.a(probabilityOfSuccess_, numberOfSuccesses_, forceSample);
				case DistributionType.Normal: return random.c(GetConvertedMean(), GetConvertedStandardDeviation(), forceSample);
				case DistributionType.PearsonVI: return random.A(shapeA_, shapeB_, GetConvertedScale(), forceSample);
				case DistributionType.Pert: return random.B(GetConvertedMinimum(), GetConvertedMode(), GetConvertedMaximum(), forceSample);
				case DistributionType.Poisson: return random.B(GetConvertedMean(), forceSample);
				case DistributionType.Triangular: return random.a(GetConvertedMinimum(), GetConvertedMode(), GetConvertedMaximum(), forceSample);
				case DistributionType.Uniform: return random.A(GetConvertedMinimum(), GetConvertedMaximum(), forceSample);
				case DistributionType.Weibull: return random.d(shape_, GetConvertedScale(), forceSample);
				// An unlisted type returns NaN rather than throwing.
				default: return double.NaN;
			}
		}

		#endregion helpers

		#region Bootstrap

		/// <summary>
		/// Ignores the instance, so every instance gets the same stored count.
		/// </summary>
		public override int GetNumberOfDataSamplesForBootstrap(ObjectInstance instance)
		{
			return numberOfDataSamples_;
		}

		/// <summary>
		/// Passes forceSample false, so a bootstrap draw never takes the forced path described on
		/// ComputeSample.
		/// </summary>
		public override ExpressionValue GetBootstrapSample(ObjectInstance instance, RandomNumberSource random)
		{
			return (ExpressionValue)ComputeSample(random, false);
		}

		/// <summary>
		/// Maps a sample to the quantity that is summed. LogLogistic with shape ≤ 4 gives
		/// log(value); PearsonVI with shapeB ≤ 4 gives value/(value + converted scale); anything
		/// else gives the value itself. For PearsonVI with shapeB 3, scale 2 and value 6 the result
		/// is 6/8 = 0.75. These thresholds line up with the ≤ 4 branches of CalculateMoments, which
		/// return the moments of these transformed values.
		/// </summary>
		public override double GetSumOfSamplesAddend(double value)
		{
			switch (distributionType)
			{
				case DistributionType.LogLogistic:
					if (shape_ <= 4.0)
					{
						return Math.Log(value);
					}
					break;
				case DistributionType.PearsonVI:
					if (shapeB_ <= 4.0)
					{
						return value / (value + GetConvertedScale());
					}
					break;
			}

			return value;
		}
		#endregion Bootstrap

		#region Time Persistence

		/// <summary>
		/// Computes the theoretical moments of the distribution based on the distribution type and parameters.
		/// </summary>
		/// <param name="entity"></param>
		/// <returns>The variance and the third and fourth central moments</returns>
		public override SampleMoments CalculateMoments(ObjectInstance entity)
		{
			// SampleMoments receives the variance, third central moment and fourth central moment,
			// in that order; the mean is not passed. Types with unit-bearing parameters use the
			// converted values, so the moments are on the converted scale.
			switch (distributionType)
			{
				case DistributionType.Beta:
					double alpha1 = alpha1_;
					double alpha2 = alpha2_;
					// mean1 holds the Beta variance ab/((a+b)²(a+b+1)). The fourth moment
					// multiplies its square by 3 plus the excess-kurtosis term. For a = b = 1 the
					// variance is 1/12 and the third moment is 0.
					double mean1 = alpha1 * alpha2 / ((alpha1 + alpha2) * (alpha1 + alpha2) * (alpha1 + alpha2 + 1));

					return new SampleMoments(
						mean1,
						alpha1 * alpha2 * 2 * (alpha2 - alpha1) /
							((alpha1 + alpha2) * (alpha1 + alpha2) * (alpha1 + alpha2) * (alpha1 + alpha2 + 1) * (alpha1 + alpha2 + 2)),
						((3 + 6 * ((((alpha1 - alpha2) * (alpha1 - alpha2) * (alpha1 + alpha2 + 1)) - (alpha1 * alpha2 * (alpha1 + alpha2 + 2))) / (alpha1 * alpha2 * (alpha1 + alpha2 + 2) * (alpha1 + alpha2 + 3)))) * mean1 * mean1)
						);

				case DistributionType.Binomial:
					double succP = probabilityOfSuccess_;
					double trials = numberOfTrials_;
					// For n = 100 and p = 0.5: variance 25, third moment 0, fourth 625·((1 -
					// 1.5)/25 + 3) = 625·2.98 = 1862.5.
					double varVal = trials * succP * (1 - succP);

					return new SampleMoments(
							varVal,
							varVal * (1 - 2 * succP),
							varVal * varVal * ((1 - 6 * succP * (1 - succP)) / (trials * succP * (1 - succP)) + 3)
						);

				case DistributionType.Erlang:
					double erMean = GetConvertedMean();
					double erK = k_;
					// With mean m and k: variance m²/k, third moment 2m³/k², fourth variance²·(3 +
					// 6/k). With k = 1 these reduce to the Exponential case below.
					double erVar = erMean * erMean / erK;

					return new SampleMoments(
						erVar,
						erVar * erMean * 2 / erK,
						erVar * erVar * (3 + 6 / erK)
						);

				case DistributionType.Exponential:
					// For mean 2 the result is variance 4, third moment 16, fourth 9·16 = 144.
					double expMean = GetConvertedMean();

					return new SampleMoments(
						expMean * expMean,
						expMean * expMean * expMean * 2,
						expMean * expMean * expMean * expMean * 9
						);

				case DistributionType.Gamma:
					double gamA = shape_;
					// With shape a and converted scale b: variance ab², third moment 2ab³, fourth
					// 3a(a+2)b⁴.
					double gamB = GetConvertedScale();

					return new SampleMoments(
							gamA * gamB * gamB,
							2 * gamA * gamB * gamB * gamB,
							3 * gamA * (gamA + 2) * gamB * gamB * gamB * gamB
						);

				case DistributionType.Geometric:
					double geomP = probabilityOfSuccess_;
					// For p = 0.5: variance 2, third moment 1.5·0.5/0.125 = 6, fourth 9·4 + 2 =
					// 38.
					double geomVar = (1 - geomP) / (geomP * geomP);

					return new SampleMoments(
							geomVar,
							(2 - geomP) * (1 - geomP) / (geomP * geomP * geomP),
							geomVar * geomVar * 9 + geomVar
						);

				case DistributionType.JohnsonSB:
					double a1 = alpha1AnyValue_;
					double a2 = alpha2_;
					double min1 = GetConvertedMinimum();
					// The fitter works on range = max - min, with xi = min as the offset. Its
					// standard deviation, skewness and kurtosis are turned back into central
					// moments: sd², skewness·sd³ and kurtosis·sd⁴.
					double range = GetConvertedMaximum() - min1;
					JohnsonSBMomentFitter jsb = new JohnsonSBMomentFitter(a1, a2, range, min1);
					jsb.ComputeMoments();
					double mean2Sq = jsb.standardDeviation * jsb.standardDeviation;

					return new SampleMoments(
							mean2Sq,
							jsb.skewness * mean2Sq * jsb.standardDeviation,
							jsb.kurtosis * mean2Sq * mean2Sq
						);

				case DistributionType.JohnsonSU:
					double jsuGamma = alpha1AnyValue_;
					double jsuDelta = alpha2_;
					double jsuXi = GetConvertedLocation();
					double jsuLambda = GetConvertedScale();

					// lambdaDTerm is γ/δ and deltaSqRecip is exp(1/δ²). The three expressions are
					// closed forms in those two terms, scaled by λ², λ³ and λ⁴. Central moments do
					// not depend on the location shift, so only γ, δ and λ appear in them.
					double lambdaDTerm = jsuGamma / jsuDelta;
					double deltaSqRecip = Math.Exp(1 / (jsuDelta * jsuDelta));

					return new SampleMoments(
						(jsuLambda*jsuLambda*0.5)*(deltaSqRecip-1)*((deltaSqRecip*Math.Cosh(2*lambdaDTerm))+1),
						(-0.25)*Math.Pow(jsuLambda,3)*Math.Sqrt(deltaSqRecip)*Math.Pow((deltaSqRecip-1),2)*((deltaSqRecip*(deltaSqRecip+2)*Math.Sinh(3*lambdaDTerm))+(3*Math.Sinh(lambdaDTerm))),
						(0.125*Math.Pow(jsuLambda,4))*Math.Pow((deltaSqRecip-1),2)*((Math.Pow(deltaSqRecip,2)*(Math.Pow(deltaSqRecip,4)+2*Math.Pow(deltaSqRecip,3)+3*Math.Pow(deltaSqRecip,2)-3)*Math.Cosh(4*lambdaDTerm))+(4*Math.Pow(deltaSqRecip,2)*(deltaSqRecip+2)*Math.Cosh(2*lambdaDTerm))+(3*(2*deltaSqRecip+1)))
						);

				case DistributionType.LogLogistic:
					double logLogShape = shape_;
					double logLogScale = GetConvertedScale();

					// Above shape 4, the k-th raw moment of order 1 to 4 is the scale to the k,
					// times k divided by shape, times a constant over a sine of a multiple of
					// 1/shape; central moments then follow by the binomial expansion. A
					// log-logistic moment of order k exists only when the shape exceeds k, which
					// sets the threshold at 4.
					if (logLogShape > 4)
					{
						double bOverShape = logLogScale * 3.1415926535897931 / logLogShape / Math.Sin(3.1415926535897931 / logLogShape);
						double bTimesBOverShape = logLogScale * logLogScale * 2 * 3.1415926535897931 / logLogShape / Math.Sin(6.2831853071795862 / logLogShape);
						double bTimesBTimesBOverShape = logLogScale * logLogScale * logLogScale * 3 * 3.1415926535897931 / logLogShape / Math.Sin(9.42477796076938 / logLogShape);
						double bTimesBTimesBTimesBOverShape = logLogScale * logLogScale * logLogScale * logLogScale * 4 * 3.1415926535897931 / logLogShape / Math.Sin(12.566370614359172 / logLogShape);

						return new SampleMoments(
							bTimesBOverShape - (bOverShape * bOverShape),
							bTimesBTimesBOverShape - (3 * bTimesBOverShape * bOverShape) + (2 * bOverShape * bOverShape * bOverShape),
							bTimesBTimesBTimesBOverShape - (4 * bTimesBTimesBOverShape * bOverShape) + (6 * bTimesBOverShape * bOverShape * bOverShape) - (3 * bOverShape * bOverShape * bOverShape * bOverShape)
						);
					}
					else
					{
						// At shape ≤ 4 the moments are those of log X, a logistic variable with
						// variance π²/(3α²), no skew and kurtosis 4.2. This matches the log taken
						// in GetSumOfSamplesAddend.
						double pP3OverAlphaSq = (Math.PI * Math.PI / (3 * logLogShape * logLogShape));

						return new SampleMoments(
								pP3OverAlphaSq,
								0,
								4.2 * pP3OverAlphaSq * pP3OverAlphaSq
							);
					}

				case DistributionType.LogNormal:
					double mu = normalMeanUnitless_;
					double sigma = normalStandardDeviationUnitless_;
					double sigmaSq = (sigma * sigma);

					// Uses the unitless μ and σ directly. With σ = 0 the factor exp(σ²) - 1 is 0,
					// so all three moments are 0.
					double var = (Math.Exp(sigmaSq) - 1) * Math.Exp(2 * mu + sigmaSq);

					return new SampleMoments(
							var,
							(Math.Pow(Math.Exp(sigmaSq) - 1, 2)) * Math.Exp(3 * mu + 3 * sigmaSq / 2) * (Math.Exp(sigmaSq) + 2),
							var * var * (Math.Exp(4 * sigmaSq) + 2 * Math.Exp(3 * sigmaSq) + 3 * Math.Exp(2 * sigmaSq) - 3)
						);

				case DistributionType.NegativeBinomial:
					double negBinP = probabilityOfSuccess_;
					double negBinR = numberOfSuccesses_;
					// With r = 1 the variance reduces to (1 - p)/p², the Geometric variance above.
					double negBinV = negBinR * (1 - negBinP) / (negBinP * negBinP);

					return new SampleMoments(
							negBinV,
							negBinV * (2 - negBinP) / (negBinP),
							(negBinV / (negBinP * negBinP)) * (6 - 6 * negBinP + negBinP * negBinP + 3 * negBinR - 3 * negBinR * negBinP)
						);

				case DistributionType.Normal:
					// Only the converted standard deviation enters: variance σ², no third moment,
					// fourth 3σ⁴.
					double nMean = GetConvertedStandardDeviation();
					double nvar = nMean * nMean;

					return new SampleMoments(
							nvar,
							0,
							3 * nvar * nvar
						);

				case DistributionType.PearsonVI:
					double pVIShapeA = shapeA_;
					double pVIShapeB = shapeB_;
					double pVIBeta = GetConvertedScale();

					double p6Mean;
					double p6E2;
					double p6E3;
					double p6E4;
					// Above shapeB 4 the fourth raw moment exists: E[X^k] =
					// β^k·a(a+1)…(a+k-1)/((b-1)…(b-k)), and central moments follow by expansion.
					// The denominators (b-1)…(b-4) would reach zero or change sign at lower
					// shapeB.
					if (pVIShapeB > 4)
					{
						p6Mean = (pVIBeta * pVIShapeA) / (pVIShapeB - 1);
						p6E2 = (pVIBeta * pVIBeta * pVIShapeA * (pVIShapeA + 1)) / ((pVIShapeB - 1) * (pVIShapeB - 2));
						p6E3 = (pVIBeta * pVIBeta * pVIBeta * pVIShapeA * (pVIShapeA + 1) * (pVIShapeA + 2)) / ((pVIShapeB - 1) * (pVIShapeB - 2) * (pVIShapeB - 3));
						p6E4 = (pVIBeta * pVIBeta * pVIBeta * pVIBeta * pVIShapeA * (pVIShapeA + 1) * (pVIShapeA + 2) * (pVIShapeA + 3)) / ((pVIShapeB - 1) * (pVIShapeB - 2) * (pVIShapeB - 3) * (pVIShapeB - 4));
					}
					else
					{
						// Otherwise the moments returned are those of a beta distribution with
						// parameters a and b, which is the law of X/(X+β) that
						// GetSumOfSamplesAddend sums in this range.
						double em1 = pVIShapeA * pVIShapeB / ((pVIShapeA + pVIShapeB) * (pVIShapeA + pVIShapeB) * (pVIShapeA + pVIShapeB + 1));
						return new SampleMoments(
								em1,
								pVIShapeA * pVIShapeB * 2 * (pVIShapeB - pVIShapeA) / ((pVIShapeA + pVIShapeB) * (pVIShapeA + pVIShapeB) * (pVIShapeA + pVIShapeB) * (pVIShapeA + pVIShapeB + 1) * (pVIShapeA + pVIShapeB + 2)),
								(3 + 6 * ((((pVIShapeA - pVIShapeB) * (pVIShapeA - pVIShapeB) * (pVIShapeA + pVIShapeB + 1)) -
														(pVIShapeA * pVIShapeB * (pVIShapeA + pVIShapeB + 2))) / (pVIShapeA * pVIShapeB * (pVIShapeA + pVIShapeB + 2) * (pVIShapeA + pVIShapeB + 3)))) * em1 * em1
							);
					}

					return new SampleMoments(
							p6E2 - (p6Mean * p6Mean),
							p6E3 - (3 * p6E2 * p6Mean) + (2 * p6Mean * p6Mean * p6Mean),
							p6E4 - (4 * p6E3 * p6Mean) + (6 * p6E2 * p6Mean * p6Mean) - (3 * p6Mean * p6Mean * p6Mean * p6Mean)
						);

				case DistributionType.Pert:
					double pertMin = GetConvertedMinimum();
					double pertMode = GetConvertedMode();
					double pertMax = GetConvertedMaximum();
					// The mean is (min + 4·mode + max)/6. For 0, 3, 6 the mean is 3, the variance
					// 3·3/7 = 9/7, and the third moment 0 because max + min - 2·mean = 0.
					double pertMean = (pertMin + pertMax + 4 * pertMode) / 6;
					double pertVar = ((pertMean - pertMin) * (pertMax - pertMean) / 7);

					return new SampleMoments(
							pertVar,
							((pertVar / 4) * (pertMax + pertMin - (2 * pertMean))),
							(pertVar * pertVar * ((14d / 6) + (7d * ((pertMax + pertMin - (2 * pertMean)) * (pertMax + pertMin - (2 * pertMean))) / (12 * (pertMean - pertMin) * (pertMax - pertMean)))))
						);

				case DistributionType.Poisson:
					double poisM = GetConvertedMean();

					// Variance and third moment both equal the mean λ; the fourth is λ + 3λ². For
					// λ = 2 that is 2, 2 and 14.
					return new SampleMoments(
							poisM,
							poisM,
							poisM + 3 * poisM * poisM
						);

				case DistributionType.Triangular:
					double triMin = GetConvertedMinimum();
					double triMode = GetConvertedMode();
					double triMax = GetConvertedMaximum();


					// For min 0, mode 0, max 6: variance 36/18 = 2, third moment 6·(-6)·(-12)/270
					// = 1.6, fourth 2.4·4 = 9.6.
					double triVar = (triMin * triMin + triMax * triMax + triMode * triMode - triMin * triMax - triMin * triMode - triMax * triMode) / 18;

					return new SampleMoments(
							triVar,
							(triMin + triMax - 2 * triMode) * (2 * triMin - triMax - triMode) * (triMin - 2 * triMax + triMode) / 270,
							triVar * triVar * 12d / 5
						);

				case DistributionType.Uniform:
					double uMin = GetConvertedMinimum();
					double uMax = GetConvertedMaximum();
					// For 0 to 6: variance 36/12 = 3, third moment 0, fourth 9·9/5 = 16.2.
					double uVar = (uMax - uMin) * (uMax - uMin) / 12;

					return new SampleMoments(
							uVar,
							0,
							uVar * uVar * 9d / 5
						);

				case DistributionType.Weibull:
					double wA = shape_;
					double wB = GetConvertedScale();

					// Raw moments are bᵏ·Γ(1 + k/a) for k = 1 to 4. With shape 1 and scale 2 they
					// are 2, 8, 48 and 384, giving variance 4, third moment 16 and fourth 144, the
					// same as Exponential with mean 2.
					double wBPow1 = wB * GammaFunctions.Gamma2(1 + 1 / wA);
					double wBPow2 = wB * wB * GammaFunctions.Gamma2(1 + 2 / wA);
					double wBPow3 = wB * wB * wB * GammaFunctions.Gamma2(1 + 3 / wA);
					double wBPow4 = wB * wB * wB * wB * GammaFunctions.Gamma2(1 + 4 / wA);

					return new SampleMoments(
							wBPow2 - wBPow1 * wBPow1,
							wBPow3 - 3 * wBPow2 * wBPow1 + 2 * wBPow1 * wBPow1 * wBPow1,
							wBPow4 - 4 * wBPow3 * wBPow1 + 6 * wBPow2 * wBPow1 * wBPow1 - 3 * wBPow1 * wBPow1 * wBPow1 * wBPow1
						);
				default:
					// An unlisted type returns the default SampleMoments value.
					return default(SampleMoments);
			}
		}

		/// <summary>
		/// Computes the four-parameter Johnson SB distribution's mean, standard deviation, skewness and kurtosis based on the shape (gamma, delta) and scale parameters (range, xi)
		/// </summary>
		private class JohnsonSBMomentFitter
		{
			//Parameters when initialized
			double gamma;
			double delta;
			double range;
			double xi;
			//Results of routine
			public double mean;
			/// <summary>
			/// Filled only by ComputeMoments; until it runs they keep their default of 0.
			/// </summary>
			public double standardDeviation;
			public double skewness;
			public double kurtosis;

			public JohnsonSBMomentFitter(double gamma, double delta, double range, double xi)
			{
				this.gamma = gamma;
				this.delta = delta;
				this.range = range;
				this.xi = xi;
			}

			/// <summary>
			/// Routine fills Bi for |gamma|. The code treats Bi[0] as the mean and Bi[1] as the
			/// second raw moment of the unit-range variable. So E1 = Bi[1] - Bi[0]² is the
			/// variance, temp1 the third standardized moment and temp2 the fourth central moment.
			/// Mean and standard deviation are then scaled by range and shifted by xi, while
			/// skewness and kurtosis are scale-free and kept as computed.
			/// </summary>
			public void ComputeMoments()
			{
				double E4;
				double E1;
				var Bi = new double[6];
				Routine(Math.Abs(gamma), delta, Bi, 0);
				E4 = Bi[0] * Bi[0];
				E1 = Bi[1] - E4;
				double D2 = Math.Sqrt(E1) * E1;
				double D3 = E1 * E1;
				double temp1 = (Bi[2] - Bi[0] * (3 * Bi[1] - 2 * E4)) / D2;
				double temp2 = Bi[3] - Bi[0] * (4 * Bi[2] - Bi[0] * (6 * Bi[1] - 3 * E4));
				kurtosis = temp2 / (D3);
				// A negative gamma mirrors the distribution on the unit range: skewness changes
				// sign and the mean becomes 1 - Bi[0], while variance and kurtosis stay the same.
				if (gamma < 0)
				{
					skewness = -temp1;
					Bi[0] = 1.0 - Bi[0];
				}
				else
				{
					skewness = temp1;
				}
				mean = xi + (range * Bi[0]);
				standardDeviation = range * Math.Sqrt(E1);
			}

			/// <summary>
			/// Fills HR[0..5] with sums over the points g = γ/δ ± j·S2, where S2 = √2·F2/δ. Each
			/// point adds the weight exp(-(j·F2)²) times (1/(1 + e^g))^(i+1) for power i + 1, and
			/// the centre point starts the sums. The total is scaled by F2/√π. Returns 1 when γ/δ
			/// exceeds 80, when a loop passes 500 iterations, or when an entry is 0; otherwise it
			/// returns the IER passed in.
			/// </summary>
			int Routine(double a1, double a2, double[] HR, int IER)
			{
				double WT1;
				double WT2;
				double GAMETA;
				double S2;
				double F2;
				double GVAN;
				double GVAP;
				double GAMMAP;
				double GPD = 0.0;
				double GP;
				double GN;
				double H;
				double GAMMA1;
				double T;
				double T2;
				double GND;
				var WT = new double[6];
				var YI = new double[6];
				int IQ;
				int JJ1;
				bool outerConverged;
				bool innerConverged;
				bool tailDone;
				double RTWO = Math.Sqrt(2.0);
				double RTRP = 1.0 / Math.Sqrt(Math.PI);
				// TBIG bounds γ/δ before Math.Exp. TBIGG bounds the exponent at each tail point:
				// at or below -TBIGG the negative side treats e^g as negligible and GND stays 1,
				// and above TBIGG the positive side stops adding terms.
				double TBIG = 80.0;
				double TBIGG = 23.7;
				double E = 0.00001;
				double EPS = 0.00000001;
				int MAXIT = 500;
				for (int II = 0; II < 6; ++II)
				{
					YI[II] = 0.0;
				}
				GAMMA1 = (a1 / a2);
				if (GAMMA1 > TBIG)
				{
					IER = 1;
					return IER;
				}
				GAMETA = Math.Exp(GAMMA1) + 1.0;
				GAMMAP = (RTWO / a2);
				F2 = 0.75;
				// The starting step is 0.75, or δ/4 when δ < 3, so δ = 2 starts at 0.5.
				if (a2 < 3.0)
				{
					F2 = a2 * 0.25;
				}
				IQ = 0;
				// YI starts at zero, so the first pass always fails the relative test (each change
				// is 100%). That forces at least one halving of F2 before convergence can be
				// declared.
				do
				{
					outerConverged = true;
					if (IQ == 0)
					{
						IQ += 1;
					}
					else
					{
						IQ += 1;
						if (IQ > MAXIT)
						{
							IER = 1;
							return IER;
						}
						for (int II = 0; II < 6; ++II)
						{
							YI[II] = HR[II];
						}
						F2 = 0.5 * F2;
					}
					GP = GAMMA1;
					GN = GP;
					T2 = F2 * F2;
					T = 2 * T2;
					// Each pass restarts the sums from the centre point. The powers i + 1 come
					// from repeated division by GAMETA = e^(γ/δ) + 1.
					HR[0] = 1.0 / GAMETA;
					for (int II = 1; II < 6; ++II)
					{
						HR[II] = HR[II - 1] / GAMETA;
					}
					H = T2;
					S2 = GAMMAP * F2;
					JJ1 = 0;
					do
					{
						innerConverged = true;
						JJ1 += 1;
						if (JJ1 > MAXIT)
						{
							IER = 1;
							return IER;
						}
						for (int II = 0; II < 6; ++II)
						{
							WT[II] = HR[II];
						}
						GN -= S2;
						GND = 1.0;
						// At or below -TBIGG, GND stays 1, so the negative-side weights are
						// divided by 1 rather than by a factor equal to 1 in double precision.
						if (GN > -TBIGG)
						{
							GND = Math.Exp(GN) + GND;
						}
						GP += S2;
						if (GP > TBIGG)
						{
							tailDone = true;
						}
						else
						{
							tailDone = false;
						}
						if (!tailDone)
						{
							GPD = Math.Exp(GP) + 1.0;
						}
						GVAN = Math.Exp(-H);
						GVAP = GVAN;
						// Adds the negative-side term for each power. The term shrinks with every
						// power because GND ≥ 1, so once adding it leaves the sum unchanged,
						// setting II to 6 skips the higher powers. The positive side is added in
						// the same pass until its term also stops changing the sum; after that,
						// tailDone stays set for the remaining powers.
						for (int II = 0; II < 6; ++II)
						{
							WT1 = HR[II];
							GVAN = GVAN / GND;
							WT2 = WT1;
							WT1 += GVAN;
							if (WT1 != WT2)
							{
								if (!tailDone)
								{
									GVAP = GVAP / GPD;
									WT2 = WT1;
									WT1 += GVAP;
									tailDone = WT1 == WT2;
								}
								HR[II] = WT1;
							}
							else
							{
								II = 6;
							}
						}
						// T2 grows by 2·F2² per step, so H runs through (j·F2)² for j = 1, 2, 3…:
						// F2², 4F2², 9F2².
						T2 += T;
						H += T2;
						for (int II = 0; II < 6; ++II)
						{
							// A zero entry would divide by zero in the relative test, so it ends
							// the routine with 1. The same guard appears in the outer test.
							if (HR[II] == 0.0)
							{
								IER = 1;
								return IER;
							}
							if (Math.Abs((HR[II] - WT[II]) / HR[II]) > EPS)
							{
								innerConverged = false;
							}
						}
					} while (!innerConverged);
					// Scales the converged sums by F2/√π before comparing them with the previous
					// pass, held in YI.
					H = RTRP * F2;
					for (int II = 0; II < 6; ++II)
					{
						HR[II] = H * HR[II];
					}
					for (int II = 0; II < 6; ++II)
					{
						if (HR[II] == 0.0)
						{
							IER = 1;
							return IER;
						}
						if (Math.Abs((HR[II] - YI[II]) / HR[II]) > E)
						{
							outerConverged = false;
						}
					}
				} while (!outerConverged);
				return IER;
			}
		}

		public static class GammaFunctions
		{
			/// <summary>
			/// Raises z below 7 with the recurrence Γ(z+1) = zΓ(z), dividing by the product z(z+1)…
			/// up to the last factor below 7, then evaluates a series in 1/z² at the shifted point.
			/// For z = 2 the product is 2·3·4·5·6 = 720 and the shifted point is 7, so the result
			/// is Γ(7)/720 = 1.
			/// </summary>
			public static double Gamma2(double z)
			{
				double zTest = z;
				double gammaCheck;
				if (zTest < 7)
				{
					gammaCheck = 1;
					for (double i = zTest; i < 7; i++)
					{
						zTest = i;
						gammaCheck *= i;
					}
					zTest = zTest + 1;
					gammaCheck = Math.Log(gammaCheck) * -1;
				}
				else
				{
					gammaCheck = 0;
				}

				double zSq = 1 / (zTest * zTest);
				return Math.Exp(gammaCheck + (zTest - 0.5) * Math.Log(zTest) - zTest + 0.918938533204673 + ((((-0.000595238095238 * zSq + 0.000793650793651) * zSq - 0.002777777777778) * zSq + 0.083333333333333) / zTest));
			}
		}

		/// <summary>
		/// Collects the older NormalMean and NormalStandardDeviation entries and their units during
		/// ReadDistributionBody. Each value and its units arrive in separate callbacks and are
		/// combined only afterwards.
		/// </summary>
		private class NormalParameterState
		{
			public double normalMeanValue;
			public int normalMeanUnits;
			public double normalStandardDeviationValue;
			public int normalStandardDeviationUnits;
			public InputDistribution owner;
		}

		#endregion Time Persistence

		#region Property Grid

		/// <summary>
		/// The distribution type row goes to index 0 and becomes the parent of every parameter row;
		/// the units, random stream and sample count rows sit directly in the section. Every
		/// parameter row is added whatever the type, and the Show* delegate passed in the isVisible
		/// slot decides visibility, so a Scale row exists for Normal but stays hidden. Rows with a
		/// units index use UnitAwareProperty.
		/// </summary>
		protected override void AddAdditionalProperties(GridItemList items)
		{
			PropertyGridItem section = items.AddCategory(ResourceStrings.df());

			PropertyGridItem typeItem = new PropertyGridItem(ResourceStrings.qA(), section, GetDistributionType(), DistributionType.Normal, PropertyGridFeel.list, ResourceStrings.Qz(), new GridPropertyBase<DistributionType>(
				delegate
				{
					return GetDistributionType();
				},
				delegate (DistributionType value)
				{
					SetDistributionType(value);
				}, null, null, null, null, null, null, null));

			typeItem.A(true);
			PropertyGridItem parentItem = typeItem;

			items.Insert(0, parentItem);
			// Reads and writes the units as text through UnitConverter.A, mapping back with the
			// false flag. Its choices come from DistributionUnitNames and its visibility from
			// ShowDistributionUnits.
			items.Add(new PropertyGridItem(ResourceStrings.aXp(), section, UnitConverter.A(UnitType, GetDistributionUnits()), UnitConverter.A(UnitType, 0),
				PropertyGridFeel.list, ResourceStrings.aXQ(), new GridPropertyBase<string>(
					delegate
					{
						return UnitConverter.A(UnitType, GetDistributionUnits());
					},
					delegate (string value)
					{
						SetDistributionUnits(UnitConverter.A(UnitType, value, false));
					}, null,
					DistributionUnitNames,
					null,
					ShowDistributionUnits,
					null,
					null,
					null)));
			// Writes through SetListIndex, so a negative entry becomes 0.
			PropertyGridItem randomStreamItem = new PropertyGridItem(ResourceStrings.qN(), section, GetRandomStreamNumber(), 0,
				PropertyGridFeel.edit, ResourceStrings.qm(), new GridPropertyBase<int>(
					delegate
					{
						return GetRandomStreamNumber();
					},
					delegate (int value)
					{
						SetListIndex(value);
					}, null, null, null, null, null, null, null));
			items.Add(randomStreamItem);
			items.Add(new PropertyGridItem(ResourceStrings.qJ(), section, GetNumberOfDataSamples(), 0,
				PropertyGridFeel.edit, ResourceStrings.qi(), new GridPropertyBase<int>(
					delegate
					{
						return GetNumberOfDataSamples();
					},
					delegate (int value)
					{
						SetNumberOfDataSamples(value);
					}, null, null, null, null, null, null, null)));
			items.Add(new PropertyGridItem(ResourceStrings.qE(), parentItem,
				GetMean(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qd(),
				new UnitAwareProperty<double>(
					delegate
					{
						return GetMean();
					},
					delegate (double value)
					{
						SetMean(value);
					},
					null,
					null,
					null,
					ShowTheMean,
					null,
					delegate
					{
						return GetMeanUnits();
					},
					delegate (int value)
					{
						SetMeanUnits(value);
					},
					this)));
			items.Add(new PropertyGridItem(ResourceStrings.qS(), parentItem,
				GetStandardDeviation(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qr(),
				new UnitAwareProperty<double>(
					delegate
					{
						return GetStandardDeviation();
					},
					delegate (double value)
					{
						SetStandardDeviation(value);
					},
					null,
					null,
					null,
					ShowStandardDeviation,
					null,
					delegate
					{
						return GetStandardDeviationUnits();
					},
					delegate (int value)
					{
						SetStandardDeviationUnits(value);
					},
					this)));
			items.Add(new PropertyGridItem(ResourceStrings.qO(), parentItem, GetScale(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qn(), new UnitAwareProperty<double>(
					delegate
					{
						return GetScale();
					},
					delegate (double value)
					{
						SetScale(value);
					},
					null,
					null,
					null,
					ShowScale,
					null,
					delegate
					{
						return GetScaleUnits();
					},
					delegate (int value)
					{
						SetScaleUnits(value);
					},
					this)));
			items.Add(new PropertyGridItem(ResourceStrings.qP(), parentItem,
				GetShape(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qo(),
				new GridPropertyBase<double>(
					delegate
					{
						return GetShape();
					},
					delegate (double value)
					{
						SetShape(value);
					},
					null, null, null, ShowShape,
					null, null, null)));
			items.Add(new PropertyGridItem(ResourceStrings.qQ(), parentItem, GetShapeA(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qp(), new GridPropertyBase<double>(
					delegate
					{
						return GetShapeA();
					},
					delegate (double value)
					{
						SetShapeA(value);
					},
					null,
					null,
					null,
					ShowShapeA,
					null, null, null)));
			items.Add(new PropertyGridItem(ResourceStrings.qR(), parentItem, GetShapeB(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qq(), new GridPropertyBase<double>(
					delegate
					{
						return GetShapeB();
					},
					delegate (double value)
					{
						SetShapeB(value);
					},
					null,
					null,
					null,
					ShowShapeB,
					null, null, null)));
			// The value shown is chosen once, when the row is built, but the getter and setter
			// check the type on every call, so after a type change they switch between
			// alpha1AnyValue_ and alpha1_. For Beta, typing -1 reaches SetAlpha1 and is ignored;
			// for JohnsonSB it is kept.
			items.Add(new PropertyGridItem(ResourceStrings.Qx(), parentItem,
				(distributionType == DistributionType.JohnsonSB) || (distributionType == DistributionType.JohnsonSU) ? GetAlpha1AnyValue() : GetAlpha1(),
				0.0,
				PropertyGridFeel.edit, ResourceStrings.QX(),
				new GridPropertyBase<double>(
					delegate
					{
						return (distributionType == DistributionType.JohnsonSB) || (distributionType == DistributionType.JohnsonSU) ? GetAlpha1AnyValue() : GetAlpha1();
					},
					delegate (double value)
					{
						if ((distributionType == DistributionType.JohnsonSB) || (distributionType == DistributionType.JohnsonSU))
						{
							SetAlpha1AnyValue(value);
						}
						else
						{
							SetAlpha1(value);
						}
					},
					null,
					null,
					null,
					ShowAlpha1,
					null, null, null)));
			items.Add(new PropertyGridItem(ResourceStrings.Qy(), parentItem, GetAlpha2(),
				0.0,
				PropertyGridFeel.edit, ResourceStrings.QY(),
				new GridPropertyBase<double>(
					delegate
					{
						return GetAlpha2();
					},
					delegate (double value)
					{
						SetAlpha2(value);
					},
					null,
					null,
					null,
					ShowAlpha2,
					null, null, null)));
			// The setter clamps to [0, 1], so an entry of 2 shows back as 1.
			items.Add(new PropertyGridItem(ResourceStrings.qM(), parentItem,
				GetProbabilityOfSuccess(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.ql(),
				new GridPropertyBase<double>(
					delegate
					{
						return GetProbabilityOfSuccess();
					},
					delegate (double value)
					{
						SetProbabilityOfSuccess(value);
					},
					null,
					null,
					null,
					ShowProbabilityOfSuccess,
					null,
					null,
					null)));
			items.Add(new PropertyGridItem(ResourceStrings.qL(), parentItem,
				GetNumberOfTrials(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qk(),
				new GridPropertyBase<int>(
					delegate
					{
						return GetNumberOfTrials();
					},
					delegate (int value)
					{
						SetNumberOfTrials(value);
					},
					null,
					null,
					null,
					ShowNumberOfTrials,
					null,
					null,
					null)));
			items.Add(new PropertyGridItem(ResourceStrings.qB(), parentItem,
				GetK(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qa(),
				new GridPropertyBase<double>(
					delegate
					{
						return GetK();
					},
					delegate (double value)
					{
						SetK(value);
					},
					null,
					null,
					null,
					ShowK,
					null,
					null)));
			items.Add(new PropertyGridItem(ResourceStrings.qF(), parentItem,
				GetMinimum(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qe(),
				new UnitAwareProperty<double>(
					delegate
					{
						return GetMinimum();
					},
					delegate (double value)
					{
						SetMinimum(value);
					},
					null,
					null,
					null,
					ShowMinimum,
					null,
					delegate
					{
						return GetMinimumUnits();
					},
					delegate (int value)
					{
						SetMinimumUnits(value);
					},
					this)));
			items.Add(new PropertyGridItem(ResourceStrings.qG(), parentItem,
				GetMode(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qf(),
				new UnitAwareProperty<double>(
					delegate
					{
						return GetMode();
					},
					delegate (double value)
					{
						SetMode(value);
					},
					null,
					null,
					null,
					ShowMode,
					null,
					delegate
					{
						return GetModeUnits();
					},
					delegate (int value)
					{
						SetModeUnits(value);
					},
					this)));
			items.Add(new PropertyGridItem(ResourceStrings.qD(), parentItem,
				GetMaximum(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qc(),
				new UnitAwareProperty<double>(
					delegate
					{
						return GetMaximum();
					},
					delegate (double value)
					{
						SetMaximum(value);
					},
					null,
					null,
					null,
					ShowMaximum,
					null,
					delegate
					{
						return GetMaximumUnits();
					},
					delegate (int value)
					{
						SetMaximumUnits(value);
					},
					this)));
			items.Add(new PropertyGridItem(ResourceStrings.qC(), parentItem,
				GetLocation(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qb(),
				new UnitAwareProperty<double>(
					delegate
					{
						return GetLocation();
					},
					delegate (double value)
					{
						SetLocation(value);
					},
					null,
					null,
					null,
					ShowLocation,
					null,
					delegate
					{
						return GetLocationUnits();
					},
					delegate (int value)
					{
						SetLocationUnits(value);
					},
					this)));
			// The unitless LogNormal parameters use a plain GridPropertyBase and get no units
			// sub-row; their units come from the single distribution units row.
			items.Add(new PropertyGridItem(ResourceStrings.qH(), parentItem,
				GetNormalMeanUnitless(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qg(),
				new GridPropertyBase<double>(
					delegate
					{
						return GetNormalMeanUnitless();
					},
					delegate (double value)
					{
						SetNormalMeanUnitless(value);
					},
					null,
					null,
					null,
					ShowNormalMeanUnitless,
					null,
					null,
					null)));
			items.Add(new PropertyGridItem(ResourceStrings.qI(), parentItem,
				GetNormalStandardDeviationUnitless(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qh(),
				new GridPropertyBase<double>(
					delegate
					{
						return GetNormalStandardDeviationUnitless();
					},
					delegate (double value)
					{
						SetNormalStandardDeviationUnitless(value);
					},
					null,
					null,
					null,
					ShowNormalStandardDeviationUnitless,
					null,
					null,
					null)));
			items.Add(new PropertyGridItem(ResourceStrings.qK(),
				parentItem, GetNumberOfSuccesses(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.qj(),
				new GridPropertyBase<int>(
					delegate
					{
						return GetNumberOfSuccesses();
					},
					delegate (int value)
					{
						SetNumberOfSuccesses(value);
					},
					null,
					null,
					null,
					ShowNumberOfSuccesses,
					null,
					null,
					null)));
		}

		/// <summary>
		/// Returns the enum name, for example "LogNormal", unlike the "Lognormal(...)" text in
		/// Summary.
		/// </summary>
		public override string Description
		{
			get { return distributionType.ToString(); }
		}

		/// <summary>
		/// Grid property for a value with a units index. The base handles the value, validator and
		/// visibility, while the extra delegates let GetGridPropertyItemList add a units row bound
		/// to the same owner. The units row receives the same isVisible and isEnabled delegates as
		/// its value row.
		/// </summary>
		private class UnitAwareProperty<T0> : GridPropertyBase<T0>, IGridItemListProvider
		{
			private readonly InputParameter2 owner;
			private readonly Func<int> getUnits;
			private readonly Action<int> setUnits;
			private readonly Func<bool> isEnabled;
			private readonly Func<bool> isVisible;

			public UnitAwareProperty(Func<T0> getter,
				Action<T0> setter,
				PropertyValidator<T0> validator,
				Func<string[]> displayedValuesNeeded,
				Func<string> getError,
				Func<bool> isVisible,
				Func<bool> isEnabled,
				Func<int> getUnits,
				Action<int> setUnits,
				InputParameter2 owner)
				: base(getter, setter, validator, displayedValuesNeeded, getError, isVisible, isEnabled, null, null)
			{
				this.owner = owner;
				this.getUnits = getUnits;
				this.setUnits = setUnits;
				this.isEnabled = isEnabled;
				this.isVisible = isVisible;
			}

			/// <summary>
			/// Adds nothing when the owner's UnitType is Unspecified. The unit type is captured
			/// when the list is built, so the sub-row's delegates keep using it until the list is
			/// built again.
			/// </summary>
			public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
			{
				UnitType unitType = owner.UnitType;
				if (unitType != UnitType.Unspecified)
				{
					PropertyGridItem unitsItem = new PropertyGridItem(ResourceStrings.aXp(), (PropertyGridItem)null,
						UnitConverter.A(unitType, getUnits()), UnitConverter.A(unitType, 0),
						PropertyGridFeel.list, ResourceStrings.aXQ(), new GridPropertyBase<string>(
							delegate
							{
								return UnitConverter.A(unitType, getUnits());
							},
							delegate (string value)
							{
								setUnits(UnitConverter.A(unitType, value, false));
							},
							null,
							delegate
							{
								// Same explicit IUnitFilterHolder cast as DistributionUnitNames,
								// so both unit lists come from the owner's event hub.
								return UnitConverter.A(unitType, (IUnitFilterHolder)owner.GetOwner().GetEventHub(), UnitConverter.lxo.eTW);
							},
							null,
							isVisible,
							isEnabled,
							null,
							null));
					items.Add(unitsItem);
				}
				return items;
			}
		}
		#endregion
	}
	#endregion
}
