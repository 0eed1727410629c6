/*
 * Executes the Scan step for one token. When tracing is on, it logs the condition text and then
 * whether the condition passed. A condition above zero sends the token out the primary exit at
 * once. Otherwise the token and the condition go to the run space context's WaitForCondition.
 */
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Storage;
using App.Tokens;

namespace Steps
{
    internal class ScanStepInstance : DefinitionBase<ScanStep>
    {
        public ScanStepInstance(string name, ModelContext kernel)
            : base(name, kernel)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // The `as` cast leaves Condition null if no expression property with this name exists.
            Condition = propertyGroup.FindProperty(p => p.Name == "Condition", RuleOrigin.Default) as ExpressionProperty;

            base.BindToPropertyInstances();
        }

        public ExpressionProperty Condition { get; private set; }

        public override void Execute(TokenRunSpace context)
        {
            if (context.TraceFlag)
            {
                var ctxCndProp = Condition.GetExpressionText();
                var expStr = string.Format(ResourceStrings.Execute_DebugExpressionStrTemp(), ctxCndProp);

                context.traceMethod(context, ExperimentPhase.Member0, expStr);
            }

            // This uses the same test as ConditionWatcher: strictly above zero, so 0 or a negative
            // value falls through to waiting.
            if ((double)Condition.Evaluate(context, context.ParentObjectRunSpace2) > 0d)
            {
                if (context.TraceFlag)
                    context.traceMethod(context, ExperimentPhase.Member0, ResourceStrings.Execute_DebugTokenFound());

                PrimaryExit.TransferTokenTo(context, false);
                return;
            }

            if (context.TraceFlag)
                context.traceMethod(context, ExperimentPhase.Member0, ResourceStrings.Execute_DebugTokenNotFound());

            ((ElementRunSpace)context).GetRunSpaceContext().WaitForCondition(context, Condition);
        }
    }
}
