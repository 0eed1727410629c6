using App.Bindings;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using PropertyGrid;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace ValueProviders
{
	/// <summary>
	/// A property bag node: the defaults one owner (a property definition set) gives a property
	/// definition in place of the definition's own (a rule's default values, a repeat group's
	/// default tuples, a state reference's default indices), with the node of the owner it
	/// inherits from. A node that holds none of a kind lets its callers walk on to its parent.
	/// It is told of its parent object's changes with the model's other listeners.
	/// </summary>
	internal sealed class BagNode : IParentObjectListener
	{
		private readonly PropertyDefinition definition;
		private readonly PropertyDefinitionSet owner;
		private readonly BagNode parent;
		private DynamicPropertyDefaultValueList defaultValues;
		private DefaultTupleCollection defaultTuples;
		private DefaultIndexCollection defaultIndices;
		private int? defaultUnitSubType;

		public BagNode(PropertyDefinition definition, PropertyDefinitionSet owner, BagNode parent)
		{
			this.definition = definition;
			this.owner = owner;
			this.parent = parent;
		}

		/// <summary>The node of the owner this node's owner inherits from; null at the top.</summary>
		public BagNode GetParent()
		{
			return parent;
		}

		/// <summary>The default values of a rule property for this owner (made empty on first use, so callers may fill it).</summary>
		public DynamicPropertyDefaultValueList GetDefaultValues()
		{
			if (defaultValues == null)
				defaultValues = new DynamicPropertyDefaultValueList(definition as DynamicRuleBase, owner);
			return defaultValues;
		}

		/// <summary>The default tuples of a repeat group for this owner (made empty on first use).</summary>
		public DefaultTupleCollection GetDefaultTuples()
		{
			if (defaultTuples == null)
				defaultTuples = new DefaultTupleCollection(definition as RepeatingPropertyDefinition);
			return defaultTuples;
		}

		/// <summary>The default indices of a state reference for this owner (made empty on first use).</summary>
		public DefaultIndexCollection GetDefaultIndices()
		{
			if (defaultIndices == null)
				defaultIndices = new DefaultIndexCollection(definition as StateReferenceProperty);
			return defaultIndices;
		}

		/// <summary>The default unit subtype a numeric property takes for this owner; null when the owner gives none.</summary>
		public int? GetDefaultUnitSubType()
		{
			return defaultUnitSubType;
		}

		/// <summary>Sets (or, with null, clears) the default unit subtype this owner gives the numeric property.</summary>
		public void SetDefaultUnitSubType(int? unitSubType)
		{
			defaultUnitSubType = unitSubType;
		}

		/// <summary>Takes over the defaults the other node holds; what it holds none of is emptied here too.</summary>
		public void CopyFrom(BagNode source)
		{
			if (source == null || ReferenceEquals(source, this))
				return;
			if (source.defaultValues == null)
				defaultValues = null;
			else
			{
				GetDefaultValues().Clear();
				GetDefaultValues().AddRange(source.defaultValues);
			}
			if (source.defaultTuples == null)
				defaultTuples = null;
			else
			{
				GetDefaultTuples().Clear();
				foreach (DefaultTupleRow row in source.defaultTuples)
					GetDefaultTuples().Add(row);
			}
			defaultUnitSubType = source.defaultUnitSubType;
			if (source.defaultIndices == null)
				defaultIndices = null;
			else
			{
				GetDefaultIndices().Clear();
				GetDefaultIndices().AddRange(source.defaultIndices);
			}
		}

		public void Refresh(ReferenceKind kind)
		{
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind change)
		{
		}

		public void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind change)
		{
		}

		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind change)
		{
		}

		public void UpdateForParentObjectMemberElementChange(Element element, ChangeKind change)
		{
		}

		public void UpdateForParentObjectListChange(ListDefinition list, ChangeKind change)
		{
		}

		public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, ChangeKind change)
		{
		}

		public void UpdateForParentObjectTableChange(Table2 table, ChangeKind change)
		{
		}

		public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind change)
		{
		}

		public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind change)
		{
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, ChangeKind change)
		{
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeKind change)
		{
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind change)
		{
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind change)
		{
		}

		public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind change)
		{
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeKind change)
		{
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeKind change)
		{
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode node, ChangeKind change)
		{
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind change)
		{
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, ChangeKind change)
		{
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string name)
		{
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, ChangeKind change)
		{
		}

		public void CollectReferencedObjects(IReferenceCollector collector)
		{
		}
	}
}
