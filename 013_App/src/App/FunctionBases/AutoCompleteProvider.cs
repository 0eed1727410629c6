/*
 * Builds the autocomplete name list for a facility, as an array of strings. GetValuesUnder appends
 * groups in a fixed order: state names, ContextEntry element names, table-qualified state columns,
 * then agent-reference-qualified states. Each group is sorted on its own before it is appended, so
 * the groups never interleave. The constructor's firstChoice, when set, goes ahead of everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using App.Experimentation;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Tables;
using App.Tokens;
using ValueProviders;

namespace App.FunctionBases
{
	internal class AutoCompleteProvider : IValueSource
	{
		public AutoCompleteProvider(string firstChoice, ContextEntry context)
		{
			this.firstChoice = firstChoice;
			this.context = context;
		}

		public string[] GetValuesUnder(FacilityModel facility)
		{
			// A null facility yields null, not an empty array, so callers must check for it.
			if (facility == null)
			{
				return null;
			}
			List<string> list = new List<string>();
			foreach (StateVariable2 state in facility.GetStates().dYX)
			{
				if (state is ExpressionVariable && facility.CanShowStateAutoCompleteChoice(state))
				{
					list.Add(state.Name);
				}
			}
			// Names of the form "Token.Var" are added only when context.duy's dvG is a Step2.
			// Sorting the list afterwards mixes them in with the plain state names as one group.
			if (this.context.duy != null && this.context.duy.dvG is Step2)
			{
				list.AddRange(facility.GetTokenDefinitions()
					.SelectMany((TokenDefinition token) => token.GetStates().OfType<ExpressionVariable>()
						.Select((ExpressionVariable variable) => token.Name + "." + variable.Name))
					.OrderBy((string c) => c));
			}
			list.Sort();
			// The exact type test keeps only ContextEntry itself and excludes its subclasses.
			List<string> list2 = new List<string>(facility.GetElementNames((PropertyDefinition property) => property.GetType() == typeof(ContextEntry)));
			list2.Sort();
			list.AddRange(list2);
			List<string> list3 = facility.GetTables().Cast<Table2>()
				.SelectMany((Table2 table) => table.GetScopeContext().GetStateColumns().OfType<ExpressionVariable>()
					.Select((ExpressionVariable variable) => table.Name + "." + variable.Name))
				.ToList<string>();
			list3.Sort();
			list.AddRange(list3);
			List<string> list4 = new List<string>();
			list4.AddRange(facility.GetDefinitionRegistry().AllReferences
				.Where((ReferenceStore.ReferenceEntry entry) => entry.Definition is AgentDefinition)
				.SelectMany((ReferenceStore.ReferenceEntry entry) => AutoCompleteProvider.GetReferenceEntryNames(entry)));
			list4.Sort();
			list.AddRange(list4);
			// This is inserted even if the same name is already in the list.
			if (this.firstChoice != null)
			{
				list.Insert(0, this.firstChoice);
			}
			return list.ToArray();
		}

		private static IEnumerable<string> GetReferenceEntryNames(ReferenceStore.ReferenceEntry entry)
		{
			// Agent references with no associated instances add no names.
			if (entry.Definition.GetAllAssociatedInstances().Count > 0)
			{
				return entry.Definition.GetStates().OfType<ExpressionVariable>()
					.Select((ExpressionVariable variable) => entry.Name + "." + variable.Name)
					.OrderBy((string c) => c);
			}
			return Enumerable.Empty<string>();
		}

		private readonly string firstChoice;

		private readonly ContextEntry context;
	}
}
