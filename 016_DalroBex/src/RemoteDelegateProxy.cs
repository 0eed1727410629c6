/*
 * Builds local delegates that forward their invocations to a remote object, and finds the
 * forwarding helper again from such a delegate. CreateDelegate compiles an expression lambda of
 * the requested delegate type that boxes the arguments into an object array and passes them to a
 * CallHelper constant. GetCallHelperFrom reads that constant back through a compiled accessor for
 * the Constants field of the expression runtime's internal Closure type, which holds a compiled
 * lambda's constants.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DalroBex
{
	internal class RemoteDelegateProxy
	{
		private static Func<object, object[]?> GetConstantsFromDelegateTargetFunc { get; }

		// https://github.com/dotnet/runtime/blob/14b2c98793ed5e49df6306fa6890cacf69e25c47/src/libraries/System.Linq.Expressions/src/System/Runtime/CompilerServices/Closure.cs#L7
		// https://github.com/dotnet/runtime/blob/14b2c98793ed5e49df6306fa6890cacf69e25c47/src/libraries/System.Linq.Expressions/src/System/Linq/Expressions/Compiler/LambdaCompiler.cs#L718
		static RemoteDelegateProxy()
		{
			// Closure is internal to the expressions assembly, so it is fetched by name and its
			// field is read through a compiled expression rather than ordinary code.
			var compilerServicesType = typeof(Expression).Assembly.GetType("System.Runtime.CompilerServices.Closure");
			GetConstantsFromDelegateTargetFunc = GetConstantsFromClosureFunc(compilerServicesType);
		}

		private static Func<object, object[]?> GetConstantsFromClosureFunc(Type closureType)
		{
			var objParam = Expression.Parameter(typeof(object), "objParam");

			var objParamIsClosure = Expression.TypeIs(objParam, closureType);
			var convertedObjParam = Expression.Convert(objParam, closureType);

			// Closure.Constants
			var constantsProperty = Expression.Field(convertedObjParam, "Constants");
			var convertedConstantsProperty = Expression.Convert(constantsProperty, typeof(object[]));
			var nullLiteral = Expression.Constant(null, typeof(object[]));
			// Targets that are not closures yield null instead of failing the cast.
			var conditional = Expression.Condition(objParamIsClosure, convertedConstantsProperty, nullLiteral);

			return Expression.Lambda<Func<object, object[]?>>(conditional, objParam).Compile();
		}

		public static CallHelper? GetCallHelperFrom(Delegate delegateObj)
		{
			if (delegateObj.Target != null)
			{
				var constants = GetConstantsFromDelegateTargetFunc(delegateObj.Target);
				// The helper is expected as the first constant, and any other delegate gives null.
				if (constants!=null && constants.Length != 0 && constants[0] is CallHelper ret)
					return ret;
			}
			return null;
		}

		[Obfuscation(Exclude = true)]
		public class CallHelper
		{
			public CallHelper(Listener listener, int objectId, Type returnType, Type[] parameterTypes)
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
			/// The delegate's closure keeps this helper alive, so ObjectId is reported as dropped
			/// only once the delegate itself is unreachable.
			/// </summary>
			~CallHelper()
			{
				Listener?.NotifyRemoteReferenceDropped(ObjectId);
			}

			internal static MethodInfo MakeCallMethodInfo { get; }

			internal static MethodInfo MakeVoidCallMethodInfo { get; }

			public Listener Listener { get; }

			public int ObjectId { get; }

			public Type ReturnType { get; }

			public Type[] ParameterTypes { get; }

			public object? MakeCall(object?[] parameters)
			{
				// Both calls pass true as the last argument, unlike interface proxies, and the
				// receiving side runs a delegate's Invoke whatever method reference arrives.
				return Listener.CallRemoteMethod(ObjectId, new MethodReference(-1, 0, 1), parameters, ReturnType, ParameterTypes, true);
			}

			public void MakeVoidCall(object?[] parameters)
			{
				Listener.CallRemoteMethod(ObjectId, new MethodReference(-1, 0, 1), parameters, ReturnType, ParameterTypes, true);
			}
		}

		public static object? CreateDelegate(Type delegateType, Listener listener, int objectid)
		{
			var invokeMethod = delegateType.GetMethod("Invoke")!;
			var invokeParameters = invokeMethod.GetParameters();
			List<ParameterExpression> parameterExpressions = new();
			foreach (var parameterInfo in invokeParameters)
				parameterExpressions.Add(Expression.Parameter(parameterInfo.ParameterType));

			var callHelper = new CallHelper(listener, objectid, invokeMethod.ReturnType, invokeMethod.GetParameters().Select(p => p.ParameterType).ToArray());
			var callHelperNameExpression = Expression.Constant(callHelper);
			var parametersArrayExpression = Expression.NewArrayInit(typeof(object), parameterExpressions.Select(pe => Expression.Convert(pe, typeof(object))));

			UnaryExpression callExpression;
			// Void delegates call MakeVoidCall. Otherwise the object result is cast back to the
			// return type, so a value-type return must not come back null.
			if (invokeMethod.ReturnType == typeof(void))
				callExpression = Expression.Convert(Expression.Call(callHelperNameExpression, CallHelper.MakeVoidCallMethodInfo, parametersArrayExpression), invokeMethod.ReturnType);
			else
				callExpression = Expression.Convert(Expression.Call(callHelperNameExpression, CallHelper.MakeCallMethodInfo, parametersArrayExpression), invokeMethod.ReturnType);

			// A compile failure is logged and gives null rather than an exception.
			try
			{
				return Expression.Lambda(delegateType, callExpression, parameterExpressions).Compile();
			}
			catch (Exception exc)
			{
				Console.WriteLine($"Exception compiling lambda for delegate creation. Exception: {exc}");
			}
			return null;
		}
	}
}
