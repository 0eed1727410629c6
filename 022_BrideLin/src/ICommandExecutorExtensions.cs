/*
 * Runs a command whose concrete type is known only at runtime by compiling a delegate that calls
 * the generic ICommandExecutor.ExecuteAsync closed over that type. The static constructor finds
 * the open ExecuteAsync method once. ExecuteUntypedAsync then looks up or builds the delegate in a
 * concurrent cache keyed by the command's runtime type. It invokes that delegate with the
 * executor, command and context.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BrideLin
{
    public static class ICommandExecutorExtensions
    {
        static ICommandExecutorExtensions()
        {
            var methods = typeof(ICommandExecutor).GetMethods(BindingFlags.Public | BindingFlags.Instance).ToArray();

            // MakeGenericMethod later requires this to be a generic method definition; First
            // throws if the interface has no method of this name.
            _executeAsyncMethodInfo = methods.First(m => m.Name == nameof(ICommandExecutor.ExecuteAsync));
        }

        private static readonly MethodInfo _executeAsyncMethodInfo;
        /// <summary>
        /// Keyed by concrete command type. Under contention GetOrAdd may call CreateDelegate more
        /// than once, but only one delegate is kept per type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Func<ICommandExecutor, ICommand, CommandContext, Task<ICommandResult>>> _cachedDelegates =
            new ConcurrentDictionary<Type, Func<ICommandExecutor, ICommand, CommandContext, Task<ICommandResult>>>();

        public static Task<ICommandResult> ExecuteUntypedAsync(this ICommandExecutor executor, ICommand command, CommandContext userContext)
        {
            if (command is null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var commandType = command.GetType();

            var commandExecutorDelegate = _cachedDelegates.GetOrAdd(commandType, CreateDelegate);

            return commandExecutorDelegate(executor, command, userContext);
        }

        private static Func<ICommandExecutor, ICommand, CommandContext, Task<ICommandResult>> CreateDelegate(Type commandType)
        {
            // This creates an expression to execute a command.

            var executeAsyncMethodInfo = _executeAsyncMethodInfo.MakeGenericMethod(commandType);

            var executorParameterExpression = Expression.Parameter(typeof(ICommandExecutor), "executor");
            var commmandParameterExpression = Expression.Parameter(typeof(ICommand), "command");
            var userContextParameterExpression = Expression.Parameter(typeof(CommandContext), "context");

            // The Convert casts the ICommand parameter down to the concrete type so the closed
            // generic method's parameter type is met.
            var executorCallExpression = Expression.Call(
                executorParameterExpression,
                executeAsyncMethodInfo,
                Expression.Convert(commmandParameterExpression, commandType),
                userContextParameterExpression);

            var lambda = Expression.Lambda<Func<ICommandExecutor, ICommand, CommandContext, Task<ICommandResult>>>(
                executorCallExpression,
                executorParameterExpression,
                commmandParameterExpression,
                userContextParameterExpression);

            return lambda.Compile();
        }
    }
}
