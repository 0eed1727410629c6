/*
 * Exposes one named state of a row as a read-only typed column. The display name is the escaped
 * state name, plus a unit label when a unit is set, and Real states gain a display format.
 * GetValue returns the first state value with this name, converting a long to int so that integer
 * states match the int property type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Dorvetec.DorvetecEnums;
using GalteZa;
using BrideLin.DTO;

namespace Querying
{

	internal class StateDescriptor : PropertyDescriptor
	{
		private readonly BrideLin.DTO.TableStateSchemaDTO stateSchema;
		public StateDescriptor(BrideLin.DTO.TableStateSchemaDTO aa) : base(aa.Name, null)
		{
			this.stateSchema = aa;
		}

		private BrideLin.DTO.TableStateSchemaDTO GetStateSchema() => this.stateSchema;

		public override string DisplayName
		{
			get
			{
				string name = App.ResourceLocations.CsvEscaping.A(this.GetStateSchema().Name);

				// DateTime states never get a unit suffix, even when a unit is set.
				if (this.GetStateSchema().UnitType != DorvetecUnitType.Unspecified && this.GetStateSchema().DataType != TableStateDataType.DateTime)
				{
					UnitType displayunits = global::TransformScopes.UnitConverter.A(this.GetStateSchema().UnitType);
					name += string.Format(" ({0})", Csv.UnitConverter.A(displayunits, 0));
				}
				return name;
			}
		}
		protected override Attribute[] AttributeArray
		{
			get
			{
				// Attributes from the base are kept, and the format is appended to them.
				List<Attribute> attrs = new List<Attribute>(base.AttributeArray);

				if (this.GetStateSchema().DataType == TableStateDataType.Real)
				{
					attrs.Add(new DisplayFormatAttribute()
					{
						DataFormatString = !String.IsNullOrEmpty(this.GetStateSchema().DisplayFormat) ? this.GetStateSchema().DisplayFormat : "{0:N4}"
					});
				}
				return attrs.ToArray();
			}
		}
		public override System.Type ComponentType => typeof(BrideLin.DTO.TableRowDataDTO);
		public override bool IsReadOnly => true;
		public override System.Type PropertyType
		{
			get
			{
				switch (this.GetStateSchema().DataType)
				{
					case BrideLin.DTO.TableStateDataType.Real: return typeof(double);
					case BrideLin.DTO.TableStateDataType.Integer: return typeof(int);
					case BrideLin.DTO.TableStateDataType.Boolean: return typeof(bool);
					case BrideLin.DTO.TableStateDataType.DateTime: return typeof(DateTime?);
					case BrideLin.DTO.TableStateDataType.String: return typeof(string);
					// A state data type without a mapping throws.
					default: throw new InvalidOperationException();
				}
			}
		}
		public override bool CanResetValue(object aa) => false;
		public override object GetValue(object aa)
		{
			var item = aa as BrideLin.DTO.TableRowDataDTO;
			if (item != null)
			{
				// A missing States array or a missing matching state gives null.
				var value = item.States?.FirstOrDefault(this.MatchesName)?.Value;

				if (value is long)
				{
					// Expose backing long data type as int, as this is our standard .net "int" type exposed with other adapters (for Rows)
					long lvalue = (long)value;
					value = (int)lvalue;
				}
				return value;
			}
			return null;
		}
		public override void ResetValue(object aa) { }
		public override void SetValue(object aa, object ab) { }
		public override bool ShouldSerializeValue(object aa) => false;

		private bool MatchesName(BrideLin.DTO.TableRowDataStateValueDTO aa) => aa.Name == this.Name;
	}
}
