/*
 * Holds the rows of the Inventory Review Log for data binding and keeps their user-defined
 * expression columns in step with the model. The constructor subscribes to the runner's
 * replacement event so the start time stays current. Unless the log is for a scenario, it also
 * subscribes to the model's expression list and to its InventoryReviews events. Each handler edits
 * the expression values stored in every row, then raises a property-descriptor ListChanged so
 * bound grids add, rebuild or drop a column. GetItemProperties exposes the fixed record properties
 * plus one column per expression, and Save and Load use a binary layout.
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
	/// A collection for rows in Inventory Review Log. Each row is an <see cref="InventoryRecord"/>.
	/// </summary>
	internal class InventoryReviewLog : BindingList<InventoryRecord>, IInventoryReviewLog, ITypedList
	{
		/// <summary>
		/// May be null through the parameterless constructor; then no events are hooked and
		/// GetItemProperties exposes no expression columns.
		/// </summary>
		private readonly ExperimentRunner m_hasLogExpressions;
		/// <summary>
		/// Set from the runner's settings on its replacement event, or from the stream by Load.
		/// </summary>
		private DateTime m_startTime;

		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public InventoryReviewLog() : this(null)
		{
		}

		public InventoryReviewLog(ExperimentRunner hasLogExpressions, bool expressionsForScenario = false)
		{
			m_hasLogExpressions = hasLogExpressions;
			if (m_hasLogExpressions != null)
				m_hasLogExpressions.AddReplacementRequested(new EventHandler(hasLogExpressions_ProjectChanged));

			// Scenario logs skip these subscriptions, so their rows do not follow edits to the
			// model's expression list.
			if (!expressionsForScenario && m_hasLogExpressions != null && m_hasLogExpressions.GetFacilityModel() != null)
			{
				m_hasLogExpressions.GetFacilityModel().GetInventoryReviewExpressions().ListChanged += LogExpressions_ListChanged;
				m_hasLogExpressions.GetFacilityModel().InventoryReviews.AddInsertedHandler(LogExpressions_LogExpressionInserted);
				m_hasLogExpressions.GetFacilityModel().InventoryReviews.AddChangedHandler(LogExpressions_LogExpressionRemoved);
			}
		}

		public ExperimentRunner GetOwner() { return m_hasLogExpressions; }

		private void LogExpressions_ListChanged(object sender, ListChangedEventArgs e)
		{
			// Only item changes are handled here; additions and removals arrive through the
			// InventoryReviews handlers.
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				// The changed expression is looked up by e.NewIndex, so the state set must still
				// hold it at that position when the event fires.
				var le = m_hasLogExpressions.GetFacilityModel().GetInventoryReviewExpressions()[e.NewIndex];

				foreach (var row in this)
					row.LogExpressions.RemoveMatching(le, (e.PropertyDescriptor != null) ? e.PropertyDescriptor.Name : null);

				OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<InventoryReviewExpression, InventoryRecord>(le, m_hasLogExpressions)));
			}
		}

		private void LogExpressions_LogExpressionInserted(object sender, LogExpressionContainer<InventoryReviewExpression>.LogExpressionEventArgs e)
		{
			var le = e.Item;
			// Don't care about the insertion point in this log. New columns go at the end.

			LogExpressionBase.RestoreRowValues<InventoryRecord>(e.SecondaryValue, this, (InventoryRecord r, object value) => r.LogExpressions.SetResultFromObject(le, value));
			this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<InventoryReviewExpression, InventoryRecord>(le, m_hasLogExpressions)));
		}

		private void LogExpressions_LogExpressionRemoved(object sender, LogExpressionContainer<InventoryReviewExpression>.LogExpressionEventArgs e)
		{
			var le = e.Item;
			// Keep the removed values, so that the deletion can be undone cleanly.
			e.SecondaryValue = LogExpressionBase.CaptureRowValues<InventoryRecord>(this, (InventoryRecord renewalRow) =>
			{
				LogExpressionBase.IExpressionValue value = null;
				if (renewalRow.LogExpressions.TryGetResult(le, out value))
					return Tuple.Create(true, value);
				return Tuple.Create(false, value);
			}, e.SecondaryValue);
			foreach (var renewalRow in this)
				renewalRow.LogExpressions.Remove(le);
			this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<InventoryReviewExpression, InventoryRecord>(le, m_hasLogExpressions)));
		}

		private void hasLogExpressions_ProjectChanged(object sender, EventArgs e)
		{
			m_startTime = m_hasLogExpressions.GetSettings().StartTime;
		}

		internal DateTime GetStartTime() { return m_startTime; }
		
		/// <summary>
		/// Inserts a row into this BindingList
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		protected override void InsertItem(int index, InventoryRecord item)
		{
			// The owner is set before the base insertion raises ListChanged. Rows added by Load
			// take this path too, because Add goes through InsertItem.
			item.SetOwner(this);
			base.InsertItem(index, item);
		}

		internal void RefreshBindings()
		{
			this.ResetBindings();
		}

		/// <summary>
		/// Computed once for the type and shared by all instances; GetItemProperties appends the
		/// expression columns on each call.
		/// </summary>
		static readonly PropertyDescriptorCollection s_properties = TypeDescriptor.GetProperties(typeof(InventoryRecord));

		/// <summary>
		/// BindingList<T> is linked 1:1 to its controlling grid - means it does not provide any functionality for being bound to another grid with different columns
		/// So we have to override GetItemProperties to add dynamic properties 
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] property)
		{
			// When the grid asks for the sub-properties of a Color-typed property, none are
			// returned, so a color is not expanded into child columns.
			if (property != null && property.Length > 0 && property[property.Length - 1].PropertyType.Equals(typeof(Color)))
				return PropertyDescriptorCollection.Empty;

			var returnList = new List<PropertyDescriptor>();

			// Add the basic items
			foreach (PropertyDescriptor pd in s_properties)
				returnList.Add(pd);

			// Add any expressions
			if (m_hasLogExpressions != null && m_hasLogExpressions.GetFacilityModel() != null)
				foreach (var logExpression in m_hasLogExpressions.GetFacilityModel().GetInventoryReviewExpressions())
					returnList.Add(new ExpressionPropertyDescriptor<InventoryReviewExpression, InventoryRecord>(logExpression, m_hasLogExpressions));

			return new PropertyDescriptorCollection(returnList.ToArray());
		}

		public string GetListName(PropertyDescriptor[] listAccessors) { return null; }	// Just use current object


		#region IInventoryReviewLog implementation

		IInventoryReviewRecord IDorvetecCollection<IInventoryReviewRecord>.this[int index] { get { return this.Items[index]; } }
		IEnumerator<IInventoryReviewRecord> IEnumerable<IInventoryReviewRecord>.GetEnumerator() { return this.Items.GetEnumerator(); }

		/// <summary>
		/// The expressions are handed to the runtime only when the project's export settings allow
		/// logging to the stage file; otherwise the result is null.
		/// </summary>
		public ILogExpressions RuntimeLogExpressions { get { return ExportSettings.FromProjectDefinition(m_hasLogExpressions.GetProjectDefinition()).CanLogToL2StageFile() ? m_hasLogExpressions.GetFacilityModel().GetInventoryReviewExpressions() : null; } }

		/// <summary>
		/// Bindings are returned only when export settings permit writing logs to an export table.
		/// </summary>
		public IDataExportBindings ExportBindings { get { return ExportSettings.FromProjectDefinition(m_hasLogExpressions.GetProjectDefinition()).CanWriteLogsToExportTable() ? m_hasLogExpressions.GetFacilityModel().GetInventoryReviewExportBindings() : null; } }

		/// <summary>
		/// Both export methods build from the model's bindings without checking export settings;
		/// they differ only in the TableExportReason.
		/// </summary>
		public IDataExportResult ExportForInteractive() { return m_hasLogExpressions.GetFacilityModel().GetInventoryReviewExportBindings().CreateExportResult(TableExportReason.Interactive, null, null); }

		public IDataExportResult ExportForPlan() { return m_hasLogExpressions.GetFacilityModel().GetInventoryReviewExportBindings().CreateExportResult(TableExportReason.Plan, null, null); }



		#endregion	// IInventoryReviewLog implementation



		#region Serialization

		private const int SER_VERSION = 257;
		/// <summary>
		/// Layout: version, start time as DateTime.ToBinary, expression count as Int16, each
		/// expression name, row count as Int32, then each row with its values for the given
		/// expressions. Convert.ToInt16 throws OverflowException above 32767 expressions.
		/// </summary>
		public void Save(BinaryWriter rw, InventoryReviewExpressions innerCollection)
		{
			rw.Write(SER_VERSION);
			rw.Write(m_startTime.ToBinary());
			rw.Write(Convert.ToInt16(innerCollection.Count));
			foreach (InventoryReviewExpression le in innerCollection)
				rw.Write(le.GetName());
			rw.Write(this.Count);
			foreach (var row in this.Items)
				row.WriteBinary(rw, innerCollection);
		}

		internal void Load(BinaryReader rw, IUnitContext unitContext, InventoryReviewExpressions innerCollection, bool expressionMayNotExist = false)
		{
			var stringCache = new ConversionContext();

			// BinaryLogIO.ReadRecords calls back to set the start time, to build each row from its
			// fixed fields with one shared ConversionContext, and to attach each stored expression
			// value by name.
			foreach (var item in BinaryLogIO.ReadRecords<InventoryRecord>(rw,
				delegate(DateTime dt) { m_startTime = dt; },
				(time, text1, text2, text3, value1, value2, value3, value4, value5, optional1, optional2, optional3, optional4, optional5, value6) =>
					new InventoryRecord(time, text1, text2, text3, value1, value2, value3, value4, value5, optional1, optional2, optional3, optional4, optional5, value6, stringCache),
				(row, expressionName, dataFormat, doubleValue, longValue, stringValue) =>
					ApplyExpressionValue(row, expressionName, dataFormat, doubleValue, longValue, stringValue, innerCollection, expressionMayNotExist),
				null, null))
				base.Add(item);
		}

		/// <summary>
		/// Values are matched to expressions with NameComparer. An unmatched name is dropped,
		/// unless expressionMayNotExist is set; then an expression with no model, carrying that
		/// name and format, is added to innerCollection first, and later rows reuse it. A null
		/// collection discards every value.
		/// </summary>
		private static void ApplyExpressionValue(InventoryRecord row, string expressionName, ExpressionDataFormat dataFormat, double doubleValue, long longValue, string stringValue, InventoryReviewExpressions innerCollection, bool expressionMayNotExist)
		{
			if (innerCollection != null)
			{
				var le = innerCollection.Find(l => NameComparer.AreEqual(l.GetName(), expressionName));
				if (le == null && expressionMayNotExist)
				{
					le = new InventoryReviewExpression(null);
					le.SetName(expressionName);
					le.DataFormat = dataFormat;
					innerCollection.Add(le);
				}
				if (le != null)
				{
					var value = LogExpressionBase.CreateValue(dataFormat, doubleValue, longValue, stringValue);
					row.LogExpressions.SetResult(le, value);
				}
			}
		}

		#endregion	// Serialization
	}
}
