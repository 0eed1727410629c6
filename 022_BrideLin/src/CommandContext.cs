/*
 * Carries the user context for a command plus an optional logging callback, and lets a UserContext
 * or a user name be passed where a CommandContext is expected.
 */
using System;

namespace BrideLin
{
    public class CommandContext
    {
        public CommandContext(UserContext userContext, Action<string> handlerExecutionLogAction = null)
        {
            this.UserContext = userContext;
            HandlerExecutionLogAction = handlerExecutionLogAction;
        }

        public UserContext UserContext { get; }

        public Action<string> HandlerExecutionLogAction { get; }

        public void LogHandlerExecution(string message)
        {
            // With no callback supplied, logging does nothing.
            HandlerExecutionLogAction?.Invoke(message);
        }

        public static implicit operator CommandContext(UserContext userContext)
        {
            return new CommandContext(userContext, null);
        }

        public static implicit operator CommandContext(string userName)
        {
            // Relies on a string-to-UserContext conversion declared on UserContext; no log
            // callback is attached.
            return new CommandContext((UserContext)userName, null);
        }
    }
}
