/*
 * Holds one transporter ride by a rider entity: CSV-escaped names and ids, node names, four
 * timestamps, colors, the rider's table rows, and expression values evaluated at ride start and at
 * completion. The simulation constructor captures the state at ride start, and SetStartRideTime,
 * UpdateToNode, SetEndRideTime and Complete fill in the rest as the ride progresses.
 * DateTime.MaxValue marks a time that has not been reached: the display properties turn it into
 * null, WriteXml omits it, and IsComplete checks it on endTime. Records can be cloned for the next
 * ride, rebuilt by ReadXml, and written as XML or binary. They are shown through the grid
 * interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using GalteZa;
using Dorvetec.Utils;
using AddInContexts;
using AddInRegistry;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Storage;
using App.Transporters;
using Csv;
using Engine;
using Logs;
using Parsing;
using PropertyGrid;
using Targets;
using Properties;

namespace App.Tables {
  /// <summary>
  /// Transporter usage
  /// </summary>
  internal class TransporterRideRecord : ITransporterUsageRecord, IRuntimeLogRecord, IResourceSource, IEntitySource, IGridObject, IGridPropertyProvider, IExpressionEvaluator<TransporterUsageLogExpression>, ITimeWindow<TransporterRideRecord> {
    #region managed state

    /// <summary>
    /// WriteXml writes this element name, and ReadXml returns null for any other name, so the
    /// writer and reader must agree on it.
    /// </summary>
    const string RecordElementName = "TransportRecord";

    /// <summary>
    /// The identity and node name strings are CSV-escaped in the constructors, so every property
    /// returns the escaped form.
    /// </summary>
    readonly string transporterId;
    readonly string transporterName;
    readonly string riderId;
    readonly string riderName;
    readonly int taskId;
    readonly string fromNodeName;
    /// <summary>
    /// Not readonly, because UpdateToNode sets it after construction once the destination is known.
    /// </summary>
    string toNodeName;
    readonly Color transporterColor;
    readonly Color riderColor;
    /// <summary>
    /// Decides whether ResourceName shows the transporter name or an empty string.
    /// </summary>
    readonly bool resourceLogic;
    readonly bool showRiderInGantt;

    /// <summary>
    /// The field initializers and both constructors use DateTime.MaxValue as the "not yet happened"
    /// marker for every time except startTime.
    /// </summary>
    DateTime startTime;
    DateTime startRideTime = DateTime.MaxValue;
    DateTime endRideTime = DateTime.MaxValue;
    DateTime endTime = DateTime.MaxValue;

    /// <summary>
    /// Internal so that CloneWithStartTime and ReadXml can assign the row array after the
    /// constructor has run.
    /// </summary>
    internal RowRef[] tableRows;
    /// <summary>
    /// Null until SetUsageLog is called. While it is null the offset properties return 0, and
    /// GetLogExpressionValue cannot look up expressions.
    /// </summary>
    TransporterUsageLog usageLog;

    readonly LogExpressionResultStore<TransporterUsageLogExpression, TransporterUsageLogExpressionList> expressionValues = new LogExpressionResultStore<TransporterUsageLogExpression, TransporterUsageLogExpressionList>();

    #endregion
    #region construction
    /// <summary>
    /// The grid uses these comparers through the Comparer attribute on the nullable display
    /// columns. They sort on the raw DateTime, so an unset time (MaxValue) sorts after every real
    /// time. Both arguments must be records; otherwise the as-cast yields null and the property
    /// access throws.
    /// </summary>
    public class StartRideTimeComparer : IComparer {
      public int Compare(object x, object y) {
        TransporterRideRecord rec1 = x as TransporterRideRecord;
        TransporterRideRecord rec2 = y as TransporterRideRecord;
        return rec1.StartRideTime.CompareTo(rec2.StartRideTime);
      }
    }

    public class EndRideTimeComparer : IComparer {
      public int Compare(object x, object y) {
        TransporterRideRecord rec1 = x as TransporterRideRecord;
        TransporterRideRecord rec2 = y as TransporterRideRecord;
        return rec1.EndRideTime.CompareTo(rec2.EndRideTime);
      }
    }

    public class EndTimeComparer : IComparer {
      public int Compare(object x, object y) {
        TransporterRideRecord rec1 = x as TransporterRideRecord;
        TransporterRideRecord rec2 = y as TransporterRideRecord;
        return rec1.EndTime.CompareTo(rec2.EndTime);
      }
    }

    /// <summary>
    /// Constructor from the simulation
    /// </summary>
    public TransporterRideRecord(TransporterRunSpace transporter, TravelingEntity entity, int taskId, ObjectRunSpace context, DateTime startTime, TransporterUsageLogExpressionList expressions, ConversionContext conversion) {
      transporterId = CsvEscaping.Escape(transporter.HierarchicalName, conversion);
      transporterName = CsvEscaping.Escape(((ElementRunSpace)transporter).GetHierarchicalDisplayName(), conversion);
      riderId = CsvEscaping.Escape(entity.HierarchicalName, conversion);
      riderName = CsvEscaping.Escape(((ElementRunSpace)entity).GetHierarchicalDisplayName(), conversion);
      this.taskId = taskId;
      // A rider with no outgoing node gets an empty from-node name. It is still passed through
      // Escape.
      fromNodeName = CsvEscaping.Escape(entity.OutgoingNode != null ? ((ElementRunSpace)entity.OutgoingNode).GetHierarchicalDisplayName() : string.Empty, conversion);
      toNodeName = string.Empty;
      this.startTime = startTime;

      // Resets all three later times to the unset marker so that the record starts as incomplete.
      startRideTime = DateTime.MaxValue;
      endRideTime = DateTime.MaxValue;
      endTime = DateTime.MaxValue;

      var definition = entity.Definition as VolumetricEntityElement;
      // Evaluates the definition's end node reference in the entity's execution context and casts
      // the result to double. A value of 1.0 enables the rider in the Gantt chart; 0.0 or a
      // negative value disables it.
      showRiderInGantt = (double)definition.GetEndNodeRef().Evaluate(new ExecutionContextAdapter(context, entity), context) > 0.0;

      // The rows must be captured before GetRiderColor runs, because that method looks at the
      // table row cell colors first.
      tableRows = entity.TableRows.GetRows();
      // GetTransporterColor falls back to a color derived from transporterName, so the name fields
      // must be assigned above this call.
      transporterColor = GetTransporterColor(transporter);
      riderColor = GetRiderColor(entity, context);
      var model = transporter.Definition.Model as FacilityModel;
      resourceLogic = model.ResourceLogic;

      // Evaluation type 0 stores the values at ride start. Complete later evaluates type 1 on the
      // same store.
      expressionValues.Evaluate((LogExpressionEvaluationType)0, expressions, context, transporter, entity, null, null);
    }

    /// <summary>
    /// Builds a record from values that are already known, for cloning and for XML reading. A color
    /// left null keeps the default Color.Empty, and statsOnTransporter becomes showRiderInGantt.
    /// </summary>
    internal TransporterRideRecord(string transporterId, string transporterName, string riderId, string riderName,
      int taskId, string fromNodeName, string toNodeName,
      DateTime startTimeDisplay, DateTime startRideTimeDisplay, DateTime endRideTimeDisplay, DateTime endTimeDisplay,
      bool resourceLogic, bool statsOnTransporter, ConversionContext conversion,
      Color? transporterColor = null, Color? riderColor = null) {
      this.transporterId = CsvEscaping.Escape(transporterId, conversion);
      this.transporterName = CsvEscaping.Escape(transporterName, conversion);
      this.riderId = CsvEscaping.Escape(riderId, conversion);
      this.riderName = CsvEscaping.Escape(riderName, conversion);
      this.taskId = taskId;
      this.fromNodeName = CsvEscaping.Escape(fromNodeName ?? string.Empty, conversion);
      this.toNodeName = CsvEscaping.Escape(toNodeName ?? string.Empty, conversion);
      startTime = startTimeDisplay;
      startRideTime = startRideTimeDisplay;
      endRideTime = endRideTimeDisplay;
      endTime = endTimeDisplay;
      if (null != transporterColor) this.transporterColor = transporterColor.Value;
      if (null != riderColor) this.riderColor = riderColor.Value;
      this.resourceLogic = resourceLogic;
      showRiderInGantt = statsOnTransporter;
    }
    #endregion construction

    #region methods
    /// <summary>
    /// MemberwiseClone makes a shallow copy. The clone shares the tableRows array, the usageLog
    /// reference and the expressionValues store with this record; only the two time fields differ.
    /// </summary>
    public TransporterRideRecord WithStartEndTime(DateTime startTime, DateTime endTime) {
      // Create a copy with just the start and end times changed.
      TransporterRideRecord record = (TransporterRideRecord)this.MemberwiseClone();
      record.startTime = startTime;
      record.endTime = endTime;
      return record;
    }

    /// <summary>
    /// Starts a new ride with the same identities and colors. The ride and end times go back to
    /// MaxValue, so the clone is incomplete. The usage log is not carried over and stays null. The
    /// expression store is a new one. The row array is copied so that later reassignment on one
    /// record does not affect the other.
    /// </summary>
    internal TransporterRideRecord CloneWithStartTime(DateTime newStartTime, ConversionContext conversion) {
      return new TransporterRideRecord(transporterId, transporterName, riderId, riderName, taskId, fromNodeName, toNodeName, newStartTime, DateTime.MaxValue, DateTime.MaxValue, DateTime.MaxValue,
          resourceLogic, showRiderInGantt, conversion, transporterColor, riderColor) { tableRows = tableRows?.Clone() as RowRef[] };
    }

    internal void SetStartRideTime(DateTime time) {
      startRideTime = time;
    }

    internal void UpdateToNode(TravelingEntity entity, ConversionContext conversion) {
      // With no destination node, the earlier value is kept: empty for a record built by the
      // simulation constructor.
      if (entity.DestinationNode != null) {
        toNodeName = CsvEscaping.Escape(((ElementRunSpace)entity.DestinationNode).GetHierarchicalDisplayName(), conversion);
      }
    }

    internal void SetEndRideTime(DateTime time) {
      endRideTime = time;
    }

    /// <summary>
    /// Setting endTime makes IsComplete true. The type 1 evaluation then records the end-of-ride
    /// expression values, so GetExpressionValue can treat the record as finished.
    /// </summary>
    internal void Complete(DateTime time, TransporterUsageLogExpressionList expressions, ObjectRunSpace context, ObjectRunSpace transporter, ObjectRunSpace rider) {
      endTime = time;

      expressionValues.Evaluate((LogExpressionEvaluationType)1, expressions, context, transporter, rider, null, null);
    }

    internal void SetUsageLog(TransporterUsageLog log) {
      usageLog = log;
    }

    /// <summary>
    /// The next three members are alternate names that forward to SetUsageLog, UpdateToNode and
    /// Complete unchanged.
    /// </summary>
    internal void AssociateWithUsageLog(TransporterUsageLog log) => SetUsageLog(log);

    internal void UpdateFor(TravelingEntity entity, ConversionContext conversion) => UpdateToNode(entity, conversion);

    internal void SetEndTimes(DateTime time, TransporterUsageLogExpressionList expressions, ObjectRunSpace context, ObjectRunSpace transporter, ObjectRunSpace rider) => Complete(time, expressions, context, transporter, rider);

    /// <summary>
    /// The fresh ride that follows this one from the given time (see CloneWithStartTime).
    /// </summary>
    internal TransporterRideRecord RiderBehaviorStateChanged(DateTime time, ConversionContext conversion) => CloneWithStartTime(time, conversion);

    internal RowRef[] RowReferences {
      get { return tableRows; }
      set { tableRows = value; }
    }

    #endregion
    #region public properties
    [DisplayName("Transporter Id")]
    [Obfuscation(Exclude = true)]
    public string TransporterId {
      get { return transporterId; }
    }
    [DisplayName("Transporter")]
    [Obfuscation(Exclude = true)]
    public string TransporterName {
      get { return transporterName; }
    }
    /// <summary>
    /// Hidden column that holds the transporter name only when resource logic was on for the model,
    /// and an empty string otherwise.
    /// </summary>
    [DisplayName("Resource"), ColumnOptions(Visible = false)]
    [Obfuscation(Exclude = true)]
    public string ResourceName {
      get {
        return resourceLogic ? transporterName : string.Empty;
      }
    }
    [DisplayName("Rider Id")]
    [Obfuscation(Exclude = true)]
    public string RiderId {
      get { return riderId; }
    }
    [DisplayName("Rider")]
    [Obfuscation(Exclude = true)]
    public string RiderName {
      get { return riderName; }
    }
    [DisplayName("Task Id")]
    [Obfuscation(Exclude = true)]
    public int TaskId {
      get { return taskId; }
    }
    /// <summary>
    /// Hidden column with the same value as RiderName. GetGridPropertyItemList passes it as the
    /// owner name for the rider's table rows.
    /// </summary>
    [DisplayName("Entity"), ColumnOptions(Visible = false)]
    [Obfuscation(Exclude = true)]
    public string EntityName {
      get { return riderName; }
    }
    [DisplayName("From Node")]
    [Obfuscation(Exclude = true)]
    public string FromNodeName {
      get { return fromNodeName; }
    }
    [DisplayName("To Node")]
    [Obfuscation(Exclude = true)]
    public string ToNodeName {
      get { return toNodeName; }
    }

    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public bool ShowRiderInGantt {
      get { return showRiderInGantt; }
    }
    [Browsable(false)]
    public Color TransporterColor {
      get { return transporterColor; }
    }
    [Browsable(false)]
    public Color RiderColor {
      get { return riderColor; }
    }

    /// <summary>
    /// Not nullable, because every constructor sets a start time.
    /// </summary>
    [DisplayName("Start Time")]
    [Obfuscation(Exclude = true)]
    public DateTime StartTimeDisplay {
      get { return startTime; }
    }

    public bool IsResourceLogic() {
      return resourceLogic;
    }

    /// <summary>
    /// Returns null instead of MaxValue so that unfinished times show blank. Sorting still uses the
    /// raw value through StartRideTimeComparer.
    /// </summary>
    [DisplayName("Start Ride Time"), Dorvetec.Containers.Comparer(typeof(StartRideTimeComparer), null)]
    [Obfuscation(Exclude = true)]
    public DateTime? StartRideTimeDisplay {
      get { return (startRideTime != DateTime.MaxValue) ? (DateTime?)startRideTime : null; }
    }

    [DisplayName("End Ride Time"), Dorvetec.Containers.Comparer(typeof(EndRideTimeComparer), null)]
    [Obfuscation(Exclude = true)]
    public DateTime? EndRideTimeDisplay {
      get { return (endRideTime != DateTime.MaxValue) ? (DateTime?)endRideTime : null; }
    }

    [DisplayName("End Time"), Dorvetec.Containers.Comparer(typeof(EndTimeComparer), null)]
    [Obfuscation(Exclude = true)]
    public DateTime? EndTimeDisplay {
      get { return (endTime != DateTime.MaxValue) ? (DateTime?)endTime : null; }
    }

    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public DateTime StartTime {
      get { return startTime; }
    }
    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public DateTime StartRideTime {
      get { return startRideTime; }
    }
    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public DateTime EndRideTime {
      get { return endRideTime; }
    }
    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public DateTime EndTime {
      get { return endTime; }
    }

    /// <summary>
    /// This value is in hours.
    /// </summary>
    [ColumnOptions(Visible = false)]
    [Obfuscation(Exclude = true)]
    public double StartTimeOffset {
      // Hours relative to the usage log's current time. Example: a start at 10:00 with a current
      // time of 12:30 gives -2.5. With no log, or a current time of DateTime.MinValue, the result
      // is 0. An unset time (MaxValue) gives a very large positive offset.
      get { return (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) ? 0.0 : (startTime - usageLog.GetCurrentTime()).TotalHours; }
    }
    [ColumnOptions(Visible = false)]
    [Obfuscation(Exclude = true)]
    public double StartRideTimeOffset {
      get { return (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) ? 0.0 : (startRideTime - usageLog.GetCurrentTime()).TotalHours; }
    }
    [ColumnOptions(Visible = false)]
    [Obfuscation(Exclude = true)]
    public double EndRideTimeOffset {
      get { return (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) ? 0.0 : (endRideTime - usageLog.GetCurrentTime()).TotalHours; }
    }
    [ColumnOptions(Visible = false)]
    [Obfuscation(Exclude = true)]
    public double EndTimeOffset {
      get { return (usageLog == null || usageLog.GetCurrentTime() == DateTime.MinValue) ? 0.0 : (endTime - usageLog.GetCurrentTime()).TotalHours; }
    }

    /// <summary>
    /// Only endTime decides completeness. The ride times can still be unset on a completed record.
    /// </summary>
    [Browsable(false)]
    public bool IsComplete { get { return endTime != DateTime.MaxValue; } }

    /// <summary>
    /// Returns the elapsed time, in the time units of the given context when one is given, otherwise in hours.
    /// </summary>
    public double ElapsedTime(IUnitContext units) {
      // Example: a start at 08:00 and an end at 09:30 give 1.5 hours. While the ride is
      // incomplete, endTime is MaxValue and the span is huge. The hours value is passed to
      // ConvertFromBase as the base value for the context's time unit.
      double hours = (endTime - startTime).TotalHours;
      if (units != null) {
        return UnitConverter.ConvertFromBase(Dorvetec.DorvetecEnums.UnitType.Time, units.GetUnitsFor(Dorvetec.DorvetecEnums.UnitType.Time), (IUnitFilterSource)units.UnitConversions, hours);
      }
      return hours;
    }

    public double GetDuration(IUnitContext units) => ElapsedTime(units);

    #endregion
    #region ReportsGrid support
    /// <summary>
    /// The first non-empty color wins, in this order: the cell color of the entity's table rows in
    /// row order, then the color properties on the entity's definition, then a color computed from
    /// the rider name.
    /// </summary>
    private Color GetRiderColor(ObjectRunSpace entity, ObjectRunSpace context) {
      // First check the colors of the entity's table rows
      if (tableRows != null) {
        foreach (RowRef rowRef in tableRows) {
          Color color = rowRef.Table.GetCellColor(rowRef.Row, context);
          if (!color.IsEmpty)
            return color;
        }
      }

      // Then the color properties of the entity's definition
      var type = entity.Definition as AttachedObjectType;
      // Only ColorProperty definitions whose value on the type implements IRideLogItemColorSource
      // can supply a color. Other properties are skipped.
      foreach (PropertyDefinition definition in (type.Model as FacilityModel).GetProperties().GetList()) {
        var colorProperty = definition as ColorProperty;
        if (null != colorProperty) {
          var source = type.Values[colorProperty.Index] as IRideLogItemColorSource;
          if (null != source) {
            Color entityColor = source.GetColor(null, entity);
            if (entityColor != Color.Empty)
              return entityColor;
          }
        }
      }

      // Otherwise a color derived from the rider's name
      return ResourceUsageRecord.ColorForName(riderName);
    }
    /// <summary>
    /// The same property scan as for the rider, but without the table row step. The fallback uses
    /// the transporter display name.
    /// </summary>
    private Color GetTransporterColor(ObjectRunSpace transporter) {
      var type = transporter.Definition as AttachedObjectType;
      foreach (PropertyDefinition definition in (type.Model as FacilityModel).GetProperties().GetList()) {
        var colorProperty = definition as ColorProperty;
        if (null != colorProperty) {
          var source = type.Values[colorProperty.Index] as IRideLogItemColorSource;
          if (null != source) {
            Color transporterColor = source.GetColor(null, transporter);
            if (transporterColor != Color.Empty)
              return transporterColor;
          }
        }
      }
      return ResourceUsageRecord.ColorForName(transporterName);
    }

    /// <summary>
    /// This is an iterator, so tableRows is read only when the result is enumerated. It yields one
    /// result for each target of each row's table, and nothing when there are no rows.
    /// </summary>
    public IEnumerable<TargetResult> GetTargetResults() {
      if (tableRows != null) {
        foreach (RowRef rowRef in tableRows) {
          foreach (TableTarget target in rowRef.Table.GetScopeContext().GetTargets()) {
            yield return rowRef.Table.GetExportTracker().GetResult(rowRef.Row, target);
          }
        }
      }
    }

    public string GetGridObjectClassName() {
      // The format string receives the rider name first and the transporter name second.
      return string.Format(ResourceStrings.TransporterRideClassNameFormat(), RiderName, TransporterName);
    }
    public string GetGridObjectDescription() {
      return ResourceStrings.TransporterRideDescription();
    }
    public string GetGridObjectInstanceName() {
      return null;
    }

    /// <summary>
    /// The interface overload asks for dynamic values only.
    /// </summary>
    public GridItemList GetGridPropertyItemList(GridItemList gpil, PropertyGridContext propertyBagDefinition) {
      return GetGridPropertyItemList(gpil, propertyBagDefinition, true);
    }

    /// <summary>
    /// Adds the table row properties of the rider and of the transporter to the grid item list.
    /// </summary>
    public GridItemList GetGridPropertyItemList(GridItemList gpil, PropertyGridContext propertyBagDefinition, bool dynamicOnly) {
      // The list comes back unchanged when there is no context or when the model's export settings
      // exclude table rows.
      if (propertyBagDefinition == null)
        return gpil;
      if (!ExportSettings.For(propertyBagDefinition.RootModel).IncludesTableRows())
        return gpil;

      // When the context is not a FacilityModel, model is null and only the rider's rows
      // contribute.
      var model = (object)propertyBagDefinition as FacilityModel;
      // Two passes: first every category from the rider rows and the transporter rows is
      // collected, sorted and added, then the value handlers are attached. Categories collected
      // twice are not removed before AddCategory.
      List<string> list = new List<string>();
      int pos;
      if (tableRows != null) {
        foreach (RowRef rowRef in tableRows)
          rowRef.Table.GetNameStore().CollectCategories(propertyBagDefinition, list);
      }
      if (null != model) {
        // The transporter's rows are looked up by TransporterName, which is the escaped display
        // name, not the id.
        RefSetCache transporterRows = model.GetTables().BuildRunSpace(TransporterName);
        if (transporterRows.GetRows() != null) {
          foreach (RowRef rowRef in transporterRows.GetRows())
            rowRef.Table.GetNameStore().CollectCategories(propertyBagDefinition, list);
        }
      }

      list.Sort();
      list.ForEach(delegate (string key) { gpil.AddCategory(key); });
      // One counter starting at 1000 is passed by ref through every AttachValueHandlers call. The
      // transporter's items therefore continue numbering after the rider's items.
      pos = 1000;

      if (tableRows != null) {
        foreach (RowRef rowRef in tableRows)
          rowRef.Table.GetNameStore().AttachValueHandlers(gpil, propertyBagDefinition, rowRef.Row, EntityName, dynamicOnly ? TableGridBinder.ValueMode.DynamicOnly : TableGridBinder.ValueMode.Both, ref pos);
      }
      if (null != model) {
        RefSetCache transporterRows = model.GetTables().BuildRunSpace(TransporterName);
        if (transporterRows.GetRows() != null) {
          foreach (RowRef rowRef in transporterRows.GetRows())
            rowRef.Table.GetNameStore().AttachValueHandlers(gpil, propertyBagDefinition, rowRef.Row, TransporterName, dynamicOnly ? TableGridBinder.ValueMode.DynamicOnly : TableGridBinder.ValueMode.Both, ref pos);
        }
      }

      return gpil;
    }
    #endregion

    #region IRuntimeLogRecord Members

    [Browsable(false)]
    public LogExpressionResultStore<TransporterUsageLogExpression, TransporterUsageLogExpressionList> ExpressionValues {
      get { return expressionValues; }
    }

    public object GetExpressionValue(TransporterUsageLogExpression expression, IUnitContext units) {
      return expressionValues.GetValue(expression, units, IsComplete);
    }

    /// <summary>
    /// A null column name throws. The lookup compares names ignoring case, and an unknown name
    /// returns null. usageLog must already be set, because the expression list is reached through
    /// it.
    /// </summary>
    object IRuntimeLogRecord.GetLogExpressionValue(string columnName) {
      if (null == columnName)
        throw new ArgumentNullException("columnName");

      TransporterUsageLogExpression expression = usageLog.GetSource().GetDefinition().GetExpressions().Find(delegate (TransporterUsageLogExpression item) { return string.Compare(item.GetName(), columnName, true) == 0; });
      if (expression == null)
        return null;
      // With no unit context, the stored value is returned without conversion.
      return expressionValues.GetValue(expression, null, IsComplete);
    }

    #endregion

    #region Log file I/O support

    /// <summary>
    /// Times are written in the round-trip "o" format with the invariant culture, so they parse
    /// back exactly. Unset times are omitted, and ReadXml turns missing ones back into MaxValue.
    /// Ids, task id, node names, resource logic and expression values are not written.
    /// </summary>
    internal void WriteXml(XmlWriter writer) {
      writer.WriteStartElement(RecordElementName);
      XmlHelper.WriteValue(writer, "StartTime", startTime.ToString("o", CultureInfo.InvariantCulture));
      if (startRideTime != DateTime.MaxValue)
        XmlHelper.WriteValue(writer, "StartRideTime", startRideTime.ToString("o", CultureInfo.InvariantCulture));
      if (endRideTime != DateTime.MaxValue)
        XmlHelper.WriteValue(writer, "EndRideTime", endRideTime.ToString("o", CultureInfo.InvariantCulture));
      if (endTime != DateTime.MaxValue)
        XmlHelper.WriteValue(writer, "EndTime", endTime.ToString("o", CultureInfo.InvariantCulture));
      XmlHelper.WriteString(writer, "Transporter", transporterName);
      XmlHelper.WriteColor(writer, "TransporterColor", transporterColor);
      XmlHelper.WriteString(writer, "Rider", riderName);
      XmlHelper.WriteColor(writer, "RiderColor", riderColor);
      // The TableRows element is left out entirely when the rider has no rows.
      if (tableRows != null && tableRows.Count() != 0) {
        writer.WriteStartElement("TableRows");
        foreach (RowRef rowRef in tableRows) {
          writer.WriteStartElement("TableRow");
          XmlHelper.WriteString(writer, "Table", rowRef.Table.Name);
          XmlHelper.WriteInt(writer, "Row", rowRef.Row, 0);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    internal void WriteXML(XmlWriter writer) => WriteXml(writer);

    internal static TransporterRideRecord CreateFromXml(XmlReader xmlReader, TableCollection tables, ConversionContext conversion) => ReadXml(xmlReader, tables, conversion);

    /// <summary>
    /// Returns null unless the reader is on a record element and the element yields a Transporter,
    /// a Rider and a StartTime. The rebuilt record uses the names as ids, task id 0, empty node
    /// names, resource logic off and showRiderInGantt on.
    /// </summary>
    internal static TransporterRideRecord ReadXml(XmlReader xmlReader, TableCollection tables, ConversionContext conversion) {
      if (xmlReader.Name == RecordElementName) {
        DateTime? startDate = null;
        DateTime? startRideDate = null;
        DateTime? endRideDate = null;
        DateTime? endDate = null;
        string transporter = null;
        string rider = null;
        Color? transporterColor = null;
        Color? riderColor = null;
        List<Tuple<string, int>> rows = new List<Tuple<string, int>>();

        if (XmlHelper.ReadElement(xmlReader, RecordElementName,
              attributeReader => {
                XmlHelper.ReadValue(xmlReader, "StartTime", (DateTime value) => startDate = value);
                XmlHelper.ReadValue(xmlReader, "StartRideTime", (DateTime value) => startRideDate = value);
                XmlHelper.ReadValue(xmlReader, "EndRideTime", (DateTime value) => endRideDate = value);
                XmlHelper.ReadValue(xmlReader, "EndTime", (DateTime value) => endDate = value);
                XmlHelper.ReadValue(xmlReader, "Transporter", (string value) => transporter = value);
                XmlHelper.ReadValue(xmlReader, "TransporterColor", (Color value) => transporterColor = value);
                XmlHelper.ReadValue(xmlReader, "Rider", (string value) => rider = value);
                XmlHelper.ReadValue(xmlReader, "RiderColor", (Color value) => riderColor = value);
              },
              childReader => XmlHelper.ReadElement(childReader, "TableRows", null,
                rowsReader => XmlHelper.ReadElement(rowsReader, "TableRow",
                  rowReader => {
                    string tableName = null;
                    int? rowIndex = null;
                    XmlHelper.ReadValue(rowsReader, "Table", (string value) => tableName = value);
                    XmlHelper.ReadValue(rowsReader, "Row", (int value) => rowIndex = value);
                    // A row is kept only when both its table name and its index were read.
                    if (tableName != null && rowIndex.HasValue)
                      rows.Add(new Tuple<string, int>(tableName, rowIndex.Value));
                  },
                  null)))
            && transporter != null && rider != null && startDate.HasValue) {
          TransporterRideRecord result = new TransporterRideRecord(transporter, transporter, rider, rider, 0, string.Empty, string.Empty,
            startDate.Value, startRideDate ?? DateTime.MaxValue, endRideDate ?? DateTime.MaxValue, endDate ?? DateTime.MaxValue, false, true, conversion, transporterColor, riderColor);
          List<RowRef> rowList = new List<RowRef>();
          foreach (Tuple<string, int> row in rows) {
            string tableName = row.Item1;
            int rowIndex = row.Item2;
            // Without a table collection, rows keep only their table name. With a collection, rows
            // whose table cannot be found are dropped.
            if (null == tables)
              rowList.Add(new RowRef(tableName, rowIndex));
            else {
              Table2 table = tables.FindTable(tableName);
              if (null != table)
                rowList.Add(new RowRef(table, rowIndex));
            }
          }

          // tableRows stays null when no row survives, which matches a record that never had rows.
          if (rowList.Count > 0) {
            result.tableRows = rowList.ToArray();
          }
          return result;
        }
      }
      return null;
    }

    /// <summary>
    /// Writes the record in binary form.
    /// </summary>
    internal void WriteBinary(BinaryWriter bw, TransporterUsageLogExpressionList expressions) {
      // The int 257 is written here and again after the fixed fields, so it frames them. A reader
      // of this layout has to consume both values at these positions.
      bw.Write((int)257);
      // Unlike the XML form, unset times are written as MaxValue through ToBinary, which also
      // keeps the DateTime kind.
      bw.Write(startTime.ToBinary());
      bw.Write(startRideTime.ToBinary());
      bw.Write(endRideTime.ToBinary());
      bw.Write(endTime.ToBinary());
      bw.Write((string)transporterId);
      bw.Write((string)transporterName);
      bw.Write(transporterColor.ToArgb());
      bw.Write((string)riderId);
      bw.Write((string)riderName);
      bw.Write(riderColor.ToArgb());
      bw.Write((int)taskId);
      bw.Write((bool)resourceLogic);
      bw.Write((string)fromNodeName);
      bw.Write((string)toNodeName);

      bw.Write(showRiderInGantt);

      bw.Write((int)257);

      // A null array and an empty array are written the same way, as a count of 0.
      if (tableRows == null || tableRows.Length == 0)
        bw.Write((int)0);
      else {
        bw.Write(tableRows.Length);
        foreach (RowRef rowRef in tableRows) {
          // BinaryWriter.Write(string) throws on null, so a missing row name is written as an
          // empty string.
          bw.Write(rowRef.Name ?? string.Empty);
          bw.Write(rowRef.Row);
        }
      }

      // The expression values come last. They are written against the given expression list.
      expressionValues.WriteBinary(bw, expressions);
    }

    #endregion
  }
}
