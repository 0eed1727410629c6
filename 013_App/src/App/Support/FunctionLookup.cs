/*
 * Answers questions about built-in functions using name-to-FunctionInfo maps, held by element
 * definitions or supplied by state variables. ResolveFunctionInfo looks up one entry. When its
 * FunctionSource has a state type but no definition yet, it binds the matching definition from the
 * model context. All name listings go through CollectFunctionNames, which filters by the
 * FunctionInfo flags and an optional namespace; the top-level and namespace variants then split
 * that sorted list on the dot. GetDescriptionKey builds a resource key from a definition's
 * expression identifier and the function name.
 */
namespace App.Support
{
    using AgentStatistics;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.Transporters;
    using Csv;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;

    internal static class FunctionLookup
    {
        /// <summary>
        /// GetBuiltInFunctions receives the context exactly as given, possibly null. Resolution
        /// falls back to the owner's HXo when the context is null.
        /// </summary>
        public static FunctionInfo GetStateFunctionInfo(StateVariable2 state, string name, ModelContext context = null)
        {
            return ResolveFunctionInfo(state.GetBuiltInFunctions((ModelContext) context), name, (ModelContext) (context ?? state.GetOwner().HXo));
        }

        public static FunctionInfo GetFunctionInfo(ElementDefinitionBase definition, string name)
        {
            return ResolveFunctionInfo(definition.NameToFunctionHashmap, name, definition.HXo);
        }

        /// <summary>
        /// Returns FunctionInfo.Empty for a null or empty name. For an unknown name, TryGetValue
        /// overwrites info with the default struct.
        /// </summary>
        private static FunctionInfo ResolveFunctionInfo(ReadOnlyDictionary<string, FunctionInfo> functions, string name, ModelContext context)
        {
            FunctionInfo info = FunctionInfo.Empty;
            if (!string.IsNullOrEmpty(name) && functions.TryGetValue(name, out info))
            {
                // Only entries with a state type and no bound definition are resolved.
                // FunctionSource is a class, so SetDefinition below updates the object that the
                // map's entry also refers to, and later lookups find it bound.
                if (((info.StateReference == null) ? null : info.StateReference.GetStateType()) != null)
                {
                    if (((info.StateReference == null) ? null : info.StateReference.GetDefinition()) == null)
                    {
                        ElementDefinitionBase definition = null;
                        Type stateType = info.StateReference.GetStateType();
                        // Types are matched exactly, so a subclass of a listed type is not
                        // resolved. An unlisted type leaves the definition unbound, and the entry
                        // is returned as is.
                        if (stateType == typeof(FacilityModel))
                        {
                            definition = FacilityModel.Get(context);
                        }
                        else if (stateType == typeof(AgentModel.FixedDefinition))
                        {
                            definition = AgentModel.FixedDefinition.GetFromContext(context);
                        }
                        else if (stateType == typeof(App.Links.LinkElement))
                        {
                            definition = App.Links.LinkElement.GetFromContext(context);
                        }
                        else if (stateType == typeof(App.Containers.NodeObject))
                        {
                            definition = App.Containers.NodeObject.GetFromContext(context);
                        }
                        else if (stateType == typeof(AgentModel.AgentDefinition))
                        {
                            definition = AgentModel.AgentDefinition.GetFromContext(context);
                        }
                        else if (stateType == typeof(App.Containers.EntityDefinition))
                        {
                            definition = App.Containers.EntityDefinition.GetFromContext(context);
                        }
                        else if (stateType == typeof(TransporterDefinition))
                        {
                            definition = TransporterDefinition.GetFromContext(context);
                        }
                        else if (stateType == typeof(App.Tokens.TokenDefinition))
                        {
                            definition = App.Tokens.TokenDefinition.Resolve(context);
                        }
                        // A null from a getter leaves the source unbound, so the next lookup tries
                        // again.
                        if (definition != null)
                        {
                            info.StateReference.SetDefinition(definition);
                        }
                    }
                }
            }
            return info;
        }

