/*
 * Binds a drawn, rotatable shape to a table in the model and turns that table's rows into a grid
 * of display values, with a header row, five colors and a height, all saved to and loaded from
 * XML. Assigning TableName resolves the table and subscribes to its change events, and assigning
 * FilterExpression compiles the filter text. BuildTableValues then reads the resolved table, the
 * compiled filter and the optional run spaces to produce the rows a renderer draws, capped at 50.
 * When the object is attached to an instance, the attached definition supplies the library that
 * qualified table names and filter compilation resolve against. RefreshTransients re-runs both
 * setters whenever the attachment, the bound table or its columns change.
 */
using App.ResourceLocations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml;
using AddInContexts;
using AgentPopulations;
using App.Adapters;
using App.Definitions;
using App.Drawing;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Displays;
using Engine;
using Presentation;
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using AldaLix;
using TransformScopes;
using ValueProviders;
using Dorvetec;
using WorkSchedule = App.Experimentation.WorkSchedule;
using ReferenceResolver = App.Definitions.ReferenceResolver;

namespace App.Gauges
{
    /// <summary>
    /// Each visible setting is a field whose setter stores the value and sends a Display change
    /// notification through the context. The table and filter setters also re-resolve their
    /// targets, so assigning the current value is how this class refreshes itself.
    /// </summary>
    internal class StatusTableObject : RotationAwareShape, IAnimatable, IGridObject, IAttachmentFactory, IAttachable, IParentObjectListener, INotifyPropertyChanged, IHeightful
    {
        /// <summary>
        /// These defaults set the initial field values, are the values WriteAttributesToXml leaves
        /// out, and are the default values shown in the property grid.
        /// </summary>
        public static readonly Color DefaultBackColor = Color.White;
        public static readonly Color DefaultTextColor = Color.Black;
        public static readonly Color DefaultHeaderBackColor = Color.WhiteSmoke;
        public static readonly Color DefaultHeaderTextColor = Color.Black;
        public static readonly Color DefaultBorderColor = Color.Gray;
        /// <summary>
        /// Height is written to XML only when it differs from 0.
        /// </summary>
        public const double DefaultHeight = 0d;

        /// <summary>
        /// Returned by XmlElementName as the XML element name for this object.
        /// </summary>
        internal const string StatusTableElement = "StatusTable";
        /// <summary>
        /// The cap includes the header row. BuildTableValues clamps its loop to this count and puts
        /// "..." in the row that is the 50th one output when the table had more rows than the cap.
        /// </summary>
        private const int MaxRowsDisplayed = 50;

        /// <summary>
        /// Shared static sample: one header row of two column names and two rows of zeros, returned
        /// whenever no table is resolved. Every caller gets this same list instance, so a change to
        /// it shows in every preview.
        /// </summary>
        private static readonly List<ExpressionValue[]> previewTable = new List<ExpressionValue[]>
        {
            new ExpressionValue[] { (ExpressionValue)"Col1", (ExpressionValue)"Col2" },
            new ExpressionValue[] { (ExpressionValue)0d, (ExpressionValue)0d },
            new ExpressionValue[] { (ExpressionValue)0d, (ExpressionValue)0d }
        };

        /// <summary>
        /// Set from the YHeight XML attribute, from IHeightful.Height and when copying in
        /// CreateAttachedVersion.
        /// </summary>
        private double height;
        /// <summary>
        /// The resolved table. While it is set, Table_Changed, Table_DescriptionChanged and
        /// Table_Validated are registered on it.
        /// </summary>
        private Table2 table;
        /// <summary>
        /// The exact text last assigned to TableName. TableName returns it when no table could be
        /// resolved.
        /// </summary>
        private string rawTableName;
        /// <summary>
        /// The filter text as assigned, kept even when compilation yields no evaluator.
        /// </summary>
        private string rawFilterExpression;
        /// <summary>
        /// Compiled form of rawFilterExpression. It is null when that text is null or when
        /// compilation returned no evaluator.
        /// </summary>
        private IExpressionEvaluator filterExpression;
        /// <summary>
        /// Message from the last compilation, shown as the error text of the filter property in the
        /// grid.
        /// </summary>
        private string filterExpressionError;
        private AttachedObjectType attachedInstance;
        private Color backColor = DefaultBackColor;
        private Color textColor = DefaultTextColor;
        private Color headerBackColor = DefaultHeaderBackColor;
        private Color headerTextColor = DefaultHeaderTextColor;
        private Color borderColor = DefaultBorderColor;
        /// <summary>
        /// Starts as the not-found message, so an object whose TableName is never assigned reports
        /// that no table is bound.
        /// </summary>
        private string statusText = BitmapFactory.TableNotFound();
        /// <summary>
        /// While this lock is active, the FilterExpression setter recompiles even when the text is
        /// unchanged and an evaluator exists.
        /// </summary>
        private readonly UpdateLock filterUpdateLock = new UpdateLock(null);

        public StatusTableObject(Vector3 placement, Vector3 size, GraphicsContainer container) : base(placement, size, container)
        {
        }

