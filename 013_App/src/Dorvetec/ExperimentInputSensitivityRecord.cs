/*
 * Holds one sensitivity value between a named input and a named output, and derives its absolute
 * value, its negation and a constant zero.
 */
using System;
using System.Reflection;

namespace Dorvetec
{
	[Obfuscation(Exclude = true)]
	class ExperimentInputSensitivityRecord
	{
		public string InputName { get; set; }
		public string OutputName { get; set; }
		public double Sensitivity { get; set; }
		public double AbsoluteSensitivity { get { return Math.Abs(this.Sensitivity); } }
		public double InvertedSensitivity { get { return -this.Sensitivity; } }
		public double ThisIsAlwaysZero { get { return 0; } }
	}
}
