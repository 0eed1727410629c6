/*
 * Stores one resource's scheduled, allocated and utilized capacity over a time span, using
 * DateTime.MaxValue as the end time while the span is still open. A record is either built during
 * a run from a run-space resource, or rebuilt from XML or binary fields. For a run-built record,
 * start-time expressions are evaluated on creation and end-time ones when SetEndTime closes the
 * span. A record links to the record it replaced through ParentRecord, and to its owning log,
 * which supplies the start time for the offset columns and the host model for expression lookups
 * by name. The public properties carry display names so the grid shows them as columns.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using Logs;

#region Used Namespaces 

using System.Xml;
using Parsing;
using Dorvetec.Utils;
using Resources;
using App.Bindings;
using App.Diagnostics;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Properties;
using App.ResourceLocations;
using Csv;

using Dorvetec.DorvetecEnums;
using GalteZa;


#endregion

namespace App.Model
{
   /// <summary>
   /// Class which stores a single capacity record used in capacity logging
   /// </summary>
   class ResourceCapacityRecord : GalteZa.IResourceCapacityRecord, GalteZa.IRuntimeLogRecord, IResourceSource, INotifyPropertyChanged, IExpressionEvaluator<CapacityLogExpression>, ITimeWindow<ResourceCapacityRecord>
   {
       private double capacityScheduled;
       private double capacityAllocated;
       private double capacityUtilized;
       private readonly string resourceId;
       private readonly string resourceName;
       private DateTime startTime;
       private DateTime endTime;
       private ResourceCapacityRecord parentRecord;
       /// <summary>
       /// Per-expression results for this record; copies made by WithStartEndTime share this same
       /// store, because MemberwiseClone copies the reference.
       /// </summary>
       private readonly LogExpressionResultStore<CapacityLogExpression, CapacityLogExpressionCollection> expressionValues = new LogExpressionResultStore<CapacityLogExpression, CapacityLogExpressionCollection>();
       /// <summary>
       /// Owning log, set by A on insertion. While it is null, the offset columns report 0 and
       /// GetLogExpressionValue cannot reach a model.
       /// </summary>
       private ResourceCapacityLog log;

       private const string RecordElementName = "ResourceCapacityRecord";

       /// <summary>
       /// Opens a record, with end time DateTime.MaxValue, linked to the record it follows.
       /// </summary>
       public ResourceCapacityRecord(string resourceId, string resourceName, double scheduled, double allocated, double utilized, DateTime start, ResourceCapacityRecord parent, ConversionContext context)
           : this(resourceId, resourceName, scheduled, allocated, utilized, start, DateTime.MaxValue, context)
       {
           this.parentRecord = parent;
       }

       /// <summary>
       /// Resource id and name are passed through CsvEscaping with the given context before being
       /// stored; capacities and times are kept as given.
       /// </summary>
       public ResourceCapacityRecord(string resourceId, string resourceName, double scheduled, double allocated, double utilized, DateTime start, DateTime end, ConversionContext context)
       {
           this.resourceId = CsvEscaping.Escape(resourceId, context);
           this.resourceName = CsvEscaping.Escape(resourceName, context);
           this.capacityScheduled = scheduled;
           this.capacityAllocated = allocated;
           this.capacityUtilized = utilized;
           this.startTime = start;
           this.endTime = end;
           this.parentRecord = null;
       }
       
       /// <summary>
       /// Runtime constructor: the resource must be an ElementRunSpace, because the display name
       /// comes from a cast that throws InvalidCastException otherwise. The record starts open.
       /// </summary>
       internal ResourceCapacityRecord(ObjectRunSpace resource, double scheduled, double allocated, double utilized, DateTime start, CapacityLogExpressionCollection expressions, ObjectRunSpace source, ResourceCapacityRecord parent, ConversionContext context)
       {
           this.resourceId = CsvEscaping.Escape(resource.HierarchicalName,context);
           this.resourceName = CsvEscaping.Escape(((global::App.Elements.ElementRunSpace)resource).GetHierarchicalDisplayName(),context);
           this.capacityScheduled = scheduled;
           this.capacityAllocated = allocated;
           this.capacityUtilized = utilized;
           this.startTime = start;
           this.endTime = DateTime.MaxValue;
           this.parentRecord = parent;
           
           // StartTimeValue expressions are evaluated when the record opens. EndTimeValue expressions
           // are evaluated later, in SetEndTime.
           this.expressionValues.Evaluate(LogExpressionEvaluationType.StartTimeValue, expressions, source, resource, null, null, null);
       }

       /// <summary>
       /// Called from ResourceCapacityLog.InsertItem; a record inserted into a second log keeps
       /// only the last owner.
       /// </summary>
       internal void A(ResourceCapacityLog owner)
       {
           log = owner;
       }
    
       #region Public properties 

       [DisplayName("Resource Id")]
       [Obfuscation(Exclude = true)]
       public string ResourceId => resourceId;

       [DisplayName("Resource")]
       [Obfuscation(Exclude = true)]
       public string ResourceName => resourceName;

       [DisplayName("Scheduled")]
       [Obfuscation(Exclude = true)]
       public double CapacityScheduled => capacityScheduled;

       [DisplayName("Allocated")]
       [Obfuscation(Exclude = true)]
       public double CapacityAllocated => capacityAllocated;

       [DisplayName("Utilized")]
       [Obfuscation(Exclude = true)]
       public double CapacityUtilized => capacityUtilized;

       [DisplayName("Start Time")]
       [Obfuscation(Exclude = true)]
       public DateTime StartTime => startTime;
       
       /// <summary>
       /// Null for an open record, so the grid shows an empty end time instead of
       /// DateTime.MaxValue.
       /// </summary>
       [DisplayName("End Time")]
       [Obfuscation(Exclude = true)]
       public DateTime? DisplayableEndTime => endTime == DateTime.MaxValue ? null : endTime;

       [Browsable(false)]
       [Obfuscation(Exclude = true)]
       public DateTime EndTime => endTime;

       /// <summary>
       /// Hours since the log's start time; for example, a record starting 2.5 hours after it gives
       /// 2.5. The value is 0 when there is no log or its start time was never set
       /// (DateTime.MinValue).
       /// </summary>
       [ColumnOptions(Visible = false)]
       [Obfuscation(Exclude = true)]
       public double StartTimeOffset => log?.StartTime != null && log.StartTime != DateTime.MinValue ? (startTime-log.StartTime).TotalHours : 0.0;
       
       /// <summary>
       /// Same rule as StartTimeOffset, measured to the end time.
       /// </summary>
       [ColumnOptions(Visible = false)]
       [Obfuscation(Exclude = true)]
       public double EndTimeOffset => log?.StartTime != null && log.StartTime != DateTime.MinValue ? (endTime-log.StartTime).TotalHours : 0.0; 

       /// <summary>
       /// The record this one followed for the same resource; the tracker uses it to fold a
       /// same-instant change back into the earlier record.
       /// </summary>
       [Browsable(false)]
       public ResourceCapacityRecord ParentRecord => parentRecord;

       [Browsable(false)]
       public bool HasEndTime => endTime != DateTime.MaxValue;
       #endregion

       /// <summary>
       /// The span from start to end in hours, for example 08:00 to 09:30 gives 1.5, converted from
       /// the base time unit to the context's time unit when a context is given. For an open record
       /// the span reaches DateTime.MaxValue, so RecordValueDescriptor checks HasEndTime first.
       /// </summary>
       public double GetDurationHours(IUnitContext units)
       {
           double hours = (endTime - startTime).TotalHours;
           
           if (units != null)
               hours = UnitConverter.ConvertFromBase(UnitType.Time, units.GetUnitsFor(UnitType.Time), units.UnitConversions, hours);
           
           return hours;
       }
       internal void SetEndTime(DateTime end, CapacityLogExpressionCollection expressions, ObjectRunSpace source, ObjectRunSpace resource)
       {
           // EndTimeValue expressions are evaluated before the end time is set, while the record is
           // still open.
           expressionValues.Evaluate(LogExpressionEvaluationType.EndTimeValue, expressions, source, resource, null, null, null);
           endTime = end;
       }
       
       /// <summary>
       /// Reopens the record; the tracker does this when a later record with the same start time is
       /// discarded in its favour.
       /// </summary>
       internal void ClearEndTime()
       {
           endTime = DateTime.MaxValue;
       }
       
       internal void Reset()
       {
  
       }

       /// <summary>
       /// Replaces all three capacities together and raises one change notice per property, using
       /// names resolved from property lambdas so they follow renames.
       /// </summary>
       internal void UpdateCapacity(double scheduled, double allocated, double utilized)
       {
           capacityScheduled = scheduled;
           capacityAllocated = allocated;
           capacityUtilized = utilized;

           this.OnPropertyChanged(PropertyNameResolver<ResourceCapacityRecord>.GetName(r => r.CapacityScheduled));
           this.OnPropertyChanged(PropertyNameResolver<ResourceCapacityRecord>.GetName(r => r.CapacityAllocated));
           this.OnPropertyChanged(PropertyNameResolver<ResourceCapacityRecord>.GetName(r => r.CapacityUtilized));
       }
       
       #region Observable model support

       private void OnPropertyChanged(string propertyName)
       {

       }

       
       [field: NonSerialized]
       public event PropertyChangedEventHandler PropertyChanged;
    
       #endregion
       
       /// <summary>
       /// Looks the column up among the model's capacity log expressions by case-insensitive name.
       /// An unknown name yields null and a null name throws; the record must be in a log whose
       /// host has a model.
       /// </summary>
       object GalteZa.IRuntimeLogRecord.GetLogExpressionValue(string columnName)
       {
           if (columnName==null)
               throw new System.ArgumentNullException(nameof(columnName));

           var expression = log.Host.GetModel().GetCapacityLogExpressions().Find(e => String.Compare(e.GetName(), columnName, true) == 0);
           
           return expression == null ? null : GetExpressionValue(expression, null);
       }

       [Browsable(false)]
       public LogExpressionResultStore<CapacityLogExpression, CapacityLogExpressionCollection> ExpressionValues => expressionValues;

       /// <summary>
       /// The store is also given HasEndTime, so its answer can depend on whether the record has
       /// been closed.
       /// </summary>
       public object GetExpressionValue(CapacityLogExpression expression, IUnitContext context) => expressionValues.GetValue(expression, context, HasEndTime);
       #region Common XML Serialization Methods

       /// <summary>
       /// Writes the start time, the end time only for closed records, the resource name and the
       /// three capacities; the resource id and expression values are not part of the XML form.
       /// </summary>
       internal void WriteXml(XmlWriter writer)
       {
           writer.WriteStartElement(RecordElementName);

           //Serialize start and end times to ISO 8601 "round trip" format (allows ticks precision)
           XmlHelper.WriteValueElement(writer,"StartTime", startTime.ToString("o",CultureInfo.InvariantCulture));

           if (this.endTime != DateTime.MaxValue)
               XmlHelper.WriteValueElement(writer,"EndTime", endTime.ToString("o",CultureInfo.InvariantCulture));
           
           XmlHelper.WriteStringElement(writer,"Resource", resourceName);
           XmlHelper.WriteDoubleElement(writer,"CapacityScheduled", capacityScheduled, 0);
           XmlHelper.WriteDoubleElement(writer,"CapacityAllocated", capacityAllocated, 0);
           XmlHelper.WriteDoubleElement(writer,"CapacityUtilized", capacityUtilized, 0);

           writer.WriteEndElement();
       }

       /// <summary>
       /// Returns null unless the reader is on a record element and the start time, resource and
       /// all three capacities were read. The resource name fills both id and name. Without an
       /// EndTime element, the null argument selects the parent-taking constructor, so the record
       /// comes back open with no parent.
       /// </summary>
       internal static ResourceCapacityRecord ReadXml(XmlReader reader, ConversionContext context)
       {
           string resource = null;
           double? scheduled = null, allocated = null, utilized = null;
           DateTime? start = null, end = null;

           if (reader.Name == RecordElementName &&
               XmlHelper.ReadElement(reader, RecordElementName, elementReader =>
               {
                   XmlHelper.ReadValueElement(reader,"StartTime", value => { start = value; });
                   XmlHelper.ReadValueElement(reader, "EndTime", value => { end = value; });
                   XmlHelper.ReadValueElement(reader,"Resource", value => resource = value);
                   XmlHelper.ReadValueElement(reader,"CapacityScheduled", value => { scheduled = value; });
                   XmlHelper.ReadValueElement(reader,"CapacityAllocated", value => allocated = value);
                   XmlHelper.ReadValueElement(reader,"CapacityUtilized", value => utilized = value);
               },null) &&
                   resource != null && scheduled != null && allocated != null && utilized != null && start != null)
           {
               if (end != null)
                   return new ResourceCapacityRecord(resource, resource, scheduled.Value, allocated.Value, utilized.Value, start.Value, end.Value, context);
               
               return new ResourceCapacityRecord(resource, resource, scheduled.Value, allocated.Value, utilized.Value, start.Value, null, context);
           }
           return null;
       }
       #endregion

       //Writes the record and its expression values in binary form
       internal void WriteBinary(BinaryWriter writer, CapacityLogExpressionCollection expressions)
       {
           // Field order: a fixed integer header, start and end as DateTime.ToBinary (open records
           // store DateTime.MaxValue), id, name, the three capacities, then the expression values
           // for the given collection.
           writer.Write(257);
           writer.Write(startTime.ToBinary());
           writer.Write(endTime.ToBinary());
           writer.Write(resourceId);
           writer.Write(resourceName);
           writer.Write(capacityScheduled);
           writer.Write(capacityAllocated);
           writer.Write(capacityUtilized);

           this.expressionValues.WriteBinary(writer, expressions);
       }

       /// <summary>
       /// Returns a shallow copy with a new time span; the copy keeps the original's parent, log
       /// and expression result store, and it is not added to any log.
       /// </summary>
       public ResourceCapacityRecord WithStartEndTime(DateTime start, DateTime end)
       {
           var copy = (ResourceCapacityRecord) MemberwiseClone();
           copy.startTime = start;
           copy.endTime = end;
           return copy;
       }
   }
}
