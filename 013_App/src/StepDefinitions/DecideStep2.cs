/*
 * Routes each token that executes a decide step to its primary or alternate exit. Execute reads
 * the decide type for the token. The probability-based path draws a uniform number from a chosen
 * random stream and compares it with the evaluated probability, while the other path treats a
 * positive condition value as true. BindToPropertyInstances binds the three properties by name and
 * must run before Execute. Two load hooks map settings from files saved with older version numbers
 * onto the current properties.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tokens;
using Csv;
using Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
    #region IStepInstance

    /// <summary>
    /// Holds the bound property instances for one decide step and makes the routing decision at run
    /// time.
    /// </summary>
    internal class DecideStep2 : DefinitionBase<DecideStep>
    {
        public DecideStep2(string nameOrLabel, ModelContext context) : base(nameOrLabel, context)
        {
        }

        public EnumPropertyItem DecideTypeProperty { get; private set; }

        public ExpressionProperty ConditionOrProbabilityProperty { get; private set; }

        public ExpressionProperty RandomNumberStreamProperty { get; private set; }

        protected override void BindToPropertyInstances()
        {
            // Properties are found by name among those from the definition; the as casts leave a
            // property null if the instance found has another type.
            DecideTypeProperty = propertyGroup.FindProperty(p => p.Name == "DecideType", RuleOrigin.Definition) as EnumPropertyItem;
            ConditionOrProbabilityProperty = propertyGroup.FindProperty(p => p.Name == "ConditionOrProbability", RuleOrigin.Definition) as ExpressionProperty;
            RandomNumberStreamProperty = propertyGroup.FindProperty(p => p.Name == "RandomNumberStream", RuleOrigin.Definition) as ExpressionProperty;
            base.BindToPropertyInstances();
        }

        public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
        {
            // Files with a version below 70 get the decide type preset to ProbabilityBased before
            // the base class loads its own old defaults.
            if (context.GetFileVersion() < 70)
            {
                DecideTypeProperty.ValueString = DecideType.ProbabilityBased.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
        {
            // For files below version 113, a saved property matched as Expression is loaded into
            // ConditionOrProbability; every other name, and every newer file, goes to the base
            // lookup.
            if (context.GetFileVersion() < 113 && NameComparer.Matches(name, "Expression"))
            {
                return ConditionOrProbabilityProperty;
            }
            return base.GetPropertyForLoad(name, context);
        }

        public override bool ShouldAlwaysWriteOutPropertyValue(PropertyInstance property)
        {
            // Only the decide type instance, compared by reference, is always written out; every
            // other property gets false here.
            return ReferenceEquals(property, DecideTypeProperty);
        }

        public override void Execute(TokenRunSpace token)
        {
            if ((DecideType)DecideTypeProperty.GetEnumValue(token, token.ParentObjectRunSpace2) == DecideType.ProbabilityBased)
            {
                // Decision on Random Number stream

                double value = (double)ConditionOrProbabilityProperty.Evaluate(token, token.ParentObjectRunSpace2);
                // A probability outside 0 to 1, such as 1.5 or -0.2, is reported against the
                // ConditionOrProbability property.
                if (value < 0 || value > 1)
                    ErrorReporter.Report(token, ConditionOrProbabilityProperty, string.Format(ResourceStrings.ProbabilityOutOfRange, value.ToString()));


                int stream;
                double randomNumber;

                if (token.TraceFlag)
                {
                    string messageRandomStream = string.Format(ResourceStrings.TraceProbabilityValue, value.ToString());
                    token.traceMethod(token, ExperimentPhase.Member0, messageRandomStream);
                }

                // The stream expression is floored before the int cast, so 2.7 selects stream 2
                // and -0.5 becomes -1, which is then reported as negative.
                stream = (int)Math.Floor((double)RandomNumberStreamProperty.Evaluate(token, token.ParentObjectRunSpace2));

                if (stream < 0)
                    ErrorReporter.Report(token, RandomNumberStreamProperty, string.Format(ResourceStrings.NegativeRandomNumberStream, stream.ToString()));

                randomNumber = token.GetRunSpaceContext().GetRandomNumberSet().GetStream(stream).Uniform(0d, 1d, token.GetRunSpaceContext().GetStreamInitializer());

                // The value > 0 test keeps a zero probability on the false exit even if the draw
                // is exactly 0. With value 0.3, a draw of 0.25 takes the primary exit and a draw
                // of 0.31 takes the alternate one.
                if (value > 0 && randomNumber <= value)
                {
                    // take true exit
                    if (token.TraceFlag)
                    {
                        string messageTrueExit = ResourceStrings.TraceTakingTrueExit;
                        token.traceMethod(token, ExperimentPhase.Member0, messageTrueExit);
                    }
                    PrimaryExit.Continue(token, false);
                }
                else
                {
                    // take false exit
                    if (token.TraceFlag)
                    {
                        string messageFalseExit = ResourceStrings.TraceTakingFalseExit;
                        token.traceMethod(token, ExperimentPhase.Member0, messageFalseExit);
                    }
                    AlternateExit.Continue(token, false);
                }
            }
            else
            {
                if (token.TraceFlag)
                {
                    // The expression text is traced before it is evaluated.
                    string message = string.Format(ResourceStrings.TraceConditionValue, ConditionOrProbabilityProperty.GetExpressionText());
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }

                // Any positive result counts as true; zero and negative values, such as -1, take
                // the alternate exit.
                bool conditionValue = (double)ConditionOrProbabilityProperty.Evaluate(token, token.ParentObjectRunSpace2) > 0;

                if (conditionValue)
                {
                    // take true exit
                    if (token.TraceFlag)
                    {
                        string messageTrueExit = ResourceStrings.TraceTakingTrueExit;
                        token.traceMethod(token, ExperimentPhase.Member0, messageTrueExit);
                    }
                    PrimaryExit.Continue(token, false);
                }
                else
                {
                    // take false exit
                    if (token.TraceFlag)
                    {
                        string messageFalseExit = ResourceStrings.TraceTakingFalseExit;
                        token.traceMethod(token, ExperimentPhase.Member0, messageFalseExit);
                    }
                    AlternateExit.Continue(token, false);
                }
            }
        }
    }

    #endregion
}
