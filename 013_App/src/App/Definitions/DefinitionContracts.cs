using System;

namespace App.Definitions
{
	internal enum DefinitionKind
	{
		Standard = 0,
		Derived = 1,

		// A row index that is still mapped through the table's candidate rows is a Row, under its short
		// name CRg; an index already resolved, taken as it is, is a Fence, short name CRH.
		Row = Standard,
		CRg = Standard,
		Fence = Derived,
		CRH = Derived,

		// A cursor opened over a repeat group's rows maps its index through the candidate rows
		// (the cursor checks for Indexed); the rows a step, element or table iterates are opened so.
		Indexed = Row,
		Table = Row,
		Instance = Row,
		Runtime = Row,
		Element = Row,
		Repeating = Row,
		Step = Row,
	}

	/// <summary>
	/// This enum is not marked [Flags], so Inherited | Overridden gives 3, which has no name and
	/// prints as "3".
	/// </summary>
	internal enum DefinitionFlags
	{
		None = 0,
		Inherited = 1,
		Overridden = 2,

		// The table kinds a tracker is asked about: a table held either way (CRB), only by a
		// direct reference (CRb), or only by a reference set (CRC).
		CRB = 3,
		CRb = 4,
		CRC = 5,

		// The options table resolution is asked with: a fence of a repeat group (Fence, which a
		// FenceSpec of kind Fence maps to), a row change made while the run goes (Runtime) and an
		// indexed repeat group's row lookup (ResolveOnly).
		Fence = 6,
		Runtime = 7,
		ResolveOnly = 8,
	}

	internal enum DefinitionStage
	{
		Declared = 0,
		Loaded = 1,
		Built = 2,

		// A data binding's state (NamedDataBinding.GetBindingState): Native when its add-in or provider
		// is there (Ready to import), Unknown when an id is stored but no provider is found for it
		// (ProviderUnavailable), Invalid when no id is stored at all (NotBound).
		Native = 3,
		Ready = Native,
		Unknown = 4,
		ProviderUnavailable = Unknown,
		Invalid = 5,
		NotBound = Invalid,
	}

	internal enum DefinitionVisibility
	{
		Public = 0,
		Private = 1,

		// The view a table inner join shows: the interactive run's values (CrM), first of a
		// dashboard's pair, or the planning run's (Crm), the second (the alternate table view).
		CrM = Public,
		Crm = Private,
		Filtered = CrM,
		Unfiltered = Crm,
	}

	internal interface IDefinitionRegistry
	{
		int Count { get; }
		ElementDefinitionInfo this[int index] { get; }
		ElementDefinitionInfo GetDefinitionFor(Guid id);
		ElementDefinitionInfo GetDefinitionFor(string name);
	}
}
