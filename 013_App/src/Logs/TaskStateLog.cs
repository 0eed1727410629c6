/*
 * A bindable list of task-state records that also serves data grids, export and saving. Its
 * columns are built on demand: the record's own properties, a computed duration column after the
 * displayed end time, and one column per task-state log expression. It listens to the model's
 * expression list and TaskStates, so editing, removing or inserting an expression updates each
 * record's values and raises a matching column event. Records are saved as XML or binary, and
 * startTime is reloaded from the settings whenever the runner replaces the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.FunctionBases;
using App.Memory;
using Constraints;
using Csv;
using Engine;
using Parsing;
using Resources;
using GalteZa;
using GalteZa.Extensions;
using ValueProviders;
using Helpers;

namespace Logs
{
	internal class TaskStateLog : BindingList<TaskStateRecord>, ITaskStateLog, IDorvetecCollection<ITaskStateRecord>, IEnumerable<ITaskStateRecord>, IExportableLog, IRuntimeLog<ITaskStateRecord>, ITypedList
	{
		/// <summary>
		/// Read once for the record type and reused by every GetItemProperties call.
		/// </summary>
		private static readonly PropertyDescriptorCollection RecordProperties = TypeDescriptor.GetProperties(typeof(TaskStateRecord));

		private readonly ExperimentRunner taskStateLogbook;
		/// <summary>
		/// Set by OnModelChanged and by ReadBinary; it starts at DateTime's default until either
		/// has run.
		/// </summary>
		private DateTime startTime;

		private const string XmlElementName = "TaskStateLog";

		private class DurationPropertyDescriptor : DurationDescriptorBase
		{
			public DurationPropertyDescriptor(IUnitContext unitContext) : base(unitContext)
			{
			}

			public override Type ComponentType => typeof(TaskStateRecord);

			public override object GetValue(object component)
			{
				// An open record has no duration, so the cell is null rather than a partial value.
				if (component is TaskStateRecord { HasEndTime: true } record)
				{
					return record.GetDurationHours(unitContext);
				}

				return null;
			}
		}

		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public TaskStateLog() : this(null)
		{
		}

		public TaskStateLog(ExperimentRunner taskStateLogbook, bool isForSchedule = false)
		{
			this.taskStateLogbook = taskStateLogbook;
			if (this.taskStateLogbook != null)
			{
				this.taskStateLogbook.AddReplacementRequested(new EventHandler(OnModelChanged));
			}

			// With isForSchedule set, or with no runner or model, no expression handlers are
			// attached, so expression edits do not reach this log.
			if (!isForSchedule && this.taskStateLogbook != null && this.taskStateLogbook.GetFacilityModel() != null)
			{
				this.taskStateLogbook.GetFacilityModel().GetTaskStateLogExpressions().ListChanged += LogExpressionListChanged;
				this.taskStateLogbook.GetFacilityModel().TaskStates.AddInsertedHandler(LogColumnCollectionInserted);
				this.taskStateLogbook.GetFacilityModel().TaskStates.AddChangedHandler(LogColumnCollectionRemoved);
			}
		}

		public ExperimentRunner GetLogbook()
		{
			return taskStateLogbook;
		}

		internal ExperimentRunner GetOwner() => GetLogbook();

		/// <summary>
		/// The time the records' offsets are measured from: the run's start time, taken again each
		/// time the model is replaced.
		/// </summary>
		internal DateTime GetLastChangeTime() => startTime;

		private void LogExpressionListChanged(object sender, ListChangedEventArgs e)
		{
			// Only edits to an existing expression are handled here. Insertions and removals
			// arrive through the TaskStates handlers.
			if (e.ListChangedType != ListChangedType.ItemChanged)
			{
				return;
			}

			// e.NewIndex locates the edited expression. Each record passes its value for it to
			// RemoveMatching with the changed property's name, and a PropertyDescriptorChanged
			// event then tells bound views to refresh that column.
			ProcessCollection logColulmnExpression = taskStateLogbook.GetFacilityModel().GetTaskStateLogExpressions()[e.NewIndex];
			foreach (var record in this)
			{
				record.ExpressionValues.RemoveMatching(logColulmnExpression, e.PropertyDescriptor?.Name);
			}
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<ProcessCollection, TaskStateRecord>(logColulmnExpression, taskStateLogbook)));
		}

		private void LogColumnCollectionInserted(object s, LogExpressionContainer<ProcessCollection>.LogExpressionEventArgs eventArgs)
		{
			// Writes back the per-row values carried in SecondaryValue, the form that
			// LogColumnCollectionRemoved captures, and then announces the new column.
			LogExpressionBase.RestoreRowValues(eventArgs.SecondaryValue, this, (record, propertyArg) => record.ExpressionValues.SetResultFromObject(eventArgs.Item, propertyArg));
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<ProcessCollection, TaskStateRecord>(eventArgs.Item, taskStateLogbook)));
		}

		private void LogColumnCollectionRemoved(object s, LogExpressionContainer<ProcessCollection>.LogExpressionEventArgs eventArgs)
		{
			// Reports whether a record held a value for the removed expression and returns that
			// value.
			Tuple<bool, LogExpressionBase.IExpressionValue> RemoveResult(TaskStateRecord record)
			{
				LogExpressionBase.IExpressionValue old = null;
				return record.ExpressionValues.TryGetResult(eventArgs.Item, out old) ? Tuple.Create(true, old) : Tuple.Create(false, old);
			}

			// The values are captured before the loop below discards them, so a later insertion
			// can restore them.
			eventArgs.SecondaryValue = LogExpressionBase.CaptureRowValues(this, RemoveResult, eventArgs.SecondaryValue);
			foreach (var record in this)
			{
				record.ExpressionValues.Remove(eventArgs.Item);
			}

			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<ProcessCollection, TaskStateRecord>(eventArgs.Item, taskStateLogbook)));
		}

		private void OnModelChanged(object sender, EventArgs e)
		{
			startTime = taskStateLogbook.GetSettings().StartTime;
		}

		internal DateTime GetStartTime()
		{
			return startTime;
		}

		protected override void InsertItem(int index, TaskStateRecord item)
		{
			// Setting the owner here covers every path that adds records: Add, Insert, ReadXml and
			// ReadBinary.
			item.SetOwnerLog(this);
			base.InsertItem(index, item);
		}

		internal void RefreshBindings()
		{
			ResetBindings();
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// When binding drills into a Color property, no columns are offered beneath it.
			if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
			{
				return PropertyDescriptorCollection.Empty;
			}

			var newProperties = new List<PropertyDescriptor>();
			foreach (PropertyDescriptor propertyDescriptor in RecordProperties)
			{
				newProperties.Add(propertyDescriptor);
			}

			// FindIndex returns -1 if no column has the DisplayableEndTime name, so the duration
			// column then lands at index 0.
			var endTimeIndex = newProperties.FindIndex(p => p.Name == PropertyNameResolver<TaskRecord>.A<DateTime?>(r => r.DisplayableEndTime));
			newProperties.Insert(endTimeIndex + 1, new DurationPropertyDescriptor(taskStateLogbook));

			// The parameterless constructor leaves no runner, so such a log gets no expression
			// columns.
			if (taskStateLogbook != null)
			{
				foreach (var logExpression in taskStateLogbook.GetFacilityModel().GetTaskStateLogExpressions())
				{
					newProperties.Add(new ExpressionPropertyDescriptor<ProcessCollection, TaskStateRecord>(logExpression, taskStateLogbook));
				}
			}

			return new PropertyDescriptorCollection(newProperties.ToArray());
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		ITaskStateRecord IDorvetecCollection<ITaskStateRecord>.this[int index] => this.Items[index];

		IEnumerator<ITaskStateRecord> IEnumerable<ITaskStateRecord>.GetEnumerator()
		{
			return new CastEnumerator<TaskStateRecord, ITaskStateRecord>(this.Items);
		}

		/// <summary>
		/// Null unless the ExportSettings check on the runner passes; the same pattern applies to
		/// ExportBindings.
		/// </summary>
		public ILogExpressions RuntimeLogExpressions => ExportSettings.A(taskStateLogbook.aZ()).Bj() ? taskStateLogbook.GetFacilityModel().GetTaskStateLogExpressions() : null;

		public IDataExportBindings ExportBindings => ExportSettings.A(taskStateLogbook.aZ()).Bk() ? taskStateLogbook.GetFacilityModel().GetTaskStateLog() : null;

		public IDataExportResult ExportForInteractive()
		{
			return taskStateLogbook.GetFacilityModel().GetTaskStateLog().A(TableExportReason.InteractiveTablesTab, null, null);
		}

		public IDataExportResult ExportForPlan()
		{
			return taskStateLogbook.GetFacilityModel().GetTaskStateLog().A(TableExportReason.PlanTablesTab, null, null);
		}

		public void WriteXml(XmlWriter xW, XmlWriteContext writeContext)
		{
			// An empty log writes no element at all, so a missing element has to be read as an
			// empty log.
			if (Count == 0)
			{
				return;
			}

			xW.WriteStartElement(XmlElementName);
			foreach (var record in this.Items)
			{
				record.WriteXml(xW);
			}

			xW.WriteEndElement();
		}

		public bool ReadXml(XmlReader xR, LoadContext StV, ConversionContext cachedEntityProperties)
		{
			return XmlHelper.A(xR, XmlElementName, null, reader =>
			{
				// A record that cannot be read returns false to the reading helper, and nothing is
				// added.
				var record = TaskStateRecord.ReadXml(xR, cachedEntityProperties);
				if (record != null)
				{
					this.Add(record);
					return true;
				}

				return false;
			});

		}

		public void WriteBinary(BinaryWriter writer, TaskStateLogExpressionCollection StS)
		{
			// Layout: 257, the start time as DateTime.ToBinary, the expression count as Int16, the
			// expression names, the record count, then the records. Convert.ToInt16 throws
			// OverflowException above 32767 expressions.
			writer.Write(257);
			writer.Write(startTime.ToBinary());
			writer.Write(Convert.ToInt16(StS.Count));
			foreach (var col in StS)
			{
				writer.Write(col.GetName());
			}

			writer.Write(this.Count);
			foreach (var record in this.Items)
			{
				record.WriteBinary(writer, StS);
			}
		}

		internal void ReadBinary(BinaryReader reader, IUnitContext objectInstance, TaskStateLogExpressionCollection logExpressions, bool forceAddNewExpressions = false)
		{
			// A fresh ConversionContext with the state names registered is shared by every record
			// read below.
			ConversionContext cachedEntityProperties = new ConversionContext();
			TaskStateNames.Register(cachedEntityProperties);
			foreach (var record in BinaryLogIO.A<TaskStateRecord>(reader, value => startTime = value, (displayStartTime, displayEndTime, taskId, stateName, entityId, entityName) => new TaskStateRecord(taskId, stateName, entityId, entityName, displayStartTime, displayEndTime, cachedEntityProperties), (TaskStateRecord record, string P, ExpressionDataFormat PT, double i, long l, string string0) =>
			{
				if (logExpressions != null)
				{
					// Stored expressions are matched to the model's expressions by name through
					// NameComparer.a.
					ProcessCollection logExpression = logExpressions.Find(expression => NameComparer.a(expression.GetName(), P));
					// An unknown expression is created, with no model and the stored data format,
					// only when forced. Otherwise its stored values are dropped.
					if (logExpression == null && forceAddNewExpressions)
					{
						logExpression = new ProcessCollection(null);
						logExpression.SetName(P);
						logExpression.DataFormat = PT;
						logExpressions.Add(logExpression);
					}

					if (logExpression != null)
					{
						// The value is built from the stored format and whichever of the double,
						// long or string parts that format uses.
						var value = LogExpressionBase.CreateValue(PT, i, l, string0);
						record.ExpressionValues.SetResult(logExpression, value);
					}
				}
			}, null, null))
			{
				this.Add(record);
			}
		}
	}
}
