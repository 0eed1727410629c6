using System;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a travel steering behavior: its name, its properties and how its behaviors are made.
	/// </summary>
	public interface ITravelSteeringBehaviorDefinition
	{
		string Name { get; }
		Guid UniqueID { get; }
		void DefineSchema(IPropertyDefinitions schema);
		ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext context);
	}
}
