/*
 * Holds the property instances of one Activity element and hands them to the run space and the
 * definition's functions through getters. BindPropertyInstanceReferences fills the fields from the
 * base property group by position, following the order in which ActivityDefinition registers its
 * definitions, and CreateElementRunSpace makes a new ActivityRunSpace for each simulation run.
 */
using AddInRegistry;
using App.Elements;
using App.Facility;
using App.Storage;

namespace App.Inventory
{
	internal class ActivityElement : Element
	{
		private EnumPropertyItem _durationType;
		private ExpressionProperty _duration;
		private ExpressionProperty _comparisonExpression;
		private ExpressionProperty _durationIfSame;
		private ExpressionProperty _durationIfDifferent;
		/// <summary>
		/// Named matrix reference; ActivityRunSpace.Initialize resolves it only when the duration
		/// type is sequence dependent.
		/// </summary>
		private ChangeoverMatrixReference _changeoverMatrix;
		private ExpressionProperty _batchSize;
		private EnumPropertyItem _materialConsumptionType;
		private ObjectReferenceProperty _consumedMaterialName;
		private ExpressionProperty _consumedMaterialQuantity;
		private EnumPropertyItem _materialProductionType;
		private ObjectReferenceProperty _producedMaterialName;
		private ExpressionProperty _producedMaterialQuantity;
		/// <summary>
		/// Backs GetResourceUsageCostRate, that is, the ResourceUsageCostRate property.
		/// </summary>
		private ExpressionProperty _currencyPerDurationType;

		public EnumPropertyItem GetDurationType()
		{
			return _durationType;
		}

		public ExpressionProperty GetDuration()
		{
			return _duration;
		}

		public ExpressionProperty GetComparisonExpression()
		{
			return _comparisonExpression;
		}

		public ExpressionProperty GetDurationIfSame()
		{
			return _durationIfSame;
		}

		public ExpressionProperty GetDurationIfDifferent()
		{
			return _durationIfDifferent;
		}

		public ChangeoverMatrixReference GetChangeoverMatrix()
		{
			return _changeoverMatrix;
		}

		public ExpressionProperty GetBatchSize()
		{
			return _batchSize;
		}

		public EnumPropertyItem GetMaterialConsumptionType()
		{
			return _materialConsumptionType;
		}

		public ObjectReferenceProperty GetConsumedMaterialName()
		{
			return _consumedMaterialName;
		}

		public ExpressionProperty GetConsumedMaterialQuantity()
		{
			return _consumedMaterialQuantity;
		}

		public EnumPropertyItem GetMaterialProductionType()
		{
			return _materialProductionType;
		}

		public ObjectReferenceProperty GetProducedMaterialName()
		{
			return _producedMaterialName;
		}

		public ExpressionProperty GetProducedMaterialQuantity()
		{
			return _producedMaterialQuantity;
		}

		public ExpressionProperty GetResourceUsageCostRate()
		{
			return _currencyPerDurationType;
		}

		/// <summary>
		/// Every field stays null until BindPropertyInstanceReferences runs; the constructor only
		/// passes its arguments to the base.
		/// </summary>
		public ActivityElement( ActivityDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope )
			: base( definition, name, scope )
		{
		}

		/// <summary>
		/// Continues from the index the base returns and consumes fourteen entries. Example: if the
		/// base returns 5, entries 5 to 18 are read and 19 is returned for any further binding. An
		/// entry whose type differs from the cast throws InvalidCastException.
		/// </summary>
		protected override int BindPropertyInstanceReferences( int index )
		{
			index = base.BindPropertyInstanceReferences( index );
			_durationType = ( EnumPropertyItem )base.propertyGroup[ index++ ];
			_duration = ( ExpressionProperty )base.propertyGroup[ index++ ];
			_comparisonExpression = ( ExpressionProperty )base.propertyGroup[ index++ ];
			_durationIfSame = ( ExpressionProperty )base.propertyGroup[ index++ ];
			_durationIfDifferent = ( ExpressionProperty )base.propertyGroup[ index++ ];
			_changeoverMatrix = ( ChangeoverMatrixReference )base.propertyGroup[ index++ ];
			_batchSize = ( ExpressionProperty )base.propertyGroup[ index++ ];
			_materialConsumptionType = ( EnumPropertyItem )base.propertyGroup[ index++ ];
			_consumedMaterialName = ( ObjectReferenceProperty )base.propertyGroup[ index++ ];
			_consumedMaterialQuantity = ( ExpressionProperty )base.propertyGroup[ index++ ];
			_materialProductionType = ( EnumPropertyItem )base.propertyGroup[ index++ ];
			_producedMaterialName = ( ObjectReferenceProperty )base.propertyGroup[ index++ ];
			_producedMaterialQuantity = ( ExpressionProperty )base.propertyGroup[ index++ ];
			_currencyPerDurationType = ( ExpressionProperty )base.propertyGroup[ index++ ];

			return index;
		}

		/// <summary>
		/// Each call builds a separate ActivityRunSpace, so per-run values such as the current
		/// batch and the cached duration are not shared between runs.
		/// </summary>
		public override ElementRunSpace CreateElementRunSpace( ObjectRunSpace parent, SimulationRun run )
		{
			return new ActivityRunSpace( parent, run, this );
		}

		public override int IconIndex => 0;
	}
}
