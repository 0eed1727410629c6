/*
 * Wraps each replenishment policy definition add-in in a property-grid factory whose schema the
 * definition fills in. It keeps one registry of these factories per model, keyed by unique ID and
 * built from the definition list stored in the model. Callers find factories by name, list their
 * names or create policies from table rows. A factory is never an instance itself: CreateInstance
 * produces ReplenishmentPolicyAdapter objects bound to it.
 */
using System;
using GalteZa;
using GalteZa.Extensions;
using System.Collections.Generic;
using App.Inventory;
using AgentStatistics;
using AddInLoader;
using App.Model;
using Csv;

#region ReplenishmentPolicyFactory

namespace App.Experimentation;

internal class ReplenishmentPolicyFactory : PropertyGridContext
{
	private readonly IReplenishmentPolicyDefinition definition;

	#region .CTORS

	/// <summary>
	/// The name is trimmed before reaching the base, so name lookups compare against the trimmed
	/// text; a null definition throws here.
	/// </summary>
	public ReplenishmentPolicyFactory(IReplenishmentPolicyDefinition definition, ModelContext model) : base(definition.Name.Trim(), model)
    {
		this.definition = definition;
		// The schema is filled during construction, so every factory has its property definitions
		// before any row is read.
		this.definition.DefineSchema((IPropertyDefinitions)this.GetPropertyDefinitions());
	}
	#endregion .CTORS

	#region static methods

	internal Guid GetUniqueId()
	{
		if (this.definition == null)
			return Guid.Empty;
		return this.definition.UniqueID;
	}

	internal IReplenishmentPolicy CreatePolicy2(TableRow row)
	{
		// Returns null when there is no definition; the row is cast to IPropertyReaders so the
		// definition can read its settings.
		return this.definition?.CreatePolicy((IPropertyReaders)row);
	}

	/// <summary>
	/// Gets the replenishment policy factory whose name matches the specified name, with or without spaces.
	/// </summary>
	/// <param name="name">The name of the replenishment policy.</param>
	/// <returns>The matching factory, or null.</returns>
	public static ReplenishmentPolicyFactory FindByName(string name, ModelContext model)
	{
		foreach (ReplenishmentPolicyFactory factory in GetRegistry(model).Values)
		{
			// A name written without spaces also matches: "Min Max" is found by "MinMax". The
			// first match in registry order is returned.
			if (NameComparer.Matches(name, factory.Name) ||
				NameComparer.Matches(name, factory.Name.Replace(" ", string.Empty)))
			{
				return factory;
			}
		}
		return null;
	}
	/// <summary>
	/// A single delegate instance is shared by every GetRegistry call.
	/// </summary>
	private static readonly Func<ModelContext, Dictionary<Guid, ReplenishmentPolicyFactory>> buildRegistry = model => BuildRegistry(model);
	private static Dictionary<Guid, ReplenishmentPolicyFactory> GetRegistry(ModelContext model)
	{
		return model.GetOrCreate(ModelContext.ModelKeys.ReplenishmentPolicyFactories, buildRegistry);
	}
	private static Dictionary<Guid, ReplenishmentPolicyFactory> BuildRegistry(ModelContext model)
	{
		var registry = new Dictionary<Guid, ReplenishmentPolicyFactory>();
		var definitions = GetDefinitionList(model);
		if (definitions != null)
		{
			for (int index = 0; index < definitions.Count; index++)
			{
				var definition = definitions[index];
				// When definitions share a unique ID, only the last one keeps its factory; a
				// missing definition list yields an empty registry.
				registry[definition.UniqueID] = new ReplenishmentPolicyFactory(definition, model);
			}
		}
		return registry;
	}

	internal static List<string> GetPolicyNames(ModelContext model)
	{
		var names = new List<string>();

		foreach (ReplenishmentPolicyFactory protocol in GetRegistry(model).Values)
		{
			names.Add(protocol.Name);
		}

		return names;
	}
	#endregion Static methods

	#region ModelEntity collections
	#region ReplenishmentPolicyCollection
	public static IReplenishmentPolicyList GetDefinitionList(ModelContext model)
	{
		return model.Get<IReplenishmentPolicyList>(ModelContext.ModelKeys.ReplenishmentPolicyDefinitions);
	}
	public static void SetDefinitionList(ModelContext model, IReplenishmentPolicyList definitions)
	{
		model.Set(ModelContext.ModelKeys.ReplenishmentPolicyDefinitions, definitions);
	}
	#endregion ReplenishmentPolicyCollection
	#endregion ModelEntity collections

	#region Override Methods
	public override ObjectInstance CreateInstance(string name) => new ReplenishmentPolicyAdapter(this, name);

	/// <summary>
	/// Replenishment policy items only act as factories and are not instances themselves.
	/// </summary>
	public override bool IsJustAFactory => true;
    #endregion
}
#endregion ReplenishmentPolicyFactory
