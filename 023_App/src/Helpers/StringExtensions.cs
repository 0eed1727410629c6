/*
 * Provides string helpers for case-insensitive ordinal equality, equality that ignores spaces or
 * compares numeric values, and an ordering that sorts strings sharing a prefix by the number at
 * their end.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Numerics;



namespace Helpers {
    internal static class StringExtensions {
        public static System.StringComparer IgnoreCaseComparer() {
            return System.StringComparer.OrdinalIgnoreCase;
        }

        public static bool EqualsIgnoreCase(this System.String str, System.String compare) {
            return System.String.Equals(str, compare, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the same result as EqualsIgnoreCase, since both use ordinal case-insensitive
        /// comparison.
        /// </summary>
        public static bool EqualsIgnoreCaseOrdinal(this System.String left, System.String right) {
            return System.String.Equals(left, right, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the space character is removed; a null on either side, including both sides, yields
        /// false.
        /// </summary>
        public static bool EqualsIgnoringSpaces(this System.String left, System.String right) {
            return
                left != null &&
                right != null &&
                System.String.Equals(left.Replace(" ", String.Empty), right.Replace(" ", String.Empty), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits each string into a prefix and its run of trailing digits. When the prefixes match
        /// and both have digits, the numbers are compared, using BigInteger once either run exceeds
        /// nine digits, so "item9" sorts before "item10". Otherwise, or if the short runs fail to
        /// parse, it falls back to culture-sensitive String.CompareTo.
        /// </summary>
        public static System.Int32 CompareWithTrailingNumbers(this System.String left, System.String right) {
            System.String l = new System.String(left.Reverse().TakeWhile(ch => Char.IsDigit(ch)).Reverse().ToArray());
            System.String r = new System.String(right.Reverse().TakeWhile(ch => Char.IsDigit(ch)).Reverse().ToArray());

            System.String sLeft = left.Substring(0, left.Length - l.Length);
            System.String sRight = right.Substring(0, right.Length - r.Length);
            if (sLeft == sRight && l.Length > 0 && r.Length > 0) {
                if (l.Length <= 9 && r.Length <= 9) {
                    if (System.Int32.TryParse(l, out Int32 i0) && System.Int32.TryParse(r, out Int32 i1)) {
                        return i0.CompareTo(i1);
                    }
                }
                else {
                    BigInteger bi0 = System.Numerics.BigInteger.Parse(l);
                    BigInteger bi1 = System.Numerics.BigInteger.Parse(r);

                    return bi0.CompareTo(bi1);
                }
            }

            return left.CompareTo(right);
        }

        public static readonly System.Collections.Generic.Comparer<System.String> NaturalOrderComparer = System.Collections.Generic.Comparer<System.String>.Create(CompareWithTrailingNumbers);

        /// <summary>
        /// Strings that both parse as Double are compared as numbers, so "007" equals "7";
        /// otherwise only exact equality counts.
        /// </summary>
        public static System.Boolean EqualsNumerically(System.String left, System.String right) {
            Double lef;
            Double rig;

            if (System.Double.TryParse(left, out lef) && System.Double.TryParse(right, out rig)) {
                return lef == rig ? true : false;
            }
            else if (left == right) {
                return true;
            }

            return false;
        }
    }
}
