/*
 * Maps a DTO object to the query and command objects that apply to it, using reflection over the
 * types in the assemblies of IQuery and ICommand. GetQueries and GetCommands ask GetBindings for
 * an array of bindings, each pairing a candidate type with the writable property that should
 * receive the DTO's key. They then create one instance per binding and copy the key in. Bindings
 * are found by name conventions in MatchesReferenceProperty plus a set of named special cases. A
 * null DTO yields the candidate types that reference no domain object, with no key set, and
 * results are cached per DTO type in instance fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using App.ResourceLocations;
using BrideLin;
using BrideLin.DTO;

namespace Querying
{
    internal class DtoMapper
    {
        /// <summary>
        /// Pairs a query or command type with the property on it that receives the DTO key; the
        /// property is null for top-level bindings created when no DTO is given.
        /// </summary>
        private class DtoIdBinding
        {
            private readonly Type boundType;

            private readonly System.Reflection.PropertyInfo idProperty;

            public DtoIdBinding(Type boundType, System.Reflection.PropertyInfo objectRefPropertyInfo)
            {
                this.boundType = boundType;
                this.idProperty = objectRefPropertyInfo;
            }

            public Type GetBoundType()
            {
                return this.boundType;
            }

            public System.Reflection.PropertyInfo IdProperty
            {
                get
                {
                    return this.idProperty;
                }
            }
        }

        /// <summary>
        /// Query bindings keyed by DTO type; only non-empty results are stored, so a DTO type with
        /// no matches is searched again on every call.
        /// </summary>
        private readonly Dictionary<Type, DtoIdBinding[]> queryBindingCache = new Dictionary<Type, DtoIdBinding[]>();

        private readonly Dictionary<Type, DtoIdBinding[]> commandBindingCache = new Dictionary<Type, DtoIdBinding[]>();

        /// <summary>
        /// Bindings for a null DTO, computed on first use and then reused, even if the array is
        /// empty.
        /// </summary>
        private DtoIdBinding[] topLevelQueryBindings;

        private DtoIdBinding[] topLevelCommandBindings;

        /// <summary>
        /// Runs lazily: nothing is looked up or created until the result is enumerated. Each
        /// binding yields a new instance made by its parameterless constructor, so every call
        /// returns fresh query objects.
        /// </summary>
        public IEnumerable<IQuery> GetQueries(object dto)
        {
            // A null dto passes a null type, which selects the top-level bindings; a DTO type with
            // no matches returns null and yields nothing.
            DtoIdBinding[] bindings = this.GetQueryBindings(dto?.GetType());
            if (bindings == null)
            {
                yield break;
            }

            foreach (DtoIdBinding binding in bindings)
            {
                IQuery query = (IQuery)Activator.CreateInstance(binding.GetBoundType());
                if (query != null)
                {
                    // Top-level bindings have no IdProperty, so their queries are returned with
                    // default property values.
                    if (binding.IdProperty != null && dto != null)
                    {
                        // The DTO's key value is written straight into the bound property; most
                        // matching rules require the two to have the same type, for example an int
                        // key on a hypothetical UserDTO going into an int UserId property.
                        QueryKeyInfo keyInfo = QueryKeyInfo.FromType(dto.GetType());
                        if (keyInfo.KeyProperty != null)
                        {
                            object value = keyInfo.KeyProperty.GetValue(dto);
                            binding.IdProperty.SetValue(query, value);
                        }
                    }

                    yield return query;
                }
            }
        }

        /// <summary>
        /// Works like GetQueries, with two additions: special handling of PublishedExperimentRunDTO
        /// and, for an Edit command matching the DTO, copying of same-named properties.
        /// </summary>
        public IEnumerable<ICommand> GetCommands(object dto)
        {
            DtoIdBinding[] bindings = this.GetCommandBindings(dto?.GetType());
            if (bindings == null)
            {
                yield break;
            }

            foreach (DtoIdBinding binding in bindings)
            {
                ICommand command = (ICommand)Activator.CreateInstance(binding.GetBoundType());
                if (command != null)
                {
                    if (binding.IdProperty != null && dto != null)
                    {
                        QueryKeyInfo keyInfo = QueryKeyInfo.FromType(dto.GetType());
                        if (keyInfo.KeyProperty != null)
                        {
                            // Some PublishedExperimentRun rules in MatchesReferenceProperty do not
                            // check the property type, so the value is chosen by the target
                            // property type: Name for a string, PublishedExperimentRunId for an
                            // int, and nothing for any other type.
                            if (dto is PublishedExperimentRunDTO publishedExperimentRunDTO)
                            {
                                if (binding.IdProperty.PropertyType == typeof(string))
                                {
                                    binding.IdProperty.SetValue(command, publishedExperimentRunDTO.Name);
                                }
                                else if (binding.IdProperty.PropertyType == typeof(int))
                                {
                                    binding.IdProperty.SetValue(command, publishedExperimentRunDTO.PublishedExperimentRunId);
                                }
                            }
                            else
                            {
                                object value = keyInfo.KeyProperty.GetValue(dto);
                                binding.IdProperty.SetValue(command, value);
                            }
                        }

                        // Strips a trailing DTO suffix (case-sensitive), so a type named MyItemDTO
                        // becomes MyItem and the check below looks for a command type named
                        // EditMyItem in any letter case.
                        string name = dto.GetType().Name;
                        if (name.EndsWith("DTO"))
                        {
                            name = name.Substring(0, name.Length - "DTO".Length);
                        }

                        // This copy runs whether or not the DTO has a key property, but only for
                        // bindings that have an IdProperty.
                        if (string.Compare(binding.GetBoundType().Name, "Edit" + name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Maps each DTO property by name; a null AllProperties leaves an empty
                            // map, so no extra properties are copied.
                            Dictionary<string, System.Reflection.PropertyInfo> dictionary = keyInfo.AllProperties?.ToDictionary((System.Reflection.PropertyInfo property) => property.Name, (System.Reflection.PropertyInfo property) => property);
                            if (dictionary == null)
                            {
                                dictionary = new Dictionary<string, System.Reflection.PropertyInfo>();
                            }

                            Dictionary<string, System.Reflection.PropertyInfo> dictionary2 = dictionary;
                            foreach (System.Reflection.PropertyInfo propertyInfo in binding.GetBoundType().GetProperties())
                            {
                                // Copies only when a command property has the same name and
                                // exactly the same type as a DTO property; this runs after the key
                                // is set, so a bound property that also matches a DTO property by
                                // name ends up holding that DTO property's value.
                                if (dictionary2.TryGetValue(propertyInfo.Name, out var value2) && propertyInfo.PropertyType == value2.PropertyType)
                                {
                                    propertyInfo.SetValue(command, value2.GetValue(dto));
                                }
                            }
                        }
                    }

                    yield return command;
                }
            }
        }

        /// <summary>
        /// Selects non-generic, non-abstract types in IQuery's assembly that implement some closed
        /// form of IQuery&lt;&gt;; a type implementing only the non-generic IQuery is not included.
        /// </summary>
        public static IEnumerable<Type> FindQueryTypes()
        {
            return typeof(IQuery).Assembly.GetTypes().Where((Type type) => !type.IsGenericType && !type.IsAbstract).Where((Type type) => type.GetInterfaces().Any((Type iface) => iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IQuery<>)));
        }

        private DtoIdBinding[] GetQueryBindings(Type dtoType)
        {
            // FindQueryTypes is lazy, so the assembly scan only happens when GetBindings does not
            // find a cached result.
            return DtoMapper.GetBindings(dtoType, DtoMapper.FindQueryTypes(), ref topLevelQueryBindings, queryBindingCache);
        }

        public static IEnumerable<Type> FindCommandTypes()
        {
            // Selects every type in ICommand's assembly whose interface list includes ICommand,
            // directly or inherited; unlike FindQueryTypes, abstract and generic types are not
            // filtered out here.
            return from type in typeof(ICommand).Assembly.GetTypes()
                   where type.GetInterfaces().Any((Type iface) => iface == typeof(ICommand))
                   select type;
        }

        private DtoIdBinding[] GetCommandBindings(Type dtoType)
        {
            return DtoMapper.GetBindings(dtoType, DtoMapper.FindCommandTypes(), ref topLevelCommandBindings, commandBindingCache);
        }

        /// <summary>
        /// Resolves bindings in three steps: a null type returns the stored top-level array if
        /// present, a known type returns its cached array, and otherwise the bindings are computed
        /// from candidateTypes. The ref parameter lets the caller's top-level field be filled in
        /// place.
        /// </summary>
        private static DtoIdBinding[] GetBindings(Type dtoType, IEnumerable<Type> candidateTypes, ref DtoIdBinding[] topLevelTypeAndIdProps, Dictionary<Type, DtoIdBinding[]> cache)
        {
            if (dtoType == null && topLevelTypeAndIdProps != null)
            {
                return topLevelTypeAndIdProps;
            }

            if (dtoType != null && cache.TryGetValue(dtoType, out var value))
            {
                return value;
            }

            if (dtoType == null)
            {
                // Top-level bindings keep every candidate type with no property that looks like a
                // domain reference, each with a null IdProperty.
                topLevelTypeAndIdProps = (from type in candidateTypes
                                          where !DtoMapper.ReferencesDomainObject(type)
                                          select new DtoIdBinding(type, null)).ToArray();
                return topLevelTypeAndIdProps;
            }

            // The suffix check is case-sensitive, so a type named SampleDto keeps its full name
            // and matches rules written for SampleDto.
            string dtoTypeName = dtoType.Name;
            if (dtoTypeName.EndsWith("DTO"))
            {
                dtoTypeName = dtoTypeName.Substring(0, dtoTypeName.Length - "DTO".Length);
            }

            QueryKeyInfo dtoIdQProp = QueryKeyInfo.FromType(dtoType);
            // Each candidate contributes at most one binding; if the DTO has no key property,
            // GetIdBindings yields nothing for every candidate and the method returns null.
            DtoIdBinding[] bindings = candidateTypes.SelectMany((Type type) => DtoMapper.GetIdBindings(type, dtoTypeName, dtoIdQProp.KeyProperty)).ToArray();
            if (bindings.Length != 0)
            {
                cache[dtoType] = bindings;
                return bindings;
            }

            return null;
        }

        /// <summary>
        /// Finds at most one writable property on targetType that refers to the DTO.
        /// </summary>
        private static IEnumerable<DtoIdBinding> GetIdBindings(Type targetType, string dtoTypeName, System.Reflection.PropertyInfo dtoIdProp)
        {
            if (dtoIdProp == null)
            {
                yield break;
            }

            // OrderBy is stable, so int-typed matches come first and ties keep GetProperties
            // order; Take(1) keeps only the first, for example an int property is preferred over a
            // string one when both pass MatchesReferenceProperty.
            IEnumerable<System.Reflection.PropertyInfo> matches = targetType.GetProperties()
                .Where((System.Reflection.PropertyInfo property) => property.SetMethod != null)
                .Where((System.Reflection.PropertyInfo property) => DtoMapper.MatchesReferenceProperty(property, dtoTypeName, dtoIdProp, targetType))
                .OrderBy((System.Reflection.PropertyInfo property) => property.PropertyType != typeof(int) ? 1 : 0).Take(1);
            foreach (System.Reflection.PropertyInfo objectRefPropertyInfo in matches)
            {
                yield return new DtoIdBinding(targetType, objectRefPropertyInfo);
            }
        }

        /// <summary>
        /// True when any property passes IsReferenceIdProperty; such types need a DTO key and are
        /// left out of the top-level set.
        /// </summary>
        private static bool ReferencesDomainObject(Type type)
        {
            return type.GetProperties().Any(DtoMapper.IsReferenceIdProperty);
        }

        /// <summary>
        /// Decides by shape whether a property looks like a reference to a domain object; each
        /// check can reject, and only a property passing all of them counts.
        /// </summary>
        private static bool IsReferenceIdProperty(PropertyInfo property)
        {
            if (property.GetCustomAttribute(typeof(DoesNotReferenceDomainObjectAttribute)) != null)
            {
                return false;
            }

            if (property.SetMethod == null)
            {
                return false;
            }

            // Nullable value types such as int? are treated as optional and not as references.
            if (Nullable.GetUnderlyingType(property.PropertyType) != null)
            {
                return false;
            }

            // Contains is case-sensitive, so ParentId qualifies but ParentID does not, while any
            // name containing Id, such as Identity, also qualifies.
            if (!property.Name.Contains("Id") && !property.Name.Contains("Name"))
            {
                return false;
            }

            if (property.PropertyType.IsArray)
            {
                return false;
            }

            // String Name properties get two more exclusions: a nullable reference annotation, or
            // a RegularExpressionAttribute with exactly the pattern shown; a string property whose
            // name holds only Id skips both.
            if (property.PropertyType == typeof(string) && property.Name.Contains("Name"))
            {
                NullabilityInfoContext context = new NullabilityInfoContext();
                if (context.Create(property).WriteState == NullabilityState.Nullable)
                {
                    return false;
                }

                if (property.GetCustomAttributes(true).Any((object attribute) => attribute is RegularExpressionAttribute regex && regex.Pattern == "^[^<>%'\\[\\]!]+$"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when propInfo on targetType should receive the key of a DTO whose name,
        /// without the DTO suffix, is dtoTypeName. The general rules compare property names
        /// case-insensitively and require the property type to equal the key type; the named cases
        /// further down add exceptions.
        /// </summary>
        private static bool MatchesReferenceProperty(PropertyInfo propInfo, string dtoTypeName, PropertyInfo dtoIdProp, Type targetType)
        {
            // If the propertyName is [dtoTypeName]Id and the types agree, we're golden
            if (String.Compare(propInfo.Name, dtoTypeName + "Id", true) == 0 && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                return true;
            }

            // If the propertyName is [dtoTypeName]Name and the types agree, we're golden
            if (String.Compare(propInfo.Name, dtoTypeName + "Name", true) == 0 && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                return true;
            }

            // Try Id
            if (String.Compare(propInfo.Name, "Id", true) == 0 && (String.Compare(dtoTypeName, CsvEscaping.A(targetType.Name).Split(' ').Last(), true) == 0) && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                // Reached when an Id property sits on a type whose CsvEscaping.A result ends,
                // after its last space, with the DTO name in any case.
                return true;
            }

            // Try typeName + Id
            if (String.Compare(propInfo.Name, "Id", true) == 0 && String.Compare("Delete" + dtoTypeName, targetType.Name, true) == 0 && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                // For a dtoTypeName of Order this matches Id on a type named DeleteOrder, and the
                // next rule matches Name on the same type.
                return true;
            }

            // Try typeName + Name
            if (String.Compare(propInfo.Name, "Name", true) == 0 && String.Compare("Delete" + dtoTypeName, targetType.Name, true) == 0 && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                return true;
            }

            // Try typeName + Id
            if (String.Compare(propInfo.Name, "Id", true) == 0 && String.Compare("Edit" + dtoTypeName, targetType.Name, true) == 0 && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                // Edit commands bind the same way; GetCommands later copies the other same-named
                // properties into them.
                return true;
            }

            // Try typeName + Name
            if (String.Compare(propInfo.Name, "Name", true) == 0 && String.Compare("Edit" + dtoTypeName, targetType.Name, true) == 0 && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                return true;
            }

            // Published plan results
            bool isPlanResultsReference = targetType != typeof(BrideLin.Queries.GetPublishedPlanResults) && dtoTypeName == "PublishedPlanResults" && propInfo.PropertyType == dtoIdProp.PropertyType;
            // isPlanResultsReference holds only for the PublishedPlanResults DTO, a matching
            // property type and any target other than GetPublishedPlanResults; with it, any
            // property ending in NameId on a type whose name contains PublishedPlan matches.
            if (propInfo.Name.EndsWith("NameId", StringComparison.OrdinalIgnoreCase) && targetType.Name.Contains("PublishedPlan") && isPlanResultsReference)
            {
                return true;
            }

            // Also matches four fixed property names on any target type under the same conditions.
            if ((String.Compare(propInfo.Name, "PlanNameId", true) == 0
                || String.Compare(propInfo.Name, "PublishedResultsId", true) == 0
                || String.Compare(propInfo.Name, "PublishedPlanId", true) == 0
                || String.Compare(propInfo.Name, "PublishId", true) == 0) && isPlanResultsReference)
            {
                return true;
            }

            // These three rules bind a shortened property name to one specific DTO, for example
            // GroupId for UserGroup; dtoTypeName is compared case-sensitively here, unlike the
            // property name.
            if (String.Compare(propInfo.Name, "GroupId", true) == 0 && dtoTypeName == "UserGroup" && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                return true;
            }

            if (String.Compare(propInfo.Name, "ExportId", true) == 0 && dtoTypeName == "ExperimentRunScenarioItemExport" && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                return true;
            }

            if (String.Compare(propInfo.Name, "ImportId", true) == 0 && dtoTypeName == "ExperimentRunScenarioTableImport" && propInfo.PropertyType == dtoIdProp.PropertyType)
            {
                return true;
            }

            // Published experiment runs
            if (dtoTypeName == "PublishedExperimentRun")
            {
                // Binds PublishedExperimentRunId only on the five listed types, and Id only on
                // DeletePublishedExperimentRun; neither rule checks the property type.
                if (String.Compare(propInfo.Name, "PublishedExperimentRunId", true) == 0
                    && (targetType == typeof(BrideLin.Commands.AddViewersForPublishedExperimentRun)
                        || targetType == typeof(BrideLin.Commands.RemoveViewersForPublishedExperimentRun)
                        || targetType == typeof(BrideLin.Queries.GetPublishedExperimentRunStatistics)
                        || targetType == typeof(BrideLin.Queries.GetPublishedExperimentRunSummary)
                        || targetType == typeof(BrideLin.Queries.GetPublishedExperimentRunResponseSummary)))
                {
                    return true;
                }

                if (String.Compare(propInfo.Name, "Id", true) == 0 && targetType == typeof(BrideLin.Commands.DeletePublishedExperimentRun))
                {
                    return true;
                }
            }

            // Data binding inputs
            if (dtoTypeName == "DataBindingInputs")
            {
                // InputId matches on any target when the type agrees; the two command-specific
                // cases below match without a type check.
                if (String.Compare(propInfo.Name, "InputId", true) == 0 && propInfo.PropertyType == dtoIdProp.PropertyType)
                {
                    return true;
                }

                if (String.Compare(propInfo.Name, "ID", true) == 0 && targetType == typeof(BrideLin.Commands.EditDatabindingInputs))
                {
                    return true;
                }

                if (String.Compare(propInfo.Name, "Id", true) == 0 && targetType == typeof(BrideLin.Commands.DeleteDatabindingInput))
                {
                    return true;
                }
            }

            // DataBindingInputFiles binds only through Id on DeleteDatabindingInputFile, again
            // without a type check.
            if (String.Compare(propInfo.Name, "Id", true) == 0 && targetType == typeof(BrideLin.Commands.DeleteDatabindingInputFile) && dtoTypeName == "DataBindingInputFiles")
            {
                return true;
            }

            // No match
            return false;
        }
    }
}
