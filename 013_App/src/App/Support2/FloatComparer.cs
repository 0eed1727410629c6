using System;

namespace App.Support2;

/// <summary>
/// Compares floating-point values within a relative and an absolute tolerance, and drops the
/// negligible residue that repeated small increments and decrements leave behind.
/// </summary>
internal static class FloatComparer
{
  // The default tolerances, as the floating-point comparison warnings name them.
  private const double DefaultRelativeTolerance = 1E-09;
  private const double DefaultAbsoluteTolerance = 1E-12;

  public static bool AreEqual(double a, double b)
  {
    return AreEqual(a, b, DefaultRelativeTolerance, DefaultAbsoluteTolerance);
  }

  /// <summary>
  /// True when the values differ by no more than the relative tolerance times the larger
  /// magnitude, or by no more than the absolute tolerance.
  /// </summary>
  public static bool AreEqual(double a, double b, double relativeTolerance, double absoluteTolerance)
  {
    if (a == b)
      return true;
    double difference = Math.Abs(a - b);
    return difference <= Math.Max(relativeTolerance * Math.Max(Math.Abs(a), Math.Abs(b)), absoluteTolerance);
  }

  public static bool AreClose(double a, double b, double relativeTolerance, double absoluteTolerance)
  {
    return AreEqual(a, b, relativeTolerance, absoluteTolerance);
  }

  public static bool A(double a, double b, double relativeTolerance, double absoluteTolerance)
  {
    return AreEqual(a, b, relativeTolerance, absoluteTolerance);
  }

  /// <summary>
  /// Zero when the value's magnitude is below the tolerance, else the value, so a running total
  /// that is added to and subtracted from returns to exactly zero rather than a tiny residue.
  /// </summary>
  public static double ZeroIfNegligible(double value, double tolerance)
  {
    return Math.Abs(value) < tolerance ? 0.0 : value;
  }

  public static double Snap(double value, double tolerance)
  {
    return ZeroIfNegligible(value, tolerance);
  }

  public static double Round(double value, double tolerance)
  {
    return ZeroIfNegligible(value, tolerance);
  }

  public static double A(double value, double tolerance)
  {
    return ZeroIfNegligible(value, tolerance);
  }
}
