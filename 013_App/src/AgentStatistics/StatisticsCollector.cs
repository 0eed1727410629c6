/*
 * Accumulates time-weighted statistics for a RunSpaceManager, reading the manager's member count,
 * its three totals and the owner's time source whenever it is called. The manager calls
 * RecordEntry after adding a member, RecordExit before removing one, and the Record...Level
 * methods after changing a total. Each step folds the time since the last change into a running
 * integral and then moves the last-change time forward. Averages divide that integral, plus the
 * still-open interval, by the time since ResetCollector. Dwell time and cost extremes start as NaN
 * so the first sample is always taken.
 */
using AgentModel;
using App.Facility;

namespace AgentStatistics {
    internal class StatisticsCollector {
        private RunSpaceManager manager;
        private double arrivalCount;
        private double departureCount;
        private double minimumEntryCount;
        private double maximumEntryCount;
        /// <summary>
        /// Integral of member count over time up to lastCountTime.
        /// </summary>
        private double countIntegral;
        private double lastCountTime;
        private double timedEntries;
        private double minimumDwellTime;
        private double maximumDwellTime;
        private double totalDwellTime;
        private double timedDepartures;
        private double minimumValueCost;
        private double maximumValueCost;
        private double totalValueCost;
        private double minimumLevel;
        private double maximumLevel;
        private double levelIntegral;
        private double lastLevelTime;
        private double currentLevel;
        private double minimumSecondaryLevel;
        private double maximumSecondaryLevel;
        private double secondaryIntegral;
        private double lastSecondaryTime;
        private double currentSecondaryLevel;
        /// <summary>
        /// Sum of the upward steps in the secondary total only.
        /// </summary>
        private double secondaryIncrease;
        private double minimumTertiaryLevel;
        private double maximumTertiaryLevel;
        private double tertiaryIntegral;
        private double lastTertiaryTime;
        private double currentTertiaryLevel;
        /// <summary>
        /// NaN until ResetCollector runs; while it is NaN the time-weighted averages come out NaN,
        /// because the equality checks fail and the divisor is NaN.
        /// </summary>
        private double startTime = double.NaN;

        public StatisticsCollector(RunSpaceManager owner) {
            manager = owner;
        }

        /// <summary>
        /// Opens a new observation window at the current time: counts, sums and integrals go to
        /// zero, level extremes go to the present values, and startTime goes to now.
        /// </summary>
        public void ResetCollector() {
            // Only the first reset after a NaN start time seeds arrivals with the manager's
            // initial member count.
            arrivalCount = double.IsNaN(startTime) ? manager.GetInitialRunSpaceCount() : 0.0;
            departureCount = 0.0;
            minimumEntryCount = manager.GetRunSpaceCount();
            maximumEntryCount = manager.GetRunSpaceCount();
            countIntegral = 0.0;
            lastCountTime = GetCurrentTime();
            minimumDwellTime = double.NaN;
            maximumDwellTime = double.NaN;
            totalDwellTime = 0.0;
            timedEntries = 0.0;
            minimumValueCost = double.NaN;
            maximumValueCost = double.NaN;
            totalValueCost = 0.0;
            timedDepartures = 0.0;
            minimumLevel = manager.GetAccumulatedValue();
            maximumLevel = manager.GetAccumulatedValue();
            levelIntegral = 0.0;
            lastLevelTime = GetCurrentTime();
            currentLevel = manager.GetAccumulatedValue();
            minimumSecondaryLevel = manager.GetSecondaryTotal();
            maximumSecondaryLevel = manager.GetSecondaryTotal();
            secondaryIntegral = 0.0;
            secondaryIncrease = 0.0;
            lastSecondaryTime = GetCurrentTime();
            currentSecondaryLevel = manager.GetSecondaryTotal();
            minimumTertiaryLevel = manager.GetTertiaryTotal();
            maximumTertiaryLevel = manager.GetTertiaryTotal();
            tertiaryIntegral = 0.0;
            lastTertiaryTime = GetCurrentTime();
            currentTertiaryLevel = manager.GetTertiaryTotal();
            startTime = GetCurrentTime();
        }

        /// <summary>
        /// Called after the new member is in the list, so the interval since lastCountTime is
        /// weighted by count - 1. With 2 members from t=0, an entry at t=5 adds 2 × 5 = 10 and the
        /// maximum becomes 3.
        /// </summary>
        public void RecordEntry(Agent2 runSpace) {
            arrivalCount += 1.0;
            countIntegral += (manager.GetRunSpaceCount() - 1.0) * (GetCurrentTime() - lastCountTime);
            if (maximumEntryCount < manager.GetRunSpaceCount()) {
                maximumEntryCount = manager.GetRunSpaceCount();
            }
            lastCountTime = GetCurrentTime();
        }

