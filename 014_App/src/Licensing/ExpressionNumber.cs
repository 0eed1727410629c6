using System;
using EvaluationResult = App.Elements.ElementRunSpace;

namespace Licensing
{
    /// <summary>
    /// The result of an expression as the run-time values hand it around: a number, or a reference
    /// to a run-time element. alc tells which; a number result has alc 0.
    /// </summary>
    internal struct ExpressionNumber : IEquatable<ExpressionNumber>
    {
        /// <summary>
        /// The default value: a number result that is not a number.
        /// </summary>
        public static readonly ExpressionNumber ald = new ExpressionNumber(double.NaN);

        /// <summary>
        /// The empty element reference.
        /// </summary>
        public static readonly ExpressionNumber alE = new ExpressionNumber((EvaluationResult)null);

        public readonly Dorvetec.ExpressionResultType alc;

        private readonly double number;

        private readonly EvaluationResult element;

        public ExpressionNumber(double value)
        {
            alc = Dorvetec.ExpressionResultType.Number;
            number = value;
            element = null;
        }

        public ExpressionNumber(EvaluationResult value)
        {
            alc = Dorvetec.ExpressionResultType.ElementReference;
            number = double.NaN;
            element = value;
        }

        /// <summary>
        /// The number; an element reference gives NaN.
        /// </summary>
        public double G()
        {
            return alc == Dorvetec.ExpressionResultType.Number ? number : double.NaN;
        }

        /// <summary>
        /// The referenced element; a number gives null.
        /// </summary>
        public EvaluationResult g()
        {
            return alc == Dorvetec.ExpressionResultType.ElementReference ? element : null;
        }

        public bool Equals(ExpressionNumber other)
        {
            if (alc != other.alc)
            {
                return false;
            }
            if (alc == Dorvetec.ExpressionResultType.Number)
            {
                // NaN equals NaN here, so the default value can be compared against.
                return number.Equals(other.number);
            }
            return ReferenceEquals(element, other.element);
        }

        public override bool Equals(object obj)
        {
            return obj is ExpressionNumber other && Equals(other);
        }

        public override int GetHashCode()
        {
            return alc == Dorvetec.ExpressionResultType.Number ? number.GetHashCode() : (element?.GetHashCode() ?? 0);
        }

        public static bool operator ==(ExpressionNumber left, ExpressionNumber right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ExpressionNumber left, ExpressionNumber right)
        {
            return !left.Equals(right);
        }

        public static implicit operator ExpressionNumber(double value)
        {
            return new ExpressionNumber(value);
        }

        public static explicit operator ExpressionNumber(EvaluationResult value)
        {
            return new ExpressionNumber(value);
        }

        public static explicit operator EvaluationResult(ExpressionNumber value)
        {
            return value.g();
        }

        public static explicit operator double(ExpressionNumber value)
        {
            return value.G();
        }
    }
}
