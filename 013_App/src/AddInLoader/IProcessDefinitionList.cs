/*
 * A read-only list of ITravelSteeringBehaviorDefinition entries, reachable by index or looked up
 * by type Guid.
 */
using System;

using GalteZa.Extensions;

namespace AddInLoader
{
	interface IProcessDefinitionList
	{
		int Count { get; }

		ITravelSteeringBehaviorDefinition this[int index] { get; }
		ITravelSteeringBehaviorDefinition GetDefinitionFor(Guid typeGuid);
	}
}
