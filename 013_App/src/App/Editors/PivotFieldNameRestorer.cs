using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraPivotGrid;

namespace App.Editors;

/// <summary>
/// Snapshots each pivot field's caption and field name on construction and, on Dispose, puts back
/// any field name that changed, matching fields by caption.
/// </summary>
internal class PivotFieldNameRestorer : IDisposable
{
	private readonly IEnumerable<PivotGridField> fields;

	private FieldSnapshot[] snapshots;

	private PivotGridControl pivotGrid;

	public PivotFieldNameRestorer(PivotGridControl pivotGrid)
	{
		this.pivotGrid = pivotGrid;
		fields = this.pivotGrid.Fields.Cast<PivotGridField>();
		// ToArray takes the snapshot now; the fields sequence itself stays lazy, so Dispose
		// matches against the grid's fields at that later point.
		snapshots = fields.Select((PivotGridField field) => new FieldSnapshot
		{
			Caption = field.Caption,
			FieldName = field.FieldName,
			Field = field
		}).ToArray();
	}

	public void Dispose()
	{
		// BeginUpdate and EndUpdate bracket the renames so the grid refreshes once after all of
		// them.
		pivotGrid.BeginUpdate();
		// Each snapshot is restored only onto the field it was taken from, among the fields with a
		// matching caption; snapshots whose caption no longer matches that field are skipped.
		foreach (FieldPair<FieldSnapshot, PivotGridField> item in from hcol in snapshots.GroupJoin(fields, (FieldSnapshot index) => index.Caption, (PivotGridField field) => field.Caption, (FieldSnapshot index, IEnumerable<PivotGridField> fcoll) => new FieldPair<FieldSnapshot, PivotGridField>(index, fcoll.FirstOrDefault((PivotGridField f) => f == index.Field)))
			where hcol.Field != null && hcol.Field.FieldName != hcol.OldValue.FieldName
			select hcol)
		{
			item.Field.FieldName = item.OldValue.FieldName;
		}
		pivotGrid.EndUpdate();
	}

	private struct FieldSnapshot
	{
		public string Caption;

		public string FieldName;

		public PivotGridField Field;
	}
}
