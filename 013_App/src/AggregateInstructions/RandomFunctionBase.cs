/*
 * Base class for instructions with a fixed number of required arguments plus one optional extra
 * argument. The constructor sets the required count and the stack effect. IncrementParameterCount
 * raises both when the extra argument appears. Evaluation always needs a run space.
 */
using App.ModelHelper;
using Engine;
using AddInContexts;
using Csv;
using AutoCompleteProviders;
using App.Elements;
using Targets;
using App.Bindings;
using Dorvetec.DorvetecEnums;
using App.Facility;

namespace AggregateInstructions
{
    abstract class RandomFunctionBase : FunctionNode
    {
        readonly int MaxParams;

        public RandomFunctionBase(int thr_NumParams, int thr_requiredParams)
            : base(thr_NumParams)
        {
            requiredParameterCount = thr_requiredParams;
            // For example, 2 required arguments give MaxParams 3 and an initial stack effect of 1
            // - 2 = -1, since N values are popped and one result is pushed.
            MaxParams = thr_requiredParams + 1;
            SetStackEffect(1 - thr_requiredParams);
        }

        public override string IncrementParameterCount()
        {
            ++parameterCount;
            // Reaching MaxParams accepts the optional argument. A further call then exceeds
            // requiredParameterCount and gets the non-null string. Counts below the required
            // number return null, so only the upper bound is checked here.
            if (parameterCount == MaxParams)
            {
                requiredParameterCount = MaxParams;
                SetStackEffect(1 - MaxParams);
                return null;
            }
            else if (parameterCount > requiredParameterCount)
                return ResourceStrings.nE();
            return null;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override DisplayMode Classification
        {
            get
            {
                return DisplayMode.Option2;
            }
        }
    }
}