        /// <summary>
        /// Unregisters the three table handlers before the base deletion so the table's events no
        /// longer call into a deleted object.
        /// </summary>
        public override void Delete(AgentPopulations.ChangeKind kind)
        {
            if (table != null)
            {
                table.RemoveChangedHandler(Table_Changed);
                table.RemoveDescriptionChanged(Table_DescriptionChanged);
                table.RemoveValidated(Table_Validated);
            }
            base.Delete(kind);
        }

        #region Color Properties
        /// <summary>
        /// Gets the background color of the entire object.
        /// </summary>
        public Color GetBackColor()
        {
            return backColor;
        }

        /// <summary>
        /// Like the other four color setters, this notifies on every call, including each color
        /// attribute applied while reading XML.
        /// </summary>
        public void SetBackColor(Color value)
        {
            backColor = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }

        /// <summary>
        /// Gets the color for the text.
        /// </summary>
        public Color GetTextColor()
        {
            return textColor;
        }

        public void SetTextColor(Color value)
        {
            textColor = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }

        /// <summary>
        /// Gets the header cell back color.
        /// </summary>
        public Color GetHeaderBackColor()
        {
            return headerBackColor;
        }

        public void SetHeaderBackColor(Color value)
        {
            headerBackColor = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }

        /// <summary>
        /// Gets the header text color.
        /// </summary>
        public Color GetHeaderTextColor()
        {
            return headerTextColor;
        }

        public void SetHeaderTextColor(Color value)
        {
            headerTextColor = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }

        /// <summary>
        /// Gets the border color.
        /// </summary>
        public Color GetBorderColor()
        {
            return borderColor;
        }

        public void SetBorderColor(Color value)
        {
            borderColor = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }
        #endregion

        #region Height Property

        /// <summary>
        /// Height has no public setter here. It changes through IHeightful.Height, XML reading and
        /// attached copies.
        /// </summary>
        public double GetHeight()
        {
            return height;
        }
        #endregion

        /// <summary>
        /// Each display instance is a SurfaceVisual that wraps this object.
        /// </summary>
        public override IDisplayInstance CreateDisplayInstance(IModelScene scene, AgentPopulations.ChangeKind kind, DisplayRole role, Vector3 position)
        {
            return new SurfaceVisual(this, scene, kind, position);
        }

        #region Serialization/Deserialization
        protected override string XmlElementName
        {
            get
            {
                return StatusTableElement;
            }
        }

        /// <summary>
        /// Writes this object to XML
        /// </summary>
        protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter modelWriter)
        {
            // Base attributes are written first, then only settings that differ from their
            // defaults, so reading an omitted attribute leaves the field at its initial default.
            base.WriteAttributesToXml(writer, modelWriter);
            // Color Properties
            if (GetBackColor() != DefaultBackColor) Parsing.XmlHelper.WriteAttribute(writer, "BackColor", GetBackColor());
            if (GetTextColor() != DefaultTextColor) Parsing.XmlHelper.WriteAttribute(writer, "TextColor", GetTextColor());
            if (GetHeaderBackColor() != DefaultHeaderBackColor) Parsing.XmlHelper.WriteAttribute(writer, "HeaderBackColor", GetHeaderBackColor());
            if (GetHeaderTextColor() != DefaultHeaderTextColor) Parsing.XmlHelper.WriteAttribute(writer, "HeaderTextColor", GetHeaderTextColor());
            if (GetBorderColor() != DefaultBorderColor) Parsing.XmlHelper.WriteAttribute(writer, "BorderColor", GetBorderColor());
            // Sizing Properties
            if (GetHeight() != DefaultHeight) Parsing.XmlHelper.WriteAttribute(writer, "YHeight", GetHeight(), DefaultHeight);
            // Data Properties
            if (!string.IsNullOrEmpty(TableName)) Parsing.XmlHelper.WriteStringAttribute(writer, "TableName", TableName);
            // Unlike the other settings, the filter attribute is written with no default check.
            Parsing.XmlHelper.WriteExpressionAttribute(writer, "FilterExpression", FilterExpression);
        }

        /// <summary>
        /// Reads the attributes from XML
        /// </summary>
        protected override void ReadAttributesFromXml(XmlReader reader, ModelReader modelReader)
        {
            // Each attribute is applied through the same setters the grid uses, so reading
            // resolves the table and compiles the filter as a side effect.
            base.ReadAttributesFromXml(reader, modelReader);
            // Color Properties
            Parsing.XmlHelper.ReadAttribute(reader, "BackColor", c => SetBackColor(c));
            Parsing.XmlHelper.ReadAttribute(reader, "TextColor", c => SetTextColor(c));
            Parsing.XmlHelper.ReadAttribute(reader, "HeaderBackColor", c => SetHeaderBackColor(c));
            Parsing.XmlHelper.ReadAttribute(reader, "HeaderTextColor", c => SetHeaderTextColor(c));
            Parsing.XmlHelper.ReadAttribute(reader, "BorderColor", c => SetBorderColor(c));
            // Sizing Properties
            Parsing.XmlHelper.ReadAttribute(reader, "YHeight", h => height = h);
            // Data Properties
            Parsing.XmlHelper.ReadAttribute(reader, "TableName", t => TableName = t);
            // Compiles the filter against the host model, or against the attached definition if
            // one is set.
            Parsing.XmlHelper.ReadAttribute(reader, "FilterExpression", f => FilterExpression = f);
        }
        #endregion

