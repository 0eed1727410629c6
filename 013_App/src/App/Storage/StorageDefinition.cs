using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace App.Storage
{
	/// <summary>
	/// Class representing the ElementDefinition for the Storage element.
	/// </summary>
	class StorageDefinition : ElementDefinitionBase
	{
		#region Constructor

		/// <summary>
		/// Constructs a StorageDefinition instance.
		/// </summary>
		public StorageDefinition(ModelContext designerData)
				: base("Storage", designerData)
		{
			SetDescription(ResourceStrings.Storage_Description);

			// Defaults to first in first out, the same ranking used to drain the queue at
			// initialization.
			EnumPropertyDefinition rankingRuleDefinition = new EnumPropertyDefinition("RankingRule", typeof(QueueRanking))
			{
				DisplayName = ResourceStrings.NewStocksRankingRuleDisplayName,
				Description = ResourceStrings.NewStocksRankingRuleDescription,
				CategoryName = ResourceStrings._Basic,
				DefaultString = QueueRanking.FirstInFirstOut.ToString(),
			};

			ExpressionPropertyDefinition rankingExpressionDefinition = new ExpressionPropertyDefinition("RankingExpression")
			{
				DisplayName = ResourceStrings.NewStocksRankingExpressionDisplayName,
				Description = ResourceStrings.NewStocksRankingExpressionDescription,
				ParentProperty = rankingRuleDefinition,
				DefaultString = "0.0",
				RequiredValue = false,
			};
			// The ranking expression is shown only while the ranking rule's numeric value is
			// greater than 1.
			rankingExpressionDefinition.SwitchNumericProperty = (NumericPropertyDefinition)rankingRuleDefinition;
			rankingExpressionDefinition.SetSwitchNumericValue(1d);
			rankingExpressionDefinition.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;

			// Added in this order, which StorageElement relies on when binding by index.
			PropertyDefinitions.Add(rankingRuleDefinition);
			PropertyDefinitions.Add(rankingExpressionDefinition);

			// The queue allows both inserts and removals from outside the element.
			QueueDefinition<ObjectRunSpace> queueDef = new QueueDefinition<ObjectRunSpace>("Queue", QueueStateType.StorageQueue)
			{
				Description = ResourceStrings.Queue_where_stocks_wait_for_storage
			};
			queueDef.CanInsert = true;
			queueDef.CanRemove = true;
			GetStates().Add(queueDef);
		}

		#endregion Constructor

		/// <summary>
		/// Creates an element instance with the given name.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new StorageElement(this, name, ElementScope.Private);
		}

		/// <summary>
		/// Static utility method used to create an instance of this element type for the specified element space.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="space"></param>
		/// <returns></returns>
		public static StorageElement Create(string name, ModelContext space)
		{
			var definition = (StorageDefinition)GetDefinition<StorageDefinition>(space);
			return (StorageElement)definition.CreateInstance(name);
		}


		/// <summary>
		/// Override that returns the .NET type instance.
		/// </summary>
		public override System.Type ElementType => typeof(StorageElement);

		/// <summary>
		/// Override that returns the run space .NET type instance.
		/// </summary>
		public override System.Type RunSpaceType => typeof(StorageRunSpace);
	}
}