        /// <summary>
        /// Called before the member leaves the list, so the interval is weighted by the full count
        /// and count - 1 is the candidate minimum. Continuing the example, an exit at t=8 adds 3 ×
        /// 3 = 9 (integral 19) and 2 is compared with the minimum.
        /// </summary>
        public void RecordExit(Agent2 runSpace, bool recordStatistics) {
            departureCount += 1.0;
            countIntegral += manager.GetRunSpaceCount() * (GetCurrentTime() - lastCountTime);
            if (minimumEntryCount > manager.GetRunSpaceCount() - 1.0) {
                minimumEntryCount = manager.GetRunSpaceCount() - 1.0;
            }
            lastCountTime = GetCurrentTime();
            if (recordStatistics) {
                // Dwell time is the current time minus the member's GetStartingCost value; the
                // cost sample comes from Cost.GetLevel.
                double dwellTime = GetCurrentTime() - ((ObjectRunSpace)runSpace).GetStartingCost();
                if (double.IsNaN(minimumDwellTime) || dwellTime < minimumDwellTime) {
                    minimumDwellTime = dwellTime;
                }
                if (double.IsNaN(maximumDwellTime) || dwellTime > maximumDwellTime) {
                    maximumDwellTime = dwellTime;
                }
                totalDwellTime += dwellTime;
                timedEntries += 1.0;
                double cost = runSpace.Cost.GetLevel();
                if (double.IsNaN(minimumValueCost) || cost < minimumValueCost) {
                    minimumValueCost = cost;
                }
                if (double.IsNaN(maximumValueCost) || cost > maximumValueCost) {
                    maximumValueCost = cost;
                }
                totalValueCost += cost;
                timedDepartures += 1.0;
            }
        }

        public double GetArrivalCount() {
            return arrivalCount;
        }

        public double GetDepartureCount() {
            return departureCount;
        }

        public double GetMinimumEntryCount() {
            return minimumEntryCount;
        }

        public double GetMaximumEntryCount() {
            return maximumEntryCount;
        }

        /// <summary>
        /// Adds the open interval at the present count: at t=10 with 2 members left, the example
        /// gives (19 + 2 × 2) / 10 = 2.3. At the reset instant it returns the current count instead
        /// of dividing by zero.
        /// </summary>
        public double GetAverageEntryCount() {
            if (GetCurrentTime() == startTime) {
                return manager.GetRunSpaceCount();
            }
            return (countIntegral + manager.GetRunSpaceCount() * (GetCurrentTime() - lastCountTime)) / (GetCurrentTime() - startTime);
        }

        public double GetTimedEntries() {
            return timedEntries;
        }

        public double GetMinimumDwellTime() {
            return minimumDwellTime;
        }

        public double GetMaximumDwellTime() {
            return maximumDwellTime;
        }

        /// <summary>
        /// NaN until at least one exit has been recorded with statistics on.
        /// </summary>
        public double GetAverageDwellTime() {
            if (timedEntries > 0.0) {
                return totalDwellTime / timedEntries;
            }
            return double.NaN;
        }

        public double GetTimedDepartures() {
            return timedDepartures;
        }

        public double GetMinimumValueCost() {
            return minimumValueCost;
        }

        public double GetMaximumValueCost() {
            return maximumValueCost;
        }

        public double GetAverageValueCost() {
            if (timedDepartures > 0.0) {
                return totalValueCost / timedDepartures;
            }
            return double.NaN;
        }

        /// <summary>
        /// Moves minimum, maximum and current level to the accumulated value but keeps
        /// levelIntegral and lastLevelTime, so the interval since the last RecordLevel is later
        /// weighted by the new value.
        /// </summary>
        internal void ResetLevels() {
            minimumLevel = manager.GetAccumulatedValue();
            maximumLevel = manager.GetAccumulatedValue();
            currentLevel = manager.GetAccumulatedValue();
        }

        /// <summary>
        /// Folds the elapsed interval at the old level into the integral before the new value
        /// becomes current.
        /// </summary>
        public void RecordLevel() {
            levelIntegral = GetLevelIntegral();
            if (manager.GetAccumulatedValue() > maximumLevel) {
                maximumLevel = manager.GetAccumulatedValue();
            }
            if (manager.GetAccumulatedValue() < minimumLevel) {
                minimumLevel = manager.GetAccumulatedValue();
            }
            lastLevelTime = GetCurrentTime();
            currentLevel = manager.GetAccumulatedValue();
        }

