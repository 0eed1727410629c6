/*
 * Defines a Tally step that records numeric observations into statistic elements. The TallyStep
 * constructor declares one standalone tally (statistic reference, value type, value expression and
 * observation count) and a repeating Tallies group whose rows carry the same four fields.
 * CreateInstance produces a TallyStepInstance, which binds those declarations to property
 * instances by name. Its Execute records the standalone tally first, then every Tallies row, then
 * stamps each statistic it recorded into with the current time, and leaves through the primary
 * exit. The remaining overrides adjust exit routing and remap or upgrade properties while a model
 * loads.
 */
namespace Steps
{

	using GalteZa;
	using System;
	using System.Collections.Generic;
	using App.Facility;
	using App.Elements;
	using App.Storage;
	using App.Properties;
	using ExpressionProperty = App.Storage.ExpressionProperty;
	using App.Tables;
	using App.Tokens;
	using App.Bindings;
	using App.Definitions;
	using App.Model;
	using App.Diagnostics;
	using AgentStatistics;
	using AddInContexts;
	using Csv;
	using ValueProviders;
	using Dorvetec.DorvetecEnums;
	using Dorvetec.Containers;
	using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;

	[StepCategory("Common Steps")]
	internal class TallyStep : TypedStep<TallyStep>
	{
		public TallyStep(ModelContext context)
			: base("Tally", context, null)
		{
			n(ResourceStrings.alN());
			var tallyStatisticName = new ElementReferenceProperty("TallyStatisticName", typeof(StatisticElement))
			{
				DisplayName = ResourceStrings.aoO(),
				Description = ResourceStrings.aon(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};

			// The value type picks the source of each observation in RecordTally: Expression
			// evaluates ValueExpression, while TimeBetween uses the current time minus the
			// statistic's last observation.
			var valueType = new EnumPropertyDefinition("ValueType", typeof(TallyValueType))
			{
				DisplayName = ResourceStrings.aoQ(),
				Description = ResourceStrings.aop(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = TallyValueType.Expression.ToString()
			};

			// Defaults to "0.0". Its HXa is the value type definition, and SetUnitTypeProperty
			// ties its unit type to the statistic reference.
			var valueExpression = new ExpressionPropertyDefinition("ValueExpression")
			{
				DisplayName = ResourceStrings.aoP(),
				Description = ResourceStrings.aoo(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = "0.0",
				HXa = valueType
			};

			valueExpression.d(0);
			valueExpression.SetUnitTypeProperty(tallyStatisticName);

			// Counts how many times the value is recorded. RecordTally floors it, so "1" records
			// once and 2.7 records twice.
			var numberOfObservations = new ExpressionPropertyDefinition("NumberOfObservations")
			{
				DisplayName = ResourceStrings.aoM(),
				Description = ResourceStrings.aol(),
				CategoryName = ResourceStrings.cP(),
				DefaultString = "1"
			};

			// Each row of this repeating group is a further tally, processed by Execute after the
			// standalone one. The two option groups are added to ChildDefinitions before the row
			// fields.
			var tallies = new RepeatingPropertyDefinition("Tallies", this)
			{
				Description = ResourceStrings.aom(),
				DisplayName = ResourceStrings.aoN(),
				CategoryName = ResourceStrings.cs(),
				RequiredValue = false
			};

			var mainOptionsInfo = new PropertyGroup();
			mainOptionsInfo.Name = ResourceStrings.cs();
			mainOptionsInfo.Description = ResourceStrings.cs();
			mainOptionsInfo.InitiallyExpanded = true;
			var mainOptions = mainOptionsInfo;

			var advancedOptionsInfo = new PropertyGroup();
			advancedOptionsInfo.Name = ResourceStrings.cP();
			advancedOptionsInfo.Description = ResourceStrings.cP();
			advancedOptionsInfo.InitiallyExpanded = false;
			var advancedOptions = advancedOptionsInfo;

			tallies.ChildDefinitions.A(mainOptions);
			tallies.ChildDefinitions.A(advancedOptions);

			// The row fields mirror the standalone four, but take their categories from the
			// groups: the statistic, value type and expression go under main options, and the
			// observation count goes under advanced options.
			var talliesTallyStatisticName = new ElementReferenceProperty("TalliesTallyStatisticName", typeof(StatisticElement))
			{
				DisplayName = ResourceStrings.aoO(),
				Description = ResourceStrings.aon(),
				CategoryName = mainOptions.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			var talliesValueType = new EnumPropertyDefinition("TalliesValueType", typeof(TallyValueType))
			{
				DisplayName = ResourceStrings.aoQ(),
				Description = ResourceStrings.aop(),
				CategoryName = mainOptions.Name,
				DefaultString = TallyValueType.Expression.ToString()
			};

			var talliesValueExpression = new ExpressionPropertyDefinition("TalliesValueExpression")
			{
				DisplayName = ResourceStrings.aoP(),
				Description = ResourceStrings.aoo(),
				CategoryName = mainOptions.Name,
				DefaultString = "0.0",
				HXa = talliesValueType
			};

			talliesValueExpression.d(0);
			talliesValueExpression.SetUnitTypeProperty(talliesTallyStatisticName);

			var talliesNumberOfObservations = new ExpressionPropertyDefinition("TalliesNumberOfObservations")
			{
				DisplayName = ResourceStrings.aoM(),
				Description = ResourceStrings.aol(),
				CategoryName = advancedOptions.Name,
				DefaultString = "1"
			};

			// The Add order fixes the slots Execute reads from each row: GetSlot(0) is the
			// statistic, 1 the value type, 2 the expression and 3 the observation count.
			// GetPropertyForLoad also takes index 2 as the expression, so reordering these breaks
			// both.
			tallies.ChildDefinitions.Add(talliesTallyStatisticName);
			tallies.ChildDefinitions.Add(talliesValueType);
			tallies.ChildDefinitions.Add(talliesValueExpression);
			tallies.ChildDefinitions.Add(talliesNumberOfObservations);

			Bw().Add(tallyStatisticName);
			Bw().Add(valueType);
			Bw().Add(valueExpression);
			Bw().Add(numberOfObservations);

			Bw().Add(tallies);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			// The new instance receives the step's HXo as its model context.
			return new TallyStepInstance(name, HXo);
		}
	}

	/// <summary>
	/// Runtime instance of a Tally step. It holds the bound property instances in the fields at the
	/// end of the class and does the recording.
	/// </summary>
	internal class TallyStepInstance : DefinitionBase<TallyStep>
	{
		public TallyStepInstance(string name, ModelContext context)
			: base(name, context)
		{

		}

		protected override void BindToPropertyInstances()
		{
			// Each lookup matches the name declared in TallyStep, and each as cast yields null if
			// the property found has another type. The base call runs only after all five fields
			// are set.
			SetTallyStatisticNameProperty(propertyGroup.A(property => property.Name == "TallyStatisticName", RuleOrigin.Cod) as ObjectReferenceProperty);
			SetValueTypeProperty(propertyGroup.A(property => property.Name == "ValueType", RuleOrigin.Cod) as EnumPropertyItem);
			SetValueExpressionProperty(propertyGroup.A(property => property.Name == "ValueExpression", RuleOrigin.Cod) as ExpressionProperty);
			SetNumberOfObservationsProperty(propertyGroup.A(property => property.Name == "NumberOfObservations", RuleOrigin.Cod) as ExpressionProperty);
			SetTalliesProperty(propertyGroup.A(property => property.Name == "Tallies", RuleOrigin.Cod) as RepeatGroup);
			base.BindToPropertyInstances();
		}

		public ObjectReferenceProperty TallyStatisticNameProperty()
		{
			return tallyStatisticNameProperty;
		}

		private void SetTallyStatisticNameProperty(ObjectReferenceProperty value)
		{
			tallyStatisticNameProperty = value;
		}

		public EnumPropertyItem ValueTypeProperty()
		{
			return valueTypeProperty;
		}

		private void SetValueTypeProperty(EnumPropertyItem value)
		{
			valueTypeProperty = value;
		}

		public ExpressionProperty ValueExpressionProperty()
		{
			return valueExpressionProperty;
		}

		private void SetValueExpressionProperty(ExpressionProperty value)
		{
			valueExpressionProperty = value;
		}

		public ExpressionProperty NumberOfObservationsProperty()
		{
			return numberOfObservationsProperty;
		}

		private void SetNumberOfObservationsProperty(ExpressionProperty value)
		{
			numberOfObservationsProperty = value;
		}

		public RepeatGroup TalliesProperty()
		{
			return talliesProperty;
		}

		private void SetTalliesProperty(RepeatGroup value)
		{
			talliesProperty = value;
		}
		public override void Execute(TokenRunSpace token)
		{
			// Collects every statistic that RecordTally recorded into, so that their last
			// observation is set once all tallies are done. A statistic used by several rows
			// appears once per row.
			var statistics = new List<StatisticRunSpace>(1);
			// The standalone tally uses row index -1, which keeps it apart from the Tallies rows,
			// numbered from 0.
			RecordTally(token, statistics, new ResolvedSlot<ObjectReferenceProperty>(TallyStatisticNameProperty()), new ResolvedSlot<EnumPropertyItem>(ValueTypeProperty()), new ResolvedSlot<ExpressionProperty>(ValueExpressionProperty()), new ResolvedSlot<ExpressionProperty>(NumberOfObservationsProperty()), -1);
			var rowCount = TalliesProperty().A(token, token.ParentObjectRunSpace2, null);
			for (var row = 0; row < rowCount; row++)
			{
				// The cursor is disposed after each row. Its slots are read by position, matching
				// the order in which TallyStep added the row definitions.
				using (var cursor = TalliesProperty().A(row, token, token.ParentObjectRunSpace2, null, DefinitionKind.CRg))
				{
					RecordTally(token, statistics, cursor.GetSlot<ObjectReferenceProperty>(0), cursor.GetSlot<EnumPropertyItem>(1), cursor.GetSlot<ExpressionProperty>(2), cursor.GetSlot<ExpressionProperty>(3), row);
				}
			}
			// Setting the last observation only here means it changes once per Execute, after all
			// recording, with the same current time for every statistic.
			foreach (var statistic in statistics)
			{
				statistic.SetLastObservation(token.GetTimeSource().d());
			}
			// The step always continues through the primary exit, even when nothing was recorded.
			PrimaryExit.A(token, false);
		}

		/// <summary>
		/// Records one tally, either the standalone fields (rowIndex -1) or one Tallies row, and
		/// appends the statistic to statistics once its observation loop has run.
		/// </summary>
		private void RecordTally(TokenRunSpace token, List<StatisticRunSpace> statistics, ResolvedSlot<ObjectReferenceProperty> tallyStatisticNamePropertyInstance, ResolvedSlot<EnumPropertyItem> valueTypePropertyInstance, ResolvedSlot<ExpressionProperty> valueExpressionPropertyInstance, ResolvedSlot<ExpressionProperty> numberOfObservationsPropertyInstance, int rowIndex)
		{
			var statistic = ElementResolver.ResolveSpecificElementProperty<StatisticRunSpace, ObjectReferenceProperty>(token, tallyStatisticNamePropertyInstance, rowIndex, false, false);
			// A tally without a resolvable statistic is skipped silently and is not added to
			// statistics.
			if (statistic == null)
			{
				return;
			}
			var valueType = (TallyValueType)valueTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, rowIndex);
			// A TimeBetween value needs a statistic with Time units. A mismatch is reported, but
			// recording still goes ahead.
			if (valueType == TallyValueType.TimeBetween && statistic.UnitType != UnitType.Time)
			{
				ErrorReporter.Report(token, tallyStatisticNamePropertyInstance.GetValue(), string.Format(ResourceStrings.mV(), statistic.HierarchicalName, UnitType.Time.ToString()));
			}
			// Floor makes the count whole: 3.9 gives 3 observations, while 0.4 gives 0 and is
			// skipped below, as are NaN and negative counts.
			var observations = Math.Floor(numberOfObservationsPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, rowIndex));
			if (double.IsNaN(observations) || observations <= 0)
			{
				if (token.TraceFlag)
				{
					var skippedMessage = string.Format(ResourceStrings.aVe(), observations.ToString(), valueType.ToString(), statistic.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, skippedMessage);
				}
				return;
			}
			if (token.TraceFlag)
			{
				var startMessage = string.Format(ResourceStrings.aVf(), observations.ToString(), valueType.ToString(), statistic.HierarchicalName);
				token.traceMethod(token, ExperimentPhase.Member0, startMessage);
			}
			// Each pass evaluates the value again, so an expression may give a different value per
			// observation. With TimeBetween the value is now minus LastObservation, for example 12
			// minus 9 records 3.
			for (var observation = 0; observation < observations; observation++)
			{
				var value = valueType == TallyValueType.Expression ? valueExpressionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, rowIndex) : token.GetTimeSource().d() - statistic.LastObservation();
				// A NaN value skips only this observation; the statistic is still added to
				// statistics afterwards.
				if (double.IsNaN(value))
				{
					if (token.TraceFlag)
					{
						var invalidMessage = string.Format(ResourceStrings.aVG(), value.ToString(), statistic.HierarchicalName);
						token.traceMethod(token, ExperimentPhase.Member0, invalidMessage);
					}
					continue;
				}

				if (token.TraceFlag)
				{
					var format = ResourceStrings.aVF();
					// The trace shows the value converted to the statistic's units, with its unit
					// label. It inserts a separating space only when the unit type is not
					// Unspecified.
					var recordMessage = string.Format(format,
						((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(value, statistic.UnitType),
						((ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel(statistic.UnitType),
						(statistic.UnitType == UnitType.Unspecified) ? string.Empty : " ",
						statistic.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, recordMessage);
				}
				statistic.RecordValue(token, value);
			}
			statistics.Add(statistic);
		}

		/// <summary>
		/// Returns MainExit when the standalone statistic property passes the A check on this run
		/// space and the Tallies group has no rows. Otherwise, or if that check throws a
		/// DorvetecRuntimeException, the base routing decides.
		/// </summary>
		protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
		{
			try
			{
				if (((PropertyInstance)TallyStatisticNameProperty()).A(runSpace) && TalliesProperty().A(null, runSpace, null) == 0)
				{
					return StepBase.ExitRouting.MainExit;
				}
			}
			catch (DorvetecRuntimeException)
			{
			}
			return base.GetStaticExitRoutingFor(runSpace);
		}

		/// <summary>
		/// When context.L() is below 8 and the value type is TimeBetween, the referenced
		/// statistic's units are set to Time, matching the check in RecordTally. Any exception is
		/// only traced, and the base upgrade runs in every case.
		/// </summary>
		public override void DoVersionUpgrade(LoadContext context)
		{
			if (context.L() < 8)
			{
				try
				{
					if ((TallyValueType)ValueTypeProperty().GetEnumValue(null, null) == TallyValueType.TimeBetween)
					{
						var element = TallyStatisticNameProperty().bh();
						var statisticElement = element as StatisticElement;
						if (statisticElement != null)
						{
							statisticElement.UnitsSetting().Value = UnitType.Time.ToString();
						}
					}
				}
				catch (Exception exception)
				{
					System.Diagnostics.Trace.TraceError("Exception doing version upgrade for tally step. Message " + exception.Message + ", Stack trace: " + exception.StackTrace);
				}
			}
			base.DoVersionUpgrade(context);
		}

		/// <summary>
		/// When context.L() is below 221, the name "Value" maps to the standalone value expression,
		/// and "TalliesValue" maps to slot 2, the expression, of the last Tallies row. All other
		/// names fall through to the base lookup.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
		{
			if (context.L() < 221)
			{
				if (NameComparer.a(name, "Value"))
				{
					return ValueExpressionProperty();
				}
				if (NameComparer.a(name, "TalliesValue"))
				{
					var lastRow = TalliesProperty().fdk.Count - 1;
					return TalliesProperty().fdk[lastRow][2];
				}
			}
			return base.GetPropertyForLoad(name, context);
		}
		/// <summary>
		/// Set only by BindToPropertyInstances through the private setters, and read through the
		/// public accessor methods.
		/// </summary>
		private ObjectReferenceProperty tallyStatisticNameProperty;
		private EnumPropertyItem valueTypeProperty;
		private ExpressionProperty valueExpressionProperty;
		private ExpressionProperty numberOfObservationsProperty;
		private RepeatGroup talliesProperty;
	}
}
