/*
 * Defines the TallyStatistic element type: its editable properties for units, observation source,
 * logging, confidence level and stopping condition, and how instances are created as private
 * StatisticElement objects that run as StatisticRunSpace. The static element functions are the
 * run-time query points: each casts the given run space to StatisticRunSpace and returns one of
 * its computed statistics as a double, ignoring the context argument.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Model;
using AutoCompleteProviders;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace App.Storage
{
	/// <summary>
	/// Class representing the ElementDefinition for the TallyStatistic element.
	/// </summary>
	class TallyStatisticDefinition : ElementDefinitionBase
	{
		#region Constructor

		/// <summary>
		/// Constructs a TallyStatisticDefinition instance.
		/// </summary>
		public TallyStatisticDefinition(ModelContext designerData)
				: base("TallyStatistic", designerData)
		{
			SetDescription(ResourceStrings.TallyStatistic_Description);

			// Unit type starts as Unspecified, so a new statistic has no unit until one is chosen.
			EnumPropertyDefinition unitTypeDefinition = new EnumPropertyDefinition("UnitType", typeof(UnitType))
			{
				DisplayName = ResourceStrings.UnitType_DisplayName,
				Description = ResourceStrings.UnitType_DefinitionDescription,
				CategoryName = ResourceStrings._Basic,
				DefaultString = UnitType.Unspecified.ToString()
			};

			// The three observation strings default to empty and are optional, so a statistic can
			// exist without a data source, category or item.
			PropertyDefinition statisticDataSourceDefinition = new PropertyDefinition("DataSource")
			{
				DisplayName = ResourceStrings.StatisticDataSource_DisplayName,
				Description = ResourceStrings.StatisticDataSource_DefinitionDescription,
				CategoryName = ResourceStrings._Observations,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			PropertyDefinition statisticDataCategoryDefinition = new PropertyDefinition("Category")
			{
				DisplayName = ResourceStrings.StatisticDataCategory_DisplayName,
				Description = ResourceStrings.StatisticDataCategory_DefinitionDescription,
				CategoryName = ResourceStrings._Observations,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			PropertyDefinition statisticDataItemDefinition = new PropertyDefinition("DataItem")
			{
				DisplayName = ResourceStrings.StatisticDataItem_DisplayName,
				Description = ResourceStrings.StatisticDataItem_DefinitionDescription,
				CategoryName = ResourceStrings._Observations,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			// Observation logging is off by default; the default is stored as the string form of
			// false.
			BooleanPropertyDefinition logObservationsDefinition = new BooleanPropertyDefinition("LogObservations")
			{
				DisplayName = ResourceStrings.StatisticLogObservations_DisplayName,
				Description = ResourceStrings.StatisticLogObservations_DefinitionDescription,
				CategoryName = ResourceStrings._Observations,
				DefaultString = false.ToString()
			};

			EnumPropertyDefinition confidenceLevelDefinition = new EnumPropertyDefinition("ConfidenceLevel", typeof(StatisticConfidenceIntervalType))
			{
				DisplayName = ResourceStrings.StatisticConfidenceLevel_DisplayName,
				Description = ResourceStrings.StatisticConfidenceLevel_DefinitionDescription,
				CategoryName = ResourceStrings._Reporting,
				DefaultString = StatisticConfidenceIntervalType.Default.ToString()
			};
			// Allowed values are the display strings listed here; "Default" matches the
			// default value, Default.
			confidenceLevelDefinition.SetAllowedValues(new string[] { "None", "90%", "95%", "98%", "99%", "Default" });

			// Optional expression with an empty default, so no stopping condition applies unless
			// one is entered.
			ExpressionPropertyDefinition stoppingConditionDefinition = new ExpressionPropertyDefinition("StoppingCondition")
			{
				DisplayName = ResourceStrings.StoppingCondition_DisplayName,
				Description = ResourceStrings.StoppingCondition_DefinitionDescription,
				CategoryName = ResourceStrings._Reporting,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			// The order of these Adds fixes the order of the definition's property list.
			PropertyDefinitions.Add(unitTypeDefinition);
			PropertyDefinitions.Add(statisticDataSourceDefinition);
			PropertyDefinitions.Add(statisticDataCategoryDefinition);
			PropertyDefinitions.Add(statisticDataItemDefinition);
			PropertyDefinitions.Add(logObservationsDefinition);
			PropertyDefinitions.Add(confidenceLevelDefinition);
			PropertyDefinitions.Add(stoppingConditionDefinition);
		}

		#endregion Constructor

		/// <summary>
		/// Creates an element instance with the given name.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			// Instances are always created with private scope.
			return new StatisticElement(this, name, ElementScope.Private);
		}

		/// <summary>
		/// Static utility method used to create an instance of this element type for the specified element space.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="space"></param>
		/// <returns></returns>
		public static StatisticElement Create(string name, ModelContext space)
		{
			// Uses the single definition registered for this type in the given context, so
			// instances share its property definitions.
			var definition = (TallyStatisticDefinition)GetDefinition<TallyStatisticDefinition>(space);
			return (StatisticElement)definition.CreateInstance(name);
		}


		/// <summary>
		/// Override that returns the .NET type instance.
		/// </summary>
		public override System.Type ElementType => typeof(StatisticElement);

		/// <summary>
		/// Override that returns the run space .NET type instance.
		/// </summary>
		public override System.Type RunSpaceType => typeof(StatisticRunSpace);

		/// <summary>
		/// The run space passed in must be a StatisticRunSpace, or the cast throws
		/// InvalidCastException.
		/// </summary>
		[ElementFunction("Minimum", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double Minimum(ElementRunSpace elementRunSpace, IRunSpaceContext runSpaceContext)
		{
			var tally = (StatisticRunSpace)elementRunSpace;
			return tally.Minimum();
		}

		[ElementFunction("Maximum", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double Maximum(ElementRunSpace elementRunSpace, IRunSpaceContext runSpaceContext)
		{
			var tally = (StatisticRunSpace)elementRunSpace;
			return tally.Maximum();
		}

		/// <summary>
		/// The only function here without dynamic units; the count comes back as a double.
		/// </summary>
		[ElementFunction("NumberObservations", IsStatisticFunction = true)]
		public static double NumberObservations(ElementRunSpace elementRunSpace, IRunSpaceContext runSpaceContext)
		{
			var tally = (StatisticRunSpace)elementRunSpace;
			return tally.Count();
		}

		[ElementFunction("Average", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double Average(ElementRunSpace elementRunSpace, IRunSpaceContext runSpaceContext)
		{
			var tally = (StatisticRunSpace)elementRunSpace;
			return tally.Average();
		}

		[ElementFunction("LastRecordedValue", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double LastRecordedValue(ElementRunSpace elementRunSpace, IRunSpaceContext runSpaceContext)
		{
			var tally = (StatisticRunSpace)elementRunSpace;
			return tally.StandardDeviation();
		}

		/// <summary>
		/// Width reported by the run space's confidence half-width calculation, for the level
		/// chosen in ConfidenceLevel.
		/// </summary>
		[ElementFunction("HalfWidth", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double HalfWidth(ElementRunSpace elementRunSpace, IRunSpaceContext runSpaceContext)
		{
			var tally = (StatisticRunSpace)elementRunSpace;
			return tally.ConfidenceHalfWidth();
		}
	}
}
