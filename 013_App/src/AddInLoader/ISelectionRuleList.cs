/*
 * A read-only list of ISelectionRuleDefinition entries, reachable by index or looked up by type
 * Guid.
 */
using System;

using GalteZa.Extensions;

namespace AddInLoader
{
	interface ISelectionRuleList
	{
		int Count { get; }

		ISelectionRuleDefinition this[int index] { get; }
		ISelectionRuleDefinition GetDefinitionFor(Guid typeGuid);
	}
}
