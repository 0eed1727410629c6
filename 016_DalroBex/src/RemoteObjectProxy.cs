/*
 * Proxies a remote object behind an interface: DispatchProxy routes each interface call to Invoke,
 * which turns the method into a MethodReference and sends it through the listener with its
 * arguments, return type and parameter types.
 */
using System.Reflection;

namespace DalroBex
{
	public class RemoteObjectProxy : DispatchProxy
	{
		~RemoteObjectProxy()
		{
			Listener?.NotifyRemoteReferenceDropped(ObjectId);
		}

		protected override object Invoke(MethodInfo? targetMethod, object[]? args)
		{
			if (Listener == null || targetMethod == null)
				throw new InvalidOperationException("Not listener assigned");

			var methodRef = Listener.ObjectMethodIdResolver.ResolveMethodIdFrom(targetMethod, ValidInterfaceTypes);

			DebugLog($"Calling remote method '{targetMethod.Name}' with return type '{targetMethod.ReturnType}'...");

			return Listener.CallRemoteMethod(ObjectId, methodRef, args, targetMethod.ReturnType, targetMethod.GetParameters().Select(p => p.ParameterType).ToArray(), false);
		}

		public int ObjectId { get; set; }

		public Listener? Listener { get; set; }

		/// <summary>
		/// Create only builds the proxy: ObjectId, Listener and ValidInterfaceTypes must be set
		/// afterwards, and Invoke throws while Listener is null.
		/// </summary>
		public static T Create<T>() => DispatchProxy.Create<T, RemoteObjectProxy>()!;

		public static object? Create(Type typeInfo)
		{
			return DispatchProxy.Create(typeInfo, typeof(RemoteObjectProxy));
		}

		public Type[] ValidInterfaceTypes { get; set; } = Array.Empty<Type>();

		public Action<string> DebugLog { get; set; } = s => Console.WriteLine(s);
	}
}
