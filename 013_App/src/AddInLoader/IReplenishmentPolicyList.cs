/*
 * A read-only list of IReplenishmentPolicyDefinition entries, reachable by index or looked up by
 * type Guid.
 */
using System;

using GalteZa.Extensions;

namespace AddInLoader
{
	interface IReplenishmentPolicyList
	{
		int Count { get; }

		IReplenishmentPolicyDefinition this[int index] { get; }
		IReplenishmentPolicyDefinition GetDefinitionFor(Guid typeGuid);
	}
}
