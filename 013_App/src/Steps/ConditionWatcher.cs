/*
 * Ties one token run space to one condition expression. Each completed event from that token asks
 * the token's run space context to recheck the condition. Attach must run before IsConditionMet or
 * Release, and NextWatcher lets a pool chain idle watchers.
 */
using System;
using AddInLoader;
using App.Elements;
using App.Storage;
using App.Tokens;

namespace Steps
{
    internal class ConditionWatcher
    {
        private ExpressionProperty condition;
        /// <summary>
        /// Created once in the constructor, so Attach and Release pass the same delegate instance
        /// to the token.
        /// </summary>
        private readonly EventHandler<ElementEventArgs> changedHandler;

        public ConditionWatcher()
        {
            changedHandler = OnChanged;
        }

        public TokenRunSpace Context { get; private set; }

        internal ConditionWatcher NextWatcher { get; set; }

        internal void Attach(TokenRunSpace token, ExpressionProperty watchedCondition)
        {
            Context = token;
            condition = watchedCondition;
            Context.AddCompletedHandler(changedHandler);
        }

        public bool IsConditionMet()
        {
            // The condition is met only when its value, cast to double, is strictly above zero; 0
            // or a negative value is not met.
            return (double)condition.Evaluate(Context, Context.ParentObjectRunSpace2) > 0d;
        }

        private void OnChanged(object sender, ElementEventArgs e)
        {
            ((ElementRunSpace)Context).GetRunSpaceContext().RecheckCondition(Context);
        }

        internal void Release()
        {
            Context.RemoveCompletedHandler(changedHandler);
            Context = null;
            condition = null;
            NextWatcher = null;
        }
    }
}
