namespace App.Bindings {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Xml;
  using AddInContexts;
  using AddInRegistry;
  using App.Expressions2;
  using App.Expressions3;
  using App.Facility;
  using App.Memory;
  using App.Model;
  using App.Properties;
  using Csv;
  using Engine;
  using Parsing;
  using Resources;
  using global::Resources;
  using BinaryLogIO = global::Resources.BinaryLogIO;
  using ValueProviders;
  using GalteZa.Extensions;

  /// <summary>
  /// Encapsulates changes to entity states for a resource
  /// </summary>
  internal class ResourceStateLog : BindingList<IResourceStateRecordImpl>, GalteZa.IResourceStateLog, GalteZa.IDorvetecCollection<GalteZa.IResourceStateRecord>, IEnumerable<GalteZa.IResourceStateRecord>, GalteZa.IExportableLog, GalteZa.IRuntimeLog<GalteZa.IResourceStateRecord>, ITypedList {
    /// <summary>
    /// Defines the property descriptors for the record class.
    /// </summary>
    private static readonly PropertyDescriptorCollection _recordProperties = TypeDescriptor.GetProperties(typeof(IResourceStateRecordImpl));

    /// <summary>
    /// The associated resource
    /// </summary>
    private readonly ExperimentRunner _parent;

    /// <summary>
    /// The starting time.
    /// </summary>
    private DateTime _startTime;

    internal const string XmlRootName = "ResourceStateLog";

    #region construction

    [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
    public ResourceStateLog(): this(null) { }

    /// <summary>
    /// Initializes a new, empty instance of the ResourceStateLog class with an optional parent.
    /// </summary>
    public ResourceStateLog(ExperimentRunner parent, bool suppressRecordEventConnections = false, bool connectToResetStatisticsEvent = true) {
      // Initialize the private variables.
      _parent = parent;

      // Connect to the reset event.
      if (_parent != null & connectToResetStatisticsEvent) {
        // The start time is refreshed whenever the parent raises this event; without a parent it
        // stays at its default value.
        _parent.AddReplacementRequested(new EventHandler(_resourceResetStatisticsHandler));
      }

      // Callers loading a detached copy can suppress these subscriptions; the handlers assume aY()
      // is non-null, which is checked here.
      if (!suppressRecordEventConnections && _parent != null && _parent.GetFacilityModel() != null) {
        _parent.GetFacilityModel().GetResourceStateExpressions().ListChanged += __resourceStateLogChildListChanged;
        _parent.GetFacilityModel().ResourceStates.AddInsertedHandler(__resourceStateLogChildInserted);
        _parent.GetFacilityModel().ResourceStates.AddChangedHandler(___resourceStateLogChildRemoved);
      }
    }
    #endregion construction

    /// <summary>
    /// Gets the associated resource.
    /// </summary>
    public ExperimentRunner GetHost() => _parent;

    #region event handling

    private void __resourceStateLogChildListChanged(object source, ListChangedEventArgs e) {
      // Only item changes are handled here; insertions and removals of expressions arrive through
      // the resource state handlers.
      if (e.ListChangedType == ListChangedType.ItemChanged) {
        // Get the resource state log expression that got the set value.
        ResourceStateLogExpression rslog = _parent.GetFacilityModel().GetResourceStateExpressions()[e.NewIndex];
        // Rebind the entity states list for each item in the state log.
        foreach (IResourceStateRecordImpl r in this) {
          // Every record is rebound to the changed expression; the property name is passed through
          // as the tag, or null when the change carries no descriptor.
          r.HXT.A(rslog, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
        }
        // Raising PropertyDescriptorChanged makes bound grids rebuild the column for this
        // expression rather than treat it as a row change.
        OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<ResourceStateLogExpression, IResourceStateRecordImpl>(rslog, _parent)));
      }
    }

