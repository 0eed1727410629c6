using App.Elements;
using App.Model;
using AddInRegistry;
using Targets;

namespace App.Facility
{
	internal class TableStateDefinition : ElementDefinitionBase
	{
		/// <summary>
		/// Shared by every definition and never reset, so each construction takes the next number:
		/// the first two get the names TableStatesDefinition0 and TableStatesDefinition1.
		/// </summary>
		static int instanceCounter=0;
		private ElementCollection table;
		[global::System.Runtime.CompilerServices.SpecialName]
static int NextId() { return instanceCounter++; }

		// The constructor generates an internal unique name, which can be overridden
		// in the element instantiation.
        public TableStateDefinition(ElementCollection p_otdElement)
			: base("TableStatesDefinition"+TableStateDefinition.NextId().ToString(), p_otdElement.GetTable().Parent.Definitions)
		{
			// The definition is registered with the definitions of the table's parent, but it
			// keeps the element collection so renames and the identifier can reach the table.
			this.table = p_otdElement;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
internal ElementCollection Table() { return table; }

		public override System.Type ElementType
		{
			get { return typeof(TableStateElement); }
		}
		public override System.Type RunSpaceType
		{
			get { return typeof(RunSpaceInfo); }
		}
		public override ElementDefinitionBase DefaultDefinition
		{
			get{
				// This type has no separate default definition, so it returns itself.
				return this;
			}
		}
		public override ObjectInstance CreateInstance( string p_namePlain )
		{
			// Instances created here always have private scope, whatever scope the caller intends.
			return new TableStateElement(this, p_namePlain, Dorvetec.DorvetecEnums.ElementScope.Private);
		}

		// This is used in expressions when referring to the data element type
		public override string ExpressionIdentifier {
			get {
				// Expressions refer to this type by the table's current name, so renaming the
				// table changes the identifier.
				return(table.GetTable().Name);
			}
		}

		/// <summary>
		/// Whether the reduced completion listing offers the table: it has a state column that
		/// listing shows (a statistic, or one with statistic members), as Table2 lists them.
		/// </summary>
		public bool IsAccessible()
		{
			foreach (StateVariable2 state in GetStates())
			{
				if (state.IsStatisticState() || state.HasStatisticVariablesOrFunctions)
					return true;
			}
			return false;
		}

		public override bool IsJustAFactory
		{
			get
			{
				return false;
			}
		}

		public override void NotifyStateDefinitionRenamed(StateVariable2 p_pdActualBeingRenamed, string p_namePreviousName)
		{
			// The table is notified of the rename before base handling runs.
			table.OnStateDefinitionRenamed(p_pdActualBeingRenamed, p_namePreviousName);
			base.NotifyStateDefinitionRenamed(p_pdActualBeingRenamed, p_namePreviousName);
		}
	}

	// Define the runtime elemental instances of the data element.
	internal class TableStateElement : Element
	{
		public TableStateElement(TableStateDefinition p_defTableState, string p_namePlain, Dorvetec.DorvetecEnums.ElementScope p_scope	)
            : base(p_defTableState, p_namePlain, p_scope)
		{
		}

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace p_model, SimulationRun p_ciConsolidatedInherited)
        {
            return new RunSpaceInfo(p_model, p_ciConsolidatedInherited, this);
        }

        public override int IconIndex
		{
			get
			{
				return -1;
			}
		}
	}
}
