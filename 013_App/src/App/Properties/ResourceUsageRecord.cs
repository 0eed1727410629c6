/*
 * Records how one owner holds units of one resource over a span of simulated time. Each record
 * keeps that span's unit statistics, colors, Gantt item text, linked table rows and a list of
 * resource-state intervals. A record is built in one of two ways: from live run-space objects,
 * which also evaluates start-time log expressions and opens the first state interval, or from
 * stored values when ReadXml loads it. While the record is open, RecordUnitsChange,
 * TryReleaseUnits and RecordState update the time-weighted statistics and the state list, and the
 * release that brings held units to zero closes both the record and its last interval. Grids and
 * property panels read the record through its properties, GetGridPropertyItemList and the nested
 * StateIntervalList, and the record can be written to XML or a binary stream and read back from
 * XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.ResourceLocations;
using App.Storage;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using Engine;
using Logs;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;
using Targets;
using ValueProviders;
using Properties;

namespace App.Properties
{
    /// <summary>
    /// A record is open while endTime equals DateTime.MaxValue. Only TryReleaseUnits (when held
    /// units reach zero), the stored-values constructor and WithStartEndTime set a real end time,
    /// and HasEndTime, EndTimeOffset and the custom-column lookups all depend on that sentinel.
    /// </summary>
    internal class ResourceUsageRecord : IResourceUsageRecord, IRuntimeLogRecord, IResourceSource, IEntitySource, IGridObject, IGridPropertyProvider, IExpressionEvaluator<ResourceUsageLogExpression>, ITimeWindow<ResourceUsageRecord>
    {
        private readonly string resourceId;
        private readonly string resourceName;
        private readonly string displayCategory;
        private readonly int taskId;
        private readonly string ownerId;
        private readonly string ownerName;
        private readonly string resourceListName;
        private readonly string nodeListName;
        private readonly string routingGroupName;
        private readonly string seizeLocationName;
        private DateTime startTime;
        private DateTime endTime;
        /// <summary>
        /// Time of the last Update call. The units held since then have not yet been added into
        /// timeWeightedCumulativeUnits, so this value must advance together with each change to
        /// currentUnitsOwned.
        /// </summary>
        internal DateTime lastUpdateTime;
        private Color ownerColor;
        private Color ownerBorderColor;
        internal Color resourceColor;
        /// <summary>
        /// Table rows linked to this record. The array is null when none are linked, and the live
        /// constructor builds it without duplicate (table, row) pairs.
        /// </summary>
        internal RowRef[] nodes;
        private bool showInGantt;
        private bool showOwnerInGantt;
        private string ownerItemText;
        internal int currentUnitsOwned;
        /// <summary>
        /// Time-weighted mean of held units since startTime. It is recomputed on each Update and
        /// starts equal to the initial unit count.
        /// </summary>
        private double averageUnitsOwned;
        /// <summary>
        /// Minimum and maximum ignore zero counts, so a final release to zero does not pull the
        /// minimum down to 0.
        /// </summary>
        private double minimumUnitsOwned;
        private double maximumUnitsOwned;
        /// <summary>
        /// Running sum of held units multiplied by elapsed hours. Dividing it by the hours since
        /// startTime gives averageUnitsOwned.
        /// </summary>
        internal double timeWeightedCumulativeUnits;
        /// <summary>
        /// Null until SetDataContext is called. While it is null, the time offsets return 0 and the
        /// grid falls back to the caller's context for a model context.
        /// </summary>
        private ResourceUsageLog modelRangeVariable;
        /// <summary>
        /// Every constructor creates this list, so it is never null. It holds intervals in the
        /// order they were added.
        /// </summary>
        internal readonly StateIntervalList stateChanges;

        private bool includeInPlanResourceConstraints = true;
        /// <summary>
        /// Holds the evaluated log-expression results for this record. The color and item-text
        /// lookups read their results from it through Expressions.
        /// </summary>
        private readonly LogExpressionResultStore<ResourceUsageLogExpression, ResourceLogExpressionList> logRecord = new LogExpressionResultStore<ResourceUsageLogExpression, ResourceLogExpressionList>();

        public ResourceUsageRecord(ObjectRunSpace resource, ObjectRunSpace owner, int taskId, int numUnitsOwned, DateTime time, ResourceLogExpressionList logExpressions, ObjectRunSpace context, IUnitContext model, ListReference2 resourceListProperty, ListReference2 nodeListProperty, ElementRunSpace routingGroup, ObjectRunSpace seizeLocation, ConversionContext conversionContext)
        {
            // Every identifying string passes through CsvEscaping.ReplaceObjectNames with the
            // caller's conversion context, so ids and names are stored already converted.
            this.resourceId = CsvEscaping.ReplaceObjectNames(resource.HierarchicalName, conversionContext);
            this.resourceName = CsvEscaping.ReplaceObjectNames(((ElementRunSpace) resource).GetHierarchicalDisplayName(), conversionContext);
            this.displayCategory = (resource.Definition as AttachedObjectType).GetDisplayInfo().GetDisplayCategoryName(resource, resource.ParentObjectRunSpace2);
            this.taskId = taskId;
            this.ownerId = CsvEscaping.ReplaceObjectNames(owner.HierarchicalName, conversionContext);
            this.ownerName = CsvEscaping.ReplaceObjectNames(((ElementRunSpace) owner).GetHierarchicalDisplayName(), conversionContext);
            // An unbound list property gives null here. WriteBinary then writes only a false flag
            // for it, and the grid shows an empty value.
            this.resourceListName = !resourceListProperty.IsUnbound() ? CsvEscaping.ReplaceObjectNames(resourceListProperty.Name(), conversionContext) : (string) null;
            this.nodeListName = !nodeListProperty.IsUnbound() ? CsvEscaping.ReplaceObjectNames(nodeListProperty.Name(), conversionContext) : (string) null;
            // A missing routing group or seize location leaves its name null rather than an empty
            // string.
            string routingGroupHierarchicalName = routingGroup != null ? routingGroup.HierarchicalName : (string) null;
            this.routingGroupName = routingGroupHierarchicalName != null ? CsvEscaping.ReplaceObjectNames(routingGroupHierarchicalName, conversionContext) : (string) null;
            string seizeLocationHierarchicalName = seizeLocation != null ? seizeLocation.HierarchicalName : (string) null;
            this.seizeLocationName = seizeLocation != null ? CsvEscaping.ReplaceObjectNames(seizeLocationHierarchicalName, conversionContext) : (string) null;
            // Start time and last-update time share the given time, and the end time is the
            // MaxValue sentinel. The record therefore starts open with zero accumulated
            // unit-hours.
            this.startTime = time;
            this.lastUpdateTime = time;
            this.endTime = DateTime.MaxValue;
            this.currentUnitsOwned = numUnitsOwned;
            // Minimum, maximum and average all start at the initial unit count. For example,
            // seizing 3 units gives 3, 3 and 3 until the first Update.
            this.minimumUnitsOwned = (double) this.currentUnitsOwned;
            this.maximumUnitsOwned = (double) this.currentUnitsOwned;
            this.averageUnitsOwned = (double) this.currentUnitsOwned;
            this.stateChanges = new StateIntervalList(model);
            // When the owner is an Agent2, the linked rows start from the agent's own table rows;
            // otherwise nodes stays null until a list key is found.
            Agent2 agent = owner as Agent2;
            if (agent != null)
                this.nodes = agent.TableRows.GetRows();
            RowRef nodeListRow;
            // The node-list row and then the resource-list row are appended through
            // AddNodeListEntryToNodeListEntryArray, which skips a row already present. An agent
            // whose own row is also the list key is therefore linked only once.
            if (nodeListProperty.TryFindKey(out nodeListRow))
                this.nodes = ResourceUsageRecord.AddNodeListEntryToNodeListEntryArray(this.nodes, nodeListRow);
            RowRef resourceListRow;
            if (resourceListProperty.TryFindKey(out resourceListRow))
                this.nodes = ResourceUsageRecord.AddNodeListEntryToNodeListEntryArray(this.nodes, resourceListRow);
            // TravelingEntity owners turn the entity column on, and their owner Gantt item shows
            // only when the evaluated end-node expression is positive. Other owners leave
            // showInGantt false, so EntityName is empty, but they still show their owner item.
            if (owner is TravelingEntity)
            {
                this.showInGantt = true;
                VolumetricEntityElement element = agent.Definition as VolumetricEntityElement;
                this.showOwnerInGantt = (double) element.GetEndNodeRef().Evaluate(new ExecutionContextAdapter(context, owner), context) > 0.0;
            }
            else
                this.showOwnerInGantt = true;
            // StartTimeValue expressions have to be evaluated before the color and item-text lookups below,
            // which read their results from logRecord.
            this.logRecord.Evaluate(LogExpressionEvaluationType.StartTimeValue, logExpressions, context, resource, owner, (IRunSpaceContext) null, (ElementRunSpace) null);
            // Fill and border colors are resolved separately by Gantt color type. Each falls back
            // through cell colors, color properties and finally a name-derived color when no
            // matching expression result exists.
            this.ownerColor = this.GetColorFromLogExpressionColorProperty(logExpressions, context, owner, model, LogExpressionGanttColorType.OwnerItemFillColor);
            this.ownerBorderColor = this.GetColorFromLogExpressionColorProperty(logExpressions, context, owner, model, LogExpressionGanttColorType.OwnerItemBorderColor);
            // The resource color comes only from the resource's color properties, or from its name
            // when none of them gives a color.
            this.resourceColor = this.GetColorFromEntity(resource);
            // Item text is taken from the first string expression marked for the resource Gantt
            // that has a result. Otherwise it is null.
            this.ownerItemText = this.GetItemTextFromColorProperty(logExpressions, model);
            this.includeInPlanResourceConstraints = true;
            // A resource whose project symbol type has no schedule is excluded from plan resource
            // constraints. In every other case the flag stays true.
            if (!(resource.Definition as AttachedObjectType).GetProjectSymbolType().HasSchedule())
                this.includeInPlanResourceConstraints = false;
            // Opens the first state interval at the start time. RecordState receives the resource
            // here, so the intervals follow the resource's state value, not the owner's.
            this.RecordState(resource, time, false);
        }

        /// <summary>
        /// Appends entry unless an element with the same Table reference and Row index already
        /// exists. A null array gives a one-element array, a match returns the input array itself,
        /// and otherwise a new array one longer is built, so callers must keep the returned array.
        /// For example, [A:3] plus A:3 returns the same array, while [A:3] plus B:3 returns [A:3,
        /// B:3].
        /// </summary>
        private static RowRef[] AddNodeListEntryToNodeListEntryArray(
          RowRef[] entryArray,
          RowRef entry)
        {
            if (entryArray == null)
                return new RowRef[1] { entry };
            foreach (RowRef existing in entryArray)
            {
                // Tables are compared by reference and rows by index, so two different table
                // objects with equal contents count as different rows.
                if ((object) existing.Table == (object) entry.Table && existing.Row == entry.Row)
                    return entryArray;
            }
            RowRef[] extended = new RowRef[entryArray.Length + 1];
            Array.Copy((Array) entryArray, (Array) extended, entryArray.Length);
            extended[extended.Length - 1] = entry;
            return extended;
        }

        /// <summary>
        /// Links the record to its log. This is needed before the time offsets can return nonzero
        /// values, before the custom-column interface methods can look up expressions by name, and
        /// as the fallback source of a model context for the property grid.
        /// </summary>
        internal void SetDataContext(ResourceUsageLog log)
        {
            this.modelRangeVariable = log;
        }

        /// <summary>
        /// Builds a record from stored values, as ReadXml does. No state interval is recorded and
        /// nodes stays null. currentUnitsOwned, lastUpdateTime and timeWeightedCumulativeUnits keep
        /// their default values until the caller assigns them directly.
        /// </summary>
        public ResourceUsageRecord(
          string resourceId,
          string resourceName,
          string resourceCategory,
          string ownerId,
          string ownerName,
          int taskId,
          bool inGantt,
          bool showOwnerInGantt,
          DateTime startTime,
          DateTime endTime,
          Color ownerColor,
          Color ownerBorderColor,
          string ownerItemText,
          double averageUnitsOwned,
          double maximumUnitsOwned,
          double minimumUnitsOwned,
          IUnitContext model,
          string resourceListName,
          string nodeListName,
          string routingGroupName,
          string seizeLocationName,
          bool includeInPlanResourceConstraints,
          ConversionContext conversionContext)
        {
            this.resourceId = CsvEscaping.ReplaceObjectNames(resourceId, conversionContext);
            this.resourceName = CsvEscaping.ReplaceObjectNames(resourceName, conversionContext);
            // Unlike the live constructor, the category is passed through ReplaceObjectNames here
            // as well.
            this.displayCategory = CsvEscaping.ReplaceObjectNames(resourceCategory, conversionContext);
            this.taskId = taskId;
            this.ownerId = CsvEscaping.ReplaceObjectNames(ownerId, conversionContext);
            this.ownerName = CsvEscaping.ReplaceObjectNames(ownerName, conversionContext);
            this.showInGantt = inGantt;
            this.showOwnerInGantt = showOwnerInGantt;
            this.startTime = startTime;
            this.endTime = endTime;
            this.ownerColor = ownerColor;
            this.ownerBorderColor = ownerBorderColor;
            this.ownerItemText = ownerItemText;
            // The resource color is derived from the converted resource name. ReadXml overwrites
            // it afterwards with the stored color.
            this.resourceColor = ResourceUsageRecord.ColorForName(this.resourceName);
            this.averageUnitsOwned = averageUnitsOwned;
            this.maximumUnitsOwned = maximumUnitsOwned;
            this.minimumUnitsOwned = minimumUnitsOwned;
            // Optional names that arrive as null stay null instead of being converted.
            this.resourceListName = resourceListName != null ? CsvEscaping.ReplaceObjectNames(resourceListName, conversionContext) : (string) null;
            this.nodeListName = nodeListName != null ? CsvEscaping.ReplaceObjectNames(nodeListName, conversionContext) : (string) null;
            this.routingGroupName = routingGroupName != null ? CsvEscaping.ReplaceObjectNames(routingGroupName, conversionContext) : (string) null;
            this.seizeLocationName = seizeLocationName != null ? CsvEscaping.ReplaceObjectNames(seizeLocationName, conversionContext) : (string) null;
            this.includeInPlanResourceConstraints = includeInPlanResourceConstraints;
            this.stateChanges = new StateIntervalList(model);
        }

        [DisplayName("Resource Id")]
        [Obfuscation(Exclude = true)]
        public string ResourceId
        {
            get
            {
                return this.resourceId;
            }
        }

        [DisplayName("Resource")]
        [Obfuscation(Exclude = true)]
        public string ResourceName
        {
            get
            {
                return this.resourceName;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string DisplayCategory
        {
            get
            {
                return this.displayCategory;
            }
        }

        [DisplayName("Resource List")]
        [Obfuscation(Exclude = true)]
        public string ResourceList
        {
            get
            {
                return this.resourceListName;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color ResourceColor
        {
            get
            {
                return this.resourceColor;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public bool IncludeInPlanResourceConstraints
        {
            get
            {
                return this.includeInPlanResourceConstraints;
            }
        }

        [DisplayName("Node List")]
        [Obfuscation(Exclude = true)]
        public string NodeList
        {
            get
            {
                return this.nodeListName;
            }
        }

        [Browsable(false)]
        [DisplayName("Routing Group")]
        [Obfuscation(Exclude = true)]
        public string RoutingGroup
        {
            get
            {
                return this.routingGroupName;
            }
        }

        [Browsable(false)]
        [DisplayName("Seize Location")]
        [Obfuscation(Exclude = true)]
        public string SeizeLocation
        {
            get
            {
                return this.seizeLocationName;
            }
        }

        [DisplayName("Owner Id")]
        [Obfuscation(Exclude = true)]
        public string OwnerId
        {
            get
            {
                return this.ownerId;
            }
        }

        [DisplayName("Owner")]
        [Obfuscation(Exclude = true)]
        public string OwnerName
        {
            get
            {
                return this.ownerName;
            }
        }

        [DisplayName("Task Id")]
        [Obfuscation(Exclude = true)]
        public int TaskId
        {
            get
            {
                return this.taskId;
            }
        }

        /// <summary>
        /// Returns an empty string rather than the owner name when the entity column is turned off,
        /// so a hidden column never carries a value.
        /// </summary>
        [DisplayName("Entity")]
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public string EntityName
        {
            get
            {
                if (!this.showInGantt)
                    return string.Empty;
                return this.ownerName;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public bool ShowOwnerInGantt
        {
            get
            {
                return this.showOwnerInGantt;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color OwnerColor
        {
            get
            {
                return this.ownerColor;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color OwnerBorderColor
        {
            get
            {
                return this.ownerBorderColor;
            }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string OwnerItemText
        {
            get
            {
                return this.ownerItemText;
            }
        }

        [Obfuscation(Exclude = true)]
        public DateTime StartTime
        {
            get
            {
                return this.startTime;
            }
        }

        [Obfuscation(Exclude = true)]
        public DateTime EndTime
        {
            get
            {
                return this.endTime;
            }
        }

        /// <summary>
        /// Hours from the log's start to this record's start. It is 0 when no log is linked or the
        /// log start is MinValue; for example, a log start of 08:00 and a record start of 09:30
        /// give 1.5.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset
        {
            get
            {
                if (this.modelRangeVariable == null || this.modelRangeVariable.StartTime() == DateTime.MinValue)
                    return 0.0;
                return (this.startTime - this.modelRangeVariable.StartTime()).TotalHours;
            }
        }

        /// <summary>
        /// Measured from the same log start as StartTimeOffset. For an open record it measures to
        /// DateTime.MaxValue.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset
        {
            get
            {
                if (this.modelRangeVariable == null || this.modelRangeVariable.StartTime() == DateTime.MinValue)
                    return 0.0;
                return (this.endTime - this.modelRangeVariable.StartTime()).TotalHours;
            }
        }

        /// <summary>
        /// False while the record is still open, because the MaxValue sentinel marks an end time
        /// that has not been reached.
        /// </summary>
        [Browsable(false)]
        public bool HasEndTime
        {
            get
            {
                return this.endTime != DateTime.MaxValue;
            }
        }

        /// <summary>
        /// For an open record this subtracts the start from DateTime.MaxValue rather than from the
        /// current time.
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public TimeSpan ActualDuration
        {
            get
            {
                return this.endTime - this.startTime;
            }
        }

        /// <summary>
        /// Computes the duration in hours, then, when a model is given, converts that value through
        /// UnitConverter.ConvertFromBase into the model's time unit. With a null model the raw hour
        /// count is returned.
        /// </summary>
        public double GetActualDurationHours(IUnitContext model)
        {
            double totalHours = (this.endTime - this.startTime).TotalHours;
            if (model != null)
                return UnitConverter.ConvertFromBase(UnitType.Time, model.GetUnitsFor(UnitType.Time), (IUnitFilterSource) model.UnitConversions, totalHours);
            return totalHours;
        }

        [DisplayName("Avg")]
        [Obfuscation(Exclude = true)]
        public double AverageUnitsOwned
        {
            get
            {
                return this.averageUnitsOwned;
            }
        }

        [DisplayName("Min")]
        [Obfuscation(Exclude = true)]
        public double MinimumUnitsOwned
        {
            get
            {
                return this.minimumUnitsOwned;
            }
        }

        [DisplayName("Max")]
        [Obfuscation(Exclude = true)]
        public double MaximumUnitsOwned
        {
            get
            {
                return this.maximumUnitsOwned;
            }
        }

        /// <summary>
        /// Returns the internal array reference itself, which is null when no rows are linked.
        /// </summary>
        public RowRef[] GetNodes()
        {
            return this.nodes;
        }

        /// <summary>
        /// Matches EntityName: the entity name is enabled only when the entity column is shown.
        /// </summary>
        public bool IsEntityNameEnabled()
        {
            return this.showInGantt;
        }

        /// <summary>
        /// First adds the units held since the last update, multiplied by the elapsed hours, then
        /// applies the change. For example, 2 units from t0 then releasing 1 at t0+3h adds 6,
        /// giving average 6/3 = 2; releasing 1 more at t0+4h adds 1×1, giving 7/4 = 1.75. In that
        /// example min becomes 1, max stays 2, and the zero count is ignored.
        /// </summary>
        private void Update(int unitsChange, DateTime time)
        {
            // The old count must be used here, before currentUnitsOwned changes. The new count
            // only applies from time onward.
            this.timeWeightedCumulativeUnits += (time - this.lastUpdateTime).TotalHours * (double) this.currentUnitsOwned;
            this.currentUnitsOwned += unitsChange;
            this.lastUpdateTime = time;
            if (this.currentUnitsOwned != 0)
            {
                this.minimumUnitsOwned = System.Math.Min((double) this.currentUnitsOwned, this.minimumUnitsOwned);
                this.maximumUnitsOwned = System.Math.Max((double) this.currentUnitsOwned, this.maximumUnitsOwned);
            }
            // When time equals startTime, the average keeps its previous value instead of dividing
            // by zero hours.
            double totalHours = (time - this.startTime).TotalHours;
            if (totalHours == 0.0)
                return;
            this.averageUnitsOwned = this.timeWeightedCumulativeUnits / totalHours;
        }

        /// <summary>
        /// Applies a signed units change at time through Update. Unlike TryReleaseUnits it never
        /// sets endTime, even if the count reaches zero.
        /// </summary>
        internal void RecordUnitsChange(int unitsChange, DateTime time, ResourceLogExpressionList logExpressions, ObjectRunSpace context, ObjectRunSpace resource, ObjectRunSpace owner)
        {
            this.Update(unitsChange, time);
        }

        /// <summary>
        /// Subtracts unitsChange through Update and returns true only when the held count reaches
        /// zero, which closes the record. Releasing part of the units returns false and leaves the
        /// end time, colors and state list unchanged.
        /// </summary>
        internal bool TryReleaseUnits(int unitsChange, DateTime time, ResourceLogExpressionList logExpressions, ObjectRunSpace context, ObjectRunSpace resource, ObjectRunSpace owner)
        {
            this.Update(-unitsChange, time);
            if (this.currentUnitsOwned == 0)
            {
                // The EndTimeValue log expressions are evaluated before the colors and item text are
                // recomputed, because those lookups read results out of this.Expressions.
                this.logRecord.Evaluate(LogExpressionEvaluationType.EndTimeValue, logExpressions, context, resource, owner, (IRunSpaceContext) null, (ElementRunSpace) null);
                // From here on HasEndTime is true, which changes how logRecord values are reported
                // through GetValue.
                this.endTime = time;
                // Colors and item text are recomputed because end-time expression results may now
                // match the color or text lookups.
                this.ownerColor = this.GetColorFromLogExpressionColorProperty(logExpressions, context, owner, this.stateChanges.GetModel(), LogExpressionGanttColorType.OwnerItemFillColor);
                this.ownerBorderColor = this.GetColorFromLogExpressionColorProperty(logExpressions, context, owner, this.stateChanges.GetModel(), LogExpressionGanttColorType.OwnerItemBorderColor);
                this.resourceColor = this.GetColorFromEntity(resource);
                this.ownerItemText = this.GetItemTextFromColorProperty(logExpressions, this.stateChanges.GetModel());
                // Drops a last interval that began exactly at the release time, since it would
                // have zero length. This happens only when at least one earlier interval remains.
                if (this.stateChanges != null && this.stateChanges.Count > 1 && this.stateChanges[this.stateChanges.Count - 1].StartTime == this.endTime)
                    this.stateChanges.RemoveAt(this.stateChanges.Count - 1);
                // Closes whichever interval is now last at the release time. After this the list
                // holds no open interval.
                if (this.stateChanges != null && this.stateChanges.Count > 0)
                    this.stateChanges[this.stateChanges.Count - 1].SetEndTime(time);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Precedence runs as follows: first, the first Color-format expression with the requested
        /// Gantt color type that has a stored result; then the first non-empty cell color among the
        /// linked rows; then the first non-empty color from the owner definition's color
        /// properties; and finally a color derived from the owner name.
        /// </summary>
        private Color GetColorFromLogExpressionColorProperty(
          ResourceLogExpressionList logExpressions,
          ObjectRunSpace context,
          ObjectRunSpace owner,
          IUnitContext model,
          LogExpressionGanttColorType ganttColorType)
        {
            AttachedObjectType definition;
            if (logExpressions != null)
            {
                foreach (ResourceUsageLogExpression expression in logExpressions)
                {
                    LogExpressionBase.IExpressionValue value;
                    // The expression must have a result in logRecord. Expressions not yet
                    // evaluated for this record are skipped, not treated as empty.
                    if (expression.DataFormat == ExpressionDataFormat.Color && expression.GanttColorType == ganttColorType && this.Expressions.TryGetResult(expression, out value))
                        return (Color) value.GetValue(model, expression.GetUnitType());
                }
            }
            if (this.nodes != null)
            {
                foreach (RowRef node in this.nodes)
                {
                    // Rows are tried in nodes order, so the agent's own rows win over the
                    // node-list and resource-list rows appended after them.
                    Color rowColor = node.Table.GetCellColor(node.Row, context);
                    if (!rowColor.IsEmpty)
                        return rowColor;
                }
            }
            // Walks the facility's property definitions and checks only ColorProperty entries
            // whose value on the owner definition can supply a color.
            definition = owner.Definition as AttachedObjectType;
            using (IEnumerator<PropertyDefinition> enumerator = (definition.Container as FacilityModel).GetPropertyDefinitions().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ColorProperty colorProperty = enumerator.Current as ColorProperty;
                    if (colorProperty != null)
                    {
                        IRideLogItemColorSource colorSource = definition.Properties[colorProperty.Id] as IRideLogItemColorSource;
                        if (colorSource != null)
                        {
                            Color color = colorSource.GetColor(null, owner);
                            if (color != Color.Empty)
                                return color;
                        }
                    }
                }
            }
            return ResourceUsageRecord.ColorForName(this.ownerName);
        }

        /// <summary>
        /// Same property walk as the owner lookup, but applied to the resource. When no property
        /// gives a non-empty color, a color derived from the resource name is returned.
        /// </summary>
        private Color GetColorFromEntity(ObjectRunSpace resource)
        {
            AttachedObjectType definition = resource.Definition as AttachedObjectType;
            using (IEnumerator<PropertyDefinition> enumerator = (definition.Container as FacilityModel).GetPropertyDefinitions().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ColorProperty colorProperty = enumerator.Current as ColorProperty;
                    if (colorProperty != null)
                    {
                        IRideLogItemColorSource colorSource = definition.Properties[colorProperty.Id] as IRideLogItemColorSource;
                        if (colorSource != null)
                        {
                            Color color = colorSource.GetColor(null, resource);
                            if (color != Color.Empty)
                                return color;
                        }
                    }
                }
            }
            return ResourceUsageRecord.ColorForName(this.resourceName);
        }

        /// <summary>
        /// Returns the text of the first String-format expression marked for the resource Gantt
        /// that has a stored result. When none matches, or the value is not a string, it returns
        /// null.
        /// </summary>
        private string GetItemTextFromColorProperty(
          ResourceLogExpressionList logExpressions,
          IUnitContext model)
        {
            if (logExpressions != null)
            {
                foreach (ResourceUsageLogExpression expression in logExpressions)
                {
                    LogExpressionBase.IExpressionValue value;
                    if (expression.DataFormat == ExpressionDataFormat.String && expression.GanttItemTextType == LogExpressionItemTextType.InResourceGantt && this.Expressions.TryGetResult(expression, out value))
                        return value.GetValue(model, expression.GetUnitType()) as string;
                }
            }
            return (string) null;
        }

        /// <summary>
        /// The shared last-resort color, computed by ColorParser.FromText from a name. Equal names
        /// always give equal colors here.
        /// </summary>
        internal static Color ColorForName(string name)
        {
            return global::Resources.ColorParser.FromText(name);
        }

        [DisplayName("Resource State Details")]
        [Obfuscation(Exclude = true)]
        public ResourceUsageRecord.StateIntervalList StateChanges
        {
            get
            {
                return this.stateChanges;
            }
        }

        /// <summary>
        /// Appends an open interval when the state value changes and closes the previous one at
        /// time. A repeat of the same value is ignored unless skipStateConsolidationCheck is set. A
        /// second call at the same time as the last interval's start replaces that interval, and
        /// the replacement is removed when it repeats the value before it. Example: [Idle@0] then
        /// Busy at 5 gives [Idle 0–5, Busy@5]; Idle again at 5 replaces Busy@5 with Idle@5, which
        /// is then dropped.
        /// </summary>
        public void RecordState(ObjectRunSpace owningEntity, DateTime time, bool skipStateConsolidationCheck = false)
        {
            bool flag = true;
            int num = owningEntity.GetResourceState().CurrentValue();
            if (this.stateChanges.Count > 0)
            {
                int index = this.stateChanges.Count - 1;
                ResourceUsageRecord.StateInterval last = this.stateChanges[index];
                // Several state changes at one instant keep only the latest state for that
                // instant, so no zero-length intervals are left behind.
                if (last.StartTime == time)
                {
                    string state = owningEntity.GetResourceState().CurrentName();
                    string autoState = owningEntity.GetResourceState().CurrentAutoState().GetCurrentStateName();
                    this.stateChanges[index] = new ResourceUsageRecord.StateInterval(state, autoState, num, time);
                    flag = false;
                    // Removing the replacement makes the earlier interval with the same value the
                    // last one again.
                    if (this.stateChanges.Count > 1 && this.stateChanges[index - 1].StateValue == num)
                        this.stateChanges.RemoveAt(index);
                }
                else if (last.StateValue == num && !skipStateConsolidationCheck)
                    return;
            }
            // The flag stays true unless the same-time branch above already replaced the last
            // interval.
            if (flag)
            {
                // The previous interval ends exactly where the new one starts, so the intervals
                // leave no gaps.
                if (this.stateChanges.Count > 0)
                    this.stateChanges[this.stateChanges.Count - 1].SetEndTime(time);
                string state = owningEntity.GetResourceState().CurrentName();
                string autoState = owningEntity.GetResourceState().CurrentAutoState().GetCurrentStateName();
                this.stateChanges.Add(new ResourceUsageRecord.StateInterval(state, autoState, num, time));
            }
        }

        /// <summary>
        /// Exposes logRecord for the color and item-text lookups and for callers that evaluate
        /// further expressions.
        /// </summary>
        [Browsable(false)]
        public LogExpressionResultStore<ResourceUsageLogExpression, ResourceLogExpressionList> Expressions
        {
            get
            {
                return this.logRecord;
            }
        }

        /// <summary>
        /// Looks up the resource usage log expression whose name matches columnName, ignoring case,
        /// in the linked log's model definition, then reads its value with no unit context. An
        /// unknown name throws ArgumentException. The linked log must already be set through
        /// SetDataContext.
        /// </summary>
        object IResourceUsageRecord.GetCustomColumnValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof (columnName));
            ResourceUsageLogExpression expression = this.modelRangeVariable.Simulation().GetModelDefinition().GetResourceUsageLogExpressions().Find(lep => string.Compare(lep.GetName(), columnName, true) == 0);
            if (expression == null)
                throw new ArgumentException("Custom column not found", nameof (columnName));

            // HasEndTime is passed along with the expression, so the value lookup knows whether
            // this record is still open.
            return this.logRecord.GetValue(expression, (IUnitContext) null, this.HasEndTime);
        }

        public object GetExpressionValue(ResourceUsageLogExpression expression, IUnitContext model)
        {
            return this.logRecord.GetValue(expression, model, this.HasEndTime);
        }

        /// <summary>
        /// Uses the same case-insensitive lookup as GetCustomColumnValue, but returns null for an
        /// unknown column instead of throwing.
        /// </summary>
        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof (columnName));
            ResourceUsageLogExpression expression = this.modelRangeVariable.Simulation().GetModelDefinition().GetResourceUsageLogExpressions().Find(lep => string.Compare(lep.GetName(), columnName, true) == 0);
            if (expression == null)
                return (object) null;
            return this.logRecord.GetValue(expression, (IUnitContext) null, this.HasEndTime);
        }

        /// <summary>
        /// A lazy iterator. For each linked row, it yields one target result per target in that
        /// row's table scope; it yields nothing when nodes is null, and it does no work until
        /// enumerated.
        /// </summary>
        public IEnumerable<TargetResult> EnumerateNodeUsage()
        {
            if (this.nodes != null)
            {
                foreach (RowRef node in this.nodes)
                {
                    foreach (TableTarget target in node.Table.GetScopeContext().GetTargets())
                        yield return node.Table.GetExportTracker().GetTargetResult(node.Row, target);
                }
            }
        }

        /// <summary>
        /// True only when a linked row's table exists, has rows in scope, has the row index in
        /// range, and stores at that index the same TableRow object that was passed in (compared by
        /// reference).
        /// </summary>
        public bool ContainsRow(TableRow row)
        {
            if (this.nodes != null)
            {
                foreach (RowRef node in this.nodes)
                {
                    // The index range check comes before the indexer, so a stale row index that is
                    // now past the end is skipped rather than read.
                    if (node.Table != null && node.Table.GetScopeContext().HasRows() && node.Row < node.Table.GetNameStore().Rows.Count && (object) node.Table.GetNameStore().Rows[node.Row] == (object) row)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Formats the localized class-name pattern with the owner name first and the resource name
        /// second.
        /// </summary>
        public string GetGridObjectClassName()
        {
            return string.Format(ResourceStrings.ResourceUsageRecordClassName(), (object) this.OwnerName, (object) this.ResourceName);
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.ResourceUsageRecordDescription();
        }

        /// <summary>
        /// Null means the grid shows no separate instance name for a record.
        /// </summary>
        public string GetGridObjectInstanceName()
        {
            return (string) null;
        }

        /// <summary>
        /// Properties default to editable when no mode is given.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            return this.GetGridPropertyItemList(items, context, true);
        }

        /// <summary>
        /// Adds table-row properties for the linked rows under the owner name and, when the context
        /// is a FacilityModel, adds the resource's own rows under the resource name. It returns the
        /// items unchanged when no model context is found or the export settings hide table-row
        /// properties.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext propertyBagDefinition, bool editable)
        {
            // The caller's context wins; the linked log's simulation is used only when the caller
            // gives none.
            ModelContext modelContext = propertyBagDefinition?.ModelContext ?? this.modelRangeVariable?.Simulation()?.GetModelContext();
            if (modelContext == null)
                return items;
            if (!ExportSettings.Get(modelContext).ShowTableRowProperties())
                return items;
            // sortOrder is passed by reference through every AttachValueHandlers call, so all
            // added rows share one running order counter starting at 1000.
            int sortOrder = 1000;
            if (this.nodes != null)
            {
                foreach (RowRef node in this.nodes)
                    node.Table.GetNameStore().AttachValueHandlers(items, propertyBagDefinition, node.Row, this.OwnerName, editable ? TableGridBinder.ValueMode.Editable : TableGridBinder.ValueMode.ReadOnly, ref sortOrder);
            }
            FacilityModel facility = propertyBagDefinition as FacilityModel;
            if (facility != null)
            {
                RefSetCache resourceRows = facility.GetTables().BuildRunSpace(this.ResourceName);
                if (resourceRows.GetRows() != null)
                {
                    foreach (RowRef row in resourceRows.GetRows())
                    {
                        // Rows already attached through nodes are skipped, so a row linked both
                        // ways is listed only once, under the owner.
                        if (this.nodes == null || !this.nodes.Contains(row))
                            row.Table.GetNameStore().AttachValueHandlers(items, propertyBagDefinition, row.Row, this.ResourceName, editable ? TableGridBinder.ValueMode.Editable : TableGridBinder.ValueMode.ReadOnly, ref sortOrder);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Writes the times, names, category, colors and unit statistics as attributes, followed by
        /// optional StateDetails and TableRows children. Ids, task id, list names, Gantt flags and
        /// item text are not written, so ReadXml rebuilds those values from defaults.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(nameof (ResourceUsageRecord));
            // The round-trip "o" format with the invariant culture keeps the full DateTime
            // precision and Kind regardless of the machine's locale.
            XmlHelper.WriteAttributeString(writer, nameof (StartTime), this.startTime.ToString("o", (IFormatProvider) CultureInfo.InvariantCulture));
            XmlHelper.WriteAttributeString(writer, nameof (EndTime), this.endTime.ToString("o", (IFormatProvider) CultureInfo.InvariantCulture));
            XmlHelper.WriteAttributeString(writer, "LastUpdateTime", this.lastUpdateTime.ToString("o", (IFormatProvider) CultureInfo.InvariantCulture));
            XmlHelper.WriteStringAttribute(writer, "Resource", this.resourceName);
            XmlHelper.WriteStringAttribute(writer, "ResourceCategory", this.displayCategory);
            XmlHelper.WriteAttributeArgb(writer, "ResourceColor", this.resourceColor);
            XmlHelper.WriteStringAttribute(writer, "Owner", this.ownerName);
            XmlHelper.WriteAttributeArgb(writer, "OwnerColor", this.ownerColor);
            XmlHelper.WriteAttributeArgb(writer, "OwnerBorderColor", this.ownerBorderColor);
            XmlHelper.WriteAttributeNumber(writer, "CurrentUnitsOwned", this.currentUnitsOwned, 0);
            XmlHelper.WriteAttributeNumber(writer, "AverageUnitsOwned", this.averageUnitsOwned, 0.0);
            XmlHelper.WriteAttributeNumber(writer, "MinimumUnitsOwned", this.minimumUnitsOwned, 0.0);
            XmlHelper.WriteAttributeNumber(writer, "MaximumUnitsOwned", this.maximumUnitsOwned, 0.0);
            XmlHelper.WriteAttributeNumber(writer, "TimeWeightedCumulativeUnitsOwned", this.timeWeightedCumulativeUnits, 0.0);
            // Writes the state details only when at least one interval exists.
            if (this.stateChanges.Count > 0)
                this.stateChanges.WriteXml(writer);
            if (this.nodes != null && this.nodes.Count<RowRef>() != 0)
            {
                writer.WriteStartElement("TableRows");
                foreach (RowRef node in this.nodes)
                {
                    writer.WriteStartElement("TableRow");
                    // Each linked row is stored as its table name and row index. ReadXml resolves
                    // the name back to a table when it is given a table collection.
                    XmlHelper.WriteStringAttribute(writer, "Table", node.Table.Name);
                    XmlHelper.WriteAttributeNumber(writer, "Row", node.Row, 0);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads one ResourceUsageRecord element. It returns null when the reader is not on that
        /// element or when Resource, Owner or StartTime is missing. A missing EndTime leaves the
        /// record open with the MaxValue sentinel.
        /// </summary>
        internal static ResourceUsageRecord ReadXml(
          XmlReader reader,
          IUnitContext model,
          TableCollection tables,
          ConversionContext conversionContext)
        {
            if (reader.Name == "ResourceUsageRecord")
            {
                DateTime? stateStartTime = new DateTime?();
                DateTime? stateEndTime = new DateTime?();
                DateTime? lastUpdateTime = new DateTime?();
                string resource = (string) null;
                string resourceCategory = string.Empty;
                int resourcePopulationIndex = 0;
                Color? resourceColor = new Color?(Color.Empty);
                string owner = (string) null;
                Color ownerColor = Color.Empty;
                Color ownerBorderColor = Color.Empty;
                int currentUnitsOwned = 0;
                double averageUnits = 0.0;
                double minimumUnits = 0.0;
                double maximumUnits = 0.0;
                double timeWeightedCumulativeUnits = 0.0;
                ResourceUsageRecord.StateIntervalList detailCollection = new ResourceUsageRecord.StateIntervalList(model);
                List<Tuple<string, int>> nodeListRowDetails = new List<Tuple<string, int>>();
                // The attribute callbacks write into the captured locals declared above, which
                // then feed the constructor call below.
                XmlHelper.ElementReadAction readAttributes = attributes =>
                {
                    XmlHelper.ReadAttributeDateTime(reader, "StartTime", value => stateStartTime = value);
                    XmlHelper.ReadAttributeDateTime(reader, "EndTime", value => stateEndTime = value);
                    XmlHelper.ReadAttributeDateTime(reader, "LastUpdateTime", value => lastUpdateTime = value);
                    XmlHelper.ReadAttributeString(reader, "Resource", value => resource = value);
                    XmlHelper.ReadAttributeString(reader, "ResourceCategory", value => resourceCategory = value);
                    XmlHelper.ReadAttributeNumber(reader, "ResourcePopulationIndex", (int value) => resourcePopulationIndex = value);
                    XmlHelper.ReadAttributeArgb(reader, "ResourceColor", value => resourceColor = value);
                    XmlHelper.ReadAttributeString(reader, "Owner", value => owner = value);
                    XmlHelper.ReadAttributeArgb(reader, "OwnerColor", value => ownerColor = value);
                    XmlHelper.ReadAttributeArgb(reader, "OwnerBorderColor", value => ownerBorderColor = value);
                    XmlHelper.ReadAttributeNumber(reader, "CurrentUnitsOwned", (int value) => currentUnitsOwned = value);
                    XmlHelper.ReadAttributeNumber(reader, "AverageUnitsOwned", (double value) => averageUnits = value);
                    XmlHelper.ReadAttributeNumber(reader, "MinimumUnitsOwned", (double value) => minimumUnits = value);
                    XmlHelper.ReadAttributeNumber(reader, "MaximumUnitsOwned", (double value) => maximumUnits = value);
                    XmlHelper.ReadAttributeNumber(reader, "TimeWeightedCumulativeUnitsOwned", (double value) => timeWeightedCumulativeUnits = value);
                };
                // Each child element is first offered to the state list, then read as a TableRows
                // block. Only TableRow entries with both a table name and a row index are kept.
                XmlHelper.ElementHandler readChild = child =>
                {
                    if (detailCollection.ReadXml(child))
                        return true;
                    return XmlHelper.ReadObject(child, "TableRows", (XmlHelper.ElementReadAction) null, rowsReader =>
                        XmlHelper.ReadObject(rowsReader, "TableRow", rowReader =>
                        {
                            string table = (string) null;
                            int? row = new int?();
                            XmlHelper.ReadAttributeString(rowsReader, "Table", value => table = value);
                            XmlHelper.ReadAttributeNumber(rowsReader, "Row", (int value) => row = value);
                            if (table != null && row.HasValue)
                                nodeListRowDetails.Add(new Tuple<string, int>(table, row.Value));
                        }, (XmlHelper.ElementHandler) null));
                };
                if (XmlHelper.ReadObject(reader, "ResourceUsageRecord", readAttributes, readChild) && resource != null && owner != null && stateStartTime.HasValue)
                {
                    // Data without a border color uses the fill color for the border as well.
                    if (ownerBorderColor == Color.Empty)
                        ownerBorderColor = ownerColor;
                    // Because the XML carries only names, the resource and owner names also serve
                    // as their ids. Task id is 0, the entity column is hidden, the owner item is
                    // shown, list names and item text are null, and plan constraints are included.
                    ResourceUsageRecord record = new ResourceUsageRecord(resource, resource, resourceCategory, owner, owner, 0, false, true, stateStartTime.Value, stateEndTime.HasValue ? stateEndTime.Value : DateTime.MaxValue, ownerColor, ownerBorderColor, (string) null, averageUnits, maximumUnits, minimumUnits, model, (string) null, (string) null, (string) null, (string) null, true, conversionContext);
                    // These fields have no constructor parameter, so they are assigned after
                    // construction.
                    record.currentUnitsOwned = currentUnitsOwned;
                    record.timeWeightedCumulativeUnits = timeWeightedCumulativeUnits;
                    if (lastUpdateTime.HasValue)
                        record.lastUpdateTime = lastUpdateTime.Value;
                    if (resourceColor.HasValue)
                        record.resourceColor = resourceColor.Value;
                    // Copies the parsed intervals in order into the record's own list, which the
                    // constructor created empty.
                    foreach (ResourceUsageRecord.StateInterval stateInterval in detailCollection)
                        record.stateChanges.Add(stateInterval);
                    List<RowRef> rowList = new List<RowRef>();
                    foreach (Tuple<string, int> rowDetail in nodeListRowDetails)
                    {
                        string tableName = rowDetail.Item1;
                        int rowIndex = rowDetail.Item2;
                        // Without a table collection a name-only RowRef is kept. With one, the
                        // name is resolved, and rows whose table cannot be found are dropped.
                        if (tables == null)
                        {
                            rowList.Add(new RowRef(tableName, rowIndex));
                        }
                        else
                        {
                            Table2 table = tables.FindTable(tableName);
                            if (table != null)
                                rowList.Add(new RowRef(table, rowIndex));
                        }
                    }
                    // nodes stays null rather than becoming an empty array when no row survives.
                    if (rowList.Count > 0)
                        record.nodes = rowList.ToArray();
                    return record;
                }
            }
            return (ResourceUsageRecord) null;
        }

        /// <summary>
        /// Writes every field in a fixed order: times, ids and names, colors, statistics, flags,
        /// optional strings, state intervals, linked rows and then the log-expression results. Any
        /// reader has to consume exactly the same sequence of types.
        /// </summary>
        internal void WriteBinary(BinaryWriter writer, ResourceLogExpressionList logExpressions)
        {
            // The same leading integer 257 is written before the state list and before each
            // interval, and again ahead of the node block.
            writer.Write(257);
            // Times are stored with ToBinary, which keeps the DateTime Kind along with the ticks.
            writer.Write(this.startTime.ToBinary());
            writer.Write(this.endTime.ToBinary());
            writer.Write(this.lastUpdateTime.ToBinary());
            writer.Write(this.resourceId);
            writer.Write(this.resourceName);
            writer.Write(this.displayCategory);
            writer.Write(this.resourceColor.ToArgb());
            writer.Write(this.taskId);
            writer.Write(this.ownerId);
            writer.Write(this.ownerName);
            writer.Write(this.ownerColor.ToArgb());
            writer.Write(this.ownerBorderColor.ToArgb());
            writer.Write(this.currentUnitsOwned);
            writer.Write(this.averageUnitsOwned);
            writer.Write(this.minimumUnitsOwned);
            writer.Write(this.maximumUnitsOwned);
            writer.Write(this.timeWeightedCumulativeUnits);
            writer.Write(this.showInGantt);
            writer.Write(this.showOwnerInGantt);
            writer.Write(this.includeInPlanResourceConstraints);
            // Each optional string is written as a bool flag followed, only when the flag is true,
            // by its value. Null, empty and whitespace-only strings all become a lone false.
            if (string.IsNullOrWhiteSpace(this.resourceListName))
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write(this.resourceListName);
            }
            if (string.IsNullOrWhiteSpace(this.nodeListName))
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write(this.nodeListName);
            }
            if (string.IsNullOrWhiteSpace(this.routingGroupName))
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write(this.routingGroupName);
            }
            if (string.IsNullOrWhiteSpace(this.seizeLocationName))
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write(this.seizeLocationName);
            }
            if (string.IsNullOrWhiteSpace(this.ownerItemText))
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                writer.Write(this.ownerItemText);
            }
            // A missing list is written as an empty one, so the stream has the same shape either
            // way.
            if (this.stateChanges == null)
                ResourceUsageRecord.StateIntervalList.WriteEmptyBinary(writer);
            else
                this.stateChanges.WriteBinary(writer);
            writer.Write(257);
            // The node count comes first, then one (name, row) pair per node. A null or empty
            // array writes just a zero count.
            if (this.nodes == null || this.nodes.Length == 0)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.nodes.Length);
                foreach (RowRef node in this.nodes)
                {
                    // A null name is written as an empty string, because BinaryWriter cannot write
                    // a null string.
                    writer.Write(node.Name ?? string.Empty);
                    writer.Write(node.Row);
                }
            }
            // The expression list is passed so the result store can write values for the
            // expressions of this log.
            this.logRecord.WriteBinary(writer, logExpressions);
        }

        /// <summary>
        /// Copies the record with new start and end times through MemberwiseClone. The copy is
        /// shallow, so the state list, linked rows and log-expression store stay shared with the
        /// original, and changes through either record affect both.
        /// </summary>
        public ResourceUsageRecord WithStartEndTime(DateTime startTime, DateTime endTime)
        {
            ResourceUsageRecord resourceUsageRecord = (ResourceUsageRecord) this.MemberwiseClone();
            resourceUsageRecord.startTime = startTime;
            resourceUsageRecord.endTime = endTime;
            return resourceUsageRecord;
        }

        /// <summary>
        /// One state interval of a resource. Only the end time changes after construction; MaxValue
        /// marks an interval that is still open.
        /// </summary>
        public class StateInterval : INotifyPropertyChanged
        {
            private readonly string state;
            private readonly string autoState;
            private readonly int stateValue;
            private readonly DateTime startTime;
            private DateTime endTime;
            private const string node = "StateDetail";

            /// <summary>
            /// Creates an open interval, with the end time set to the MaxValue sentinel.
            /// </summary>
            public StateInterval(string state, string autoState, int stateValue, DateTime startTime)
              : this(state, autoState, stateValue, startTime, DateTime.MaxValue)
            {
            }

            public StateInterval(
              string state,
              string autoState,
              int stateValue,
              DateTime startTime,
              DateTime endTime)
            {
                this.state = state;
                this.autoState = autoState;
                this.stateValue = stateValue;
                this.startTime = startTime;
                this.endTime = endTime;
            }

            [DisplayName("State")]
            [Obfuscation(Exclude = true)]
            public string State
            {
                get
                {
                    return this.state;
                }
            }

            [DisplayName("Auto State")]
            [Obfuscation(Exclude = true)]
            public string AutoState
            {
                get
                {
                    return this.autoState;
                }
            }

            /// <summary>
            /// Formatted with the current culture for display. Serialization uses the DateTime
            /// property instead.
            /// </summary>
            [DisplayName("Start Time")]
            [Obfuscation(Exclude = true)]
            public string StartTimeString
            {
                get
                {
                    return this.startTime.ToString((IFormatProvider) CultureInfo.CurrentCulture);
                }
            }

            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public DateTime StartTime
            {
                get
                {
                    return this.startTime;
                }
            }

            /// <summary>
            /// Raises PropertyChanged for "EndTime", so a grid bound to the containing BindingList
            /// refreshes the row when the interval is closed.
            /// </summary>
            public void SetEndTime(DateTime endTime)
            {
                this.endTime = endTime;
                this.NotifyPropertyChanged("EndTime");
            }

            /// <summary>
            /// Null while the interval is open, so the grid shows an empty cell rather than the
            /// MaxValue date.
            /// </summary>
            [DisplayName("End Time")]
            [Obfuscation(Exclude = true)]
            public string EndTimeString
            {
                get
                {
                    if (!(this.endTime == DateTime.MaxValue))
                        return this.endTime.ToString((IFormatProvider) CultureInfo.CurrentCulture);
                    return (string) null;
                }
            }

            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public DateTime EndTime
            {
                get
                {
                    return this.endTime;
                }
            }

            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public int StateValue
            {
                get
                {
                    return this.stateValue;
                }
            }

            /// <summary>
            /// For an open interval this measures to DateTime.MaxValue.
            /// </summary>
            [Browsable(false)]
            [Obfuscation(Exclude = true)]
            public TimeSpan ActualDuration
            {
                get
                {
                    return this.endTime - this.startTime;
                }
            }

            /// <summary>
            /// True once SetEndTime, or the five-argument constructor, has supplied an end time
            /// other than MaxValue.
            /// </summary>
            public bool HasEnded()
            {
                return this.endTime != DateTime.MaxValue;
            }

            /// <summary>
            /// Computes hours between start and end and converts them into the model's time unit
            /// when a model is given. The descriptor below calls this only for ended intervals.
            /// </summary>
            internal double GetDurationInUnits(IUnitContext model)
            {
                double totalHours = (this.endTime - this.startTime).TotalHours;
                if (model != null)
                    return UnitConverter.ConvertFromBase(UnitType.Time, model.GetUnitsFor(UnitType.Time), (IUnitFilterSource) model.UnitConversions, totalHours);
                return totalHours;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Does nothing when no handler is attached.
            /// </summary>
            private void NotifyPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged == null)
                    return;
                this.PropertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// EndTime is written only when the interval has ended, so reading back an open
            /// interval restores the MaxValue sentinel.
            /// </summary>
            internal void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("StateDetail");
                XmlHelper.WriteAttributeString(writer, "StartTime", this.startTime.ToString("o", (IFormatProvider) CultureInfo.InvariantCulture));
                if (this.endTime != DateTime.MaxValue)
                    XmlHelper.WriteAttributeString(writer, "EndTime", this.endTime.ToString("o", (IFormatProvider) CultureInfo.InvariantCulture));
                XmlHelper.WriteStringAttribute(writer, "State", this.state);
                XmlHelper.WriteStringAttribute(writer, "AutoState", this.autoState);
                XmlHelper.WriteAttributeNumber(writer, "StateValue", this.stateValue, 0);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Requires State, AutoState and StartTime. Because stateValue starts holding
            /// int.MinValue, a missing StateValue attribute yields int.MinValue instead of
            /// rejecting the element. Returns null when the reader is not on a StateDetail element
            /// or a required attribute is missing.
            /// </summary>
            internal static ResourceUsageRecord.StateInterval ReadXml(XmlReader reader)
            {
                if (reader.Name == "StateDetail")
                {
                    string state = (string) null;
                    string autoState = (string) null;
                    int? stateValue = new int?(int.MinValue);
                    DateTime? startTime = new DateTime?();
                    DateTime? endTime = new DateTime?();
                    XmlHelper.ElementReadAction readAttributes = attributes =>
                    {
                        XmlHelper.ReadAttributeDateTime(reader, "StartTime", value => startTime = value);
                        XmlHelper.ReadAttributeDateTime(reader, "EndTime", value => endTime = value);
                        XmlHelper.ReadAttributeString(reader, "State", value => state = value);
                        XmlHelper.ReadAttributeString(reader, "AutoState", value => autoState = value);
                        XmlHelper.ReadAttributeNumber(reader, "StateValue", (int value) => stateValue = value);
                    };
                    if (XmlHelper.ReadObject(reader, "StateDetail", readAttributes, (XmlHelper.ElementHandler) null) && state != null && (autoState != null && stateValue.HasValue) && startTime.HasValue)
                    {
                        if (endTime.HasValue)
                            return new ResourceUsageRecord.StateInterval(state, autoState, stateValue.Value, startTime.Value, endTime.Value);
                        return new ResourceUsageRecord.StateInterval(state, autoState, stateValue.Value, startTime.Value);
                    }
                }
                return (ResourceUsageRecord.StateInterval) null;
            }

            /// <summary>
            /// Open intervals write the MaxValue end time as is, so the binary form does not mark
            /// an open interval separately.
            /// </summary>
            internal void WriteBinary(BinaryWriter writer)
            {
                writer.Write(257);
                writer.Write(this.startTime.ToBinary());
                writer.Write(this.endTime.ToBinary());
                writer.Write(this.state);
                writer.Write(this.autoState);
                writer.Write(this.stateValue);
            }
        }

        /// <summary>
        /// A bindable list of state intervals whose typed-list columns add a computed duration. It
        /// holds the model context so durations can be shown in the model's time unit.
        /// </summary>
        public class StateIntervalList : BindingList<ResourceUsageRecord.StateInterval>, ITypedList
        {
            /// <summary>
            /// Reflected once per process for StateInterval and shared by every list instance. Only
            /// the duration column varies with the model.
            /// </summary>
            private static readonly PropertyDescriptorCollection PropDescriptorCollection = TypeDescriptor.GetProperties(typeof (ResourceUsageRecord.StateInterval));
            private IUnitContext model;
            private const string node = "StateDetails";

            public StateIntervalList(IUnitContext model)
            {
                this.model = model;
            }

            internal IUnitContext GetModel()
            {
                return this.model;
            }

            /// <summary>
            /// Ignores listAccessors and always returns the StateInterval columns for this list's
            /// model.
            /// </summary>
            public PropertyDescriptorCollection GetItemProperties(
              PropertyDescriptor[] listAccessors)
            {
                return ResourceUsageRecord.StateIntervalList.GetStateItemProperties(this.model);
            }

            /// <summary>
            /// Copies the reflected StateInterval properties and inserts a duration column right
            /// after EndTimeString. If that property is not found, FindIndex gives -1 and the
            /// column is inserted first.
            /// </summary>
            public static PropertyDescriptorCollection GetStateItemProperties(
              IUnitContext model)
            {
                List<PropertyDescriptor> propertyDescriptorList = new List<PropertyDescriptor>();
                foreach (PropertyDescriptor descriptor in ResourceUsageRecord.StateIntervalList.PropDescriptorCollection)
                    propertyDescriptorList.Add(descriptor);
                int endTimeIndex = propertyDescriptorList.FindIndex(d => d.Name == PropertyNameResolver<ResourceUsageRecord.StateInterval>.GetPropertyName(r => r.EndTimeString));
                propertyDescriptorList.Insert(endTimeIndex + 1, (PropertyDescriptor) new ResourceUsageRecord.StateIntervalList.StateIntervalDescriptor(model));
                return new PropertyDescriptorCollection(propertyDescriptorList.ToArray());
            }

            public string GetListName(PropertyDescriptor[] listAccessors)
            {
                return (string) null;
            }

            /// <summary>
            /// Writes nothing at all for an empty list, not even an empty StateDetails element.
            /// </summary>
            internal void WriteXml(XmlWriter writer)
            {
                if (this.Count == 0)
                    return;
                writer.WriteStartElement("StateDetails");
                foreach (ResourceUsageRecord.StateInterval stateInterval in this.Items)
                    stateInterval.WriteXml(writer);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Reads a StateDetails element and adds each child that parses as a StateDetail
            /// interval, in document order. The return value reports whether the element was
            /// handled, which ReadXml uses to decide whether to try TableRows instead.
            /// </summary>
            internal bool ReadXml(XmlReader reader)
            {
                return XmlHelper.ReadObject(reader, "StateDetails", (XmlHelper.ElementReadAction) null, child =>
                {
                    ResourceUsageRecord.StateInterval stateInterval = ResourceUsageRecord.StateInterval.ReadXml(reader);
                    if (stateInterval != null)
                    {
                        this.Add(stateInterval);
                        return true;
                    }
                    return false;
                });
            }

            /// <summary>
            /// Emits the same leading integer and a zero count as WriteBinary does for an empty
            /// list, so both paths produce identical bytes.
            /// </summary>
            internal static void WriteEmptyBinary(BinaryWriter writer)
            {
                writer.Write(257);
                writer.Write(0);
            }

            /// <summary>
            /// Writes the count and then each interval's block, in list order.
            /// </summary>
            internal void WriteBinary(BinaryWriter writer)
            {
                writer.Write(257);
                writer.Write(this.Count);
                foreach (ResourceUsageRecord.StateInterval stateInterval in this.Items)
                    stateInterval.WriteBinary(writer);
            }

            /// <summary>
            /// A computed Duration column for StateInterval rows, using the model passed to
            /// DurationDescriptorBase.
            /// </summary>
            private class StateIntervalDescriptor : DurationDescriptorBase
            {
                public StateIntervalDescriptor(IUnitContext model)
                  : base(model)
                {
                }

                public override Type ComponentType
                {
                    get
                    {
                        return typeof (ResourceUsageRecord.StateInterval);
                    }
                }

                /// <summary>
                /// Returns the interval's duration in model units only when the interval has ended.
                /// It returns null for open intervals and for components that are not StateInterval
                /// objects.
                /// </summary>
                public override object GetValue(object component)
                {
                    ResourceUsageRecord.StateInterval stateInterval = component as ResourceUsageRecord.StateInterval;
                    if (stateInterval != null && stateInterval.HasEnded())
                        return (object) stateInterval.GetDurationInUnits(this.Model);
                    return (object) null;
                }
            }
        }
    }
}