    private void __resourceStateLogChildInserted(object source, LogExpressionContainer<ResourceStateLogExpression>.LogExpressionEventArgs e) {
      ResourceStateLogExpression expr = e.Item;
      // Bind the value for the expression
      LogExpressionBase.RestoreRowValues<IResourceStateRecordImpl>(e.SecondaryValue, this, (IResourceStateRecordImpl r, object tag) => r.HXT.A(expr, tag));
      // A new column is announced after the values are bound, so the grid reads filled cells.
      OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<ResourceStateLogExpression, IResourceStateRecordImpl>(expr, _parent)));
    }

    private void ___resourceStateLogChildRemoved(object source, LogExpressionContainer<ResourceStateLogExpression>.LogExpressionEventArgs e) {
      // Before the expression is unbound, each record's current value is captured into the event's
      // secondary value so a later insertion can restore it; records without a value are marked
      // false.
      e.SecondaryValue = LogExpressionBase.CaptureRowValues<IResourceStateRecordImpl>(this, (r) => {
        if (r.HXT.A(e.Item, out LogExpressionBase.IExpressionValue tagValue)) {
          return Tuple.Create(true, tagValue);
        }
        return Tuple.Create(false, tagValue);
      }, e.SecondaryValue);
      // Unbinding happens only after the capture above, otherwise the captured values would
      // already be gone.
      foreach (IResourceStateRecordImpl r in this) {
        // Rebind the value for the expression
        r.HXT.A(e.Item);
      }
      // The descriptor is built from the removed expression so the grid can find and drop the
      // matching column.
      OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<ResourceStateLogExpression, IResourceStateRecordImpl>(e.Item, _parent)));
    }

    private void _resourceResetStatisticsHandler(object source, EventArgs e) {
      if (_parent != null) {
        _startTime = _parent.GetSettings().StartTime;
      }
    }

    /// <summary>
    /// Gets the starting time.
    /// </summary>
    internal DateTime GetStartTime() => _startTime;

    #endregion event handling

    #region collection wrapping

    /// <summary>
    /// Sets the parent of the item and inserts it into the list.
    /// </summary>
    /// <param name="location">The index at which to insert.</param>
    /// <param name="item">The LogRecord to insert.</param>
    protected override void InsertItem(int location, IResourceStateRecordImpl item) {
      // The owner is set before the base insert so that list-change listeners already see a
      // parented record.
      item.A(this);
      base.InsertItem(location, item);
    }
    #endregion collection wrapping

    internal void RefreshBindings() {
      ResetBindings();
    }

    #region ITypedList Members

    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
      // Binding walks nested properties; when the last accessor is a Color, the descriptors of
      // Color itself are being asked for, which would add unwanted columns.
      if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color))) {
        // This was found on the stack when we tried to retrieve the value of this property.
        // We were collecting the properties of the Color structure - not anything of interest for this table.
        return PropertyDescriptorCollection.Empty;
      }
      List<PropertyDescriptor> list = new List<PropertyDescriptor>();
      foreach (PropertyDescriptor pd in _recordProperties) {
        list.Add(pd);
      }
      // Record.Duration should come after Record.DisplayableEndTime
      int DisplayableEndTimeIndex = list.FindIndex(pd => pd.Name == PropertyNameResolver<IResourceStateRecordImpl>.A<DateTime?>(r => r.DisplayableEndTime));
      list.Insert(DisplayableEndTimeIndex + 1, new DurationDescriptor(_parent));

      // Without a parent only the fixed record columns and Duration are offered; one column per
      // state expression is appended in expression order.
      if (_parent != null) {
        foreach (ResourceStateLogExpression prop in _parent.GetFacilityModel().GetResourceStateExpressions()) {
          // Add an item base on the ResourceStateLogRecord.
          list.Add(new ExpressionPropertyDescriptor<ResourceStateLogExpression, IResourceStateRecordImpl>(prop, _parent));
        }
      }
      return new PropertyDescriptorCollection(list.ToArray());
    }

    public string GetListName(PropertyDescriptor[] listAccessors) {
      return null;
    }
    #endregion
    #region interface implementations

    GalteZa.IResourceStateRecord GalteZa.IDorvetecCollection<GalteZa.IResourceStateRecord>.this[int index] => Items[index];

    IEnumerator<GalteZa.IResourceStateRecord> IEnumerable<GalteZa.IResourceStateRecord>.GetEnumerator() => new CastEnumerator<IResourceStateRecordImpl, GalteZa.IResourceStateRecord>(Items);

    /// <summary>
    /// Log expressions and bindings are exposed only when the export settings allow it; otherwise
    /// callers get null.
    /// </summary>
    public GalteZa.ILogExpressions RuntimeLogExpressions => ExportSettings.A(_parent.aZ()).Bj() ? _parent.GetFacilityModel().GetResourceStateExpressions() : null;

    public GalteZa.IDataExportBindings ExportBindings => ExportSettings.A(_parent.aZ()).Bk() ? _parent.GetFacilityModel().GetResourceStateLog() : null;

    public GalteZa.IDataExportResult ExportForInteractive() => _parent.GetFacilityModel().GetResourceStateLog().A(TableExportReason.InteractiveCaptureData, (IAddInDataCache)null, (AttachedObjectType)null);

    public GalteZa.IDataExportResult ExportForPlan() => _parent.GetFacilityModel().GetResourceStateLog().A(TableExportReason.PlanRunCaptureData, (IAddInDataCache)null, (AttachedObjectType)null);

    #endregion interface implementations

    #region Save and Restore methods

    #region text

    /// <summary>
    /// Write a fragment of xml representing the state log.
    /// </summary>
    public void WriteXml(XmlWriter writer, XmlWriteContext context) {
      // An empty log writes no element at all, so readers must accept its absence.
      if (Count == 0) {
        return;
      }
      writer.WriteStartElement(XmlRootName);
      foreach (IResourceStateRecordImpl r in Items) {
        r.A(writer);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Read the State Log.
    /// </summary>
    public bool ReadXml(XmlReader reader, LoadContext context) {
      ConversionContext conversion = new ConversionContext();
      // Each child element is parsed as a record; a null result tells the helper the element was
      // not consumed.
      return XmlHelper.A(reader, XmlRootName, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(elementReader => {
        IResourceStateRecordImpl item = IResourceStateRecordImpl.A(reader, conversion);
        if (item != null) {
          Add(item);
          return true;
        }
        return false;
      }));
    }
    #endregion text

    #region binary

    /// <summary>
    /// The layout is version int, start time as DateTime binary, expression count as Int16, the
    /// names, record count, then records; Convert.ToInt16 throws when there are more than 32767
    /// expressions.
    /// </summary>
    public void WriteBinary(BinaryWriter writer, ResourceStateExpressionList expressions) {
      // Some versioning
      writer.Write((int)257);

      // Write out the starting time
      writer.Write(_startTime.ToBinary());

      // Write the expressions
      writer.Write(System.Convert.ToInt16(expressions.Count));
      foreach (ResourceStateLogExpression expr in expressions) {
        writer.Write(expr.GetName());
      }

      // Write out the count of records
      writer.Write(Count);

      // Write the records
      foreach (IResourceStateRecordImpl r in Items) {
        // Records are written against the same expression list so their values line up with the
        // names written above.
        r.A(writer, expressions);
      }
    }

    /// <summary>
    /// For a binary reader, to build the resource state log records.
    /// </summary>
    /// <param name="reader">Binary reader.</param>
    internal void ReadBinary(BinaryReader reader, IUnitContext aggregate, ResourceStateExpressionList expressions, bool addMissingExpressions = false) {
      ConversionContext conversion = new ConversionContext();
      // Records are appended as they are read, so loading into a non-empty log adds to it rather
      // than replacing it.
      foreach (IResourceStateRecordImpl record in BinaryLogIO.A<IResourceStateRecordImpl>(reader,
        (startTime) => _startTime = startTime,
        (startTime, GameTime, ParentName, EntityName, ParentTypeName, InstanceRuleName, ParentID, EntityID) => new IResourceStateRecordImpl(ParentName, EntityName, ParentTypeName, InstanceRuleName, ParentID, EntityID, startTime, GameTime, conversion),
        (entityState, expression, dataFormat, recordedValue, ID, format) => {
          // With no expression list, stored expression values are discarded and only the record
          // fields are kept.
          if (expressions != null) {
            // Names are matched through NameComparer rather than plain equality.
            ResourceStateLogExpression rslogExpr = expressions.Find(expr => { return NameComparer.a(expr.GetName(), expression); });
            // When addMissingExpressions is false, values for names not in the list are dropped
            // silently.
            if (rslogExpr == null && addMissingExpressions) {
              // New expression added after run began, so we must reconcile the expression for this item added mid-stream.
              rslogExpr = new ResourceStateLogExpression(null);
              rslogExpr.SetName(expression);
              rslogExpr.DataFormat = dataFormat;
              expressions.Add(rslogExpr);
            }
            if (rslogExpr != null) {
              LogExpressionBase.IExpressionValue tagValue = LogExpressionBase.CreateValue(dataFormat, recordedValue, ID, format);
              entityState.HXT.A(rslogExpr, tagValue);
            }
          }
        },
        (BinaryLogIO.RecordWriter<IResourceStateRecordImpl>)null,
        (BinaryWriter)null)) {
        this.Add(record);
      }
    }

    #endregion binary

    #endregion Save and Restore methods

    /// <summary>
    /// Provides the duration of a record in the time units of the unit context.
    /// </summary>
    private class DurationDescriptor : DurationDescriptorBase {
      public DurationDescriptor(IUnitContext context) : base(context) { }

      public override Type ComponentType => typeof(IResourceStateRecordImpl);

      public override object GetValue(object component) {
        IResourceStateRecordImpl record = component as IResourceStateRecordImpl;
        // Duration is only reported for records whose HXs flag is set; others show an empty cell.
        if (record != null && record.HXs) {
          return record.A(unitContext);
        }
        return null;
      }
    }
  }
}
