/*
 * Steps an experiment control through a fixed series of values, one per level, with one class for
 * each kind of value. Real values are spaced evenly using decimal arithmetic. Integer values are
 * rounded and de-duplicated in advance. List values are taken in order. Each sweep starts at its
 * first value, and Increment moves to the next and returns true when it wraps back to the first,
 * so a sweep works like one digit of an odometer. The real and integer sweeps read minimum,
 * maximum and level count from the control, which must be an ExperimentControl; an unset bound or
 * a minimum above the maximum marks the sweep invalid, and an invalid sweep stays on one value and
 * reports a wrap on every call.
 */
using AddInRegistry;
using App.ViewStates;
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Caching
{
    /// <summary>
    /// This class provides real-valued control logic and behavior.
    /// </summary>
    internal class RealLevelSweep : IExperimentControl2
    {
        internal RealLevelSweep(GalteZa.IExperimentControl source)
        {
            Control = source;
            // examine control for details, convert all to decimal.
            var control = Control as ExperimentControl;
            valid = true;
            // double.MinValue and double.MaxValue are read as "no bound set"; either one makes the
            // sweep invalid and leaves the matching field at 0.
            if (control.GetMinimumValue() == double.MinValue)
            {
                valid = false;
            }
            else
            {
                _Min = Convert.ToDecimal(control.GetMinimumValue());
            }
            if (control.GetMaximumValue() == double.MaxValue)
            {
                valid = false;
            }
            else
            {
                _Max = Convert.ToDecimal(control.GetMaximumValue());
            }
            if (_Min > _Max)
            {
                valid = false;
            }
            _Levels = (uint)control.GetLevels();
            _CurrentValue = _Min;
            _Level = 0;
        }

        public GalteZa.IExperimentControl Control { get; }

        public bool Increment()
        {
            if (!valid)
            {
                return true;
            }
            _Level++;
            // Stepping past the last level returns to min; with one level this happens on every
            // call, so the division below never sees n - 1 = 0.
            if (_Level >= _Levels)
            {
                _CurrentValue = _Min;
                _Level = 0;
                // rolled over, return true
                return true;
            }
            // Level k of n lies k/(n - 1) of the way from min to max, so both ends are reached:
            // with min 0, max 10 and 5 levels, level 1 gives 2.5 and level 4 gives 10.
            _CurrentValue = _Min + (_Max - _Min) * ((decimal)_Level / (decimal)(_Levels - 1));
            return false;
        }

        /// <summary>
        /// CurrentValue always shows exactly one decimal digit, e.g. 10.0 or 3.3, while the display
        /// form keeps up to four, e.g. 3.3333 for ten thirds.
        /// </summary>
        public string CurrentValue { get { return _CurrentValue.ToString("0.0"); } }
        public string CurrentValueForDisplay { get { return _CurrentValue.ToString("0.0###"); } }
        public uint PotentialLevels { get { return _Levels; } }

        private readonly decimal _Min;
        private readonly decimal _Max;
        private readonly uint _Levels;
        private readonly bool valid;

        private decimal _CurrentValue;
        private uint _Level;
    }


    /// <summary>
    /// This class provides list-valued control logic and behavior.
    /// </summary>
    internal class ListLevelSweep : IExperimentControl2
    {
        public ListLevelSweep(GalteZa.IExperimentControl source, string[] possibleValues)
        {
            Control = source;
            // A new array is built, so later changes to the caller's array do not affect the
            // sweep.
            PossibleValues = (new List<string>(possibleValues)).ToArray();
        }

        public GalteZa.IExperimentControl Control { get; }

        public bool Increment()
        {
            // The index starts at 0, so the first call moves to the second value; with three
            // values the calls return false, false, then true back at index 0.
            this._currentLevel++;
            if (this._currentLevel >= PossibleValues.Length)
            {
                this._currentLevel = 0;
                // rolled over, return true
                return true;
            }
            return false;
        }

        public string CurrentValue { get { return PossibleValues[_currentLevel]; } }
        public string CurrentValueForDisplay { get { return CurrentValue; } }
        public uint PotentialLevels { get { return (uint)PossibleValues.Length; } }

        private readonly string[] PossibleValues;
        private int _currentLevel;
    }

    /// <summary>
    /// This class provides integer-valued control logic and behavior.
    /// Essential behavior includes:
    /// - convert resulting value from real-valued input to integer-valued output
    /// </summary>
    internal class IntegerLevelSweep : IExperimentControl2
    {
        internal IntegerLevelSweep(GalteZa.IExperimentControl source)
        {
            Control = source;
            // examine control for details, convert all to int.
            var control = Control as ExperimentControl;
            valid = true;
            if (control.GetMinimumValue() == double.MinValue)
            {
                valid = false;
            }
            else
            {
                // Convert.ToInt32 rounds to the nearest integer with halves going to even, so 2.5
                // becomes 2 and 3.5 becomes 4.
                _Min = Convert.ToInt32(control.GetMinimumValue());
            }
            if (control.GetMaximumValue() == double.MaxValue)
            {
                valid = false;
            }
            else
            {
                _Max = Convert.ToInt32(control.GetMaximumValue());
            }
            if (_Min > _Max)
            {
                valid = false;
            }
            _Levels = (uint)control.GetLevels();
            _levelIndex = 0;
            if (valid)
            {
                // construct and evenly space values between min and max, but result needs to always be integers and unique.
                // so, for _Levels desired, create a HashSet with at most that many entries.
                // build them using even spacing.
                double interval = ((double)(_Max - _Min) / ((double)_Levels - 1));
                double level = _Min;
                var levelValues = new HashSet<int>(new[] { _Min, _Max });
                // The loop walks from min in steps of (max - min) / (levels - 1), rounding each
                // point, and the set drops repeats, so there can be fewer values than levels: min
                // 0, max 3 and 10 levels give points that round to 0, 0, 1, 1, 1, 2, 2, 2, 3, 3,
                // leaving 0, 1, 2, 3. Min and max are seeded into the set because rounding in the
                // running sum can stop the loop just short of max; when min equals max the step is
                // 0, the loop is skipped and the single value remains.
                while (interval > 0 && level <= _Max)
                {
                    levelValues.Add((int)Math.Round(level));
                    level += interval;
                }
                // The values are sorted because a HashSet does not keep its entries in any defined
                // order.
                PotentialPossibleValues = levelValues.OrderBy(v => v).ToArray();
            }
        }

        public GalteZa.IExperimentControl Control { get; }

        public bool Increment()
        {
            if (!valid)
            {
                return true;
            }
            _levelIndex++;
            if (_levelIndex >= PotentialPossibleValues.Length)
            {
                _levelIndex = 0;
                // rolled over, return true
                return true;
            }
            return false;
        }

        /// <summary>
        /// An invalid sweep has no value array, so it reports "0" as its value and 1 as its level
        /// count.
        /// </summary>
        public string CurrentValue { get { return (PotentialPossibleValues?[_levelIndex] ?? 0).ToString(); } }
        public string CurrentValueForDisplay { get { return CurrentValue; } }
        public uint PotentialLevels { get { return (uint)(PotentialPossibleValues?.Length ?? 1); } }

        private readonly int _Min;
        private readonly int _Max;
        private readonly uint _Levels;
        private readonly bool valid;

        private int[] PotentialPossibleValues;
        private int _levelIndex;
    }

}
