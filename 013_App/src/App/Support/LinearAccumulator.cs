/*
 * Represents a quantity that changes linearly over time: a level at a reference time plus a
 * constant rate, with the level before the last change and the previous rate also kept. Mutating
 * methods first evaluate the current level, then move the reference time. Because this is a
 * struct, callers must store the changed copy again.
 */
using System;
using Dorvetec.DorvetecEnums;

namespace App.Support
{
    internal struct LinearAccumulator : IEquatable<LinearAccumulator>
    {
        private double level;
        private double rate;
        private double time;
        private double lastLevel;
        private double previousRate;

        public double GetLevel()
        {
            return level;
        }

        public double GetRate()
        {
            return rate;
        }

        public double GetTime()
        {
            return time;
        }

        public double GetLastLevel()
        {
            return lastLevel;
        }

        public double GetPreviousRate()
        {
            return previousRate;
        }

        public LinearAccumulator(double level, double rate, double time, double lastLevel, double previousRate)
        {
            this.level = level;
            this.rate = rate;
            this.time = time;
            this.lastLevel = lastLevel;
            this.previousRate = previousRate;
        }

        /// <summary>
        /// Example: level 10, rate 2, time 5. LevelAt(8) gives 10 + 2 × 3 = 16, while LevelAt(3)
        /// gives 10, because times at or before the reference time return the stored level.
        /// </summary>
        public double LevelAt(double atTime)
        {
            double elapsed = atTime - GetTime();
            if (elapsed <= 0d)
            {
                return GetLevel();
            }
            return GetLevel() + GetRate() * elapsed;
        }

        /// <summary>
        /// Jumps to a new level but keeps the rate, so the level continues changing at the old rate
        /// from atTime.
        /// </summary>
        public void ResetAt(double newLevel, double atTime)
        {
            double current = LevelAt(atTime);
            lastLevel = current;
            level = newLevel;
            time = atTime;
        }

        public void ChangeRate(double newRate, double atTime)
        {
            // The level carries over from the old line, so only the slope changes; lastLevel and
            // level both hold that carried-over value.
            double current = LevelAt(atTime);
            double oldRate = rate;
            lastLevel = current;
            previousRate = oldRate;
            level = current;
            rate = newRate;
            time = atTime;
        }

        public void ChangeLevelAndRate(double newLevel, double newRate, double atTime)
        {
            // Records the level the old line had reached and the old rate, then starts a new line
            // from newLevel.
            double current = LevelAt(atTime);
            double oldRate = rate;
            lastLevel = current;
            previousRate = oldRate;
            level = newLevel;
            rate = newRate;
            time = atTime;
        }

        public void ClampLastLevel()
        {
            if (lastLevel < 0d)
            {
                lastLevel = 0d;
            }
        }

        /// <summary>
        /// Magnitude of a jump made at exactly atTime. Example: level 16 at time 8, then ResetAt(4,
        /// 8) sets lastLevel 16 and level 4, so GetLevelChangeAt(8) is 12. At any other time the
        /// result is 0.
        /// </summary>
        public double GetLevelChangeAt(double atTime)
        {
            if (time == atTime)
            {
                return Math.Abs(level - lastLevel);
            }
            return 0d;
        }

        public double TimeToCross(double threshold, CrossDirection direction, double atTime)
        {
            return ComputeTimeToCross(threshold, direction, LevelAt(atTime), GetRate());
        }

        /// <summary>
        /// -1 means no crossing: the threshold is NaN, the rate is 0, or the rate's sign does not
        /// match the direction. Example: level 16, rate 2, threshold 20, Positive gives 4 / 2 = 2.
        /// A threshold already passed in that direction gives a negative distance over the rate,
        /// and so a negative result.
        /// </summary>
        public static double ComputeTimeToCross(double threshold, CrossDirection direction, double currentLevel, double currentRate)
        {
            if (double.IsNaN(threshold) || currentRate == 0d)
            {
                return -1d;
            }
            double distance = threshold - currentLevel;
            if (direction == CrossDirection.Positive)
            {
                if (currentRate > 0d)
                {
                    return distance / currentRate;
                }
                return -1d;
            }
            if (currentRate < 0d)
            {
                return distance / currentRate;
            }
            return -1d;
        }

        public bool Equals(LinearAccumulator other)
        {
            // All five fields are compared with exact double equality.
            return GetLevel() == other.GetLevel() && GetRate() == other.GetRate() && GetTime() == other.GetTime() && GetLastLevel() == other.GetLastLevel() && GetPreviousRate() == other.GetPreviousRate();
        }

        public override int GetHashCode()
        {
            // The five field hashes are combined with XOR.
            return GetLevel().GetHashCode() ^ GetRate().GetHashCode() ^ GetTime().GetHashCode() ^ GetLastLevel().GetHashCode() ^ GetPreviousRate().GetHashCode();
        }
    }
}
