/*
 * Holds a run's constraint records as a bindable list and shapes its grid columns: the record's
 * own properties, a duration column after the end time, and one column per constraint log
 * expression. The constructor subscribes to the facility model, so a changed, inserted or removed
 * expression clears, restores or captures the per-record results and raises the matching
 * PropertyDescriptor event. The start time comes from the settings on each replacement request or
 * from a binary log. Every inserted record gets this list as its time origin, and XML and a marked
 * binary format save and load the records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.FunctionBases;
using App.Memory;
using Csv;
using Engine;
using Parsing;
using Resources;
using ValueProviders;

namespace Logs
{
	internal class ConstraintLogList : System.ComponentModel.BindingList<ConstraintRecord>, GalteZa.IConstraintLog, GalteZa.IRuntimeLog<GalteZa.IConstraintRecord>, System.ComponentModel.ITypedList
	{
		/// <summary>
		/// This is null under the parameterless constructor; then nothing is subscribed, Source
		/// returns null and no expression columns are offered.
		/// </summary>
		private readonly ExperimentRunner model;
		private DateTime startTime;
		/// <summary>
		/// The record property descriptors are built once when the type initialises and are reused
		/// by every GetItemProperties call.
		/// </summary>
		private static readonly PropertyDescriptorCollection RecordProperties = System.ComponentModel.TypeDescriptor.GetProperties(typeof(ConstraintRecord));

		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public ConstraintLogList() : this((ExperimentRunner)null, false, true)
		{
		}

		/// <summary>
		/// disconnect skips the expression-list subscriptions and subscribeModel skips the
		/// start-time subscription; both need a non-null model, and the list subscriptions also
		/// need a facility model.
		/// </summary>
		public ConstraintLogList(ExperimentRunner model, bool disconnect = false, bool subscribeModel = true)
		{
			this.model = model;

			if (this.model != null & subscribeModel)
			{
				this.model.AddReplacementRequested(new EventHandler(this.UpdateStartTime));
			}

			if (!disconnect && this.model != null && this.model.GetFacilityModel() != null)
			{
				this.model.GetFacilityModel().GetConstraintExpressions().ListChanged += this.OnLogExpressionsListChanged;
				this.model.GetFacilityModel().Constraints.AddInsertedHandler(this.OnLogExpressionInserted);
				this.model.GetFacilityModel().Constraints.AddChangedHandler(this.OnLogExpressionRemoved);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ExperimentRunner Source()
		{
			return this.model;
		}

		private void OnLogExpressionsListChanged(object obj, ListChangedEventArgs args)
		{
			if (args.ListChangedType == ListChangedType.ItemChanged)
			{
				// NewIndex names the changed expression; the cached per-record result for that
				// expression (and the changed property, if any) is dropped so it is evaluated
				// again.
				ConstraintLogExpression logExpression = this.model.GetFacilityModel().GetConstraintExpressions()[args.NewIndex];
				foreach (ConstraintRecord record in this)
				{
					record.ExpressionLog.RemoveMatching(logExpression, args.PropertyDescriptor != null ? args.PropertyDescriptor.Name : null);
				}
				// Tells bound views that the column for that expression changed, so they read it
				// again.
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<ConstraintLogExpression, ConstraintRecord>(logExpression, this.model)));
			}
		}

		private void OnLogExpressionInserted(object sender, LogExpressionContainer<ConstraintLogExpression>.LogExpressionEventArgs e)
		{
			// Per-record values held in SecondaryValue are written back before the new column is
			// announced, so its first read already sees them.
			LogExpressionBase.RestoreRowValues(e.SecondaryValue, this, (record, value) => record.ExpressionLog.SetResultFromObject(e.Item, value));
			this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<ConstraintLogExpression, ConstraintRecord>(e.Item, this.model)));
		}

		private void OnLogExpressionRemoved(object sender, LogExpressionContainer<ConstraintLogExpression>.LogExpressionEventArgs e)
		{
			// Each record's result is captured as a (found, value) pair into SecondaryValue before
			// the results are deleted below; done in the other order, the values would already be
			// gone.
			e.SecondaryValue = LogExpressionBase.CaptureRowValues(this, record => record.ExpressionLog.TryGetResult(e.Item, out var value) ? Tuple.Create(true, value) : Tuple.Create(false, value), e.SecondaryValue);
			
			foreach (var record in this)
				record.ExpressionLog.Remove(e.Item);

			this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<ConstraintLogExpression, ConstraintRecord>(e.Item, this.model)));
		}
		
		/// <summary>
		/// The settings start time is cached on every replacement request; with no model the
		/// previous value stays.
		/// </summary>
		private void UpdateStartTime(object sender, EventArgs args)
		{
			if (this.model != null)
			{
				this.startTime = this.model.GetSettings().StartTime;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal DateTime SimulationStart()
		{
			return this.startTime;
		}

		protected override void InsertItem(int index, ConstraintRecord item)
		{
			// The origin is set before the base insert, so the record already has it when
			// ListChanged fires; Add, ReadXml and ReadBinary all come through here.
			item.SetTimeOrigin(this);
			base.InsertItem(index, item);
		}

		internal void RefreshBindings()
		{
			this.ResetBindings();
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// A Color column is shown as one cell, so its sub-properties are hidden.
			if (listAccessors != null && listAccessors.Length != 0 &&
				listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
			{
				return PropertyDescriptorCollection.Empty;
			}

			List<PropertyDescriptor> cols = new List<PropertyDescriptor>();
			
			foreach (PropertyDescriptor c in ConstraintLogList.RecordProperties)
				cols.Add(c);
			
			// If EndTimeDisplay sits at index 5, the duration column goes in at index 6; if it
			// were absent, FindIndex gives -1 and the duration column goes first.
			int lastOfKnownExpressions = cols.FindIndex(col => col.Name == nameof(ConstraintRecord.EndTimeDisplay));

			cols.Insert(lastOfKnownExpressions + 1, new ExpressionColumnDescriptor(this.model));

			if (this.model != null)
			{
				// Expression columns follow all record properties, in list order.
				foreach (ConstraintLogExpression e in this.model.GetFacilityModel().GetConstraintExpressions())
				{
					cols.Add(new ExpressionPropertyDescriptor<ConstraintLogExpression, ConstraintRecord>(e, this.model));
				}
			}

			return new PropertyDescriptorCollection(cols.ToArray());
		}

		private class ExpressionColumnDescriptor : DurationDescriptorBase
		{
			public ExpressionColumnDescriptor(IUnitContext unitContext) : base(unitContext) { }

			public override Type ComponentType
			{
				get
				{
					return typeof(ConstraintRecord);
				}
			}

			public override object GetValue(object component)
			{
				// Other components and records that have not ended show an empty cell; ended
				// records show their duration converted through the unit context.
				ConstraintRecord rec = component as ConstraintRecord;
				if (rec != null && rec.HasEnded)
				{
					return rec.GetDurationInUnits(this.unitContext);
				}

				return null;
			}
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		GalteZa.IConstraintRecord GalteZa.IDorvetecCollection<GalteZa.IConstraintRecord>.this[int index]
		{
			get { return this.Items[index]; }
		}

		IEnumerator<GalteZa.IConstraintRecord> IEnumerable<GalteZa.IConstraintRecord>.GetEnumerator()
		{
			return new CastEnumerator<ConstraintRecord, GalteZa.IConstraintRecord>(this.Items);
		}

		public GalteZa.ILogExpressions RuntimeLogExpressions
		{
			get
			{
				// Offered only when a check on the model's export settings passes; otherwise null.
				return ExportSettings.A(this.model.aZ()).Bj() ? this.model.GetFacilityModel().GetConstraintExpressions() : null;
			}
		}

		public GalteZa.IDataExportBindings ExportBindings
		{
			get
			{
				// Gated the same way by a second export-settings check; otherwise null.
				return ExportSettings.A(this.model.aZ()).Bk() ? this.model.GetFacilityModel().GetConstraintLog() : null;
			}
		}

		public IDataExportResult ExportForInteractive()
		{
			// The two exports differ only in the reason passed to the constraint log export.
			return this.model.GetFacilityModel().GetConstraintLog().A(TableExportReason.InteractiveVisualization, null, null);
		}

		public IDataExportResult ExportForPlan()
		{
			return this.model.GetFacilityModel().GetConstraintLog().A(TableExportReason.PlanVisualization, null, null);
		}

		private const string XmlElementName = "ConstraintLog";

		public void WriteXml(XmlWriter writer, XmlWriteContext context)
		{
			// An empty log writes no element at all.
			if (Count == 0)
				return;

			writer.WriteStartElement(XmlElementName);
			foreach (var record in Items)
				record.WriteXml(writer);
			writer.WriteEndElement();
		}

		public bool ReadXml(XmlReader reader, LoadContext context, ConversionContext conversionContext)
		{
			return XmlHelper.A(reader, XmlElementName, null, itemReader =>
			{
				// An item that yields no record reports false to the reading helper; one that does
				// is added and reports true.
				var rec = ConstraintRecord.ReadXml(reader, conversionContext);
				if (rec != null)
				{
					Add(rec);
					return true;
				}

				return false;
			});
		}

		public void WriteBinary(BinaryWriter writer, ConstraintExpressionList expressions)
		{
			// Layout: marker 257 (Int32), start time via DateTime.ToBinary (Int64), expression
			// count (Int16) followed by each name, record count (Int32), then each record written
			// against the same expression list.
			writer.Write(257);

			writer.Write(this.startTime.ToBinary());

			// Convert.ToInt16 throws OverflowException when there are more than 32767 expressions.
			writer.Write(System.Convert.ToInt16(expressions.Count));
			foreach (ConstraintLogExpression e in expressions)
			{
				writer.Write(e.GetName());
			}

			writer.Write(this.Count);
			foreach (ConstraintRecord record in this.Items)
			{
				record.WriteBinary(writer, expressions);
			}
		}

		internal void ReadBinary(BinaryReader reader, IUnitContext unitContext, ConstraintExpressionList expressions, bool allowAutoConnect = false)
		{
			var context = new ConversionContext();

			// The start-time callback overwrites the cached start time with the value from the
			// file.
			foreach (var rec in BinaryLogIO.A<ConstraintRecord>(reader, starttime => { this.startTime = starttime;},
				         (constraintType, name, index, objectName, internaltype, entityName, reason, stepName, details, start, end, flag, color) =>
				         {
					         // An empty internal type from the file becomes null on the record.
					         if(internaltype == string.Empty)
								 internaltype = null;
					         return new ConstraintRecord(constraintType, name, index, objectName, internaltype, entityName, reason, stepName, details, start, end, flag, context, color);
				         },
				         (rec, columnname, type, val, date, txt) =>
				         {
					         if (expressions != null)
					         {
						         // When the expression list is null, every expression column value
						         // is dropped.
						         ConstraintLogExpression expr = expressions.Find(e => NameComparer.a(e.GetName(), columnname));

						         // With allowAutoConnect, an unknown column creates a model-less
						         // expression named after the column with the column's data format
						         // and appends it, so later records find it by name.
						         if (expr == null & allowAutoConnect)
						         {
							         expr = new ConstraintLogExpression(null);
							         expr.SetName(columnname);
							         expr.DataFormat = type;
							         expressions.Add(expr);
						         }

						         if (expr != null)
						         {
							         // When auto-connect is off, values for unmatched columns are
							         // skipped.
							         var value = LogExpressionBase.CreateValue(type, val, date, txt);
							         rec.ExpressionLog.SetResult(expr, value);
						         }
					         }
				         }, null, null))
			{
				// Add goes through InsertItem, so each loaded record gets this list as its time
				// origin.
				this.Add(rec);
			}
		}
	}
}
