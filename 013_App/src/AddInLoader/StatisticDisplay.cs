/*
 * Wraps one StatisticCollector so its mean can be shown, sorted and checked against the response's
 * bounds. ConvertedAverage turns the base-unit mean into the response's display unit when the
 * experiment has unit conversions, and ToString formats that to six significant digits. The bound
 * checks and sorting use the unconverted base-unit mean. CompareTo sorts means ascending, places
 * NaN means after all numbers and places entries without a statistic last.
 */
using System;
using AutoCompleteProviders;
using Csv;

namespace AddInLoader;

/// <summary>
/// Wrapper class that is supplied to the Experiment.ExperimentResults property.
/// </summary>
internal class StatisticDisplay : IComparable, IComparable<StatisticDisplay>
{
    private StatisticCollector _statistic;

    public StatisticDisplay(StatisticCollector statistic)
    {
        _statistic = statistic;
    }

    public double? AverageOrNull()
    {
        if (double.IsNaN(_statistic.Average))
        {
            return null;
        }

        return _statistic.Average;
    }

    public double? ConvertedAverage()
    {
        // With no observations the result is null, so ToString yields an empty string.
        if (_statistic.Count == 0)
        {
            return null;
        }

        double average = _statistic.Average;

        // A NaN mean skips conversion and comes back as NaN rather than null.
        if (!double.IsNaN(average))
        {
            // Convert back into displayed unit if needed. Some responses may be unit-less and not need any conversion.
            var resp = _statistic.ResponseDefinition;
            UnitConversionsSet m = resp.GetExperiment().UnitConversions;

            if (m != null)
            {
                average = UnitConverter.ConvertFromBase(resp.UnitType, resp.DisplayUnitSubType, (IUnitFilterSource)m, _statistic.Average);
            }
        }

        return average;
    }

    public override string ToString()
    {
        double? val = this.ConvertedAverage();
        return val?.ToString("G6") ?? string.Empty;
    }

    /// <summary>
    /// Compares in base units; a NaN mean or a missing upper bound gives false.
    /// </summary>
    public bool IsAboveUpperBound()
    {
        if (!double.IsNaN(_statistic.Average))
        {
            var resp = _statistic.ResponseDefinition;

            if (resp.UpperBoundInBaseUnits != null)
            {
                double val = resp.UpperBoundInBaseUnits.Value;

                if (_statistic.Average > val)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Compares in base units; a NaN mean or a missing lower bound gives false.
    /// </summary>
    public bool IsBelowLowerBound()
    {
        if (!double.IsNaN(_statistic.Average))
        {
            var resp = _statistic.ResponseDefinition;

            if (resp.LowerBoundInBaseUnits != null)
            {
                double val = resp.LowerBoundInBaseUnits.Value;

                if (_statistic.Average < val)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsBadResponse()
    {
        return _statistic.IsBadResponse;
    }

    public int CompareTo(StatisticDisplay other)
    {
        // A null other, or one with no statistic, sorts after this one.
        if (other == null || other._statistic == null)
        {
            return -1;
        }

        if (_statistic == null)
        {
            return 1;
        }

        if (double.IsNaN(_statistic.Average) && double.IsNaN(other._statistic.Average))
        {
            return 0;
        }

        // NaN sorts after any number, so for means 3, NaN and 1 the order is 1, 3, NaN.
        if (double.IsNaN(_statistic.Average))
        {
            return 1;
        }

        if (double.IsNaN(other._statistic.Average))
        {
            return -1;
        }

        return _statistic.Average.CompareTo(other._statistic.Average);
    }

    public int CompareTo(object obj)
    {
        return CompareTo(obj as StatisticDisplay);
    }
}
