/*
 * Serializes an object to indented JSON in which every FileInfoDTO property becomes a path string
 * and every FileInfoDTO[] property becomes an array of path strings. SerializeToJson builds a
 * PathContractResolver, and the resolver's CreateProperties rewrites each type's property list. It
 * drops stream properties and read-only properties, and swaps file properties for synthetic string
 * properties. Each synthetic property carries a value provider holding the reflected original
 * property plus two delegates: a path-to-DTO factory used when reading JSON and a DTO-to-path
 * selector used when writing it.
 */
using System;


namespace Querying
{
	internal static class FileInfoJsonSerializer
	{
		/// <summary>
		/// Uses the resolver from Create(), so each file is written as its RelativePath. Reading
		/// JSON with that same resolver would turn every path back into null.
		/// </summary>
		public static string SerializeToJson<T>(T value)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented,new Newtonsoft.Json.JsonSerializerSettings
			{
				ContractResolver=FileInfoJsonSerializer.PathContractResolver.Create()
			});
		}
        /// <summary>
        /// Holds the two conversion delegates and passes them unchanged to every value provider
        /// created in CreateProperties.
        /// </summary>
        public class PathContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            private readonly Func<string, BrideLin.DTO.FileInfoDTO> createFileInfoDTOFromString;

            private readonly Func<BrideLin.DTO.FileInfoDTO, string> stringFromFileInfoDTO;

            /// <summary>
            /// Protected, so outside this class and subclasses an instance comes only from Create
            /// or WithFileInfoFactory.
            /// </summary>
            protected PathContractResolver(Func<string, BrideLin.DTO.FileInfoDTO> createFileInfoDTOFromString, Func<BrideLin.DTO.FileInfoDTO, string> stringFromFileInfoDTO)
            {
                this.createFileInfoDTOFromString = createFileInfoDTOFromString;
                this.stringFromFileInfoDTO = stringFromFileInfoDTO;
            }
            /// <summary>
            /// The factory ignores its path and returns null, so this resolver only fits writing
            /// JSON. A null selector falls back to RelativePathSelector.
            /// </summary>
            public static Querying.FileInfoJsonSerializer.PathContractResolver Create(Func<BrideLin.DTO.FileInfoDTO, string> stringFromFileInfoDTO = null)
            {
                return new Querying.FileInfoJsonSerializer.PathContractResolver((string path) => null, stringFromFileInfoDTO ?? Querying.FileInfoJsonSerializer.PathContractResolver.RelativePathSelector);
            }
            private static readonly Func<BrideLin.DTO.FileInfoDTO, string> RelativePathSelector = (BrideLin.DTO.FileInfoDTO fileInfo) => fileInfo.RelativePath;
            /// <summary>
            /// For reading JSON: paths become DTOs through the caller's factory, while writing
            /// still uses RelativePath.
            /// </summary>
            public static Querying.FileInfoJsonSerializer.PathContractResolver WithFileInfoFactory(Func<string, BrideLin.DTO.FileInfoDTO> createFileInfoDTOFromString)
            {
                return new Querying.FileInfoJsonSerializer.PathContractResolver(createFileInfoDTOFromString, Querying.FileInfoJsonSerializer.PathContractResolver.RelativePathSelector);
            }
            private Func<string, BrideLin.DTO.FileInfoDTO> FileInfoFactory
            {
                get
                {
                    return this.createFileInfoDTOFromString;
                }
            }
            private Func<BrideLin.DTO.FileInfoDTO, string> GetPathSelector()
            {
                return this.stringFromFileInfoDTO;
            }
            /// <summary>
            /// The base list already holds each property's JSON name, CLR type and writability.
            /// This override filters and rewrites that list in place before returning it.
            /// </summary>
            protected override System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> result = base.CreateProperties(type, memberSerialization);
                // Walks from the end so that RemoveAt never shifts an index the loop has yet to
                // visit.
                for (int i = result.Count - 1; i >= 0; i--)
                {
                    Newtonsoft.Json.Serialization.JsonProperty jsonProperty = result[i];
                    if (jsonProperty.PropertyType == typeof(System.IO.Stream) || jsonProperty.PropertyType == typeof(BrideLin.Commands.NamedStream[]))
                    {
                        result.RemoveAt(i);
                    }
                    else if (!jsonProperty.Writable)
                    {
                        // A property without a setter is left out of the JSON entirely, even
                        // though it could be read.
                        result.RemoveAt(i);
                    }
                    else if (jsonProperty.PropertyName != null && jsonProperty.PropertyType == typeof(BrideLin.DTO.FileInfoDTO))
                    {
                        // The entry is replaced at the same index, so the property order stays the
                        // same. For example, a property named Source is written as "Source__Path"
                        // with a string value.
                        result.RemoveAt(i);
                        result.Insert(i, new Newtonsoft.Json.Serialization.JsonProperty
                        {
                            DeclaringType = type,
                            PropertyType = typeof(string),
                            PropertyName = jsonProperty.PropertyName + "__Path",
							ValueProvider = new FileInfoJsonSerializer.FileInfoPathValueProvider(type, jsonProperty.UnderlyingName, FileInfoFactory, GetPathSelector()),
                            Readable = true,
                            Writable = true
                        });
                    }
                    else if (jsonProperty.PropertyName != null && jsonProperty.PropertyType == typeof(BrideLin.DTO.FileInfoDTO[]))
                    {
                        // Same swap for arrays: a property named Inputs becomes "Inputs__Paths"
                        // holding a string[].
                        result.RemoveAt(i);
                        result.Insert(i, new Newtonsoft.Json.Serialization.JsonProperty
                        {
                            DeclaringType = type,
                            PropertyType = typeof(string[]),
                            PropertyName = jsonProperty.PropertyName + "__Paths",
							ValueProvider = new FileInfoJsonSerializer.FileInfoPathsValueProvider(type, jsonProperty.UnderlyingName, FileInfoFactory, GetPathSelector()),
                            Readable = true,
                            Writable = true
                        });
                    }
                }
                return result;
            }
        }

		/// <summary>
		/// Converts between one FileInfoDTO property on the target object and the single path
		/// string seen in JSON.
		/// </summary>
		private class FileInfoPathValueProvider : Newtonsoft.Json.Serialization.IValueProvider
		{
			private readonly System.Reflection.PropertyInfo property;

			private readonly Func<string, BrideLin.DTO.FileInfoDTO> createFileInfoDTOFromPath;

			private readonly Func<BrideLin.DTO.FileInfoDTO, string> pathFromFileInfoDTO;
			public FileInfoPathValueProvider(Type type, string propertyName, Func<string, BrideLin.DTO.FileInfoDTO> createFileInfoDTOFromPath, Func<BrideLin.DTO.FileInfoDTO, string> pathFromFileInfoDTO)
			{
				// Looks the property up by its CLR name (UnderlyingName), not its JSON name. First
				// throws if the type has no public property with that name, so a bad name fails
				// while the contract is being built.
				this.property = System.Linq.Enumerable.First<System.Reflection.PropertyInfo>(type.GetProperties(), (System.Reflection.PropertyInfo candidate) => candidate.Name == propertyName);
				this.createFileInfoDTOFromPath = createFileInfoDTOFromPath;
				this.pathFromFileInfoDTO = pathFromFileInfoDTO;
			}
			private System.Reflection.PropertyInfo GetProperty()
			{
				return this.property;
			}
			private Func<string, BrideLin.DTO.FileInfoDTO> FileInfoFactory
			{
				get
				{
					return this.createFileInfoDTOFromPath;
				}
			}
			private Func<BrideLin.DTO.FileInfoDTO, string> GetPathSelector()
			{
				return this.pathFromFileInfoDTO;
			}
			public void SetValue(object target, object value)
			{
				// A JSON null or any non-string value leaves the target property untouched, rather
				// than setting it to null.
				string text = value as string;
				if (text != null)
				{
					// Whatever the factory returns is stored, including null when the resolver
					// came from Create().
					this.GetProperty().SetValue(target, this.FileInfoFactory(text));
				}
			}
			public object GetValue(object target)
			{
				// A null file becomes JSON null, and the selector is never called for it.
				BrideLin.DTO.FileInfoDTO x = (BrideLin.DTO.FileInfoDTO)this.GetProperty().GetValue(target);
				if (x != null)
				{
					return this.GetPathSelector()(x);
				}
				return null;
			}
		}
		/// <summary>
		/// Array counterpart of FileInfoPathValueProvider. It converts every element with the same
		/// two delegates.
		/// </summary>
		private class FileInfoPathsValueProvider : Newtonsoft.Json.Serialization.IValueProvider
		{
			private readonly System.Reflection.PropertyInfo property;

			private readonly Func<string, BrideLin.DTO.FileInfoDTO> createFileInfoDTOFromPath;

			private readonly Func<BrideLin.DTO.FileInfoDTO, string> pathFromFileInfoDTO;
			public FileInfoPathsValueProvider(Type type, string propertyName, Func<string, BrideLin.DTO.FileInfoDTO> createFileInfoDTOFromPath, Func<BrideLin.DTO.FileInfoDTO, string> pathFromFileInfoDTO)
			{
				this.property = System.Linq.Enumerable.First<System.Reflection.PropertyInfo>(type.GetProperties(), (System.Reflection.PropertyInfo candidate) => candidate.Name == propertyName);
				this.createFileInfoDTOFromPath = createFileInfoDTOFromPath;
				this.pathFromFileInfoDTO = pathFromFileInfoDTO;
			}
			private System.Reflection.PropertyInfo GetProperty()
			{
				return this.property;
			}
			private Func<string, BrideLin.DTO.FileInfoDTO> FileInfoFactory
			{
				get
				{
					return this.createFileInfoDTOFromPath;
				}
			}
			private Func<BrideLin.DTO.FileInfoDTO, string> GetPathSelector()
			{
				return this.pathFromFileInfoDTO;
			}
			public void SetValue(object target, object value)
			{
				string[] array = value as string[];
				if (array != null)
				{
					// Paths the factory maps to null are dropped, so the result can be shorter
					// than the input. For ["a.txt", "b.txt"], if the factory returns null for
					// "b.txt", the property receives a one-element array. With the default
					// Create() factory, it is always empty.
					BrideLin.DTO.FileInfoDTO[] value2 = System.Linq.Enumerable.ToArray<BrideLin.DTO.FileInfoDTO>(System.Linq.Enumerable.Where<BrideLin.DTO.FileInfoDTO>(System.Linq.Enumerable.Select<string, BrideLin.DTO.FileInfoDTO>(array, new Func<string, BrideLin.DTO.FileInfoDTO>(this.ToFileInfo)), (BrideLin.DTO.FileInfoDTO fileInfo) => fileInfo != null));
					this.GetProperty().SetValue(target, value2);
				}
			}
			public object GetValue(object target)
			{
				// A null array is written as JSON null. Otherwise the output keeps the input's
				// length and order, one path per element.
				BrideLin.DTO.FileInfoDTO[] array = (BrideLin.DTO.FileInfoDTO[])this.GetProperty().GetValue(target);
				if (array != null)
				{
					return System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Select<BrideLin.DTO.FileInfoDTO, string>(array, this.GetPathSelector()));
				}
				return null;
			}
			/// <summary>
			/// Wraps the factory so it can be passed to Select as a method group.
			/// </summary>
			private BrideLin.DTO.FileInfoDTO ToFileInfo(string path)
			{
				return FileInfoFactory(path);
			}
		}

	}
}
