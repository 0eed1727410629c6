/*
 * Forwards object's Equals, GetHashCode and ToString to the remote object named by ObjectId, and
 * reports that id to the listener as dropped when collected.
 */
using System.Reflection;

namespace DalroBex
{
	public class RemoteObjectProxyForObjectType
	{
		static readonly MethodReference EqualsMethodIndex;
		static readonly MethodReference GetHashCodeMethodIndex;
		static readonly MethodReference ToStringMethodIndex;

		static RemoteObjectProxyForObjectType()
		{
			// The references use index -1, hash 0 and object's own metadata tokens, which matches
			// how ObjectMethodIdResolver resolves calls made with an empty interface list.
			var methodInfos = typeof(object).GetMethods(BindingFlags.Public | BindingFlags.Instance);
			EqualsMethodIndex = new MethodReference(-1, 0, methodInfos.First(m => m.Name == nameof(Equals)).MetadataToken);
			GetHashCodeMethodIndex = new MethodReference(-1, 0, methodInfos.First(m => m.Name == nameof(GetHashCode)).MetadataToken);
			ToStringMethodIndex = new MethodReference(-1, 0, methodInfos.First(m => m.Name == nameof(ToString)).MetadataToken);
		}

		public RemoteObjectProxyForObjectType(int objectId, Listener listener)
		{
			ObjectId = objectId;
			Listener = listener;
		}

		~RemoteObjectProxyForObjectType()
		{
			Listener?.NotifyRemoteReferenceDropped(ObjectId);
		}

		public int ObjectId { get; }

		public Listener Listener { get; }

		public override bool Equals(object obj)
		{
			// Results are unboxed directly, so a null reply for Equals or GetHashCode throws;
			// Equals sends obj as its single object-typed argument.
			return (bool)Listener.CallRemoteMethod(ObjectId, EqualsMethodIndex, (new[] { obj }), typeof(bool), new Type[] { typeof(object) }, false)!;
		}

		public override int GetHashCode()
		{
			return (int)Listener.CallRemoteMethod(ObjectId, GetHashCodeMethodIndex, null, typeof(int), new Type[] { }, false)!;
		}

		public override string ToString()
		{
			return ((string?)Listener.CallRemoteMethod(ObjectId, ToStringMethodIndex, null, typeof(string), Array.Empty<Type>(), false))!;
		}
	}
}