        /// <summary>
        /// Casts Context to ObjectHost, so it throws InvalidCastException for any other kind of
        /// context.
        /// </summary>
        private FacilityModel GetModel()
        {
            return ((ObjectHost)Context).GetModel();
        }

        #region TableName Property
        /// <summary>
        /// The attached instance's definition, used as the library for qualified table names and
        /// for filter compilation. It is null when nothing is attached.
        /// </summary>
        internal FacilityModel ParentLibrary
        {
            get
            {
                if (AttachedInstance != null)
                {
                    return (FacilityModel)AttachedInstance.definition;
                }
                return null;
            }
        }

        internal Table2 Table
        {
            get
            {
                return table;
            }
        }

        /// <summary>
        /// If a table name was successfully found, this value will be null; otherwise, it will contain an error message.
        /// </summary>
        public string StatusText
        {
            get
            {
                return statusText;
            }
            private set
            {
                statusText = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        public string TableName
        {
            get
            {
                // A table that belongs to the attached library is reported qualified. For example,
                // library "Lib" and table "Orders" give "Lib.Orders".
                if (ParentLibrary != null && table != null && ParentLibrary.CompareInheritance(table.Parent) == FacilityModel.FacilityRelation.Same)
                {
                    return $"{ParentLibrary.Name}.{table.Name}";
                }
                // An unresolved table reports the raw text so that the user's input survives in
                // the grid and in XML.
                return table?.Name ?? rawTableName;
            }
            set
            {
                // Handlers come off the old table before it is replaced. Reassigning the same
                // name, as RefreshTransients does, therefore removes and re-adds them instead of
                // stacking registrations.
                if (table != null)
                {
                    table.RemoveChangedHandler(Table_Changed);
                    table.RemoveDescriptionChanged(Table_DescriptionChanged);
                    table.RemoveValidated(Table_Validated);
                }
                // The error state is captured before StatusText is cleared, so the notification
                // test below can detect a flip.
                bool hadErrorBefore = StatusText != null;
                bool nameChanged = rawTableName != value;
                rawTableName = value;
                StatusText = null;

                // The first lookup uses the whole text as a plain name in the host model's table
                // list.
                table = GetModel().GetTableList().FindTable(rawTableName);

                if (table == null)
                {
                    // The fallback splits on every dot and applies only to exactly two parts.
                    // "Lib.Orders" becomes ["Lib","Orders"], while "A.B.C" gives three parts and a
                    // null name gives none, so both of those skip it.
                    string[] partsSplitOnLastDot = rawTableName?.Split('.') ?? Array.Empty<string>();
                    if (partsSplitOnLastDot.Length == 2)
                    {
                        // The prefix must equal the attached library's name. When nothing is
                        // attached the right side is null and never matches a split part.
                        if (partsSplitOnLastDot[0] == ParentLibrary?.Name)
                        {
                            table = ParentLibrary.GetTableList().FindTable(partsSplitOnLastDot[1]);
                        }
                    }
                }

                if (table == null)
                {
                    // StatusText stays null only when one of the two lookups succeeded.
                    StatusText = BitmapFactory.TableNotFound();
                }

                if (table != null)
                {
                    // Any later edit, description change or validation of the bound table now
                    // triggers a display notification.
                    table.AddChangedHandler(Table_Changed);
                    table.AddDescriptionChanged(Table_DescriptionChanged);
                    table.AddValidated(Table_Validated);
                }

                bool hasErrorAfter = StatusText != null;
                // Notification happens when the text differs or the error state flipped.
                // Reassigning the same name with the same outcome, as a refresh does, stays quiet.
                if (nameChanged || hasErrorAfter && !hadErrorBefore || !hasErrorAfter && hadErrorBefore)
                {
                    Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
                }
            }
        }

        /// <summary>
        /// This and the next two handlers all forward a table event as a Display change
        /// notification on this object.
        /// </summary>
        private void Table_Changed(object sender, EventArgs e)
        {
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }

        private void Table_DescriptionChanged(object sender, EventArgs e)
        {
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }

        private void Table_Validated(object sender, EventArgs e)
        {
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
        }
        #endregion

        #region FilterExpression Property
        /// <summary>
        /// Read by BuildTableValues. A null value means every row is shown.
        /// </summary>
        protected IExpressionEvaluator ParsedFilter
        {
            get
            {
                return filterExpression;
            }
        }

        /// <summary>
        /// Gets or sets the string for the filter expression.
        /// </summary>
        public string FilterExpression
        {
            get
            {
                // Once compiled, the evaluator's own text is returned, so what the grid shows and
                // what XML stores may differ from the text as typed.
                if (filterExpression != null)
                {
                    return filterExpression.ToString();
                }
                return rawFilterExpression;
            }
            set
            {
                // Recompiles when the text differs, when no evaluator exists (so a null or failed
                // filter is retried on each assignment), or when filterUpdateLock is active.
                // Otherwise nothing happens, not even a display refresh.
                if (rawFilterExpression != value || filterExpression == null || filterUpdateLock.IsActive())
                {
                    // This counts a null filter text as an error state as well as a failed
                    // compilation.
                    bool hadErrorBefore = filterExpression == null;
                    bool filterChanged = rawFilterExpression != value;
                    rawFilterExpression = value;
                    filterExpression = null;
                    filterExpressionError = null;

                    FacilityModel model = ((ObjectHost)Context).GetModel();
                    // An attached object compiles against the attached definition instead of the
                    // host model.
                    if (AttachedInstance != null)
                    {
                        model = (FacilityModel)AttachedInstance.definition;
                    }

                    ReferenceStore references = null;
                    // A reference store, taken from the host model's definition registry, is
                    // passed only for attached objects.
                    if (AttachedInstance != null)
                    {
                        references = ((ObjectHost)Context).GetModel().GetDefinitionRegistry();
                    }

                    // Only a null text skips compilation. An empty string is still passed to the
                    // compiler.
                    if (rawFilterExpression != null)
                    {
                        filterExpression = ExpressionCompiler.CompileWithReferences(rawFilterExpression, model, references, false, false, true, out filterExpressionError);
                    }

                    // Same test as in TableName: notify when the text changed or when the presence
                    // of an evaluator flipped. RefreshDisplay below runs on every recompile
                    // whatever the outcome.
                    if (filterChanged || (filterExpression == null && !hadErrorBefore) || (filterExpression != null && hadErrorBefore))
                    {
                        Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
                    }
                    ((ObjectHost)Context).RefreshDisplay(this);
                }
            }
        }
        #endregion

        #region GetTableValues

        /// <summary>
        /// Returns the shared preview list itself, not a copy.
        /// </summary>
        public static List<ExpressionValue[]> GetDefaultTable()
        {
            return previewTable;
        }

        /// <summary>
        /// Returns rows of keyCount + columnCount cells, keys first. Output row 0 holds key and
        /// column display names. Without both run spaces, the row count comes from the table's
        /// stored rows and cells show definition values. With both, the count comes from
        /// FindRowIndex, data rows are filtered and values may come from live state. With no table,
        /// the preview sample is returned.
        /// </summary>
        internal List<ExpressionValue[]> BuildTableValues(ObjectRunSpace contextRunSpace, ObjectRunSpace objectRunSpace)
        {
            if (Table != null)
            {
                int keyCount = Table.GetScopeContext().GetKeyCount();
                int columnCount = Table.GetScopeContext().GetColumnCount();
                // The +1 adds the header row. For example, 3 stored rows give 4 loop passes.
                int rowCount = Table.GetNameStore().GetRows().Count + 1;

                RunSpaceContext runContext = null;
                // A runtime context exists only when both run spaces are given. Filtering and
                // lease capture below depend on it.
                if (contextRunSpace != null && objectRunSpace != null)
                {
                    runContext = new RunSpaceContext(contextRunSpace, objectRunSpace, null);
                    rowCount = Table.FindRowIndex(runContext, null, objectRunSpace) + 1;
                }

                // The unclamped count is kept to decide the ellipsis. For example, 120 rows give
                // 121, the loop stops after 50 passes, and the last of them shows "...".
                int actualRowCount = rowCount;
                rowCount = Math.Min(rowCount, MaxRowsDisplayed);

                List<ExpressionValue[]> tableValues = new List<ExpressionValue[]>();

                int displayedRows = 0;

                for (int i = 0; i < rowCount; i++)
                {
                    // Loop pass i maps to data row i-1, so pass 0 is the header and pass 1 reads
                    // row 0. A captured lease below may replace this index.
                    int rowIndex = i - 1;
                    IDisposable rowScope = null;

                    // If the filter expression is false, then skip this row.
                    if (objectRunSpace != null && i > 0 && runContext != null)
                    {
                        // If the resolver returns null, the row references of the run context are
                        // used instead. The capture for row i-1 yields the row index to read and a
                        // scope that stays open while the row's cells are read.
                        CacheLease lease = (ReferenceResolver.Resolve(Table, objectRunSpace, runContext, null, ((ElementRunSpace)objectRunSpace).GetRunSpaceContext(), DefinitionFlags.None, "GetTableValues")
                                ?? runContext.GetTableRowReferences())
                                .Capture(Table, objectRunSpace, (FenceSpec)(i - 1), runContext, ((ElementRunSpace)contextRunSpace)?.GetRunSpaceContext().GetReferenceContext());
                        rowScope = lease.GetDisposable();
                        rowIndex = lease.GetCount();

                        if (ParsedFilter != null)
                        {
                            // Both caught exception types are reported as runtime warnings and
                            // leave NaN. NaN never equals 0, so a failing filter keeps the row.
                            double filterValue = double.NaN;
                            try
                            {
                                filterValue = (double)ParsedFilter.GetExpressionValue(runContext, objectRunSpace, null, UnitType.Unspecified, 0, null, ((ElementRunSpace)contextRunSpace)?.GetRunSpaceContext().IsTracing() ?? false, new ThrowingErrorSink());
                            }
                            catch (ExpressionException e)
                            {
                                WarningReporter.ReportRuntimeWarning(e, BitmapFactory.StatusTableName(), FilterExpression ?? string.Empty, contextRunSpace);
                                filterValue = double.NaN;
                            }
                            catch (GalteZa.DorvetecRuntimeException e)
                            {
                                WarningReporter.ReportRuntimeWarning(e, BitmapFactory.StatusTableName(), FilterExpression ?? string.Empty, contextRunSpace);
                                filterValue = double.NaN;
                            }

                            // Only a filter value of 0 skips the row.
                            if (filterValue == 0d)
                            {
                                // The captured scope is released here because continue skips the
                                // using block that would otherwise dispose it.
                                rowScope?.Dispose();
                                continue;
                            }
                        }
                    }

                    //add a row definition to our list
                    ExpressionValue[] rowValues = new ExpressionValue[keyCount + columnCount];
                    // The row is added to the list before its cells are filled in.
                    tableValues.Add(rowValues);

                    // A null rowScope is allowed in a using statement and nothing is disposed for
                    // it.
                    using (rowScope)
                    {
                        //populate the first part of the row with the keys
                        for (int keyIndex = 0; keyIndex < keyCount; keyIndex++)
                        {
                            string format = null;
                            // Only keys with a Real numeric definition carry a display format. All
                            // other keys are shown as they are.
                            if (Table.GetScopeContext().GetKeys()[keyIndex] is NumericPropertyDefinition keyProperty && keyProperty.GetDataType() == NumericDataType.Real)
                            {
                                format = keyProperty.DisplayFormat;
                            }

                            // displayedRows counts rows already output. The header is always
                            // output first because pass 0 is never filtered.
                            if (displayedRows == 0)
                            {
                                rowValues[keyIndex] = (ExpressionValue)Table.GetScopeContext().GetKeys()[keyIndex].DisplayName;
                            }
                            // Use ellipsis on the max row to indicate that the content continues past this row.
                            else if (displayedRows == 49 && actualRowCount > MaxRowsDisplayed)
                            {
                                rowValues[keyIndex] = (ExpressionValue)"...";
                            }
                            else if (contextRunSpace != null)
                            {
                                // Get the runtime instance for execution context to get the formatted expression value.
                                PropertyInstance.PropertyValue keyValue = Table.GetNameStore().GetRows()[rowIndex][keyIndex].Evaluate(runContext, objectRunSpace, ((ElementRunSpace)contextRunSpace).GetRunSpaceContext().IsTracing());
                                decimal number;
                                if (!string.IsNullOrEmpty(format) && decimal.TryParse((string)keyValue, out number))
                                {
                                    rowValues[keyIndex] = (ExpressionValue)number.ToString(format);
                                }
                                else
                                {
                                    rowValues[keyIndex] = (ExpressionValue)keyValue;
                                }
                            }
                            else if (Table.GetNameStore().GetRows()[rowIndex][keyIndex] is ExpressionProperty)
                            {
                                rowValues[keyIndex] = (ExpressionValue)0d;
                            }
                            else
                            {
                                // Other design-time keys show their expression text, with null
                                // shown as empty, and are reformatted by the same decimal rule.
                                string cellContent = Table.GetNameStore().GetRows()[rowIndex][keyIndex].ExpressionText ?? string.Empty;
                                decimal number;
                                if (!string.IsNullOrEmpty(format) && decimal.TryParse(cellContent, out number))
                                {
                                    rowValues[keyIndex] = (ExpressionValue)number.ToString(format);
                                }
                                else
                                {
                                    rowValues[keyIndex] = (ExpressionValue)cellContent;
                                }
                            }
                        }

                        //populate the rest of the row with values from the selected table
                        for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                        {
                            // The format is null when the column lookup returns null or the column
                            // defines no format. A null format leaves values unformatted.
                            string format = Table.GetScopeContext().GetColumn(columnIndex)?.GetDisplayFormat();

                            if (displayedRows == 0)
                            {
                                rowValues[keyCount + columnIndex] = (ExpressionValue)Table.GetScopeContext().GetColumn(columnIndex).DisplayName;
                            }
                            // Use ellipsis on the max row to indicate that the content continues past this row.
                            else if (displayedRows == 49 && actualRowCount > MaxRowsDisplayed)
                            {
                                rowValues[keyCount + columnIndex] = (ExpressionValue)"...";
                            }
                            else if (objectRunSpace?.ObjectProcesses != null && (object)objectRunSpace.Definition.definition == Table.Parent)
                            {
                                ElementRunSpace rowRunSpace = objectRunSpace.ObjectProcesses[Table.GetRunIndex()].GetRow(rowIndex);
                                if (rowRunSpace != null)
                                {
                                    StateRunSpace state = rowRunSpace.StateRunSpaces[Table.GetScopeContext().GetColumn(columnIndex).IntegerValue];
                                    rowValues[keyCount + columnIndex] = state.ExpressionValue;
                                }
                            }
                            else
                            {
                                // Otherwise values come from the table's stored data: doubles and
                                // parseable strings are formatted, other strings are shown raw,
                                // and any other value type becomes an empty string.
                                object columnValue = Table.GetChildCollection().GetValue(rowIndex, Table.GetScopeContext().GetColumn(columnIndex));
                                int cellIndex = keyCount + columnIndex;
                                if (columnValue is double)
                                {
                                    double columnDouble = (double)columnValue;
                                    if (!string.IsNullOrEmpty(format) && !double.IsNaN(columnDouble) && Math.Abs(columnDouble) < (double)decimal.MaxValue)
                                    {
                                        // A double is converted to decimal before formatting. NaN,
                                        // infinity or values beyond the decimal range are shown
                                        // unformatted.
                                        rowValues[cellIndex] = (ExpressionValue)((decimal)columnDouble).ToString(format);
                                    }
                                    else
                                    {
                                        rowValues[cellIndex] = (ExpressionValue)columnDouble;
                                    }
                                }
                                else
                                {
                                    string columnString = columnValue as string;
                                    if (columnString != null)
                                    {
                                        decimal number;
                                        if (!string.IsNullOrEmpty(format) && decimal.TryParse(columnString, out number))
                                        {
                                            rowValues[cellIndex] = (ExpressionValue)number.ToString(format);
                                        }
                                        else
                                        {
                                            rowValues[cellIndex] = (ExpressionValue)columnString;
                                        }
                                    }
                                    else
                                    {
                                        rowValues[cellIndex] = (ExpressionValue)string.Empty;
                                    }
                                }
                            }

                            // Apply the display formatting of key columns to numeric values.
                            if (Table.GetScopeContext().GetColumn(columnIndex) is TableKeyProperty tableKey)
                            {
                                // This pass runs after any branch above. Only cells that are not
                                // NothingValue and hold a number are converted, and a non-string
                                // result from ConvertToDisplay leaves the cell unchanged.
                                ExpressionValue cell = rowValues[keyCount + columnIndex];
                                if (cell != ExpressionValue.NothingValue && cell.ResultType == ExpressionResultType.Number)
                                {
                                    if (tableKey.ConvertToDisplay(cell.GetNumber()) is string displayText) { rowValues[keyCount + columnIndex] = (ExpressionValue)displayText; }
                                }
                            }
                        }
                    }
                    // Filtered rows are not counted, so the header and ellipsis tests depend on
                    // output position, not loop position. The ellipsis appears only when no row
                    // was filtered out before pass 49.
                    displayedRows++;
                }

                return tableValues;
            }

            //if no table has been specified, preview the status table
            return GetDefaultTable();
        }

        #endregion

        #region Displayed Table Attachments
        /// <summary>
        /// Always reports that the object is animated.
        /// </summary>
        public bool IsAnimated
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the attached instance.  This value is null when nothing is attached.
        /// </summary>
        public AttachedObjectType AttachedInstance
        {
            get
            {
                return attachedInstance;
            }
            // Assigning here does not re-resolve the table or the filter. AttachedObject2 is the
            // setter that refreshes.
            set
            {
                attachedInstance = value;
            }
        }

        /// <summary>
        /// Creates a copy of this object attached to the given instance.
        /// </summary>
        public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType instance, Vector3 offset)
        {
            // The copy is attached before TableName and FilterExpression are assigned. Name
            // resolution needs ParentLibrary and filter compilation needs the attached definition,
            // and both come from AttachedInstance.
            StatusTableObject copy = host.CreateStatusTable(GetMinCorner(), GetMaxCorner(), false);
            copy.SetCenter(GetCenter());
            copy.AttachedInstance = instance;
            // The table name of the copy is qualified by the name of the model that owns this object.
            copy.TableName = $"{GetModel().Name}.{TableName}";
            copy.FilterExpression = FilterExpression;
            copy.SetTextColor(GetTextColor());
            copy.SetBackColor(GetBackColor());
            copy.SetHeaderTextColor(GetHeaderTextColor());
            copy.SetHeaderBackColor(GetHeaderBackColor());
            copy.SetBorderColor(GetBorderColor());
            copy.Rotation = Rotation;
            // Height is copied into the field directly, with no change notification.
            copy.height = height;
            CopyRotationSettingsTo(copy);

            // The offset is applied last, relative to the already centered copy.
            copy.Offset(offset, SymbolAlignment.Relative);
            return copy;
        }

        /// <summary>
        /// Gets whether this is attached to some instance.
        /// </summary>
        public bool IsAttached
        {
            get { return AttachedInstance != null; }
        }

        public AttachedObjectType AttachedObject2
        {
            get
            {
                return AttachedInstance;
            }
            set
            {
                // After the attachment changes, both the table and the filter are resolved again,
                // with the filter forced to recompile.
                AttachedInstance = value;
                RefreshTransients(true);
            }
        }

        // IAttachable reads and sets the attachment through AttachedObject2.
        AttachedObjectType IAttachable.AttachedObject
        {
            get { return AttachedObject2; }
            set { AttachedObject2 = value; }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Unlike the YHeight XML path, this setter sends a Display change notification.
        /// </summary>
        double IHeightful.Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
            }
        }

