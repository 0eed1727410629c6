/*
 * Describes one built-in function offered in expressions: its dotted full name, argument labels,
 * delegates and descriptive flags, which FunctionLookup filters on. Its helpers turn the entry
 * into an auto-complete item.
 */
namespace App.Support
{
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    struct FunctionInfo
    {
        public string FullName;
        public string[] Arguments;
        public ExpressionGetter ReturnBinding;
        public ContextGetter Handler;
        public ExpressionEvaluator Constructor;
        public ContextEvaluator Constraint;
        public string Description;
        public bool IsHidden;
        public UnitType Units;
        public bool HasUnits;
        public bool IsSpecial;
        public FunctionSource StateReference;
        public bool IsPopulation;
        public bool IsResourceFunction;
        public bool IsWorkstation;
        public bool IsStatistic;
        public bool IsPopulationParent;
        public ExpressionResultType ResultType;
        public MethodInfo Method;
        public FunctionReference Reference;

        /// <summary>
        /// Drops everything up to the last dot and appends the arguments. "Queue.Count" with
        /// arguments x and y gives "Count( x , y )", an empty array gives "Count(  )", and null
        /// arguments give just "Count".
        /// </summary>
        public string GetDisplayName()
        {
            int index = this.FullName.LastIndexOf('.');
            string str = (index >= 0) ? this.FullName.Substring(index + 1) : this.FullName;
            if (this.Arguments != null)
            {
                return (str + "( " + string.Join(" , ", this.Arguments) + " )");
            }
            return str;
        }

        public AutoCompleteChoiceType GetChoiceType()
        {
            if (this.IsStatistic)
            {
                return AutoCompleteChoiceType.StatisticFunction;
            }
            return AutoCompleteChoiceType.Function;
        }

        /// <summary>
        /// The first matching test wins, so a statistic whose result type is Location,
        /// ScheduleReference or TaskReference gets that result type's icon.
        /// </summary>
        public int GetIconIndex()
        {
            if (this.ResultType == ExpressionResultType.Location)
            {
                return 0x1d;
            }
            if (this.ResultType == ExpressionResultType.ScheduleReference)
            {
                return 50;
            }
            if (this.ResultType == ExpressionResultType.TaskReference)
            {
                return 0x2f;
            }
            if (this.IsStatistic)
            {
                return 0x25;
            }
            return 2;
        }

        /// <summary>
        /// Every reference field is null and Reference is FunctionReference.Empty; the flags keep
        /// their false defaults.
        /// </summary>
        public static readonly FunctionInfo Empty = new FunctionInfo() { FullName = null, Arguments = null, ReturnBinding = null, Handler = null, Constructor = null, Constraint = null, Description = null, StateReference = null, Method = null, Reference = FunctionReference.Empty };
    }
}
