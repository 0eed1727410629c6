/*
 * Holds the task records of one run as a bindable list and describes their columns to grids: the
 * fixed TaskRecord properties, a computed duration column, and one column per task log expression
 * of the owner's facility. The constructor subscribes to the owner's replacement event and to the
 * expression list and container events. Those handlers clear, capture, restore or drop per-record
 * expression values, then raise property-descriptor changes so bound grids rebuild their columns.
 * Records inserted into the list use it as their time base, whose origin is the run start time.
 * The log round-trips through XML and through a versioned binary format.
 */
namespace Logs
{
    using System;
    using System.IO;
    using System.Xml;
    using System.ComponentModel;
    using System.Collections.Generic;
    using GalteZa;
    using GalteZa.Extensions;
    using AddInRegistry;
    using AddInContexts;
    using ValueProviders;
    using Resources;
    using App.FunctionBases;
    using App.Elements;
    using App.Expressions2;
    using App.Expressions3;
    using App.Bindings;
    using App.Memory;
    using Csv;
    using Engine;
    using Parsing;
    using Helpers;

    class TaskLog : BindingList<TaskRecord>, ITaskLog, IExportableLog, IRuntimeLog<ITaskRecord>, ITypedList
    {
        /// <summary>
        /// The owner of the log. It is null when the parameterless constructor is used; then no
        /// events are subscribed, and members that reach the facility or export options cannot be
        /// used.
        /// </summary>
        private readonly ExperimentRunner myExpressionHook;
        private static readonly PropertyDescriptorCollection myDefaultPropertyDescriptors = TypeDescriptor.GetProperties(typeof(TaskRecord));
        /// <summary>
        /// The run start time from the owner's settings. It is refreshed on each replacement
        /// request and restored by ReadBinary, and records compute their offsets from it through
        /// GetLastChangeTime.
        /// </summary>
        private DateTime myOriginTimeUtc;
        private const string ourWriterBlockName = "TaskLog";

        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public TaskLog()
            : this(null)
        {
        }

        /// <param name="expressionHook">Owner of the log; may be null</param>
        /// <param name="skipExpressionHandlers">If true, don't initialize the expression handlers</param>
        public TaskLog(ExperimentRunner expressionHook, bool skipExpressionHandlers = false)
        {
            myExpressionHook = expressionHook;

            if (myExpressionHook != null)
            {
                myExpressionHook.AddReplacementRequested(new EventHandler(UpdateOriginTime));
            }

            // Expression events are wired only when an owner with a facility exists and the caller
            // has not opted out, which is why the handlers below use the owner without null
            // checks.
            if (!skipExpressionHandlers && myExpressionHook != null && myExpressionHook.GetFacility() != null)
            {
                myExpressionHook.GetFacility().GetTaskLogExpressions().ListChanged += OnLogExpressionsListChanged;
                myExpressionHook.GetFacility().Tasks.AddInsertedHandler(OnLogExpressionInserted);
                myExpressionHook.GetFacility().Tasks.AddChangedHandler(OnLogExpressionRemoved);
            }
        }

        public ExperimentRunner GetOwner()
        {
            return myExpressionHook;
        }

        private void UpdateOriginTime(object sender, EventArgs e)
        {
            myOriginTimeUtc = myExpressionHook.GetSettings().StartTime;
        }

        /// <summary>
        /// Notifies DevExpress about a change in one of the data-source properties.
        /// </summary>
        private void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // ReSharper disable once PossibleNullReferenceException
                TaskLogExpression expression = myExpressionHook.GetFacility().GetTaskLogExpressions()[e.NewIndex];

