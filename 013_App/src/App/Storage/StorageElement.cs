/*
 * Holds the property slots of one storage element instance and creates its runtime counterpart.
 * After the base class binds its own properties, BindPropertyInstanceReferences takes the next two
 * entries of the property group as the ranking rule and the selection condition, and
 * CreateElementRunSpace wraps this element in a StorageRunSpace for a simulation run.
 */
using AddInRegistry;
using App.Elements;
using App.Facility;
using Dorvetec.DorvetecEnums;

namespace App.Storage
{
	/// <summary>
	/// Class representing Element instance for Element type Storage.
	/// </summary>
	class StorageElement : Element
	{
		private EnumPropertyItem _rankingRule;
		private ExpressionProperty _selectionCondition;

		public EnumPropertyItem GetRankingRule()
		{
			return _rankingRule;
		}

		private void SetRankingRule(EnumPropertyItem rankingRule)
		{
			_rankingRule = rankingRule;
		}

		public ExpressionProperty GetSelectionCondition()
		{
			return _selectionCondition;
		}

		private void SetSelectionCondition(ExpressionProperty selectionCondition)
		{
			_selectionCondition = selectionCondition;
		}

		public StorageElement(StorageDefinition definition, string name, ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// Reads two consecutive slots starting at the index the base class returns, so the slot
		/// order in the property group must match these two reads; the returned index is where any
		/// further binding continues.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);
			SetRankingRule((EnumPropertyItem)propertyGroup[index++]);
			SetSelectionCondition((ExpressionProperty)propertyGroup[index++]);
			return index;
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace objectRunSpace, SimulationRun simulationRun)
		{
			return new StorageRunSpace(objectRunSpace, simulationRun, this);
		}

		public override int IconIndex
		{
			get
			{
				return 15;
			}
		}
	}
}
