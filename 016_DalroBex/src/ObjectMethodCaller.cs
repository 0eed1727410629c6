/*
 * Runs an incoming call on a local object: it finds the target method, decodes each argument in
 * parameter order from the message bytes through the listener, and invokes the method by
 * reflection. Delegate objects always run their Invoke method, whatever method reference arrives.
 */
using System.Reflection;

namespace DalroBex
{
	internal class ObjectMethodCaller : IObjectMethodCaller
	{
		public ObjectMethodCaller(Type t, Listener listener, Type[] validInterfaces, Action<string> debugLog)
		{
			Listener      = listener;
			RawType       = t;
			InterfaceType = t.GetInterfaces().FirstOrDefault() ?? typeof(object);
			ValidInterfaces = validInterfaces;
			DebugLog = debugLog;
		}

		private Type RawType { get; }

		private Type InterfaceType { get; }

		private Listener Listener { get; }

		private Type[] ValidInterfaces { get; }

		private Action<string> DebugLog { get; }

		public object? CallMethod(object? obj, MethodReference methodId, Type[] validInterfaces, ReadOnlySpan<byte> messageArgs, out Type? retValType)
		{
			if (InterfaceType == null)
				throw new InvalidOperationException("Object does not implement any interfaces?");
			var delegateObjectFlag = false;
			MethodInfo? method = null;
			if (typeof(Delegate).IsAssignableFrom(RawType))
			{
				method = RawType.GetMethod("Invoke");
				delegateObjectFlag = true;
			}
			else
				method = Listener.ObjectMethodIdResolver.ResolveMethodInfoFrom(RawType, methodId, validInterfaces);

			DebugLog($"Calling local {method.Name} on {obj.GetType().Name}");

			retValType = method.ReturnType;

			var parameters = method.GetParameters();

			var convertedArgs = new object?[parameters.Length];
			var paramIndex = 0;
			foreach (var param in parameters)
			{
				// ReadValue returns how many bytes it used, and the slice moves past them, so if
				// the first argument takes 4 bytes the second is read from offset 4.
				var bytesConsumed = Listener.ReadValue(messageArgs, out var arg, param.ParameterType);
				convertedArgs[paramIndex] = arg;
				paramIndex++;
				messageArgs = messageArgs.Slice(bytesConsumed);
			}

			// Delegate invocations run inside the listener's NotifyInvokingDelegate scope, which
			// is disposed even when the target throws.
			if (delegateObjectFlag)
				using (Listener.NotifyInvokingDelegate(obj))
					return method.Invoke(obj, convertedArgs);
			else
				return method.Invoke(obj, convertedArgs);
		}
	}
}