        /// <summary>
        /// Reassigning each property to itself reruns resolution. A qualified "Lib.Table" name
        /// returned by the getter is resolved by the setter's fallback. When expressionsChanging is
        /// true, the lock forces the filter to recompile. When it is false, the using gets null and
        /// the filter recompiles only if it has no evaluator.
        /// </summary>
        private void RefreshTransients(bool expressionsChanging = false)
        {
            TableName = TableName;
            using (expressionsChanging ? (IDisposable)filterUpdateLock.Begin() : null)
            {
                FilterExpression = FilterExpression;
            }
        }

        /// <summary>
        /// Only an Indirect reference change forces the filter to recompile.
        /// </summary>
        public void Refresh(ReferenceKind reason)
        {
            RefreshTransients(reason == ReferenceKind.Indirect);
        }

        /// <summary>
        /// Like the other empty UpdateForParentObject handlers in this class, this takes no action.
        /// Only member element, table and table column changes lead to a refresh.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectStateChange(StateVariable2 value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectEventChange(EventDefinition value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectMemberElementChange(Element value, PropertyGrid.ChangeKind source)
        {
            // Refreshes only when the changed element is the attached instance itself and the
            // change is a modification.
            if ((object)value == AttachedInstance && source == PropertyGrid.ChangeKind.Modified)
            {
                RefreshTransients(true);
            }
        }

