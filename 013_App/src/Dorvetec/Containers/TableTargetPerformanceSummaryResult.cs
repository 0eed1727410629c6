/*
 * Holds one fixed figure from a target performance summary: its table, target, bounds kind,
 * whether it is a total or a percent, and its value. The DisplayName attributes supply the column
 * headers when its public properties are bound. WriteToXml and CreateFromXml save and restore an
 * entry by table and target name.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Tables;
using Parsing;
using Targets;

namespace Dorvetec.Containers
{
	[Obfuscation(Exclude = true)]
	internal class TableTargetPerformanceSummaryResult
	{
		private readonly Table2 _table;
		private readonly TableTarget _target;
		private readonly BoundsType _bounds;
		private readonly TableTargetPerformanceSummaryStatistics _statistic;
		private readonly double _value;

		public TableTargetPerformanceSummaryResult(Table2 table, TableTarget target, BoundsType bounds, 
			TableTargetPerformanceSummaryStatistics statistic, double value)
		{
			_table = table;
			_target = target;
			_bounds = bounds;
			_statistic = statistic;
			_value = value;
		}

		[DisplayName("Table Name")]
		public string TableName => _table.Name;

		[DisplayName("Target Name")]
		public string TargetName => _target.Name;

		[DisplayName("Data Item")]
		public string DataItem
		{
			get 
			{
				switch (_bounds)
				{
					case BoundsType.AboveBounds:
						// Removes spaces from the target's label for this bound before formatting;
						// a label "Within Limits" becomes "WithinLimits". Any other bounds value
						// gives an empty string.
						return string.Format(ResourceStrings.DataItemFormat(), _target.GetAboveUpperBoundLabelOrDefault().Replace(" ", string.Empty));
					case BoundsType.BelowBounds:
						return string.Format(ResourceStrings.DataItemFormat(), _target.GetBelowLowerBoundLabelOrDefault().Replace(" ", string.Empty));
					case BoundsType.WithinBounds:
						return string.Format(ResourceStrings.DataItemFormat(), _target.GetWithinBoundsLabelOrDefault().Replace(" ", string.Empty));
					case BoundsType.NoValue:
						return string.Format(ResourceStrings.DataItemFormat(), _target.GetNoValueLabelOrDefault().Replace(" ", string.Empty));
					default:
						return string.Empty;
				}
			}
		}

		[DisplayName("Statistic")]
		public string Statistic
		{
			get
			{
				// Maps the statistic to its summary column name; unknown values give an empty
				// string.
				switch (_statistic)
				{
					case TableTargetPerformanceSummaryStatistics.Percent:
						return StatisticGroup.PerformanceSummaryPercentColumnName;
					case TableTargetPerformanceSummaryStatistics.Total:
						return StatisticGroup.PerformanceSummaryTotalColumnName;
					default:
						return string.Empty;
				}
			}
		}

		[DisplayName("Total")]
		public double Total => _value;

		internal void WriteToXml(XmlWriter writer)
		{
			// Names are written rather than references, so loading must find the table and target
			// again in the model.
			writer.WriteStartElement(XML_ELEMENT_NAME);
			XmlHelper.WriteAttributeString(writer, "TableName", TableName);
			XmlHelper.WriteAttributeString(writer, "TargetName", TargetName);
			XmlHelper.WriteAttributeEnum(writer, "BoundsType", _bounds);
			XmlHelper.WriteAttributeEnum(writer, "Statistic", _statistic);
			XmlHelper.WriteAttributeDouble(writer, "Total", Total, double.MinValue);
			writer.WriteEndElement();
		}

		internal static TableTargetPerformanceSummaryResult CreateFromXml(XmlReader reader, LoadContext readContext, ExperimentRunner model)
		{
			// Returns null unless the reader is on this element and every attribute is present.
			// The table name must also match one of the model's data tables, and the target name
			// must match a target in that table.
			if (reader.Name == XML_ELEMENT_NAME)
			{
				string tableName = null;
				string targetName = null;
				BoundsType? bounds = null;
				TableTargetPerformanceSummaryStatistics? statistic = null;
				// NaN stands for a missing total, so an entry whose stored total is NaN is
				// rejected as well.
				double total = double.NaN;

				if (reader.ReadToMatchingElementWithAttributes(XML_ELEMENT_NAME, (XmlReader attrReader) =>
				{
					attrReader.ReadAttributeString("TableName", (string s) => { tableName = s; });
					attrReader.ReadAttributeString("TargetName", (string s) => { targetName = s; });
					attrReader.ReadAttributeEnum("BoundsType", (BoundsType b) => { bounds = b; });
					attrReader.ReadAttributeEnum("Statistic", (TableTargetPerformanceSummaryStatistics s) => { statistic = s; });
					attrReader.ReadAttributeDouble("Total", (double d) => { total = d; });
				}, (XmlHelper.ElementHandler)null) &&
				!string.IsNullOrWhiteSpace(tableName))
				{
					var table = model.GetDataManager().GetAllDataTables().GetTableByName(tableName);
					if (table != null && !string.IsNullOrWhiteSpace(targetName))
					{
						var target = table.GetScopeContext().GetTargets().GetTargetFromName(targetName);
						if (target != null && bounds.HasValue && statistic.HasValue && !double.IsNaN(total))
						{
							return new TableTargetPerformanceSummaryResult(table, target, bounds.Value, statistic.Value, total);
						}
					}
				}
			}
			return null;
		}

		internal static string XML_ELEMENT_NAME = "TargetPerformanceSummaryResult";
	}
}