        public static FunctionReference GetFunctionReference(ElementDefinitionBase definition, string name)
        {
            return FindFunctionReference(definition.NameToFunctionHashmap, name);
        }

        /// <summary>
        /// The first pass returns the stored Reference of the first entry, in map enumeration
        /// order, whose Reference.Name NameComparer.A matches against name. If none is found, any
        /// key that starts with name, ignoring case, produces a new reference with the typed text
        /// as Name, Position -1 and no namespace: "cou" against key "Count" gives Name "cou". If
        /// neither pass finds anything, FunctionReference.Empty is returned.
        /// </summary>
        private static FunctionReference FindFunctionReference(IDictionary<string, FunctionInfo> functions, string name)
        {
            FunctionReference reference = FunctionReference.Empty;
            if (!string.IsNullOrEmpty(name))
            {
                foreach (KeyValuePair<string, FunctionInfo> pair in functions)
                {
                    if (NameComparer.A(pair.Value.Reference.Name, name))
                    {
                        reference = pair.Value.Reference;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(reference.Name))
                {
                    foreach (KeyValuePair<string, FunctionInfo> pair in functions)
                    {
                        if (pair.Key.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                        {
                            reference = new FunctionReference() { Name = name, Position = -1 };
                            break;
                        }
                    }
                }
            }
            return reference;
        }

        /// <summary>
        /// Lists names from the definition's map. CollectFunctionNames applies the filters.
        /// </summary>
        public static List<string> GetFunctionNames(ElementDefinitionBase definition, string startingFunctionNamespace = null, bool includeNonResourceFunctions = true, bool includeNonStatisticFunctions = true, bool includeStatisticFunctions = true, bool includeWorkstationFunctions = true, bool includeEvaluatorFunctions = true, bool includePopulationParentFunctions = true)
        {
            return CollectFunctionNames(definition.NameToFunctionHashmap, startingFunctionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
        }

        /// <summary>
        /// Lists names from the state's built-in functions, which are obtained with the given,
        /// possibly null, context.
        /// </summary>
        public static List<string> GetStateFunctionNames(StateVariable2 stateDefinition, string startingFunctionNamespace = null, bool includeNonResourceFunctions = true, bool includeNonStatisticFunctions = true, bool includeStatisticFunctions = true, bool includeWorkstationFunctions = true, bool includeEvaluatorFunctions = true, bool includePopulationParentFunctions = true, ModelContext context = null)
        {
            return CollectFunctionNames(stateDefinition.GetBuiltInFunctions((ModelContext) context), startingFunctionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
        }

        /// <summary>
        /// Hidden entries are always skipped, and each false flag narrows the set.
        /// includeNonResourceFunctions false keeps only resource functions, and
        /// includeNonStatisticFunctions false keeps only statistics. includeStatisticFunctions
        /// false drops statistics, and includeWorkstationFunctions false drops workstation
        /// functions. includeEvaluatorFunctions false drops entries with a Constructor or
        /// Constraint, and includePopulationParentFunctions false drops population-parent entries.
        /// Passing false for both statistic flags yields an empty list.
        /// </summary>
        private static List<string> CollectFunctionNames(IDictionary<string, FunctionInfo> functions, string startingFunctionNamespace, bool includeNonResourceFunctions, bool includeNonStatisticFunctions, bool includeStatisticFunctions, bool includeWorkstationFunctions, bool includeEvaluatorFunctions, bool includePopulationParentFunctions)
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, FunctionInfo> pair in functions)
            {
                if ((!pair.Value.IsHidden && (includeNonResourceFunctions || pair.Value.IsResourceFunction)) && ((includeNonStatisticFunctions || pair.Value.IsStatistic) && ((includeStatisticFunctions || !pair.Value.IsStatistic) && ((includeWorkstationFunctions || !pair.Value.IsWorkstation) && ((includeEvaluatorFunctions || ((pair.Value.Constructor == null) && (pair.Value.Constraint == null))) && (includePopulationParentFunctions || !pair.Value.IsPopulationParent))))))
                {
                    list.Add(pair.Key);
                }
            }
            // Keeps names under the namespace, ignoring case, and strips its prefix. With "Queue",
            // "Queue.Count" becomes "Count", "Queue.Stats.Mean" becomes "Stats.Mean", and
            // "Other.Count" is removed.
            if (!string.IsNullOrEmpty(startingFunctionNamespace))
            {
                list.RemoveAll(name => !name.StartsWith(startingFunctionNamespace + ".", StringComparison.OrdinalIgnoreCase));
                list = list.ConvertAll<string>(name => name.Remove(0, startingFunctionNamespace.Length + 1));
            }
            // Sorting happens after the prefix is stripped, so the order follows the shortened
            // names.
            list.Sort();
            return list;
        }

        /// <summary>
        /// Returns only the names without a dot that lie directly under the optional namespace.
        /// </summary>
        public static ICollection<string> GetFunctionNameCollection(ElementDefinitionBase definition, string functionNamespace = null, bool includeNonResourceFunctions = true, bool includeNonStatisticFunctions = true, bool includeStatisticFunctions = true, bool includeWorkstationFunctions = true, bool includeEvaluatorFunctions = true, bool includePopulationParentFunctions = true)
        {
            return GetTopLevelFunctionNames(definition, null, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
        }

        public static ICollection<string> GetStateFunctionNameCollection(StateVariable2 state, string functionNamespace = null, bool includeNonResourceFunctions = true, bool includeNonStatisticFunctions = true, bool includeStatisticFunctions = true, bool includeWorkstationFunctions = true, bool includeEvaluatorFunctions = true, bool includePopulationParentFunctions = true)
        {
            return GetTopLevelFunctionNames(null, state, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
        }

        /// <summary>
        /// A non-null definition takes precedence over state, and the state path passes a null
        /// context. Any name that still holds a dot is removed, so from "Count" and "Stats.Mean"
        /// only "Count" remains.
        /// </summary>
        private static ICollection<string> GetTopLevelFunctionNames(ElementDefinitionBase definition, StateVariable2 state, string functionNamespace, bool includeNonResourceFunctions, bool includeNonStatisticFunctions, bool includeStatisticFunctions, bool includeWorkstationFunctions, bool includeEvaluatorFunctions, bool includePopulationParentFunctions)
        {
            List<string> list;
            if (definition != null)
            {
                list = GetFunctionNames(definition, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
            }
            else
            {
                list = GetStateFunctionNames(state, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions, null);
            }
            list.RemoveAll(name => name.Contains("."));
            return list;
        }

        /// <summary>
        /// Despite its name, this returns the namespace names one level below functionNamespace,
        /// not function names.
        /// </summary>
        public static ICollection<string> GetFunctionNameList(ElementDefinitionBase definition, string functionNamespace = null, bool includeNonResourceFunctions = true, bool includeNonStatisticFunctions = true, bool includeStatisticFunctions = true, bool includeWorkstationFunctions = true, bool includeEvaluatorFunctions = true, bool includePopulationParentFunctions = true)
        {
            return GetFunctionNamespaces(definition, null, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
        }

        public static ICollection<string> GetStateFunctionNameList(StateVariable2 state, string functionNamespace = null, bool includeNonResourceFunctions = true, bool includeNonStatisticFunctions = true, bool includeStatisticFunctions = true, bool includeWorkstationFunctions = true, bool includeEvaluatorFunctions = true, bool includePopulationParentFunctions = true)
        {
            return GetFunctionNamespaces(null, state, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
        }

        /// <summary>
        /// Keeps only dotted names, cuts each at its first dot and drops repeats while keeping the
        /// sorted order: "Stats.Max" and "Stats.Mean" give one "Stats". The repeat check is
        /// case-sensitive, so "stats" and "Stats" both appear.
        /// </summary>
        private static ICollection<string> GetFunctionNamespaces(ElementDefinitionBase definition, StateVariable2 state, string functionNamespace, bool includeNonResourceFunctions, bool includeNonStatisticFunctions, bool includeStatisticFunctions, bool includeWorkstationFunctions, bool includeEvaluatorFunctions, bool includePopulationParentFunctions)
        {
            List<string> namespaces = new List<string>();
            List<string> list = null;
            if (definition != null)
            {
                list = GetFunctionNames(definition, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions);
            }
            else
            {
                list = GetStateFunctionNames(state, functionNamespace, includeNonResourceFunctions, includeNonStatisticFunctions, includeStatisticFunctions, includeWorkstationFunctions, includeEvaluatorFunctions, includePopulationParentFunctions, null);
            }
            list.RemoveAll(name => !name.Contains("."));
            list = list.ConvertAll<string>(name => name.Remove(name.IndexOf('.')));
            list.ForEach(delegate (string name) {
                if (!namespaces.Contains(name))
                {
                    namespaces.Add(name);
                }
            });
            return namespaces;
        }

        /// <summary>
        /// Builds the key identifier_function_Description, with the dots in the function name
        /// turned into underscores. The identifier comes first from the registered definition whose
        /// runtime type equals type, then from the per-type getters, and then from the queue, list
        /// and state fallbacks. If none applies, string.Empty is returned.
        /// </summary>
        public static string GetDescriptionKey(Type type, string functionName, ModelContext context)
        {
            string identifier = null;
            // This is an exact type comparison, so a derived definition type is not found here.
            ElementDefinitionBase definition = ElementDefinitionBase.GetAllDefinitions(context).Find(candidate => candidate.GetType() == type);
            if (definition == null)
            {
                if (type == typeof(FacilityModel))
                {
                    definition = FacilityModel.Get(context);
                }
                else if (type == typeof(AgentModel.FixedDefinition))
                {
                    definition = AgentModel.FixedDefinition.GetFromContext(context);
                }
                else if (type == typeof(App.Links.LinkElement))
                {
                    definition = App.Links.LinkElement.GetFromContext(context);
                }
                else if (type == typeof(App.Containers.NodeObject))
                {
                    definition = App.Containers.NodeObject.GetFromContext(context);
                }
                else if (type == typeof(AgentModel.AgentDefinition))
                {
                    definition = AgentModel.AgentDefinition.GetFromContext(context);
                }
                else if (type == typeof(App.Containers.EntityDefinition))
                {
                    definition = App.Containers.EntityDefinition.GetFromContext(context);
                }
                else if (type == typeof(TransporterDefinition))
                {
                    definition = TransporterDefinition.GetFromContext(context);
                }
                else if (type == typeof(App.Tokens.TokenDefinition))
                {
                    definition = App.Tokens.TokenDefinition.Resolve(context);
                }
            }
            if (definition == null)
            {
                // Only type itself or its direct base class is checked, so a type two levels below
                // QueueDefinitionBase is not matched by this test. The queue test comes first, so
                // it wins over the list and state tests.
                if ((type == typeof(App.Properties.QueueDefinitionBase)) || (type.BaseType == typeof(App.Properties.QueueDefinitionBase)))
                {
                    identifier = "QueueState";
                }
                else if (((type == typeof(App.Properties.ResourceVariable)) || (type.BaseType == typeof(App.Properties.ResourceVariable))) == true)
                {
                    identifier = "ListState";
                }
                else if ((type == typeof(StateVariable2)) || (type.BaseType == typeof(StateVariable2)))
                {
                    identifier = "State";
                }
            }
            else
            {
                identifier = definition.ExpressionIdentifier;
            }
            if (identifier != null)
            {
                // For identifier "QueueState" and function "Stats.Mean" this gives
                // "QueueState_Stats_Mean_Description". A definition whose ExpressionIdentifier is
                // null also ends in string.Empty.
                return (identifier + "_" + functionName.Replace('.', '_') + "_Description");
            }
            return string.Empty;
        }
    }
}
