/*
 * Defines the Failure element type: its two optional process references, how instances are made,
 * and the statistic functions read at run time. Each instance is a FailureElement, whose run space
 * is a TokenWaitBehavior, the same type named by RunSpaceType. Every function below casts its run
 * space to that type and reads one wait or busy figure from it.
 */
namespace App.Facility
{
    using AddInContexts;
    using AgentStatistics;
    using App.Elements;
    using App.Model;
    using AutoCompleteProviders;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;
    using System;

    internal class FailureDefinition : ElementDefinitionBase
    {
        public FailureDefinition(ModelContext context) : base("Failure", context)
        {
            this.n(ResourceStrings.iR());
            // Both references are optional, default to an empty string, and may only point at a
            // process that takes no input arguments and returns no values.
            ElementReferenceProperty failedProcessProperty = new ElementReferenceProperty("OnFailedProcess", typeof(ProcessElement)) {
                DisplayName = ResourceStrings.pg(),
                Description = ResourceStrings.pG(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false,
                AllowProcessInputArguments = false,
                AllowProcessReturnValues = false
            };
            ElementReferenceProperty repairedProcessProperty = new ElementReferenceProperty("OnRepairedProcess", typeof(ProcessElement)) {
                DisplayName = ResourceStrings.ph(),
                Description = ResourceStrings.pH(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false,
                AllowProcessInputArguments = false,
                AllowProcessReturnValues = false
            };
            // These are added in the same order in which
            // FailureElement.BindPropertyInstanceReferences reads its slots: the failure process
            // first, then the repair process.
            this.Bw().Add(failedProcessProperty);
            this.Bw().Add(repairedProcessProperty);
        }

        public override ObjectInstance CreateInstance(string name) => 
            new FailureElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);

        /// <summary>
        /// Creates through the definition cached for this context. The cast holds because
        /// CreateInstance only returns a FailureElement, so every instance made here has private
        /// scope.
        /// </summary>
        public static FailureElement Create(string name, ModelContext context) => 
            (FailureElement) GetCachedDefinition(typeof(FailureDefinition), context).CreateInstance(name);

        public override Type ElementType =>
            typeof(FailureElement);

        public override Type RunSpaceType =>
            typeof(TokenWaitBehavior);

        /// <summary>
        /// Each downtime figure comes from the wait statistics of the TokenWaitBehavior. Any other
        /// run space type fails at the cast with an InvalidCastException.
        /// </summary>
        [ElementFunction("MinimumDowntime", IsStatisticFunction=true, UnitType=UnitType.Time)]
        public static double GetMinimumDowntime(ElementRunSpace runSpace, IRunSpaceContext context) => 
            ((TokenWaitBehavior) runSpace).GetMinWait();

        [ElementFunction("MaximumDowntime", IsStatisticFunction=true, UnitType=UnitType.Time)]
        public static double GetMaximumDowntime(ElementRunSpace runSpace, IRunSpaceContext context) => 
            ((TokenWaitBehavior) runSpace).GetMaxWait();

        [ElementFunction("AverageDowntime", IsStatisticFunction=true, UnitType=UnitType.Time)]
        public static double GetAverageDowntime(ElementRunSpace runSpace, IRunSpaceContext context) => 
            ((TokenWaitBehavior) runSpace).GetAverageWait();

        /// <summary>
        /// The entry count is returned as a double so it fits the same function signature as the
        /// time statistics.
        /// </summary>
        [ElementFunction("NumberOccurrences", IsStatisticFunction=true)]
        public static double GetNumberOccurrences(ElementRunSpace runSpace, IRunSpaceContext context) => 
            ((TokenWaitBehavior) runSpace).GetEntryCount();

        [ElementFunction("LastOccurrenceStartTime", UnitType=UnitType.Time)]
        public static double GetLastOccurrenceStartTime(ElementRunSpace runSpace, IRunSpaceContext context) => 
            ((TokenWaitBehavior) runSpace).GetBusyStartTime();

        /// <summary>
        /// Encodes the busy flag as 1.0 while busy and 0.0 otherwise.
        /// </summary>
        [ElementFunction("Active")]
        public static double IsActive(ElementRunSpace runSpace, IRunSpaceContext context)
            => 
            ((((TokenWaitBehavior) runSpace).IsBusy ? 1.0 : 0.0));

        /// <summary>
        /// Answers to the deprecated name by forwarding to GetLastOccurrenceStartTime, so both give
        /// the same busy start time.
        /// </summary>
        [DeprecatedElementFunction("LastFailureStartTime")]
        public static double GetLastFailureStartTime(ElementRunSpace runSpace, IRunSpaceContext context) => 
            GetLastOccurrenceStartTime(runSpace, context);
    }
}
