/*
 * Builds the three fixed tag groups for a symbol definition by splitting its comma-separated
 * domains, types and actions strings; "a,b" becomes two values.
 */
using App.Adapters;
using App.ResourceLogs;

namespace App.ViewStates
{
	static class ItemTagExtensions
	{
		public const string DomainsTag = "Domains";
		public const string TypesTag = "Types";
		public const string ActionsTag = "Actions";
		public static NamedArguments[] GetTags(this SymbolDefinition obj)
		{
			return new NamedArguments[] {
				new NamedArguments(DomainsTag, obj.GetDomains().Split(',')),
				new NamedArguments(TypesTag, obj.GetTypes().Split(',')),
				new NamedArguments(ActionsTag, obj.GetActions().Split(','))
		  };
		}
	}
}
