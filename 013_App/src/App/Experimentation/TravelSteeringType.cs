/*
 * Wraps each travel steering definition as a property grid type whose instances are behavior
 * rules, and keeps one dictionary of these types per model context, keyed by definition id.
 * CreateTypes first adds the fixed-speed, direct-to-destination and follow-network-path
 * definitions, then every definition in the list stored under TravelSteeringDefinitions. The list
 * must therefore be set before the first lookup. BehaviorRule instances later reach
 * CreateBehavior, which passes their table row as the property readers.
 */
using System;
using System.Collections.Generic;
namespace App.Experimentation;

internal class TravelSteeringType : global::App.Model.PropertyGridContext
{
    private readonly GalteZa.Extensions.ITravelSteeringBehaviorDefinition definition;

    /// <summary>
    /// Unlike SelectionRuleType, no SupportForeignStates flag is set on the schema's properties.
    /// </summary>
    public TravelSteeringType(GalteZa.Extensions.ITravelSteeringBehaviorDefinition definition, global::AgentStatistics.ModelContext context) : base(definition.Name.Trim(), context)
    {
        this.definition = definition;
        this.definition.DefineSchema(GetPropertyDefinitions());
    }

    internal Guid UniqueId
    {
        get { return definition == null ? Guid.Empty : definition.UniqueID; }
    }

    internal GalteZa.Extensions.ITravelSteeringBehavior CreateBehavior(global::App.Model.TableRow row, GalteZa.Extensions.ITravelSteeringBehaviorCreationContext creationContext)
    {
        // The row is handed to the definition as its property readers, together with the creation
        // context, so each call may build a new behavior.
        return definition?.CreateTravelSteeringBehavior(row, creationContext);
    }


    /// <summary>
    /// Types are searched in dictionary order, and each type's name is compared both as written and
    /// with spaces removed; the first match wins.
    /// </summary>
    public static TravelSteeringType FindByName(string name, global::AgentStatistics.ModelContext context)
    {
        foreach (var definition in GetTypes(context).Values)
        {
            if (global::Csv.NameComparer.AreEqual(name, definition.Name) || global::Csv.NameComparer.AreEqual(name, definition.Name.Replace(" ", string.Empty)))
            {
                return definition;
            }
        }

        return null;
    }

    private static Dictionary<Guid, TravelSteeringType> GetTypes(global::AgentStatistics.ModelContext context)
    {
        // GetOrAdd is passed the static typesFactory delegate, so CreateTypes runs only when the
        // key has no value.
        return context.GetOrAdd(global::AgentStatistics.ModelContext.ModelKeys.TravelSteeringTypes, typesFactory);
    }

    private static Dictionary<Guid, TravelSteeringType> CreateTypes(global::AgentStatistics.ModelContext context)
    {
        var result = new Dictionary<Guid, TravelSteeringType>();
        // The built-in fixed-speed definition is constructed directly rather than loaded.
        GalteZa.Extensions.ITravelSteeringBehaviorDefinition fixedMovementSpeed = new global::AddInLoader.DefaultTravelSteeringDefinition();
        // Added first, so a loaded definition with the same id replaces it; so are the standard
        // steerings the project's default entity names in its travel steps.
        result[fixedMovementSpeed.UniqueID] = new TravelSteeringType(fixedMovementSpeed, context);
        result[global::AddInLoader.DirectToDestinationSteeringDefinition.TypeId] = new TravelSteeringType(new global::AddInLoader.DirectToDestinationSteeringDefinition(), context);
        result[global::AddInLoader.FollowNetworkPathSteeringDefinition.TypeId] = new TravelSteeringType(new global::AddInLoader.FollowNetworkPathSteeringDefinition(), context);
        var standardTravelSteeringBehaviors = GetDefinitionList(context);
        if (standardTravelSteeringBehaviors != null)
        {
            for (int i = 0; i < standardTravelSteeringBehaviors.Count; i++)
            {
                // fixedMovementSpeed is reused here to hold each loaded definition in turn.
                fixedMovementSpeed = standardTravelSteeringBehaviors[i];
                result[fixedMovementSpeed.UniqueID] = new TravelSteeringType(fixedMovementSpeed, context);
            }
        }

        return result;
    }

    public override bool IsJustAFactory
    {
        get { return true; }
    }

    internal static System.Collections.Generic.List<string> GetNames(global::AgentStatistics.ModelContext context)
    {
        var names = new System.Collections.Generic.List<string>();
        foreach (TravelSteeringType type in GetTypes(context).Values)
        {
            // Unlike SelectionRuleType.GetNames, nothing is filtered out, so every type in the
            // dictionary is listed.
            names.Add(type.Name);
        }

        return names;
    }

    public static global::AddInLoader.IProcessDefinitionList GetDefinitionList(global::AgentStatistics.ModelContext context)
    {
        return context.Get<global::AddInLoader.IProcessDefinitionList>(global::AgentStatistics.ModelContext.ModelKeys.TravelSteeringDefinitions);
    }

    public static void SetDefinitionList(global::AgentStatistics.ModelContext context, global::AddInLoader.IProcessDefinitionList standardTravelSteeringRuleStandard)
    {
        context.Set(global::AgentStatistics.ModelContext.ModelKeys.TravelSteeringDefinitions, standardTravelSteeringRuleStandard);
    }

    public override global::App.Model.ObjectInstance CreateInstance(string name)
    {
        // Instances are BehaviorRule objects, which SteeringBinding.Create casts to and asks for a
        // behavior.
        return new global::App.Inventory.BehaviorRule(this, name);
    }

    private static readonly Func<global::AgentStatistics.ModelContext, Dictionary<Guid, TravelSteeringType>> typesFactory = CreateTypes;
}
