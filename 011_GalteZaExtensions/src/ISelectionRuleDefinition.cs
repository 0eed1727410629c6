using System;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a selection rule: its name, its properties and how its rules are made.
	/// </summary>
	public interface ISelectionRuleDefinition
	{
		string Name { get; }
		Guid UniqueID { get; }
		void DefineSchema(IPropertyDefinitions schema);
		ISelectionRule CreateRule(IPropertyReaders properties);
	}
}
