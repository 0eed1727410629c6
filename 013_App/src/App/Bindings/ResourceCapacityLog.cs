/*
 * Holds the capacity records of one experiment run as a bindable list, and keeps the grid columns
 * in step with the model's capacity log expressions. The constructor subscribes to the host's
 * replacement event, which refreshes the start time, and to the model's expression events. Those
 * handlers update each record's stored expression values and raise property-descriptor list
 * changes, so bound grids add, change or drop columns. GetItemProperties builds the column set
 * from the record's own properties, a computed duration column placed after the end time, and one
 * column per expression. The log saves and loads as XML or binary, and the binary form writes the
 * expression names ahead of the records so ReadBinary can match value columns by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Expressions3;
using App.Memory;
using App.Model;
using App.Properties;
using Csv;
using Engine;
using Parsing;
using Resources;
using ValueProviders;

#region Used Namespaces 

using DevExpress.XtraGrid.Columns;
using ExpressionEventArgs = App.Expressions2.LogExpressionContainer<App.Properties.CapacityLogExpression>.LogExpressionEventArgs;


using Dorvetec.DorvetecEnums;

#endregion

namespace App.Bindings
{
   /// <summary>
   /// Binding list of resource capacity records, used for grid data binding and the API.
   /// </summary>
   internal class ResourceCapacityLog : BindingList<ResourceCapacityRecord>, GalteZa.IResourceCapacityLog, GalteZa.IDorvetecCollection<GalteZa.IResourceCapacityRecord>, IEnumerable<GalteZa.IResourceCapacityRecord>, GalteZa.IExportableLog, GalteZa.IRuntimeLog<GalteZa.IResourceCapacityRecord>, ITypedList
   {
       /// <summary>
       /// Descriptors for ResourceCapacityRecord's public properties, read once per type and shared
       /// by every log; GetItemProperties copies them into a new list on each call before adding
       /// the computed columns.
       /// </summary>
       private static readonly PropertyDescriptorCollection recordProperties = TypeDescriptor.GetProperties(typeof(ResourceCapacityRecord));
       private readonly ExperimentRunner runner;
       /// <summary>
       /// Experiment start time used by records for their offset columns; it stays
       /// DateTime.MinValue, which makes records report offset 0, until the host's replacement
       /// event or ReadBinary sets it.
       /// </summary>
       private DateTime startTime;
       internal const string LogElementName = "ResourceCapacityLog";
   
       /// <summary>Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY</summary>
       [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
       public ResourceCapacityLog() : this(null) {}

       public ExperimentRunner Host => runner;
       
       /// <summary>
       /// A null host is allowed, and the parameterless constructor passes one; then no events are
       /// hooked, and the members that dereference the host (the expression-backed export members)
       /// would throw. skipExpressionEvents leaves out only the three expression subscriptions.
       /// </summary>
       public ResourceCapacityLog(ExperimentRunner host, bool skipExpressionEvents = false)
       {
           runner = host;
           
           if (runner != null)
               runner.AddReplacementRequested(new EventHandler(this.OnRunnerEvent));
           
           if (!skipExpressionEvents && runner?.GetModel() != null)
           {
               runner.GetModel().GetCapacityLogExpressions().ListChanged += OnExpressionListChanged;
               runner.GetModel().CapacityLogExpressionEvents.AddInsertedHandler(OnExpressionInserted);
               runner.GetModel().CapacityLogExpressionEvents.AddChangedHandler(OnExpressionRemoved);
           }
       }
       
       /// <summary>
       /// Only ItemChanged is handled here. The changed expression is found by args.NewIndex in the
       /// model's list, each record drops its stored results matching that expression and the
       /// changed property name (null when no descriptor is given), and a PropertyDescriptorChanged
       /// notice tells bound grids to refresh that column.
       /// </summary>
       void OnExpressionListChanged(object sender, ListChangedEventArgs args)
       {
           if (args.ListChangedType == ListChangedType.ItemChanged)
           {
               var expression = runner.GetModel().GetCapacityLogExpressions()[args.NewIndex];
               
               foreach (ResourceCapacityRecord record in this)
                   record.ExpressionValues.RemoveMatching(expression, args.PropertyDescriptor != null ? args.PropertyDescriptor.Name : null);
               
               OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<CapacityLogExpression, ResourceCapacityRecord>(expression, runner)));
           }
       }
        
       /// <summary>
       /// Puts the per-record values held in args.SecondaryValue, as captured by
       /// OnExpressionRemoved, back onto the matching rows, then announces the new column with
       /// PropertyDescriptorAdded.
       /// </summary>
       void OnExpressionInserted(object sender, ExpressionEventArgs args)
       {
           LogExpressionBase.RestoreRowValues<ResourceCapacityRecord>(args.SecondaryValue, this, (record, value) => record.ExpressionValues.SetResultFromObject(args.Item, value));
           
           OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<CapacityLogExpression, ResourceCapacityRecord>(args.Item, runner)));
       }

       void OnExpressionRemoved(object sender, ExpressionEventArgs args)
       {
           // Before anything is removed, each record's result for the expression is captured as a
           // (found, value) pair and stored back on args.SecondaryValue; records with no result
           // are marked false, so a later insert restores only real values.
           args.SecondaryValue = LogExpressionBase.CaptureRowValues<ResourceCapacityRecord>(this, record =>
           {
               LogExpressionBase.IExpressionValue value;
               if (record.ExpressionValues.TryGetResult(args.Item, out value))
                   return Tuple.Create(true, value);
               return Tuple.Create(false, value);
           }, args.SecondaryValue);
           
           // Removal must follow the capture above; the PropertyDescriptorDeleted notice then
           // drops the column from bound grids.
           foreach (ResourceCapacityRecord record in this)
               record.ExpressionValues.Remove(args.Item);
           
           OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<CapacityLogExpression, ResourceCapacityRecord>(args.Item, runner)));
       }
       
       /// <summary>
       /// Re-reads the start time from the host's settings each time the host raises its
       /// replacement event.
       /// </summary>
       void OnRunnerEvent(object sender, EventArgs args)
       {
           if (runner != null)
               startTime = runner.GetSettings().StartTime;
       }
       
       internal DateTime StartTime => startTime;
       
       /// <summary>
       /// Attaches the record to this log when it is inserted.
       /// </summary>
       protected override void InsertItem(int index, ResourceCapacityRecord item)
       {
           // The owner is set before base.InsertItem raises ListChanged, so listeners already see
           // a record whose offset columns and expression lookups can reach this log.
           item.A(this);
           base.InsertItem(index, item);
       }

       internal void RefreshBindings()
       {
           ResetBindings();
       }

       /// <summary>
       /// Column order is the record's own properties, then the duration column, then one column
       /// per model expression in model order.
       /// </summary>
       public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
       {
           // When binding walks into a Color-typed property, no child columns are offered.
           if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
               return PropertyDescriptorCollection.Empty;
           
           var descriptors = new List<PropertyDescriptor>();
           
           foreach (PropertyDescriptor descriptor in ResourceCapacityLog.recordProperties)
               descriptors.Add(descriptor);
           
           //Place the duration column right after the end time column
           int endTimeIndex = descriptors.FindIndex(d => d.Name == PropertyNameResolver<ResourceCapacityRecord>.GetName<DateTime?>(r => r.DisplayableEndTime));
           
           // If no DisplayableEndTime descriptor is found, FindIndex gives -1 and the duration
           // column goes first, at index 0. The host serves as the unit context, so with no host
           // the durations stay in unconverted hours.
           descriptors.Insert(endTimeIndex + 1, new RecordValueDescriptor(runner));
           
           // Without a host there are no expression columns.
           if (runner != null)
           {
               foreach (CapacityLogExpression expression in runner.GetModel().GetCapacityLogExpressions())
                   descriptors.Add(new ExpressionPropertyDescriptor<CapacityLogExpression, ResourceCapacityRecord>(expression, runner));
           }

           return new PropertyDescriptorCollection(descriptors.ToArray());
       }

       public string GetListName(PropertyDescriptor[] listAccessors)
       {
           return null;
       }
       
       GalteZa.IResourceCapacityRecord GalteZa.IDorvetecCollection<GalteZa.IResourceCapacityRecord>.this[int index] => this.Items[index];
       
       IEnumerator<GalteZa.IResourceCapacityRecord> IEnumerable<GalteZa.IResourceCapacityRecord>.GetEnumerator()
       {
           // Enumeration runs over Items through CastEnumerator, yielding each record as the
           // interface record type.
           return new CastEnumerator<ResourceCapacityRecord, GalteZa.IResourceCapacityRecord>(Items);
       }
       
       public GalteZa.ILogExpressions RuntimeLogExpressions
       {
           get
           {
               // Needs a host; the export scope's settings decide whether the model's expressions
               // are exposed, and null is returned when that is switched off. ExportBindings below
               // follows the same rule.
               if (ExportSettings.Get(runner.GetExportScope()).RuntimeLogExpressionsEnabled())
                   return runner.GetModel().GetCapacityLogExpressions();
               return null;
           }
       }
       
       public GalteZa.IDataExportBindings ExportBindings
       {
           get
           {
               if (ExportSettings.Get(runner.GetExportScope()).ExportBindingsEnabled())
                   return runner.GetModel().GetResourceCapacityLog();
               return null;
           }
       }

       /// <summary>
       /// Both export methods ask the model's capacity log for a table export and differ only in
       /// the reason passed: interactive use or the experiment having finished.
       /// </summary>
       public GalteZa.IDataExportResult ExportForInteractive() => runner.GetModel().GetResourceCapacityLog().Export(GalteZa.Extensions.TableExportReason.Interactive, null, null);
       
       public GalteZa.IDataExportResult ExportForPlan() => runner.GetModel().GetResourceCapacityLog().Export(GalteZa.Extensions.TableExportReason.ExperimentFinished, null, null);

       public void WriteXml(XmlWriter writer, XmlWriteContext context)
       {
           // An empty log writes no element at all.
           if (Count==0)
               return;

           writer.WriteStartElement(LogElementName);

           foreach (var record in Items)
               record.WriteXml(writer);

           writer.WriteEndElement();
       }

       public bool ReadXml(System.Xml.XmlReader reader, LoadContext context)
       {
           // One conversion context is shared by every record read in this call; each record
           // element that parses is added, and the callback returns false for one that does not.
           var temp = new ConversionContext();
           return XmlHelper.ReadElement(reader, LogElementName, null, elementReader =>
           {
               var record = ResourceCapacityRecord.ReadXml(reader, temp);
               if (record != null)
               {
                   this.Add(record);
                   return true;
               }

               return false;
           });
       }

       public void WriteBinary(BinaryWriter writer, CapacityLogExpressionCollection expressions)
       {
           // Binary layout: a fixed integer header, the start time as DateTime.ToBinary, a 16-bit
           // expression count, each expression name, the record count, then each record in list
           // order.
           writer.Write(257);
           writer.Write(startTime.ToBinary());
           // Convert.ToInt16 throws OverflowException when there are more than 32767 expressions.
           writer.Write(System.Convert.ToInt16(expressions.Count));
           
           // The names come from the same collection that each record is given for its values, so
           // a reader can map value columns back to expressions by name.
           foreach (CapacityLogExpression expression in expressions)
               writer.Write(expression.GetName());
           
           writer.Write(Count);

           foreach (ResourceCapacityRecord record in Items)
               record.WriteBinary(writer, expressions);
       }

       /// <summary>
       /// Rebuilds records from the binary form. BinaryLogIO.ReadRecords drives the parse and calls
       /// back here for the stored start time, for building each record from its fields, and for
       /// each stored expression value; records are added as the enumeration yields them.
       /// </summary>
       internal void ReadBinary(BinaryReader reader, IUnitContext unitContext, CapacityLogExpressionCollection expressions, bool createMissing = false)
       {
           var temp = new ConversionContext();
           
           foreach (ResourceCapacityRecord el in BinaryLogIO.ReadRecords<ResourceCapacityRecord>(reader, 
                        time =>
                        {
                            // Sets this log's start time directly, replacing whatever the host's
                            // settings gave.
                            startTime = time;
                        }, 
                        (start, end, resourceId, resourceName, scheduled, allocated, utilized) => new ResourceCapacityRecord(resourceId, resourceName, scheduled, allocated, utilized, start, end, temp), 
                        (record, columnName, format, number, ticks, text) =>
                        {
                            Action<CapacityLogExpression> applyValue = expression =>
                            {
                                LogExpressionBase.IExpressionValue value = LogExpressionBase.CreateValue(format, number, ticks, text);
                                record.ExpressionValues.SetResult(expression, value);
                            };
                            
                            //Try to find the log expression in the model, and create it if missing and allowed,
                            //then we add the record value for that column
                            if (expressions != null)
                            {
                                // Columns are matched to model expressions by name through
                                // NameComparer. With createMissing, an unmatched column becomes a
                                // new expression named after it with the stored data format, and
                                // it is appended to the collection so later records in the same
                                // read find it.
                                var expression = expressions.Find(e => NameComparer.AreEqual(e.GetName(), columnName));
                                
                                if (expression == null && createMissing)
                                {
                                    expression = new CapacityLogExpression(null);
                                    expression.SetName(columnName);
                                    expression.DataFormat = format;
                                    expressions.Add(expression);
                                }
                                
                                // Values for columns with no matching expression, or read with no
                                // expression collection at all, are not applied.
                                if (expression != null)
                                {
                                    applyValue(expression);
                                }
                            }
                        },
                        null,
                        null))
               Add(el);
       }
   }

   /// <summary>
   /// Used by DevExpress grid control
   /// </summary>
   class RecordValueDescriptor : DurationDescriptorBase
   {
       /// <summary>
       /// Computed duration column for the grid, converted to the unit context's time unit.
       /// </summary>
       public RecordValueDescriptor(IUnitContext unitContext) : base(unitContext) {}

       public override Type ComponentType => typeof(ResourceCapacityRecord);
          
       public override object GetValue(object component)
       {
           // Open records have no duration, so the cell is left empty (null) rather than showing
           // the span out to DateTime.MaxValue.
           if (component is ResourceCapacityRecord record && record.HasEndTime)
               return record.GetDurationHours(UnitContext);

           return null;
       }
   }
}
