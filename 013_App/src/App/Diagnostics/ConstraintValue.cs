/*
 * Pairs an optional numeric result with the constraint it belongs to, checks the result against
 * that constraint's current bounds, and sorts results so that missing ones come last.
 */
using System;
using AddInRegistry;

namespace App.Diagnostics
{
	class ConstraintValue : IComparable<ConstraintValue>, IComparable
	{
		#region Fields

		ExperimentConstraint constraint;

		/// <summary>
		/// Null means there is no result; ToString then returns an empty string and both bound
		/// checks return false.
		/// </summary>
		double? result;

		#endregion

		#region Constructor

		/// <summary>Creates the constraint value.</summary>
		/// <param name="value">Value</param>
		/// <param name="owner">Constraint</param>
		public ConstraintValue(double? value, ExperimentConstraint owner)
		{
			result = value;
			constraint = owner;
		}

		/// <summary>
		/// With no constraint, the bound checks work only while result is null, because they read
		/// the constraint only after finding a value.
		/// </summary>
		public ConstraintValue()
			: this(null, null)
		{ }

		#endregion

		#region C# Specific Functions

		/// <summary>Gets the value.</summary>
		/// <returns>Returns the value.</returns>
		public double? GetValue()
		{
			return result;
		}

		/// <summary>Overrides toString to display the value.</summary>
		/// <returns>Returns the value as a string, or an empty string when there is none.</returns>
		public override string ToString()
		{
			if (result.HasValue)
			{
				// G6 keeps six significant digits, so 3.14159265 is shown as 3.14159.
				return result.Value.ToString("G6");
			}
			return String.Empty;
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// True only when both the result and the upper bound exist and the result is greater; a
		/// result of 12 against an upper bound of 10 gives true.
		/// </summary>
		public bool IsAboveUpperBound()
		{
			if (result.HasValue)
			{
				double? bound = constraint.GetUpperBound();
				if (bound.HasValue)
				{
					double current = result.Value;
					bound = constraint.GetUpperBound();
					if (current > bound.GetValueOrDefault() & bound.HasValue)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool IsBelowLowerBound()
		{
			if (result.HasValue)
			{
				double? bound = constraint.GetLowerBound();
				if (bound.HasValue)
				{
					double current = result.Value;
					bound = constraint.GetLowerBound();
					if (current < bound.GetValueOrDefault() & bound.HasValue)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Present values compare numerically, and a present value sorts before a missing one, so 5
		/// against null gives -1; other must not be null, since other.GetValue() is called on it.
		/// </summary>
		public int CompareTo(ConstraintValue other)
		{
			if (this.GetValue().HasValue && other.GetValue().HasValue)
			{
				double current = this.GetValue().Value;
				return current.CompareTo(other.GetValue().Value);
			}
			else if (this.GetValue().HasValue)
			{
				return -1;
			}
			else if (other.GetValue().HasValue)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		public int CompareTo(object other)
		{
			// Any object that is not a ConstraintValue turns into null here.
			return CompareTo(other as ConstraintValue);
		}

		#endregion
	}
}
