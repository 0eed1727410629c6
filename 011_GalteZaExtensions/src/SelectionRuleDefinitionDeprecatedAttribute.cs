using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Marks a selection rule definition that is kept only for existing models.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SelectionRuleDefinitionDeprecatedAttribute : Attribute
	{
	}
}
