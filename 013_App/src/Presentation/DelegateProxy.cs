using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Presentation
{
    /// <summary>
    /// Makes local delegates that call a delegate of the other process, and finds the remote
    /// object behind such a delegate when it is passed back.
    /// </summary>
    internal class DelegateProxy
    {
        /// <summary>
        /// Reads the constants array of the closure that compiled expression delegates use as their
        /// target.
        /// </summary>
        private static Func<object, object[]?> GetConstantsFromDelegateTargetFunc { get; }

        static DelegateProxy()
        {
            var closureType = typeof(Expression).Assembly.GetType("System.Runtime.CompilerServices.Closure");
            var objParam = Expression.Parameter(typeof(object), "objParam");
            var constantsField = Expression.Convert(Expression.Field(Expression.Convert(objParam, closureType), "Constants"), typeof(object[]));
            // Targets that are not closures yield null rather than an invalid-cast exception.
            var conditional = Expression.Condition(Expression.TypeIs(objParam, closureType), constantsField, Expression.Constant(null, typeof(object[])));
            GetConstantsFromDelegateTargetFunc = Expression.Lambda<Func<object, object[]?>>(conditional, objParam).Compile();
        }

        public static CallHelper? GetCallbackHelper(Delegate delegateObj)
        {
            if (delegateObj.Target != null)
            {
                var constants = GetConstantsFromDelegateTargetFunc(delegateObj.Target);
                // Create embeds the CallHelper as the only constant, so it sits at index 0 of the
                // closure's constants.
                if (constants != null && constants.Length != 0 && constants[0] is CallHelper ret)
                    return ret;
            }
            return null;
        }

        /// <summary>
        /// Keeps the name intact because MakeCall and MakeVoidCall are looked up by name.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public class CallHelper
        {
            public CallHelper(RemotingListener listener, int objectId, Type returnType, Type[] parameterTypes)
            {
                Listener = listener;
                ObjectId = objectId;
                ReturnType = returnType;
                ParameterTypes = parameterTypes;
            }

            static CallHelper()
            {
                MakeCallMethodInfo = typeof(CallHelper).GetMethod(nameof(MakeCall))!;
                MakeVoidCallMethodInfo = typeof(CallHelper).GetMethod(nameof(MakeVoidCall))!;
            }

            /// <summary>
            /// When the delegate and its closure are collected, the other process is told to release
            /// the object.
            /// </summary>
            ~CallHelper()
            {
                Listener?.NotifyReferenceDropped(ObjectId);
            }

            internal static MethodInfo MakeCallMethodInfo { get; }

            internal static MethodInfo MakeVoidCallMethodInfo { get; }

            public RemotingListener Listener { get; }

            public int ObjectId { get; }

            public Type ReturnType { get; }

            public Type[] ParameterTypes { get; }

            public object? MakeCall(object?[] parameters)
            {
                // Delegate calls always send name index -1, padding 0 and key 1; the receiver
                // ignores the id and uses Invoke.
                return Listener.CallRemoteMethod(ObjectId, new MethodIdentifier(-1, 0, 1), parameters, ReturnType, ParameterTypes, true);
            }

            public void MakeVoidCall(object?[] parameters)
            {
                Listener.CallRemoteMethod(ObjectId, new MethodIdentifier(-1, 0, 1), parameters, ReturnType, ParameterTypes, true);
            }
        }

        public static object? Create(Type delegateType, RemotingListener listener, int objectId)
        {
            var invokeMethod = delegateType.GetMethod("Invoke")!;
            List<ParameterExpression> parameterExpressions = new();
            foreach (var parameterInfo in invokeMethod.GetParameters())
                parameterExpressions.Add(Expression.Parameter(parameterInfo.ParameterType));

            var callHelper = new CallHelper(listener, objectId, invokeMethod.ReturnType, invokeMethod.GetParameters().Select(p => p.ParameterType).ToArray());
            var callHelperExpression = Expression.Constant(callHelper);
            // Each argument is boxed to object so any signature fits the object array MakeCall
            // takes.
            var parametersArrayExpression = Expression.NewArrayInit(typeof(object), parameterExpressions.Select(pe => Expression.Convert(pe, typeof(object))));

            UnaryExpression callExpression;
            if (invokeMethod.ReturnType == typeof(void))
                callExpression = Expression.Convert(Expression.Call(callHelperExpression, CallHelper.MakeVoidCallMethodInfo, parametersArrayExpression), invokeMethod.ReturnType);
            else
                callExpression = Expression.Convert(Expression.Call(callHelperExpression, CallHelper.MakeCallMethodInfo, parametersArrayExpression), invokeMethod.ReturnType);

            return Expression.Lambda(delegateType, callExpression, parameterExpressions).Compile();
        }
    }
}
