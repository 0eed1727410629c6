/*
 * Holds the rows of the Material Usage Log for data binding and keeps their expression columns
 * aligned with the model's material usage expressions. It mirrors InventoryReviewLog: the
 * constructor hooks the runner's replacement event and, unless told to skip, the expression list
 * and MaterialUsages events. The handlers edit every row's ExpressionValues and raise
 * property-descriptor notifications, and Save and Load use the same binary layout. ShouldLog
 * decides whether this log is recorded at all, and RuntimeLogExpressions is not gated by export
 * settings.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using GalteZa;
using GalteZa.Extensions;

using AddInRegistry;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using Csv;
using Engine;
using Resources;
using ValueProviders;

namespace Logs
{
	/// <summary>
	/// Collection for rows in Material Usage Log. Each row is a <see cref="MaterialUsageRecord"/>.
	/// </summary>
	internal class MaterialUsageLog : BindingList<MaterialUsageRecord>, IMaterialUsageLog, ITypedList
	{
		private readonly ExperimentRunner m_hasLogExpressions;
		private DateTime m_startTime;

		/// <summary>
		/// Interactive and plan exports always log. Otherwise the project's material usage setting
		/// decides, and a null project definition means no logging.
		/// </summary>
		public static bool ShouldLog(ExportSettings runContext, AddInDataSource projDef)
		{
			return (runContext.IsInteractiveExport() || runContext.IsPlanExport()) ? true : (projDef?.IsMaterialUsageLogEnabled() ?? false);
		}

		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public MaterialUsageLog() : this(null)
		{
		}

		/// <summary>
		/// Passing true skips the expression-list subscriptions, as expressionsForScenario does in
		/// InventoryReviewLog.
		/// </summary>
		public MaterialUsageLog(ExperimentRunner hasLogExpressions, bool ignored = false)
		{
			m_hasLogExpressions = hasLogExpressions;
			if (m_hasLogExpressions != null)
				m_hasLogExpressions.AddReplacementRequested(new EventHandler(hasLogExpressions_ProjectChanged));

			if (!ignored && m_hasLogExpressions != null && m_hasLogExpressions.GetFacilityModel() != null)
			{
				m_hasLogExpressions.GetFacilityModel().GetMaterialUsageLogExpressions().ListChanged += LogExpressions_ListChanged;
				m_hasLogExpressions.GetFacilityModel().MaterialUsages.AddInsertedHandler(LogExpressions_LogExpressionInserted);
				m_hasLogExpressions.GetFacilityModel().MaterialUsages.AddChangedHandler(LogExpressions_LogExpressionRemoved);
			}
		}

		public ExperimentRunner GetOwner() { return m_hasLogExpressions; }

		private void LogExpressions_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				// The expression is fetched by e.NewIndex, so it must still be at that index in
				// the queue set.
				var le = m_hasLogExpressions.GetFacilityModel().GetMaterialUsageLogExpressions()[e.NewIndex];

				foreach (var row in this)
					row.ExpressionValues.RemoveMatching(le, (e.PropertyDescriptor != null) ? e.PropertyDescriptor.Name : null);

				OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<MaterialUsageExpression, MaterialUsageRecord>(le, m_hasLogExpressions)));
			}
		}

		private void LogExpressions_LogExpressionInserted(object sender, LogExpressionContainer<MaterialUsageExpression>.LogExpressionEventArgs e)
		{
			var le = e.Item;
			// Don't care about the insertion point in this log. New columns go at the end.

			LogExpressionBase.RestoreRowValues<MaterialUsageRecord>(e.SecondaryValue, this, (MaterialUsageRecord r, object value) => r.ExpressionValues.SetResultFromObject(le, value));
			this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<MaterialUsageExpression, MaterialUsageRecord>(le, m_hasLogExpressions)));
		}

		private void LogExpressions_LogExpressionRemoved(object sender, LogExpressionContainer<MaterialUsageExpression>.LogExpressionEventArgs e)
		{
			var le = e.Item;
			// Keep the removed values, so that the deletion can be undone cleanly.
			e.SecondaryValue = LogExpressionBase.CaptureRowValues<MaterialUsageRecord>(this, (MaterialUsageRecord renewalRow) =>
			{
				LogExpressionBase.IExpressionValue value = null;
				if (renewalRow.ExpressionValues.TryGetResult(le, out value))
					return Tuple.Create(true, value);
				return Tuple.Create(false, value);
			}, e.SecondaryValue);
			foreach (var renewalRow in this)
				renewalRow.ExpressionValues.Remove(le);
			this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<MaterialUsageExpression, MaterialUsageRecord>(le, m_hasLogExpressions)));
		}

		private void hasLogExpressions_ProjectChanged(object sender, EventArgs e)
		{
			if (m_hasLogExpressions != null)
				m_startTime = m_hasLogExpressions.GetSettings().StartTime;
		}

		internal DateTime GetStartTime() { return m_startTime; }

		/// <summary>
		/// Inserts a row into this BindingList
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		protected override void InsertItem(int index, MaterialUsageRecord item)
		{
			// Sets the back-reference before the base insertion raises ListChanged;
			// MaterialUsageRecord.TimeOffset and GetLogExpressionValue depend on it. Rows from
			// Load take this path too, because Add calls InsertItem.
			item.SetLog(this);
			base.InsertItem(index, item);
		}

		internal void RefreshBindings()
		{
			this.ResetBindings();
		}

		#region Serialization

		private const int SER_VERSION = 257;

		/// <summary>
		/// Same layout as InventoryReviewLog.Save. Each row is written by MaterialUsageRecord.Save,
		/// whose field order must match the record factory in Load. Convert.ToInt16 throws for more
		/// than 32767 expressions.
		/// </summary>
		public void Save(BinaryWriter rw, MaterialUsageLogExpressionCollection cellCollection)
		{
			rw.Write(SER_VERSION);
			rw.Write(m_startTime.ToBinary());
			rw.Write(Convert.ToInt16(cellCollection.Count));
			foreach (MaterialUsageExpression le in cellCollection)
				rw.Write(le.GetName());
			rw.Write(this.Count);
			foreach (var row in this.Items)
				row.Save(rw, cellCollection);
		}

		internal void Load(BinaryReader rw, IUnitContext unitContext, MaterialUsageLogExpressionCollection cellCollection, bool expressionMayNotExist = false)
		{
			var stringCache = new ConversionContext();

			// ReadRecords sets the start time and builds each row from its fourteen stored fields
			// through the public MaterialUsageRecord constructor, which evaluates no expressions.
			// It then passes each stored expression value to ApplyExpressionValue.
			foreach (var item in BinaryLogIO.ReadRecords<MaterialUsageRecord>(rw,
				delegate(DateTime dt) { m_startTime = dt; },
				(time, materialName, lotId, entityId, entityName, siteId, siteName, taskId, bomGroupName, bomName, componentId, qty, stockLevel, lotStockLevel) =>
					new MaterialUsageRecord(time, materialName, lotId, entityId, entityName, siteId, siteName, taskId, bomGroupName, bomName, componentId, qty, stockLevel, lotStockLevel, stringCache),
				(row, expressionName, dataFormat, doubleValue, longValue, stringValue) =>
					ApplyExpressionValue(row, expressionName, dataFormat, doubleValue, longValue, stringValue, cellCollection, expressionMayNotExist),
				null, null))
				base.Add(item);
		}

		/// <summary>
		/// Unmatched names are dropped unless expressionMayNotExist is true. In that case a new
		/// expression with no model, carrying the stored name and format, is added to
		/// cellCollection, so later values with the same name find it. For example, a saved column
		/// no longer in the collection becomes a collection entry when loading with the flag set.
		/// </summary>
		private static void ApplyExpressionValue(MaterialUsageRecord row, string expressionName, ExpressionDataFormat dataFormat, double doubleValue, long longValue, string stringValue, MaterialUsageLogExpressionCollection cellCollection, bool expressionMayNotExist)
		{
			if (cellCollection != null)
			{
				var le = cellCollection.Find(l => NameComparer.AreEqual(l.GetName(), expressionName));
				if (le == null && expressionMayNotExist)
				{
					le = new MaterialUsageExpression(null);
					le.SetName(expressionName);
					le.DataFormat = dataFormat;
					cellCollection.Add(le);
				}
				if (le != null)
				{
					var value = LogExpressionBase.CreateValue(dataFormat, doubleValue, longValue, stringValue);
					row.ExpressionValues.SetResult(le, value);
				}
			}
		}

		#endregion	// Serialization

		#region Static Data

		/// <summary>
		/// Built once from MaterialUsageRecord's public properties; the DisplayName attributes on
		/// that class give the fixed columns their names.
		/// </summary>
		static readonly PropertyDescriptorCollection s_properties = TypeDescriptor.GetProperties(typeof(MaterialUsageRecord));

		/// <summary>
		/// BindingList<T> is linked 1:1 to its controlling grid - means it does not provide any functionality for being bound to another grid with different columns
		/// So we have to override GetItemProperties to add dynamic properties 
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] property)
		{
			// A Color-typed parent property gets no child columns.
			if (property != null && property.Length > 0 && property[property.Length - 1].PropertyType.Equals(typeof(Color)))
				return PropertyDescriptorCollection.Empty;

			var returnList = new List<PropertyDescriptor>();

			// Add the basic items
			foreach (PropertyDescriptor pd in s_properties)
				returnList.Add(pd);

			// Add any expressions
			if (m_hasLogExpressions != null) foreach (var logExpression in m_hasLogExpressions.GetFacilityModel().GetMaterialUsageLogExpressions())
				returnList.Add(new ExpressionPropertyDescriptor<MaterialUsageExpression, MaterialUsageRecord>(logExpression, m_hasLogExpressions));

			return new PropertyDescriptorCollection(returnList.ToArray());
		}

		public string GetListName(PropertyDescriptor[] listAccessors) { return null; }	// Just use current object

		#endregion	// Static data


		#region IMaterialUsageLog implementation

		IEnumerator<IMaterialUsageRecord> IEnumerable<IMaterialUsageRecord>.GetEnumerator() { return this.Items.GetEnumerator(); }
		IMaterialUsageRecord IDorvetecCollection<IMaterialUsageRecord>.this[int index] { get { return this.Items[index]; } }

		/// <summary>
		/// Returned without consulting the export settings.
		/// </summary>
		public ILogExpressions RuntimeLogExpressions { get { return m_hasLogExpressions.GetFacilityModel().GetMaterialUsageLogExpressions(); } }

		/// <summary>
		/// Null unless export settings allow writing logs to an export table.
		/// </summary>
		public IDataExportBindings ExportBindings { get { return ExportSettings.FromProjectDefinition(m_hasLogExpressions.GetProjectDefinition()).CanWriteLogsToExportTable() ? m_hasLogExpressions.GetFacilityModel().GetMaterialUsageExportBindings() : null; } }

		public IDataExportResult ExportForInteractive() { return m_hasLogExpressions.GetFacilityModel().GetMaterialUsageExportBindings().CreateExportResult(TableExportReason.Interactive, null, null); }

		public IDataExportResult ExportForPlan() { return m_hasLogExpressions.GetFacilityModel().GetMaterialUsageExportBindings().CreateExportResult(TableExportReason.Plan, null, null); }

		#endregion	// IMaterialUsageLog implementation
	}
}
