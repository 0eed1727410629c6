/*
 * Turns one schema column into a property descriptor over row data, so bound views can read typed
 * cells. Subclasses choose which value array of a row is searched, and may map the incoming object
 * to another row first. GetValue then finds the first value with this column's name and parses its
 * text by the column's data type. Display name, read-only flag, attributes and property type all
 * come from the same column schema, and writes are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Globalization;
using System.Linq;
using BrideLin;
using BrideLin.DTO;

namespace Querying
{

	internal abstract class ColumnDescriptor : PropertyDescriptor
	{
		private readonly BrideLin.DTO.TableColumnSchemaDTO columnSchema;
		/// <summary>
		/// Set only for IntegerOrInfinity columns, where it is the shared blank-as-zero converter.
		/// Otherwise it stays null and Converter falls back to the base converter.
		/// </summary>
		private readonly TypeConverter converter;
		public ColumnDescriptor(BrideLin.DTO.TableColumnSchemaDTO aa) : base(aa.Name, null)
		{
			this.columnSchema = aa;
			if (this.GetColumnSchema().DataType == BrideLin.DTO.TableColumnDataType.IntegerOrInfinity)
			{
				this.converter = IntegerConverter;
			}
		}

		public BrideLin.DTO.TableColumnSchemaDTO GetColumnSchema() => this.columnSchema;
		public override string DisplayName => this.GetColumnSchema().DisplayName ?? this.GetColumnSchema().Name;
		public override System.ComponentModel.TypeConverter Converter => this.GetConverter() ?? base.Converter;
		public override AttributeCollection Attributes
		{
			get
			{
				var builder = new List<Attribute>();
				// Key columns get both Key and Required.
				if (this.GetColumnSchema().IsKey)
				{
					builder.Add(new KeyAttribute());
					builder.Add(new RequiredAttribute());
				}
				// A foreign key attribute is added only when both the target table name and the
				// target column name are present.
				if (this.GetColumnSchema().ForeignKeyInfo?.ToTableName != null)
				{
					if (this.GetColumnSchema().ForeignKeyInfo?.ToColumnName != null)
					{
						builder.Add(new TableForeignKeyAttribute(this.GetColumnSchema().ForeignKeyInfo.ToTableName, this.GetColumnSchema().ForeignKeyInfo.ToColumnName));
					}
				}
				if (this.GetColumnSchema().ValueSelections != null)
				{
					builder.Add(new ValueSelectionAttribute(this.GetColumnSchema().ValueSelections));
				}
				// With nothing collected, the base attributes are returned instead of an empty
				// collection.
				if (builder.Count > 0) return new AttributeCollection(builder.ToArray());
				return base.Attributes;
			}
		}
		public override System.Type ComponentType => typeof(BrideLin.DTO.TableRowDataDTO);
		public override bool IsReadOnly => !this.GetColumnSchema().OperationalPlanningEditable;
		public override System.Type PropertyType
		{
			get
			{
				switch (this.GetColumnSchema().DataType)
				{
					case BrideLin.DTO.TableColumnDataType.Real: return typeof(double);
					case BrideLin.DTO.TableColumnDataType.IntegerOrInfinity: return typeof(int);
					case BrideLin.DTO.TableColumnDataType.Boolean: return typeof(bool);
					case BrideLin.DTO.TableColumnDataType.DateTime: return typeof(DateTime?);
					case BrideLin.DTO.TableColumnDataType.Color: return typeof(Color);
					case BrideLin.DTO.TableColumnDataType.String: return typeof(string);
					// A data type without a mapping throws, so any new column type must be added
					// here.
					default: throw new InvalidOperationException();
				}
			}
		}
		public override bool CanResetValue(object aa) => false;
		protected abstract BrideLin.DTO.TableRowDataPropertyValueDTO[] PropertyValuesFrom(BrideLin.DTO.TableRowDataDTO aa);
		protected virtual BrideLin.DTO.TableRowDataDTO TableRowDataFrom(object aa) => aa as BrideLin.DTO.TableRowDataDTO;
		public override object GetValue(object aa)
		{
			var item = this.TableRowDataFrom(aa);
			if (item != null)
			{
				var values = this.PropertyValuesFrom(item);
				// Only the first value with this column's name counts. A missing array, a missing
				// match or a null Value gives null.
				var firstValue = values?.FirstOrDefault(this.MatchesName);
				if (firstValue?.Value != null)
				{
					string value = firstValue.Value;
					switch (this.GetColumnSchema().DataType)
					{
						case BrideLin.DTO.TableColumnDataType.Real:
							double doubleValue = 0.0;
							// Any number style in the invariant culture is accepted, so "1,234.5"
							// parses to 1234.5. Text that still fails reads as 0.0.
							if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
							{
								return doubleValue;
							}
							return 0.0;
						case BrideLin.DTO.TableColumnDataType.IntegerOrInfinity:
							int intValue = 0;
							if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
							{
								return intValue;
							}
							else if (String.Compare(value, "Infinity", true) == 0)
							{
								return "Infinity";
							}
							return 0;
						case BrideLin.DTO.TableColumnDataType.Boolean:
							bool boolValue = false;
							// Only "true" or "false" in any letter case is accepted, and anything
							// else reads as false.
							if (bool.TryParse(value, out boolValue))
							{
								return boolValue;
							}
							return false;
						case BrideLin.DTO.TableColumnDataType.DateTime:
							if (string.IsNullOrEmpty(value)) return null;

							DateTime dateValue = DateTime.MinValue;
							// Try parsing as an exact ISO 8601 datetime with Z to specify UTC.
							if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateValue))
							{
								return dateValue;
							}
							// Try parsing again without the RoundTripKind, to handle any previously saved data that did not have the Z
							else if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
							{
								return dateValue;
							}
							// Text that fails both parses reads as DateTime.MinValue, while empty
							// text gives null.
							return DateTime.MinValue;
						case BrideLin.DTO.TableColumnDataType.Color:
							return Csv.ColorConverter.A(value);
						default:
							// String columns and any other type return the raw text.
							return value;
					}
				}
			}
			return null;
		}
		public override void ResetValue(object aa) { }
		public override void SetValue(object aa, object ab) { }
		public override bool ShouldSerializeValue(object aa) => false;

		/// <summary>
		/// One converter instance is shared by every descriptor. As a static field it is
		/// initialized before any constructor assigns it.
		/// </summary>
		private static readonly Resources.BlankAsZeroInt32Converter IntegerConverter = new Resources.BlankAsZeroInt32Converter();

		private System.ComponentModel.TypeConverter GetConverter() => this.converter;
		private bool MatchesName(BrideLin.DTO.TableRowDataPropertyValueDTO aa) => aa.Name == this.Name;
	}
}