                // Cached values for the changed expression are cleared on every record before the
                // grid is told the column changed. The clearing is limited to the changed property
                // when the event names one, and passes null otherwise.
                foreach (TaskRecord record in this)
                {
                    record.CustomColumnValues.RemoveMatching(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }

                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged,
                     new ExpressionPropertyDescriptor<TaskLogExpression, TaskRecord>(expression, myExpressionHook)));
            }
        }

        private void OnLogExpressionInserted(object sender, LogExpressionContainer<TaskLogExpression>.LogExpressionEventArgs e)
        {
            // Values that an earlier removal stored in SecondaryValue are written back onto the
            // rows before the column is announced, so a re-inserted expression keeps the results
            // carried by the event.
            LogExpressionBase.RestoreRowValues(e.SecondaryValue, this,
                (record, value) => record.CustomColumnValues.SetResultFromObject(e.Item, value));

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded,
                new ExpressionPropertyDescriptor<TaskLogExpression, TaskRecord>(e.Item, myExpressionHook)));
        }

        private void OnLogExpressionRemoved(object sender, LogExpressionContainer<TaskLogExpression>.LogExpressionEventArgs e)
        {
            // Values must be captured before the loop below removes them. Each row yields a found
            // flag plus its value, and the existing SecondaryValue is handed on to
            // CaptureRowValues.
            e.SecondaryValue = LogExpressionBase.CaptureRowValues(this, record =>
            {
                LogExpressionBase.IExpressionValue value;
                if (record.CustomColumnValues.TryGetResult(e.Item, out value))
                {
                    return Tuple.Create(true, value);
                }
                else
                {
                    return Tuple.Create(false, value);
                }
            }, e.SecondaryValue);

            foreach (TaskRecord record in this)
            {
                record.CustomColumnValues.Remove(e.Item);
            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted,
                new ExpressionPropertyDescriptor<TaskLogExpression, TaskRecord>(e.Item, myExpressionHook)));
        }

        internal DateTime GetLastChangeTime()
        {
            return myOriginTimeUtc;
        }

        protected override void InsertItem(int index, TaskRecord item)
        {
            // Every insertion path of the list ends here, including Add and the base.Add in
            // ReadBinary, so each record gets this log as its time base.
            item.SetTimeBase(this);
            base.InsertItem(index, item);
        }

        internal void RefreshBindings()
        {
            ResetBindings();
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // don't interfere with devexpress' own control building
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
            {
                // When the last accessor is a Color property, the list reports no properties and
                // leaves those nested columns to the grid.
                return PropertyDescriptorCollection.Empty;
            }

            var descriptors = new List<PropertyDescriptor>();

            foreach (PropertyDescriptor descriptor in myDefaultPropertyDescriptors)
            {
                descriptors.Add(descriptor);
            }

            // FindIndex returns -1 when DisplayableEndTime is absent, which puts the duration
            // column first. Otherwise the duration follows the end-time column; for example, end
            // time at index 4 puts duration at 5.
            int index = descriptors.FindIndex(d => d.Name == PropertyNameResolver<TaskRecord>.GetName(r => r.DisplayableEndTime));

            // Add a synthetic PropertyDescriptor for the duration of ended records
            descriptors.Insert(index + 1, new TaskRecordPropertyDescriptor(myExpressionHook));

            // Expression columns come after all fixed columns, in the facility's expression order.
            if (myExpressionHook != null)
            {
                foreach (TaskLogExpression expression in myExpressionHook.GetFacility().GetTaskLogExpressions())
                {
                    descriptors.Add(new ExpressionPropertyDescriptor<TaskLogExpression, TaskRecord>(expression, myExpressionHook));
                }
            }

            var collection = new PropertyDescriptorCollection(descriptors.ToArray());
            return collection;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        /// <inheritdoc />
        ITaskRecord IDorvetecCollection<ITaskRecord>.this[int index] => Items[index];

        /// <inheritdoc />
        IEnumerator<ITaskRecord> IEnumerable<ITaskRecord>.GetEnumerator()
        {
            // Wraps Items so callers see ITaskRecord elements.
            return new CastEnumerator<TaskRecord, ITaskRecord>(Items);
        }

        /// <inheritdoc />
        public ILogExpressions RuntimeLogExpressions
        {
            get
            {
                // Returns null when the export settings disable log expressions; needs an owner.
                ExportSettings settings = ExportSettings.For(myExpressionHook.GetExportOptions());
                return settings.LogExpressionsEnabled() ? myExpressionHook.GetFacility().GetTaskLogExpressions() : null;
            }
        }

        /// <inheritdoc />
        public IDataExportBindings ExportBindings
        {
            get
            {
                ExportSettings settings = ExportSettings.For(myExpressionHook.GetExportOptions());
                return settings.ExportBindingsEnabled() ? myExpressionHook.GetFacility().GetTaskLog() : null;
            }
        }

        /// <inheritdoc />
        public IDataExportResult ExportForInteractive()
        {
            // Both export methods delegate to the facility's task log, and only the export reason
            // differs.
            return myExpressionHook.GetFacility().GetTaskLog().Export(TableExportReason.ForInteractive, null, null);
        }

        /// <inheritdoc />
        public IDataExportResult ExportForPlan()
        {
            return myExpressionHook.GetFacility().GetTaskLog().Export(TableExportReason.ForPlan, null, null);
        }

        #region XML_IO
        /// <summary>
        /// Stores this log as xml
        /// </summary>
        public void WriteXml(XmlWriter writer, XmlWriteContext context)
        {
            // An empty log writes nothing, not even an empty TaskLog element.
            if (Count == 0)
            {
                return;
            }

            writer.WriteStartElement(ourWriterBlockName);

            foreach (TaskRecord record in Items)
            {
                record.WriteXml(writer);
            }

            // TaskLog XML block
            writer.WriteEndElement();
        }

        /// <summary>
        /// Restores this log from xml
        /// </summary>
        public bool ReadXml(XmlReader reader, LoadContext context, IUnitContext units, ConversionContext conversion)
        {
            return XmlHelper.ReadBlock(reader, ourWriterBlockName, startElementAction: null,
                innerElementAction: x =>
                {
                    // Inner elements that don't parse into a record return false to ReadBlock and
                    // are not added.
                    var record = TaskRecord.ReadXml(x, units, conversion);
                    if (record != null)
                    {
                        Add(record);
                        return true;
                    }
                    return false;
                });
        }
        #endregion

        #region Binary_IO
        /// <summary>
        /// Stores this log in a binary format for fast disk representation
        /// </summary>
        public void WriteBinary(BinaryWriter writer, TaskLogExpressionCollection expressions)
        {
            // The layout is an int version, the origin time as DateTime.ToBinary, an Int16
            // expression count, each expression name, an int record count, then each record.
            // Convert.ToInt16 throws OverflowException for more than 32767 expressions.
            writer.Write(257); //Version
            writer.Write(myOriginTimeUtc.ToBinary());

            // Log expressions
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (var v in expressions)
            {
                writer.Write(v.GetName()); // Log expression name
            }

            // Records
            writer.Write(this.Count);
            foreach (TaskRecord record in Items)
            {
                record.WriteBinary(writer, expressions);
            }
        }

        /// <summary>
        /// Restores this log from a binary format for fast disk representation
        /// </summary>
        internal void ReadBinary(BinaryReader reader, IUnitContext units, TaskLogExpressionCollection expressions, bool createMissingExpressions = false)
        {
            // Each read uses a fresh interning table seeded with the task state names, so repeated
            // state strings across records share one instance.
            var string_table = new ConversionContext();
            TaskStateNames.Register(string_table);
            foreach (var record in BinaryLogIO.ReadRecords<TaskRecord>(reader,
                x => myOriginTimeUtc = x,
                (starttime, time, entitynumbercount, entityname, entityobjectid, processname, taskname, instanceid, displayableId, overridenDisplayableId, ended) =>
                    new TaskRecord(entitynumbercount, entityname, entityobjectid, processname, taskname, instanceid, displayableId, overridenDisplayableId, starttime, time, units, ended, string_table),
                (entry, starttime, endtime, value) =>
                {
                    value = string_table.Intern(value);
                    entry.stateChanges.Add(new TaskRecord.TaskStateEntry(value, starttime, endtime));

                },
                (entry, name, format, value, count, unitText) =>
                {
                    // Values are matched to expressions through NameComparer. A missing name
                    // creates a new expression without a facility when createMissingExpressions is
                    // set; otherwise the value is dropped. All values are dropped when expressions
                    // is null.
                    if (expressions != null)
                    {
                        var e = expressions.Find(x => NameComparer.AreEqual(x.GetName(), name));
                        if (e == null && createMissingExpressions)
                        {
                            e = new TaskLogExpression(null);
                            e.SetName(name);
                            e.DataFormat = format;
                            expressions.Add(e);
                        }
                        if (e != null)
                        {
                            var v = LogExpressionBase.CreateValue(format, value, count, unitText);
                            entry.CustomColumnValues.SetResult(e, v);
                        }
                    }
                },
                null,
                null))
            {
                // base.Add still goes through InsertItem, so time bases are set here too.
                base.Add(record);
            }
        }
        #endregion

        /// <summary>
        /// A computed column for a record's duration, built with the owner as its unit context.
        /// </summary>
        sealed class TaskRecordPropertyDescriptor : DurationDescriptorBase
        {
            public TaskRecordPropertyDescriptor(IUnitContext units)
                : base(units)
            {
            }

            public override Type ComponentType
            {
                get { return typeof(TaskRecord); }
            }

            public override object GetValue(object component)
            {
                var record = component as TaskRecord;
                // Open records and non-records show an empty cell instead of a duration.
                return record != null && record.HasEnded ? record.GetDuration(unitContext) : null;
            }
        }
    }
}
