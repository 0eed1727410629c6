/*
 * Models a delay step that holds a token for a span of simulated time. DelayStepDefinition
 * declares the delay type, delay time, end time, multiplier and interruptible properties and
 * creates DelayStep instances. At run time DelayStep computes the delay either as a duration or
 * from a target end time and scales it by the multiplier. It then either sends the token straight
 * to the primary exit or fills a pooled ScheduledItem whose handler is the primary exit's handler.
 * Three private callbacks, created once per instance, give the scheduled item the multiplier and
 * trace its ending and resumption.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
    #region IStepDefinition

    /// <summary>
    /// Defines a step that can be interrupted during execution.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Common Steps")]
    internal class DelayStepDefinition : TypedStep<DelayStepDefinition>
    {
        public DelayStepDefinition(ModelContext context) : base("Delay", context, default((string, string, string)?))
        {
            SetDescription(ResourceStrings.DelayStepDescription);
            EnumPropertyDefinition DelayType = new EnumPropertyDefinition("DelayType", typeof(Dorvetec.DorvetecEnums.DelayType)) { DisplayName = ResourceStrings.DelayTypeDisplayName, Description = ResourceStrings.DelayTypeDescription, CategoryName = ResourceStrings.CategoryBasic, DefaultString = Dorvetec.DorvetecEnums.DelayType.ForTime.ToString() };

            ExpressionPropertyDefinition DelayTime = new ExpressionPropertyDefinition("DelayTime") { DisplayName = ResourceStrings.DelayTimeDisplayName, Description = ResourceStrings.DelayTimeDescription, CategoryName = ResourceStrings.CategoryBasic };
            DelayTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            DelayTime.DefaultString = "0.0";
            // DelayTime is linked to the DelayType definition with set value 0; DelayEndTime below
            // uses the same link with set value 1.
            DelayTime.PropertyDefinitionLinkToSetProperty = DelayType;
            DelayTime.SetPropertyValue = 0;

            ExpressionPropertyDefinition DelayEndTime = new ExpressionPropertyDefinition("DelayEndTime") { DisplayName = ResourceStrings.DelayEndTimeDisplayName, Description = ResourceStrings.DelayEndTimeDescription, CategoryName = ResourceStrings.CategoryBasic };
            DelayEndTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            DelayEndTime.DefaultString = "Run.TimeNow";
            DelayEndTime.PropertyDefinitionLinkToSetProperty = DelayType;
            DelayEndTime.SetPropertyValue = 1;

            ExpressionPropertyDefinition DelayMultiplier = new ExpressionPropertyDefinition("DelayMultiplier") { DisplayName = ResourceStrings.DelayMultiplierDisplayName, Description = ResourceStrings.DelayMultiplierDescription, CategoryName = ResourceStrings.CategoryAdvanced(), DefaultString = "1.0" };
            BooleanPropertyDefinition Interruptible = new BooleanPropertyDefinition("Interruptible") { DisplayName = ResourceStrings.InterruptibleDisplayName, Description = ResourceStrings.InterruptibleDescription, CategoryName = ResourceStrings.CategoryAdvanced(), DefaultString = "False" };

            // The five definitions are added in this order; the instance binds them by name, not
            // by position.
            GetPropertyDefinitions().Add(DelayType);
            GetPropertyDefinitions().Add(DelayTime);
            GetPropertyDefinitions().Add(DelayEndTime);
            GetPropertyDefinitions().Add(DelayMultiplier);
            GetPropertyDefinitions().Add(Interruptible);
        }

        /// <summary>
        /// Creates an instance of the step.
        /// </summary>
        /// <param name="nameOrLabel">A unique string that identifies this step.</param>
        /// <returns>An object that represents the created step instance.</returns>
        public override ObjectInstance CreateInstance(string nameOrLabel)
        {
            return new DelayStep(nameOrLabel, Context);
        }
    }

    #endregion

    #region IStepInstance


    internal class DelayStep : DefinitionBase<DelayStepDefinition>
    {
        /// <summary>
        /// The three delegates are built from the private methods once per step and reused for each
        /// scheduled item, instead of converting the method groups on every Execute.
        /// </summary>
        private readonly Func<ScheduledItem, double> _getRemainingTime;
        private readonly BreakpointHandler _beginInterruptActivity;
        private readonly BreakpointHandler _endInterruptActivity;

        #region Constructors

        /// <summary>
        /// Constructs a Delay step.
        /// </summary>
        /// <param name="nameOrLabel">A unique string that identifies this step.</param>
        /// <param name="context">The model context that is creating this instance.</param>
        public DelayStep(string nameOrLabel, ModelContext context) : base(nameOrLabel, context)
        {
            _getRemainingTime = GetRemainingTime;
            _beginInterruptActivity = BeginInterrupt;
            _endInterruptActivity = EndInterrupt;

        }

        #endregion

        protected override void BindToPropertyInstances()
        {
            // Unlike the as casts in the other steps, these direct casts throw
            // InvalidCastException if a found property has another type.
            DelayTypeProperty = (EnumPropertyItem)propertyGroup.FindProperty(p => p.Name == "DelayType", RuleOrigin.Definition);
            DelayTimeProperty = (ExpressionProperty)propertyGroup.FindProperty(p => p.Name == "DelayTime", RuleOrigin.Definition);
            DelayEndTimeProperty = (ExpressionProperty)propertyGroup.FindProperty(p => p.Name == "DelayEndTime", RuleOrigin.Definition);
            DelayMultiplierProperty = (ExpressionProperty)propertyGroup.FindProperty(p => p.Name == "DelayMultiplier", RuleOrigin.Definition);
            InterruptibleProperty = (BooleanProperty)propertyGroup.FindProperty(p => p.Name == "Interruptible", RuleOrigin.Definition);
            base.BindToPropertyInstances();
        }

        public EnumPropertyItem DelayTypeProperty { get; private set; }

        public ExpressionProperty DelayTimeProperty { get; private set; }

        public ExpressionProperty DelayEndTimeProperty { get; private set; }

        public ExpressionProperty DelayMultiplierProperty { get; private set; }

        public BooleanProperty InterruptibleProperty { get; private set; }

        #region IDelayStepInstance

        /// <summary>
        /// Gets a Boolean indicating if the step instance is interruptible.  A Delay step always is.
        /// </summary>
        public override bool IsInterruptible => true;

        #endregion

        #region IExecutableInterruptibleStepRuntime Members

        /// <summary>
        /// This method is called by a running model to execute one execution of the step.
        /// </summary>
        /// <param name="token">The token that is executing the step.</param>
        public override void Execute(TokenRunSpace token)
        {
            DelayType delayType = (DelayType)DelayTypeProperty.GetEnumValue(token, token.ParentObjectRunSpace2);
            double delay, endTime;

            switch (delayType)
            {
                case DelayType.ForTime:

                    // For ForTime the end time is now plus the evaluated delay, e.g. now 10 and
                    // delay 5 give 15. A negative delay is reported with its formatted value, unit
                    // text and expression.
                    delay = (double)DelayTimeProperty.Evaluate(token, token.ParentObjectRunSpace2);
                    if (delay < 0)
                        ErrorReporter.Report(token, string.Format(ResourceStrings.NegativeDelayError, token.GetRunSpaceContext().FormatTimeValue(delay, UnitType.Time), string.Concat(token.GetRunSpaceContext().GetDisplayString(UnitType.Time), " "), DelayTimeProperty.GetExpressionText()));

                    endTime = token.GetTimeSource().GetCurrentTime() + delay;
                    break;

                case DelayType.UntilTime:

                    // For UntilTime the end time comes straight from the expression and the delay
                    // is clamped at zero: now 10 and end 8 give delay 0, though endTime stays 8.
                    endTime = (double)DelayEndTimeProperty.Evaluate(token, token.ParentObjectRunSpace2);
                    delay = Math.Max(endTime - token.GetTimeSource().GetCurrentTime(), 0);
                    break;

                default:

                    // Any other delay type leaves both values NaN; since NaN > 0 is false, the
                    // token then takes the zero-delay branch below.
                    delay = double.NaN; // eliminates warnings that this may not be assigned
                    endTime = double.NaN; // eliminates warnings that this may not be assigned
                    break;
            }

            double multiplier = GetDelayMultiplier(token);

            // The multiplier scales the delay and the end time is recomputed from now. With now 10
            // and delay 4, a multiplier of 2.5 gives delay 10 and end 20; a multiplier of 0 gives
            // delay 0 and an immediate continue.
            if (multiplier != 1.0)
            {
                delay = delay * multiplier;
                endTime = token.GetTimeSource().GetCurrentTime() + delay;
            }

            if (delay > 0)
            {
                // The pooled item carries the due time, the token as its state, the primary exit
                // handler, a delay curve built from the multiplier and the cached remaining-time
                // callback, and the two trace callbacks.
                ScheduledItem data = token.GetRunSpaceContext().GetScheduledItemPool().Acquire();
                data.DueTime(endTime);
                data.State(token);
                data.Handler(PrimaryExit.GetHandler());
                data.DelayCurve(new DelayCurve(multiplier, _getRemainingTime));
                // CompletedHandler gets BeginInterrupt, which traces the delay ending, and
                // StartedHandler gets EndInterrupt, which traces the delay resuming.
                data.CompletedHandler(_beginInterruptActivity);
                data.StartedHandler(_endInterruptActivity);
                // The Interruptible value for this token is passed to SetTraced, and the item is
                // recorded as the token's pending item before it is scheduled.
                token.SetTraced(InterruptibleProperty.GetValue(token, token.ParentObjectRunSpace2));
                token.SetPendingItem(data);

                // Double.Epsilon is the smallest positive double, so after the delay > 0 test only
                // a delay of exactly that value goes to ScheduleImmediate; every larger delay is
                // scheduled at its due time.
                if (delay > Double.Epsilon)
                {
                    if (token.TraceFlag)
                    {
                        string messageReturnDelay = string.Format(ResourceStrings.TraceDelayScheduled, token.GetRunSpaceContext().FormatTimeValue(delay, UnitType.Time), token.GetRunSpaceContext().FormatTimeValue(data.DueTime(), UnitType.Time), token.GetRunSpaceContext().GetDisplayString(UnitType.Time), data.DelayCurve().BaseDelay());
                        token.traceMethod(token, ExperimentPhase.Member0, messageReturnDelay);
                    }

                    token.GetTimeSource().Schedule(data);
                }
                else
                {
                    if (token.TraceFlag)
                    {
                        string messageReturnImmediate = string.Format(ResourceStrings.TraceDelayImmediate, token.GetRunSpaceContext().FormatTimeValue(token.GetTimeSource().GetCurrentTime(), UnitType.Time), token.GetRunSpaceContext().GetDisplayString(UnitType.Time));
                        token.traceMethod(token, ExperimentPhase.Member0, messageReturnImmediate);
                    }

                    token.GetTimeSource().ScheduleImmediate(data);
                }
            }
            else
            {
                // A delay of zero or less, or NaN, schedules nothing: the token continues through
                // the primary exit at the current time. A negative ForTime delay reaches here
                // after being reported.
                if (token.TraceFlag)
                {
                    string messageNoTime = string.Format(ResourceStrings.TraceDelayZero, token.GetRunSpaceContext().FormatTimeValue(delay, UnitType.Time), token.GetRunSpaceContext().FormatTimeValue(token.GetTimeSource().GetCurrentTime(), UnitType.Time), token.GetRunSpaceContext().GetDisplayString(UnitType.Time));
                    token.traceMethod(token, ExperimentPhase.Member0, messageNoTime);
                }

                // delay 0 time
                PrimaryExit.Continue(token, false);
                return;
            }
        }

        #endregion

        #region Method Overrides

        protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace context)
        {
            try
            {
                // The enum is read with a null token. When it is ForTime and bK() returns 0 the
                // step reports MainExit; otherwise, or if either call throws, the base routing is
                // used.
                if ((DelayType)DelayTypeProperty.GetEnumValue(null, context) == DelayType.ForTime)
                {
                    if (DelayTimeProperty.bK() == 0)
                    {
                        return StepBase.ExitRouting.MainExit;
                    }
                }
            }
            catch
            {
                // ignore!  Since StaticExitRouting doesn't have an executionContext, the quoted values in the properties
                // can cause exceptions above.
            }

            return base.GetStaticExitRoutingFor(context);
        }

        #endregion

        #region Utility methods


        /// <summary>
        /// Gets the delay multiplier for the token that owns the scheduled item.
        /// </summary>
        /// <param name="dataDorvetecActivity">Scheduled item of the delay</param>
        /// <returns>The delay multiplier, or NaN if the item does not belong to a token</returns>
        private double GetRemainingTime(ScheduledItem dataDorvetecActivity)
        {
            // Each call evaluates the multiplier expression again for the token held as the item's
            // state.
            if (dataDorvetecActivity.State() is TokenRunSpace token)
            {
                return GetDelayMultiplier(token);
            }
            else
            {
                return double.NaN;
            }
        }

        private double GetDelayMultiplier(TokenRunSpace token)
        {
            double value = (double)DelayMultiplierProperty.Evaluate(token, token.ParentObjectRunSpace2);

            // A negative multiplier is reported with the delay message, passing an empty unit
            // string, and is still returned to the caller.
            if (value < 0)
            {
                ErrorReporter.Report(token, string.Format(ResourceStrings.NegativeDelayError, value, string.Empty, DelayMultiplierProperty.GetExpressionText()));
            }

            return value;
        }

        private void BeginInterrupt(ScheduledItem dataDorvetecActivity)
        {
            // Only traces; nothing happens when the item's state is not a token or tracing is off.
            if (dataDorvetecActivity.State() is TokenRunSpace token)
            {
                if (token.TraceFlag)
                {
                    string messageEnd = string.Format(ResourceStrings.TraceDelayEnding, token.GetRunSpaceContext().FormatTimeValue(dataDorvetecActivity.DueTime(), UnitType.Time), token.GetRunSpaceContext().GetDisplayString(UnitType.Time));
                    token.traceMethod(token, ExperimentPhase.Member0, messageEnd);
                }
            }
        }

        private void EndInterrupt(ScheduledItem dataDorvetecActivity)
        {
            if (dataDorvetecActivity.State() is TokenRunSpace token)
            {
                if (token.TraceFlag)
                {
                    string messageInfo = ResourceStrings.TraceDelayResumed;
                    Object[] arr4 = new Object[4];
                    // The first argument is the time still remaining, due time minus now; e.g. due
                    // 20 at now 12 gives 8.
                    arr4[0] = token.GetRunSpaceContext().FormatTimeValue(dataDorvetecActivity.DueTime() - token.GetTimeSource().GetCurrentTime(), UnitType.Time);
                    arr4[1] = token.GetRunSpaceContext().FormatTimeValue(dataDorvetecActivity.DueTime(), UnitType.Time);
                    arr4[2] = token.GetRunSpaceContext().GetDisplayString(UnitType.Time);
                    arr4[3] = dataDorvetecActivity.DelayCurve().BaseDelay();
                    string messageInfo2 = string.Format(messageInfo, arr4);
                    token.traceMethod(token, ExperimentPhase.Member0, messageInfo2);
                }
            }
        }

        #endregion
    }

    #endregion
}
