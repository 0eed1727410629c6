/*
 * Base for read-only target columns over row data. It keeps the target schema, ignores writes and
 * resets, and maps the target's data type to a CLR type for subclasses.
 */
using System;
using System.ComponentModel;
using BrideLin.DTO;

namespace Querying
{
	internal abstract class TargetDescriptor : PropertyDescriptor
	{
		private readonly BrideLin.DTO.TableTargetSchemaDTO targetSchema;
		/// <summary>
		/// The property name comes from ab, not from the schema, so subclasses choose the column
		/// name.
		/// </summary>
		public TargetDescriptor(BrideLin.DTO.TableTargetSchemaDTO aa, string ab) : base(ab, null)
		{
			this.targetSchema = aa;
		}

		public override bool CanResetValue(object aa) => false;
		public override System.Type ComponentType => typeof(BrideLin.DTO.TableRowDataDTO);
		public override bool IsReadOnly => true;
		public override void ResetValue(object aa) { }
		public override void SetValue(object aa, object ab) { }
		public override bool ShouldSerializeValue(object aa) => false;

		protected BrideLin.DTO.TableTargetSchemaDTO GetTargetSchema() => this.targetSchema;
		protected System.Type GetValueType()
		{
			switch(this.GetTargetSchema().DataType)
			{
				case BrideLin.DTO.TableTargetDataType.Real:
					return typeof(double);
				case BrideLin.DTO.TableTargetDataType.Integer:
					return typeof(int);
				case BrideLin.DTO.TableTargetDataType.DateTime:
					return typeof(DateTime);
				case BrideLin.DTO.TableTargetDataType.Boolean:
					return typeof(bool);
				// Unlisted types fall back to string rather than throwing, and DateTime is not
				// nullable here.
				default:
					return typeof(string);
			}
		}
		public BrideLin.DTO.TableTargetSchemaDTO GetSchema() => this.GetTargetSchema();
	}
}
