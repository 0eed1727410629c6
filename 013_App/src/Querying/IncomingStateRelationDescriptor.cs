/*
 * Exposes a row's incoming state relation as a read-only list of related rows. GetValue takes the
 * source table from the cache by the schema's FromTableName. It returns a list of only the rows
 * indexed by this row's detail for that table.
 */
using System.ComponentModel;
using System.Linq;
using BrideLin.DTO;

namespace Querying
{
	internal class IncomingStateRelationDescriptor : PropertyDescriptor
	{
		private readonly string displayName;
		private readonly BrideLin.DTO.TableStateIncomingRelationSchemaDTO relationSchema;
		private readonly TableQueryCache cache;
		/// <summary>
		/// ab is the property name and ac the display name; neither is read from the schema.
		/// </summary>
		public IncomingStateRelationDescriptor(BrideLin.DTO.TableStateIncomingRelationSchemaDTO aa, string ab, string ac, TableQueryCache ad) : base(ab, null)
		{
			this.relationSchema = aa;
			this.cache = ad;
			this.displayName = ac;
		}
		private string GetDisplayName() => this.displayName;
		public override string DisplayName => this.GetDisplayName();
		public BrideLin.DTO.TableStateIncomingRelationSchemaDTO GetRelationSchema() => this.relationSchema;
		private TableQueryCache GetCache() => this.cache;
		public override System.Type ComponentType => typeof(BrideLin.DTO.TableRowDataDTO);
		public override bool IsReadOnly => true;
		public override System.Type PropertyType => typeof(QueryTable);
		public override object GetValue(object aa)
		{
			var item = aa as BrideLin.DTO.TableRowDataDTO;
			if (item == null) return null;
			var rows = this.GetCache().GetTable(this.GetRelationSchema().FromTableName);
			var details = item.Details.FirstOrDefault(this.IsFromTable);
			// Without a matching detail the list is empty rather than null; only a non-row
			// component yields null.
			return new RowIndexList(rows, details?.RowIndices ?? System.Array.Empty<int>());
		}
		public override bool CanResetValue(object aa) => false;
		public override void ResetValue(object aa) { }
		public override void SetValue(object aa, object ab) { }
		public override bool ShouldSerializeValue(object aa) => false;

		private bool IsFromTable(BrideLin.DTO.TableRowDataDetailDTO aa) => aa.TableName == this.GetRelationSchema().FromTableName;
	}
}
