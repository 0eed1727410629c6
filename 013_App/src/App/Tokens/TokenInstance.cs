using System;
using System.Diagnostics.CodeAnalysis;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AddInRegistry;
using App.Elements;
using App.Facility;

namespace App.Tokens
{
	/// <summary>
	/// This class is the element instance associated with a Token element definition.  An instance of this exists for each instance of a particular element type (e.g. Token).
	/// </summary>
	
	internal class TokenInstance : Element
	{
		public TokenInstance( TokenDefinition def, String sNewName, ElementScope scope ) : base( def, sNewName, scope )
		{
		}

		public override ElementRunSpace CreateElementRunSpace( ObjectRunSpace modelContext, SimulationRun context)
		{
			// Each simulation run gets its own run space bound to this instance.
			return new TokenRunSpace(modelContext, context, this);
		}
		
		protected override int BindPropertyInstanceReferences( int iNextIndex )
		{
			// Brings the definition's legacy property layout up to date before the base binds
			// property references by position.
			if( definition != null )
			{
				((TokenDefinition) definition).MigrateLegacyStates();
			}
			return base.BindPropertyInstanceReferences( iNextIndex );
		}
		
		public override int IconIndex { get{ return 14; } }
	}
}
