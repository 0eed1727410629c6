using System;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace App.Collections
{
	/// <summary>
	/// One random number stream of a run and the distributions drawn from it. A stream is fixed by
	/// its seed, so the same seed always replays the same draws; a base seed of 1 leaves the
	/// stream's own seed as it is. An antithetic stream hands out 1 - u for every uniform u.
	/// Each draw takes a flag telling that randomness is disabled for the run: the draw then
	/// returns the distribution's expected value and the stream does not advance.
	/// </summary>
	internal class RandomNumberSource
	{
		private readonly uint streamSeed;
		private readonly bool antithetic;
		private Random generator;

		public RandomNumberSource(uint seed, bool antithetic)
		{
			this.streamSeed = seed;
			this.antithetic = antithetic;
			this.generator = CreateGenerator(seed);
		}

		/// <summary>
		/// Restarts the stream from its own seed combined with the run's base seed.
		/// </summary>
		public void Reseed(uint baseSeed)
		{
			this.generator = CreateGenerator(unchecked(this.streamSeed ^ ((baseSeed - 1U) * 2654435761U)));
		}

		private static Random CreateGenerator(uint seed) => new MersenneTwister(unchecked((int)seed), false);

		/// <summary>
		/// A uniform draw in [0, 1).
		/// </summary>
		public double Next()
		{
			double u = this.generator.NextDouble();
			return this.antithetic ? 1.0 - u : u;
		}

		/// <summary>
		/// A uniform draw in [0, 1).
		/// </summary>
		public double b() => Next();

		// A uniform in the open interval (0, 1), for the inverse transforms that take a logarithm.
		private double OpenUniform()
		{
			double u;
			do
			{
				u = Next();
			}
			while (u <= 0.0 || u >= 1.0);
			return u;
		}

		private double StandardNormal() => Normal.InvCDF(0.0, 1.0, OpenUniform());

		private double StandardGamma(double shape) => Gamma.Sample(new UniformSource(this), shape, 1.0);

		/// <summary>Uniform between minimum and maximum.</summary>
		public double A(double minimum, double maximum, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return (minimum + maximum) / 2.0;
			return minimum + (maximum - minimum) * Next();
		}

		/// <summary>Uniform between minimum and maximum.</summary>
		public double Uniform(double minimum, double maximum, bool randomnessDisabled) => A(minimum, maximum, randomnessDisabled);

		/// <summary>Exponential with the given mean.</summary>
		public double A(double mean, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return mean;
			return -mean * Math.Log(OpenUniform());
		}

		/// <summary>Binomial: successes in the given number of trials.</summary>
		public double A(double probabilityOfSuccess, int numberOfTrials, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return probabilityOfSuccess * numberOfTrials;
			return Binomial.Sample(new UniformSource(this), probabilityOfSuccess, numberOfTrials);
		}

		/// <summary>Pearson type VI: scale times the ratio of two standard gammas.</summary>
		public double A(double shapeA, double shapeB, double scale, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return shapeB > 1.0 ? scale * shapeA / (shapeB - 1.0) : double.PositiveInfinity;
			return scale * StandardGamma(shapeA) / StandardGamma(shapeB);
		}

		/// <summary>Johnson SB, bounded by minimum and maximum; with randomness disabled, its median.</summary>
		public double A(double gamma, double delta, double minimum, double maximum, bool randomnessDisabled)
		{
			double z = randomnessDisabled ? 0.0 : StandardNormal();
			return minimum + (maximum - minimum) / (1.0 + Math.Exp(-(z - gamma) / delta));
		}

		/// <summary>Johnson SU with location and scale.</summary>
		public double a(double gamma, double delta, double location, double scale, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return location - scale * Math.Exp(1.0 / (2.0 * delta * delta)) * Math.Sinh(gamma / delta);
			return location + scale * Math.Sinh((StandardNormal() - gamma) / delta);
		}

		/// <summary>Log-logistic with shape and scale.</summary>
		public double a(double shape, double scale, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return shape > 1.0 ? scale * (Math.PI / shape) / Math.Sin(Math.PI / shape) : scale;
			double u = OpenUniform();
			return scale * Math.Pow(u / (1.0 - u), 1.0 / shape);
		}

		/// <summary>Negative binomial: failures before the given number of successes.</summary>
		public double a(double probabilityOfSuccess, int numberOfSuccesses, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return numberOfSuccesses * (1.0 - probabilityOfSuccess) / probabilityOfSuccess;
			return NegativeBinomial.Sample(new UniformSource(this), numberOfSuccesses, probabilityOfSuccess);
		}

		/// <summary>Triangular between minimum and maximum, peaking at mode.</summary>
		public double a(double minimum, double mode, double maximum, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return (minimum + mode + maximum) / 3.0;
			double range = maximum - minimum;
			if (range <= 0.0)
				return minimum;
			double u = Next();
			double split = (mode - minimum) / range;
			return u < split
				? minimum + Math.Sqrt(u * range * (mode - minimum))
				: maximum - Math.Sqrt((1.0 - u) * range * (maximum - mode));
		}

		/// <summary>Beta on [0, 1] with two shapes.</summary>
		public double b(double alpha1, double alpha2, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return alpha1 / (alpha1 + alpha2);
			double x = StandardGamma(alpha1);
			return x / (x + StandardGamma(alpha2));
		}

		/// <summary>Geometric: failures before the first success.</summary>
		public double b(double probabilityOfSuccess, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return (1.0 - probabilityOfSuccess) / probabilityOfSuccess;
			if (probabilityOfSuccess >= 1.0)
				return 0.0;
			return Math.Floor(Math.Log(OpenUniform()) / Math.Log(1.0 - probabilityOfSuccess));
		}

		/// <summary>Gamma with shape and scale.</summary>
		public double B(double shape, double scale, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return shape * scale;
			return scale * StandardGamma(shape);
		}

		/// <summary>Pert between minimum and maximum, most likely at mode.</summary>
		public double B(double minimum, double mode, double maximum, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return (minimum + 4.0 * mode + maximum) / 6.0;
			double range = maximum - minimum;
			if (range <= 0.0)
				return minimum;
			return minimum + range * b(1.0 + 4.0 * (mode - minimum) / range, 1.0 + 4.0 * (maximum - mode) / range, false);
		}

		/// <summary>Poisson with the given mean.</summary>
		public double B(double mean, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return mean;
			return Poisson.Sample(new UniformSource(this), mean);
		}

		/// <summary>Erlang with the given mean and k phases.</summary>
		public double C(double mean, double k, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return mean;
			return mean / k * StandardGamma(k);
		}

		/// <summary>Normal with mean and standard deviation.</summary>
		public double c(double mean, double standardDeviation, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return mean;
			return mean + standardDeviation * StandardNormal();
		}

		/// <summary>Lognormal from the mean and standard deviation of the underlying normal.</summary>
		public double D(double normalMean, double normalStandardDeviation, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return Math.Exp(normalMean + normalStandardDeviation * normalStandardDeviation / 2.0);
			return Math.Exp(normalMean + normalStandardDeviation * StandardNormal());
		}

		/// <summary>Weibull with shape and scale.</summary>
		public double d(double shape, double scale, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return scale * SpecialFunctions.Gamma(1.0 + 1.0 / shape);
			return scale * Math.Pow(-Math.Log(OpenUniform()), 1.0 / shape);
		}

		/// <summary>Bernoulli: 1 with the probability of success, else 0.</summary>
		public double Bernoulli(double probabilityOfSuccess, bool randomnessDisabled)
		{
			if (randomnessDisabled)
				return probabilityOfSuccess;
			return Next() < probabilityOfSuccess ? 1.0 : 0.0;
		}

		/// <summary>
		/// Discrete: each value with the cumulative probability beside it, the last cumulative
		/// probability standing for certainty; with randomness disabled, the expected value.
		/// </summary>
		public double Discrete(double[] values, double[] cumulativeProbabilities, bool randomnessDisabled)
		{
			if (randomnessDisabled)
			{
				double total = cumulativeProbabilities[cumulativeProbabilities.Length - 1];
				double mean = 0.0;
				double previous = 0.0;
				for (int i = 0; i < values.Length; i++)
				{
					mean += values[i] * (cumulativeProbabilities[i] - previous);
					previous = cumulativeProbabilities[i];
				}
				return mean / total;
			}
			return values[DiscreteIndex(cumulativeProbabilities)];
		}

		/// <summary>
		/// Discrete over values of any kind, each with the cumulative probability beside it; with
		/// randomness disabled, the value of the largest single probability.
		/// </summary>
		public T Discrete<T>(T[] values, double[] cumulativeProbabilities, bool randomnessDisabled)
		{
			if (randomnessDisabled)
			{
				int likeliest = 0;
				double largest = double.NegativeInfinity;
				double previous = 0.0;
				for (int i = 0; i < cumulativeProbabilities.Length; i++)
				{
					if (cumulativeProbabilities[i] - previous > largest)
					{
						largest = cumulativeProbabilities[i] - previous;
						likeliest = i;
					}
					previous = cumulativeProbabilities[i];
				}
				return values[likeliest];
			}
			return values[DiscreteIndex(cumulativeProbabilities)];
		}

		// The first index whose cumulative probability reaches a uniform draw scaled to the last one.
		private int DiscreteIndex(double[] cumulativeProbabilities)
		{
			double u = Next() * cumulativeProbabilities[cumulativeProbabilities.Length - 1];
			for (int i = 0; i < cumulativeProbabilities.Length - 1; i++)
			{
				if (u < cumulativeProbabilities[i])
					return i;
			}
			return cumulativeProbabilities.Length - 1;
		}

		/// <summary>
		/// Continuous: a piecewise linear distribution through the values and their cumulative
		/// probabilities (the first value holding the mass of the first probability); with
		/// randomness disabled, the expected value.
		/// </summary>
		public double Continuous(double[] values, double[] cumulativeProbabilities, bool randomnessDisabled)
		{
			int last = cumulativeProbabilities.Length - 1;
			double total = cumulativeProbabilities[last];
			if (randomnessDisabled)
			{
				double mean = values[0] * cumulativeProbabilities[0];
				for (int i = 1; i <= last; i++)
				{
					mean += (values[i - 1] + values[i]) / 2.0 * (cumulativeProbabilities[i] - cumulativeProbabilities[i - 1]);
				}
				return mean / total;
			}
			double u = Next() * total;
			if (u < cumulativeProbabilities[0])
				return values[0];
			for (int i = 1; i <= last; i++)
			{
				if (u < cumulativeProbabilities[i])
				{
					double fraction = (u - cumulativeProbabilities[i - 1]) / (cumulativeProbabilities[i] - cumulativeProbabilities[i - 1]);
					return values[i - 1] + fraction * (values[i] - values[i - 1]);
				}
			}
			return values[last];
		}

		/// <summary>
		/// Lets the library samplers draw their uniforms from this stream, antithetic or not.
		/// </summary>
		private sealed class UniformSource : Random
		{
			private readonly RandomNumberSource owner;

			public UniformSource(RandomNumberSource owner)
			{
				this.owner = owner;
			}

			protected override double Sample() => this.owner.Next();

			public override double NextDouble() => this.owner.Next();

			public override int Next() => (int)(this.owner.Next() * int.MaxValue);

			public override int Next(int maxValue) => (int)(this.owner.Next() * maxValue);

			public override int Next(int minValue, int maxValue) => minValue + (int)(this.owner.Next() * ((long)maxValue - minValue));
		}
	}
}
