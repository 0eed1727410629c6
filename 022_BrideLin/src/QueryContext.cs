/*
 * Carries the caller's user context, optional skip and take values and an optional log callback
 * into query handlers; nothing can be changed after construction.
 */
using System;

namespace BrideLin
{
    public class QueryContext
    {
        public QueryContext(UserContext userContext, int? skip = null, int? take = null, Action<string> handlerExecutionLogAction = null)
        {
            UserContext = userContext;
            Skip = skip;
            Take = take;
            HandlerExecutionLogAction = handlerExecutionLogAction;
        }

        public UserContext UserContext { get; }
        public int? Skip { get; }
        public int? Take { get; }
        public Action<string> HandlerExecutionLogAction { get; }

        public void LogHandlerExecution(string message)
        {
            // When no callback was supplied, the message is silently dropped.
            HandlerExecutionLogAction?.Invoke(message);
        }

        public static implicit operator QueryContext(UserContext userContext) => new QueryContext(userContext);
        /// <summary>
        /// The name becomes a UserContext through that class's implicit string operator before this
        /// constructor runs.
        /// </summary>
        public static implicit operator QueryContext(string userName) => new QueryContext(userName);
    }
}
