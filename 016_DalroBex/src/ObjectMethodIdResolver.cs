/*
 * Turns methods into portable references and back. The sending side records the method's metadata
 * token plus the position and name hash of its declaring interface in an interface list. The
 * receiving side checks that position and hash against its own list, then looks the method up in a
 * per-type table built lazily from object's Equals, GetHashCode and ToString and every public
 * instance method of each interface the type implements.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace DalroBex
{
	public class ObjectMethodIdResolver
	{
		readonly ConcurrentDictionary<Type, (ConcurrentDictionary<string, int> MethodNameToToken, ConcurrentDictionary<TypeAndMethodToken, MethodInfo> TypeAndMethodTokenToInfo)> _typeToInfo = new();

		private (ConcurrentDictionary<string, int> MethodNameToToken, ConcurrentDictionary<TypeAndMethodToken, MethodInfo> TypeAndMethodTokenToInfo) GetInfo(Type type)
		{
			// Concurrent first lookups for one type may each build a table, and the later
			// assignment replaces the earlier one with the same content.
			if (_typeToInfo.TryGetValue(type, out var info) == false)
			{
				info = (new ConcurrentDictionary<string, int>(), new ConcurrentDictionary<TypeAndMethodToken, MethodInfo>());
				var objectType = typeof(object);
				LoadMethods(new[]
				{
					objectType.GetMethod(nameof(object.Equals),      BindingFlags.Public                   | BindingFlags.Instance)!,
					objectType.GetMethod(nameof(object.GetHashCode), BindingFlags.Public                   | BindingFlags.Instance)!,
					objectType.GetMethod(nameof(object.ToString),    BindingFlags.Public                   | BindingFlags.Instance)!
				}, info);

				var interfaces = type.GetInterfaces();
				foreach (var interfaceType in interfaces)
					GetAllMethodsFrom(interfaceType, info);
				_typeToInfo[type] = info;
			}

			return info;
		}

		private static void GetAllMethodsFrom(Type type, (ConcurrentDictionary<string, int> MethodNameToToken, ConcurrentDictionary<TypeAndMethodToken, MethodInfo> TypeAndMethodTokenToInfo) info)
		{
			LoadMethods(type.GetMethods(BindingFlags.Public | BindingFlags.Instance), info);
		}

		private static void LoadMethods(MethodInfo[] methodInfos, (ConcurrentDictionary<string, int> MethodNameToToken, ConcurrentDictionary<TypeAndMethodToken, MethodInfo> TypeAndMethodTokenToInfo) info)
		{
			foreach (var methodInfo in methodInfos)
			{
				info.MethodNameToToken[methodInfo.Name] = methodInfo.MetadataToken;

				// The key includes the declaring type, because metadata tokens are only unique
				// within one module.
				var key = new TypeAndMethodToken(methodInfo.DeclaringType!, methodInfo.MetadataToken);
				info.TypeAndMethodTokenToInfo[key] = methodInfo;
			}
		}

		internal static int GetDeterministicHashCode(string str)
		{
			// Unlike string.GetHashCode, which is randomized per process, this gives the same
			// result on both sides of a connection. Even-indexed characters feed hash1 and
			// odd-indexed ones hash2, and an odd-length string stops after its last character
			// updates hash1.
			unchecked
			{
				var hash1 = 352654597;
				var hash2 = hash1;

				for (int i = 0; i < str.Length; i += 2)
				{
					hash1 = ((hash1 << 5) + hash1) ^ str[i];
					if (i == str.Length - 1)
						break;
					hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
				}

				return hash1 + (hash2 * 1566083941);
			}
		}

		public static int GetDeterministicHashCode(Type type) => GetDeterministicHashCode(type.ToString());

		internal MethodReference ResolveMethodIdFrom(MethodInfo methodInfo, Type[] validInterfaces)
		{
			// No interfaces, no valid method id.
			if (validInterfaces.Length == 0)
				return new MethodReference(InterfaceIndex: -1, InterfaceTypeNameHash: 0, MethodMetadataToken: methodInfo.MetadataToken);

			// The index is positional, so both sides must pass their interface lists in the same
			// order. With [IA, IB], a method declared on IB gives index 1 and the hash of IB's
			// full name; a method declared elsewhere gets index -1 and hash 0.
			var interfaceTypeIndex = Array.IndexOf(validInterfaces, methodInfo.DeclaringType);
			var interfaceTypeNameHash = 0;
			if (interfaceTypeIndex >= 0)
			{
				interfaceTypeNameHash = GetDeterministicHashCode(validInterfaces[interfaceTypeIndex]);
			}

			return new MethodReference(InterfaceIndex: interfaceTypeIndex, InterfaceTypeNameHash: interfaceTypeNameHash, MethodMetadataToken: methodInfo.MetadataToken);
		}

		readonly record struct TypeAndMethodToken(Type Type, int MethodMetadataToken);

		internal MethodInfo ResolveMethodInfoFrom(Type objectType, MethodReference methodRef, Type[] validInterfaces)
		{
			var info = GetInfo(objectType);
			var typeAndMethodTokenToInfo = info.TypeAndMethodTokenToInfo;
			var methodRefKey = new TypeAndMethodToken();
			// With no interface list the token is looked up under object, so only object's Equals,
			// GetHashCode and ToString resolve.
			if (validInterfaces.Length == 0)
			{
				methodRefKey = new TypeAndMethodToken(typeof(object), methodRef.MethodMetadataToken);
			}
			else
			{
				if (methodRef.InterfaceIndex < 0 || methodRef.InterfaceIndex >= validInterfaces.Length)
					throw new InvalidOperationException("Invalid method call.");

				var interfaceType = validInterfaces[methodRef.InterfaceIndex];
				var typeNameHash = GetDeterministicHashCode(interfaceType);
				// The hash catches lists that differ between the sides, where the same index
				// points at a different interface.
				if (typeNameHash != methodRef.InterfaceTypeNameHash)
					throw new InvalidOperationException("Invalid method call.");

				methodRefKey = new TypeAndMethodToken(interfaceType, methodRef.MethodMetadataToken);
			}

			if (typeAndMethodTokenToInfo.TryGetValue(methodRefKey, out var result) == false)
			{
				Console.WriteLine($"Could not find method with id {methodRefKey} in {objectType}. Throwing \"Invalid method call\"");
				throw new InvalidOperationException("Invalid method call.");
			}

			return result;
		}
	}
}
