/*
 * Pairs an element definition with a built-in flag; the one-argument constructor sets the flag to
 * false, and Info simply returns Definition.
 */
using GalteZa.Extensions;

namespace App.Definitions
{
	internal struct ElementDefinitionInfo
	{
		public ElementDefinitionInfo(IElementDefinition csed) : this(csed, false)
		{
		}

		public ElementDefinitionInfo(IElementDefinition csed, bool shouldPersist)
		{
			this.Definition = csed;
			this.IsBuiltIn = shouldPersist;
		}

		public readonly IElementDefinition Definition;

		public IElementDefinition Info => Definition;

		public readonly bool IsBuiltIn;
	}
}
