/*
 * Tests for and strips the fixed suffixes that end value, status, plan value, plan status, risk
 * average and risk probability names. The checks use string.EndsWith, so a null name throws.
 */
namespace Helpers
{
    using System;

    internal static class SuffixHelper
    {
        #region 公共方法和操作符

        public static bool EndsWithValueOrStatus(string name)
        {
            // "_PlanValue" does not end with "_Value", so plan names fail this test and match only
            // EndsWithPlanValueOrStatus.
            return name.EndsWith(ValueSuffix) || name.EndsWith(StatusSuffix);
        }

        public static bool EndsWithPlanValueOrStatus(string name)
        {
            return name.EndsWith(PlanValueSuffix) || name.EndsWith(PlanStatusSuffix);
        }

        public static bool EndsWithRiskAverageOrProbability(string name)
        {
            return name.EndsWith(RiskAverageSuffix) || name.EndsWith(RiskProbabilitySuffix);
        }

        public static string TrimRiskAverageSuffix(string name)
        {
            // Returns the name without the suffix, so "Cost_RiskAverage" gives "Cost". A name
            // without the suffix gives null rather than the name unchanged.
            return name.EndsWith(RiskAverageSuffix) ? name.Substring(0, name.Length - RiskAverageSuffix.Length) : null;
        }

        public static string TrimRiskProbabilitySuffix(string name)
        {
            // Works the same way for the probability suffix, returning null when the suffix is
            // absent.
            return name.EndsWith(RiskProbabilitySuffix) ? name.Substring(0, name.Length - RiskProbabilitySuffix.Length) : null;
        }

        #endregion

        #region 静态字段和常量

        public static readonly string ValueSuffix = "_Value";

        public static readonly string StatusSuffix = "_Status";

        public static readonly string PlanValueSuffix = "_PlanValue";

        public static readonly string PlanStatusSuffix = "_PlanStatus";

        public static readonly string RiskAverageSuffix = "_RiskAverage";

        public static readonly string RiskProbabilitySuffix = "_RiskProbability";

        #endregion
    }
}