        public void UpdateForParentObjectListChange(ListDefinition value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectTableChange(Table2 sourceTable, PropertyGrid.ChangeKind source)
        {
            // Refreshes only for the bound table, then notifies without condition, since the
            // refresh by itself stays quiet when nothing changed.
            if (sourceTable == table)
            {
                RefreshTransients(true);
                Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
            }
        }

        public void UpdateForParentObjectTableColumnChange(Table2 sourceTable, PropertyDefinition column, PropertyGrid.ChangeKind source)
        {
            // Column changes of the bound table are handled the same way as table changes.
            if (sourceTable == table)
            {
                RefreshTransients(true);
                Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Display, true);
            }
        }

        public void UpdateForParentObjectTableKeyChange(Table2 sourceTable, TableRow row, PropertyInstance value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectWorkScheduleChange(WorkSchedule value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectLookupTableChange(UserFunctionTable value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectRateTableChange(RateTable value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNode value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter2 value, PropertyGrid.ChangeKind source)
        {
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
        }

        public void CollectReferencedObjects(IReferenceCollector refCollector)
        {
        }

        #region IGridProvider Members

        /// <summary>
        /// The class name and description shown in the grid come from resource strings.
        /// </summary>
        public string GetGridObjectClassName()
        {
            return BitmapFactory.StatusTableName();
        }

        public string GetGridObjectDescription()
        {
            return BitmapFactory.StatusTableDescription();
        }

        public string GetGridObjectInstanceName()
        {
            // Grid instance name: the table name, or empty when there is none.
            return TableName ?? string.Empty;
        }

        /// <summary>
        /// Builds the grid: a read-only Name item when attached, then table, filter and five color
        /// items spread over nested "General/..." categories. Each item reads and writes through
        /// this object's own accessors.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList grid, PropertyGridContext propertyBagDefinition)
        {
            grid.AddCategory(ResourceStrings.GeneralCategory());
            PropertyGridItem mainCategory = grid.AddCategory(ResourceStrings.MainCategory());
            PropertyGridItem statusCategory = grid.AddCategory(ResourceStrings.GeneralCategory() + "/" + BitmapFactory.StatusCategory());
            PropertyGridItem displayCategory = grid.AddCategory(ResourceStrings.GeneralCategory() + "/" + ResourceStrings.DisplayCategory);
            PropertyGridItem dataCategory = grid.AddCategory(ResourceStrings.GeneralCategory() + "/" + BitmapFactory.TableCategory());

            if (AttachedInstance != null)
            {
                // The Name item shows the attached instance's name, and its setter discards input,
                // so it cannot be edited here.
                PropertyGridItem nameProperty = new PropertyGridItem(BitmapFactory.NameCaption(), //DisplayName
                                         mainCategory,                             //PropertyCategory
                                         AttachedInstance.InstanceName,            //Value
                                         null,                                     //DefaultValue
                                         Dorvetec.PropertyGridFeel.none,              //Feel
                                         BitmapFactory.NameDescription(),          //Description
                                         new GridPropertyBase<string>(() => AttachedInstance.InstanceName, value => { }, null, null, null, null, null, null, null));
                // Marked dynamic so the grid re-reads the name through the getter.
                nameProperty.SetDynamic(true);
                grid.Add(nameProperty);
            }

            //Table name property item - shows list of tables to choose from
            grid.Add(new PropertyGridItem(BitmapFactory.TableNameCaption(), //DisplayName
                                     mainCategory,                          //PropertyCategory
                                     TableName,                             //Value
                                     string.Empty,                          //DefaultValue
                                     Dorvetec.PropertyGridFeel.list,           //Feel 
                                     BitmapFactory.TableNameDescription(),  //Description
                                     new GridPropertyBase<string>(() => TableName, value => TableName = value, null, GetTableNames, () => StatusText, null, null, null, null)
                                     ));

            // The filter item shows the last compile message as its error text.
            grid.Add(new PropertyGridItem(BitmapFactory.FilterCaption(), //DisplayName
                                     mainCategory,                       //PropertyCategory
                                     FilterExpression,                   //Value
                                     string.Empty,                       //DefaultValue
                                     Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, //Feel
                                     BitmapFactory.FilterDescription(),  //Description
                                     new GridPropertyBase<string>(() => FilterExpression, value => FilterExpression = value, null, null, () => filterExpressionError, null, null, null, null)
                                     ));

            // Each header color item links to the caption of the matching body color.
            grid.Add(new PropertyGridItem(BitmapFactory.HeaderBackColorCaption(), //DisplayName
                                     statusCategory,                              //PropertyCategory
                                     GetHeaderBackColor(),                        //Value
                                     DefaultHeaderBackColor,                      //DefaultValue
                                     Dorvetec.PropertyGridFeel.color,                //Feel
                                     BitmapFactory.HeaderBackColorDescription(),  //Description
                                     new GridPropertyBase<Color>(GetHeaderBackColor, SetHeaderBackColor, null, null, null, null, null, null, null)) { LinkedCaption = BitmapFactory.BackColorCaption() });

            grid.Add(new PropertyGridItem(BitmapFactory.HeaderTextColorCaption(), //DisplayName
                                     statusCategory,                              //PropertyCategory
                                     GetHeaderTextColor(),                        //Value
                                     DefaultHeaderTextColor,                      //DefaultValue
                                     Dorvetec.PropertyGridFeel.color,                //Feel
                                     BitmapFactory.HeaderTextColorDescription(),  //Description
                                     new GridPropertyBase<Color>(GetHeaderTextColor, SetHeaderTextColor, null, null, null, null, null, null, null)) { LinkedCaption = BitmapFactory.TextColorCaption() });

            grid.Add(new PropertyGridItem(BitmapFactory.BackColorCaption(), //DisplayName
                                     displayCategory,                       //PropertyCategory
                                     GetBackColor(),                        //Value
                                     DefaultBackColor,                      //DefaultValue
                                     Dorvetec.PropertyGridFeel.color,          //Feel
                                     BitmapFactory.BackColorDescription(),  //Description
                                     new GridPropertyBase<Color>(GetBackColor, SetBackColor, null, null, null, null, null, null, null)
                                     ));

            grid.Add(new PropertyGridItem(BitmapFactory.TextColorCaption(), //DisplayName
                                     displayCategory,                       //PropertyCategory
                                     GetTextColor(),                        //Value
                                     DefaultTextColor,                      //DefaultValue
                                     Dorvetec.PropertyGridFeel.color,          //Feel
                                     BitmapFactory.TextColorDescription(),  //Description
                                     new GridPropertyBase<Color>(GetTextColor, SetTextColor, null, null, null, null, null, null, null)
                                     ));

            // The border color appears under the table category instead of the display category.
            grid.Add(new PropertyGridItem(BitmapFactory.BorderColorCaption(), //DisplayName
                                     dataCategory,                            //PropertyCategory
                                     GetBorderColor(),                        //Value
                                     DefaultBorderColor,                      //DefaultValue
                                     Dorvetec.PropertyGridFeel.color,            //Feel
                                     BitmapFactory.BorderColorDescription(),  //Description
                                     new GridPropertyBase<Color>(GetBorderColor, SetBorderColor, null, null, null, null, null, null, null)
                                     ));

            return grid;
        }

        /// <summary>
        /// Host tables are listed by plain name, then attached library tables qualified as
        /// "Lib.Table". These are the two forms the TableName setter can resolve.
        /// </summary>
        private string[] GetTableNames()
        {
            return GetModel().GetTableList().OfType<Table2>().Select(t => t.Name)
                        .Concat((ParentLibrary?.GetTableList().OfType<Table2>() ?? Enumerable.Empty<Table2>()).Select(QualifyTableName)).ToArray();
        }

        /// <summary>
        /// Called only from GetTableNames, which supplies tables only when a library is attached.
        /// </summary>
        private string QualifyTableName(Table2 libraryTable)
        {
            return $"{ParentLibrary?.Name}.{libraryTable.Name}";
        }
        #endregion
    }
}
