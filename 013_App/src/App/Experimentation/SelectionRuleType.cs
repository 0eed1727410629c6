/*
 * Wraps each loaded selection rule definition as a property grid type whose instances are
 * referenced items, and keeps one dictionary of these types per model context, keyed by definition
 * id. GetOrAdd builds that dictionary through CreateTypes, which reads the definition list stored
 * under SelectionRuleDefinitions at that moment, so SetDefinitionList has to come first for its
 * rules to appear. FindByName and GetNames read the dictionary, and CreateRule2 turns a table row
 * into a rule through the definition.
 */
using System;
using System.Collections.Generic;
using App.Storage;
using GalteZa.Extensions;

namespace App.Experimentation;

internal class SelectionRuleType : global::App.Model.PropertyGridContext
{
    private readonly ISelectionRuleDefinition definition;

    /// <summary>
    /// definition.Name is read before the field is assigned, so a null definition fails here.
    /// </summary>
    public SelectionRuleType(ISelectionRuleDefinition definition, global::AgentStatistics.ModelContext context) : base(definition.Name.Trim(), context)
    {
        this.definition = definition;
        // The schema is defined first so the loop below sees every property the definition added.
        this.definition.DefineSchema(GetPropertyDefinitions());
        // Every expression property gets SupportForeignStates. NotifyPropertyInserted does the
        // same for properties added later.
        GetPropertyDefinitions().ForEach((property) =>
        {
            if (property is ExpressionPropertyDefinition dorvetecProperty)
            {
                dorvetecProperty.SupportForeignStates = true;
            }
        });
    }

    internal Guid UniqueId
    {
        get { return definition == null ? Guid.Empty : definition.UniqueID; }
    }

    internal bool IsDeprecated()
    {
        // The check uses the definition's runtime type, and Attribute.IsDefined with a MemberInfo
        // also finds the attribute on base classes.
        return Attribute.IsDefined(definition.GetType(), typeof(SelectionRuleDefinitionDeprecatedAttribute));
    }

    internal ISelectionRule CreateRule2(global::App.Model.TableRow row)
    {
        return definition?.CreateRule(row);
    }

    /// <summary>
    /// Types are searched in dictionary order, and the first match wins.
    /// </summary>
    public static SelectionRuleType FindByName(string name, global::AgentStatistics.ModelContext context)
    {
        foreach (var definition in GetTypes(context).Values)
        {
            // The second test also compares against the name with spaces removed, so an input such
            // as "SmallestValue" can match a type named "Smallest Value".
            if (global::Csv.NameComparer.AreEqual(name, definition.Name) || global::Csv.NameComparer.AreEqual(name, definition.Name.Replace(" ", string.Empty)))
            {
                return definition;
            }
        }

        return null;
    }

    private static Dictionary<Guid, SelectionRuleType> GetTypes(global::AgentStatistics.ModelContext context)
    {
        // typesFactory is a static delegate for CreateTypes, passed so the dictionary is created
        // only when the key has no value.
        return context.GetOrAdd<Dictionary<Guid, SelectionRuleType>>(global::AgentStatistics.ModelContext.ModelKeys.SelectionRuleTypes, typesFactory);
    }

    private static Dictionary<Guid, SelectionRuleType> CreateTypes(global::AgentStatistics.ModelContext context)
    {
        var result = new Dictionary<Guid, SelectionRuleType>();
        var standardSelectionRules = GetDefinitionList(context);
        // If no list was set, the result is an empty dictionary.
        if (standardSelectionRules != null)
        {
            for (int i = 0; i < standardSelectionRules.Count; i++)
            {
                var standardSelectionRule = standardSelectionRules[i];
                // A later definition with the same UniqueID overwrites an earlier one.
                result[standardSelectionRule.UniqueID] = new SelectionRuleType(standardSelectionRule, context);
            }
        }

        return result;
    }

    internal static List<string> GetNames(global::AgentStatistics.ModelContext context)
    {
        var names = new List<string>();
        foreach (SelectionRuleType type in GetTypes(context).Values)
        {
            if (!type.IsDeprecated()) // Don't list deprecated selection rules in the UI
            {
                // Names come from each type's Name, set by the base constructor from the trimmed
                // definition name.
                names.Add(type.Name);
            }
        }

        return names;
    }

    public static global::AddInLoader.ISelectionRuleList GetDefinitionList(global::AgentStatistics.ModelContext context)
    {
        return context.Get<global::AddInLoader.ISelectionRuleList>(global::AgentStatistics.ModelContext.ModelKeys.SelectionRuleDefinitions);
    }

    public static void SetDefinitionList(global::AgentStatistics.ModelContext context, global::AddInLoader.ISelectionRuleList standardSelectionRuleStandard)
    {
        context.Set(global::AgentStatistics.ModelContext.ModelKeys.SelectionRuleDefinitions, standardSelectionRuleStandard);
    }

    public override void NotifyPropertyInserted(global::App.Model.PropertyDefinitionSet propertySet, global::App.Model.PropertyDefinition property, int index, Dictionary<global::App.Model.TableRow, global::App.Expressions2.IPropertyStringSource> values)
    {
        base.NotifyPropertyInserted(propertySet, property, index, values);
        // This keeps expression properties inserted after construction consistent with those set
        // up in the constructor.
        if (property is ExpressionPropertyDefinition dorvetecProperty)
        {
            dorvetecProperty.SupportForeignStates = true;
        }
    }

    public override global::App.Model.ObjectInstance CreateInstance(string name)
    {
        // Instances are ReferencedItem objects, unlike TravelSteeringType, which creates
        // BehaviorRule objects.
        return new global::App.Inventory.ReferencedItem(this, name);
    }

    public override bool IsJustAFactory
    {
        get { return true; }
    }

    private static readonly Func<global::AgentStatistics.ModelContext, Dictionary<Guid, SelectionRuleType>> typesFactory = CreateTypes;
}