        public double GetMinimumLevelValue() {
            return minimumLevel;
        }

        public double GetMaximumLevelValue() {
            return maximumLevel;
        }

        public double GetAverageLevelValue() {
            if (GetCurrentTime() == startTime) {
                return manager.GetAccumulatedValue();
            }
            return GetLevelIntegral() / (GetCurrentTime() - startTime);
        }

        /// <summary>
        /// Returns the stored integral when no time has passed or it is already infinite; an
        /// infinite current level pins the stored integral to positive infinity, so this getter can
        /// change state.
        /// </summary>
        private double GetLevelIntegral() {
            double elapsed = GetCurrentTime() - lastLevelTime;
            if (elapsed <= 0.0 || double.IsInfinity(levelIntegral)) {
                return levelIntegral;
            }
            if (double.IsInfinity(currentLevel)) {
                return levelIntegral = double.PositiveInfinity;
            }
            return levelIntegral + currentLevel * elapsed;
        }

        public void RecordSecondaryLevel() {
            secondaryIntegral = GetSecondaryIntegral();
            if (manager.GetSecondaryTotal() > maximumSecondaryLevel) {
                maximumSecondaryLevel = manager.GetSecondaryTotal();
            }
            if (manager.GetSecondaryTotal() < minimumSecondaryLevel) {
                minimumSecondaryLevel = manager.GetSecondaryTotal();
            }
            // Only rises are counted; a total going 0, 5, 3, 7 adds 5 and 4, giving 9.
            double change = manager.GetSecondaryTotal() - currentSecondaryLevel;
            if (change > 0.0) {
                secondaryIncrease += change;
            }
            lastSecondaryTime = GetCurrentTime();
            currentSecondaryLevel = manager.GetSecondaryTotal();
        }

        public double GetMinimumSecondaryLevel() {
            return minimumSecondaryLevel;
        }

        public double GetMaximumSecondaryLevel() {
            return maximumSecondaryLevel;
        }

        public double GetAverageSecondaryLevel() {
            if (GetCurrentTime() == startTime) {
                return manager.GetSecondaryTotal();
            }
            return GetSecondaryIntegral() / (GetCurrentTime() - startTime);
        }

        private double GetSecondaryIntegral() {
            return secondaryIntegral + currentSecondaryLevel * (GetCurrentTime() - lastSecondaryTime);
        }

        public double GetSecondaryDuration() {
            return secondaryIncrease;
        }

        public void RecordTertiaryLevel() {
            tertiaryIntegral = GetTertiaryIntegral();
            if (manager.GetTertiaryTotal() > maximumTertiaryLevel) {
                maximumTertiaryLevel = manager.GetTertiaryTotal();
            }
            if (manager.GetTertiaryTotal() < minimumTertiaryLevel) {
                minimumTertiaryLevel = manager.GetTertiaryTotal();
            }
            lastTertiaryTime = GetCurrentTime();
            currentTertiaryLevel = manager.GetTertiaryTotal();
        }

        public double GetMinimumTertiaryLevel() {
            return minimumTertiaryLevel;
        }

        public double GetMaximumTertiaryLevel() {
            return maximumTertiaryLevel;
        }

        public double GetAverageTertiaryLevel() {
            if (GetCurrentTime() == startTime) {
                return manager.GetTertiaryTotal();
            }
            return GetTertiaryIntegral() / (GetCurrentTime() - startTime);
        }

        private double GetTertiaryIntegral() {
            return tertiaryIntegral + currentTertiaryLevel * (GetCurrentTime() - lastTertiaryTime);
        }

        /// <summary>
        /// Average tertiary total as a percentage of the average level: an average level of 4 with
        /// a tertiary average of 3 gives 75, and a zero average level gives 0 rather than a
        /// division by zero.
        /// </summary>
        public double GetUtilizationPercent() {
            double averageLevel = GetAverageLevelValue();
            if (averageLevel == 0.0) {
                return 0.0;
            }
            return 100.0 * (GetAverageTertiaryLevel() / averageLevel);
        }

        /// <summary>
        /// Every time stamp comes from the owner's time source, so all intervals share one clock.
        /// </summary>
        private double GetCurrentTime() {
            return manager.GetOwner().GetTimeSource().d();
        }

        /// <summary>
        /// Clears only startTime; the next ResetCollector then seeds arrivals from the initial
        /// count.
        /// </summary>
        public void ResetStartTime() {
            startTime = double.NaN;
        }
    }
}
