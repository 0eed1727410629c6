using System;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a replenishment policy: its name, its properties and how its policies are made.
	/// </summary>
	public interface IReplenishmentPolicyDefinition
	{
		string Name { get; }
		string Description { get; }
		Guid UniqueID { get; }
		void DefineSchema(IPropertyDefinitions propertyDefinitions);
		IReplenishmentPolicy CreatePolicy(IPropertyReaders properties);
	}
}
