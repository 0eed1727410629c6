/*
 * Models a rectangular linear gauge that holds a value range, tick count, look, orientation,
 * height and an expression, and saves them as attributes of a "LinearGauge" XML element. Each
 * setter reports the change to the context, so the shown value settings are redrawn after edits,
 * loads and copies. The expression is compiled against the context's facility model, or against
 * the host object's definition once the gauge is attached, and recompiled whenever the host or a
 * referenced object changes. Parent-object change callbacks are handed to a listener built over
 * the compiled expression, which calls back into OnReferenceChanged. The nested display class
 * places a scene gauge, evaluates the expression in a run space on each update and shows the
 * result.
 */
using System;
using System.ComponentModel;
using System.Xml;
using AddInContexts;
using AgentPopulations;
using App.Drawing;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Displays;
using Engine;
using Parsing;
using Presentation;
using PropertyGrid;
using GalteZa;
using AldaLix;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Gauges;

internal class LinearGauge2 : RotationAwareShape, IAnimatable, IGridObject, ILookSettings, IAttachmentFactory, IAttachable, IParentObjectListener, INotifyPropertyChanged, IHeightful
{
    public static readonly string DefaultLookIndex = string.Empty;
    public const float DefaultMinimumValue = 0f;
    /// <summary>
    /// Each backing field starts at the value of the matching Default constant above it.
    /// </summary>
    private float minimumValue = 0f;
    public const float DefaultMaximumValue = 1f;
    private float maximumValue = 1f;
    public const int DefaultTicks = 6;
    private int ticks = 6;
    public const ShapeKind DefaultOrientation = ShapeKind.Member0;
    private ShapeKind orientation = ShapeKind.Member0;
    public const double DefaultHeight = 0.0;
    private double height = 0.0;
    internal const string GaugeElementName = "LinearGauge";
    /// <summary>
    /// Holds the message produced by the last compile; the property grid reads it through
    /// GetExpressionError.
    /// </summary>
    private string expressionError = null;
    /// <summary>
    /// Raw text last passed to SetExpression; GetExpression returns it only while no compiled
    /// expression exists.
    /// </summary>
    private string expressionText = null;
    private IExpressionEvaluator compiledExpression = null;
    private bool isReadOnly = false;
    /// <summary>
    /// Non-null means the gauge is attached; it switches the model used for compiling and adds a
    /// read-only host row to the property grid.
    /// </summary>
    public AttachedObjectType HostObject = null;
    private string lookIndex = DefaultLookIndex;

    public event PropertyChangedEventHandler PropertyChanged;

    public LinearGauge2(Vector3 minCorner, Vector3 maxCorner, GraphicsContainer container) : base(minCorner, maxCorner, container)
    {
    }

    public string LookIndex
    {
        get => this.lookIndex;
        // No equality check is made, so assigning the current value still raises a change
        // notification; the other setters below behave the same way.
        set
        {
            this.lookIndex = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }
    }

    public float MinimumValue
    {
        get => this.minimumValue;
        set
        {
            this.minimumValue = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }
    }

    public float MaximumValue
    {
        get => this.maximumValue;
        set
        {
            this.maximumValue = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }
    }

    public int Ticks
    {
        get => this.ticks;
        set
        {
            // Values below two are raised to two, so 1, 0 or -5 each store 2, while 6 stays 6;
            // values read from XML pass through this clamp too.
            this.ticks = Math.Max(2, value);
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }
    }

    public ShapeKind GetOrientation()
    {
        return this.orientation;
    }

    public void SetOrientation(ShapeKind value)
    {
        this.orientation = value;
        context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
    }

    public double GetHeight()
    {
        return this.height;
    }

    public void SetHeight(double value)
    {
        this.height = value;
        context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
    }

    /// <summary>
    /// Routes the interface property through SetHeight so the change notification is not skipped.
    /// </summary>
    double IHeightful.Height 
    { 
        get => this.GetHeight(); 
        set => this.SetHeight(value);
    }

    /// <summary>
    /// The role is not used; every call creates a new display bound to this gauge.
    /// </summary>
    public override IDisplayInstance CreateDisplayInstance(IModelScene scene, AgentPopulations.ChangeKind change, DisplayRole role, Vector3 offset)
    {
        return new LinearGaugeDisplay(this, scene, change, offset);
    }

    protected override string XmlElementName => GaugeElementName;

    protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter modelWriter)
    {
        base.WriteAttributesToXml(writer, modelWriter);
        // The look, orientation, height and expression are written only when they differ from
        // their defaults, which keeps saved XML short; Min, Max and Ticks are always written.
        if (!string.IsNullOrEmpty(this.LookIndex))
        {
            XmlHelper.a(writer, "Look", this.LookIndex);
        }
        XmlHelper.A(writer, "Min", this.MinimumValue);
        XmlHelper.A(writer, "Max", this.MaximumValue);
        XmlHelper.A(writer, "Ticks", this.Ticks, 0);
        if (this.GetOrientation() != DefaultOrientation)
        {
            XmlHelper.A(writer, "Orientation", this.GetOrientation());
        }
        if (this.GetHeight() != 0.0)
        {
            XmlHelper.A(writer, "YHeight", this.GetHeight(), 0.0);
        }
        if (!string.IsNullOrEmpty(this.GetExpression()))
        {
            XmlHelper.a(writer, "Expression", this.GetExpression());
        }
    }

    protected override void ReadAttributesFromXml(XmlReader reader, ModelReader modelReader)
    {
        base.ReadAttributesFromXml(reader, modelReader);
        // A missing or empty Look attribute leaves the current look unchanged.
        string look = reader.GetAttribute("Look");
        if (!string.IsNullOrEmpty(look))
        {
            this.LookIndex = look;
        }
        // Each value is handed to a setter callback, so loaded values get the tick clamp and the
        // change notifications.
        XmlHelper.A(reader, "Min", new Action<float>(ReadMinimumValue));
        XmlHelper.A(reader, "Max", new Action<float>(ReadMaximumValue));
        XmlHelper.A(reader, "Ticks", ReadTicks);
        XmlHelper.A<ShapeKind>(reader, "Orientation", SetOrientation);
        XmlHelper.A(reader, "YHeight", ReadHeight);
        // XmlReader.GetAttribute returns null when the attribute is absent, so a gauge without an
        // expression is still compiled, with null text.
        SetExpression(reader.GetAttribute("Expression"));
    }

    /// <summary>
    /// The compiled expression's own text takes priority, so the result can be the compiler's
    /// rendering rather than the exact text that was stored.
    /// </summary>
    public string GetExpression()
    {
        if (this.compiledExpression is not null)
        {
            return this.compiledExpression.ToString();
        }

        return this.expressionText;
    }

    /// <summary>
    /// Stores the text, clears the previous error, compiles, then asks the host to redraw this
    /// gauge.
    /// </summary>
    public void SetExpression(string value)
    {
        this.expressionText = value;
        this.expressionError = null;
        // Unattached gauges compile against the context's facility model with no reference store.
        FacilityModel model = ((ObjectHost)this.Context).X();
        ReferenceStore references = null;
        if (this.HostObject is not null)
        {
            // When attached, the host's definition is used if it is a FacilityModel (otherwise
            // null) and references come from the context model's definition registry.
            model = this.HostObject.definition as FacilityModel;
            references = ((ObjectHost)this.Context).X().GetDefinitionRegistry();
        }
        // The compiled result replaces the old one even when compiling reports an error; the error
        // text lands in expressionError.
        this.compiledExpression = ExpressionCompiler.CompileWithReferences(this.expressionText, model, references, false, false, true, out this.expressionError);
        (this.Context as ObjectHost).RefreshDisplay(this);
    }

    public string GetGridObjectClassName()
    {
        return BitmapFactory.CJ();
    }

    public string GetGridObjectDescription()
    {
        return BitmapFactory.Ci();
    }

    public string GetGridObjectInstanceName()
    {
        // The expression text doubles as the instance name shown in the grid.
        return this.GetExpression();
    }

    public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext gridContext)
    {
        PropertyGridItem category = items.AddCategory(ResourceStrings.cr());
        if (this.HostObject is not null)
        {
            // Read-only row showing the host's instance name; it is only added when a host exists,
            // which GetHostObjectName relies on.
            PropertyGridItem hostItem = new PropertyGridItem(BitmapFactory.C(), category, this.HostObject.InstanceName, null, Dorvetec.PropertyGridFeel.edit, BitmapFactory.c(), new GridPropertyBase<string>(GetHostObjectName));
            hostItem.SetReadOnly(true);
            items.Add(hostItem);
        }

        // The expression row edits through SetExpressionFromGrid and shows the current compile
        // error from GetExpressionError.
        items.Add(new PropertyGridItem(BitmapFactory.au(), category, this.GetExpression(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, BitmapFactory.aV(), new GridPropertyBase<string>(GetExpressionForGrid, SetExpressionFromGrid, null, null, GetExpressionError)));
        if (this.isReadOnly)
        {
            // ForEach covers the whole list, so rows the caller added before this call also become
            // read-only.
            items.ForEach(static item => item.SetReadOnly(true));
        }

        return items;
    }

    public bool IsAnimated => true;

    /// <summary>
    /// Builds a copy bound to attachedTo and shifted by offset.
    /// </summary>
    public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType attachedTo, Vector3 offset)
    {
        LinearGauge2 copy = host.d(this.GetMinCorner(), this.GetMaxCorner(), false);
        copy.SetCenter(this.GetCenter());
        // The host is set before SetExpression so the copied expression compiles against the
        // host's definition rather than the context model.
        copy.HostObject = attachedTo;
        copy.SetExpression(this.GetExpression());
        copy.LookIndex = this.LookIndex;
        copy.MinimumValue = this.MinimumValue;
        copy.MaximumValue = this.MaximumValue;
        copy.Ticks = this.Ticks;
        copy.SetOrientation(this.GetOrientation());
        copy.Rotation = this.Rotation;
        copy.SetHeight(this.GetHeight());
        this.CopyRotationSettingsTo(copy);
        // The offset is applied last, after the center and rotation have been copied.
        copy.Offset(offset, SymbolAlignment.CWv);
        return copy;
    }

    public bool IsAttached => this.HostObject is not null;

    public AttachedObjectType AttachedObject 
    { 
        get => this.HostObject; 
        set
        {
            // The compile model depends on the host, so changing it recompiles the current
            // expression.
            this.HostObject = value;
            this.RecompileExpression();
        }
    }

    private void RaisePropertyChanged(string propertyName)
    {
        if (this.PropertyChanged is not null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Feeds the current text, in the compiled form when one exists, back through SetExpression.
    /// </summary>
    private void RecompileExpression()
    {
        this.SetExpression(this.GetExpression());
    }

    /// <summary>
    /// The reference kind is not examined; every call recompiles.
    /// </summary>
    public void Refresh(ReferenceKind kind)
    {
        this.RecompileExpression();
    }

    /// <summary>
    /// A new listener is built over the compiled expression on each call, with OnReferenceChanged
    /// as its callback; with no compiled expression the change is ignored.
    /// </summary>
    private void NotifyExpressionListener(Action<IParentObjectListener> action)
    {
        if (this.compiledExpression is not null)
        {
            action(ReferenceListenerFactory.Create(this.compiledExpression, this.OnReferenceChanged, null));
        }
    }

    public void UpdateForParentObjectPropertyChange(PropertyDefinition property, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectPropertyChange(property, change));
    }

    public void UpdateForParentObjectStateChange(StateVariable2 state, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectStateChange(state, change));
    }

    public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectEventChange(eventDefinition, change));
    }

    /// <summary>
    /// A change of kind CmE on the host element itself triggers a recompile before the change is
    /// passed on like the others.
    /// </summary>
    public void UpdateForParentObjectMemberElementChange(App.Elements.Element element, PropertyGrid.ChangeKind change)
    {
        if (element == this.HostObject && change == PropertyGrid.ChangeKind.CmE)
        {
            this.RecompileExpression();
        }
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectMemberElementChange(element, change));
    }

    public void UpdateForParentObjectListChange(ListDefinition list, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectListChange(list, change));
    }

    public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectListTupleChange(list, row, change));
    }

    public void UpdateForParentObjectTableChange(Table2 table, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectTableChange(table, change));
    }

    public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectTableColumnChange(table, column, change));
    }

    public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectTableKeyChange(table, row, key, change));
    }

    public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectWorkScheduleChange(schedule, change));
    }

    public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectDayPatternChange(dayPattern, change));
    }

    public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectChangeoverMatrixChange(matrix, change));
    }

    public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectLookupTableChange(lookupTable, change));
    }

    public void UpdateForParentObjectRateTableChange(RateTable rateTable, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectRateTableChange(rateTable, change));
    }

    public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectNeuralNetworkModelChange(model, change));
    }

    public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectTokenDefinitionChange(token, change));
    }

    public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectLibraryDefinitionChange(library, change));
    }

    public void UpdateForParentObjectTransferPointChange(App.Elements.ExternalNode transferPoint, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectTransferPointChange(transferPoint, change));
    }

    public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectExpressionFunctionChange(function, change));
    }

    public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, PropertyGrid.ChangeKind change)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentObjectInputParameterChange(parameter, change));
    }

    public void UpdateForParentElementFunctionHasDuplicateName(string name)
    {
        this.NotifyExpressionListener((listener) => listener.UpdateForParentElementFunctionHasDuplicateName(name));
    }

    /// <summary>
    /// References are collected only through the expression listener, so a gauge with no compiled
    /// expression contributes none.
    /// </summary>
    public void CollectReferencedObjects(IReferenceCollector objects)
    {
        this.NotifyExpressionListener((listener) => listener.CollectReferencedObjects(objects));
    }

    private void ReadMinimumValue(float value)
    {
        this.MinimumValue = value;
    }

    private void ReadMaximumValue(float value)
    {
        this.MaximumValue = value;
    }

    private void ReadTicks(int value)
    {
        this.Ticks = value;
    }

    private void ReadHeight(double value)
    {
        this.SetHeight(value);
    }

    private string GetHostObjectName()
    {
        return this.HostObject.InstanceName;
    }

    private string GetExpressionForGrid()
    {
        return this.GetExpression();
    }

    private void SetExpressionFromGrid(string value)
    {
        this.SetExpression(value);
    }
    private string GetExpressionError()
    {
        return this.expressionError;
    }

    /// <summary>
    /// Kind 0 or CmE recompiles; Cmd only refreshes expressionText from the compiled text and
    /// raises PropertyChanged for "Expression" without recompiling; other kinds are ignored.
    /// </summary>
    private void OnReferenceChanged(PropertyGrid.ChangeKind change)
    {
        if (change == 0 || change == PropertyGrid.ChangeKind.CmE)
        {
            this.RecompileExpression();
        }
        else if (change == PropertyGrid.ChangeKind.Cmd)
        {
            this.expressionText = this.GetExpression();
            this.RaisePropertyChanged("Expression");
        }
    }

    /// <summary>
    /// Owns one scene gauge element for one display of a LinearGauge2 and keeps it in step with the
    /// gauge's settings.
    /// </summary>
    private class LinearGaugeDisplay : IDisplayInstance
    {
        private LinearGauge2 gauge;
        private Vector3 offset;
        private IDisplayGaugeValue gaugeDisplay;

        public LinearGaugeDisplay(LinearGauge2 gauge, IModelScene scene, AgentPopulations.ChangeKind change, Vector3 offset)
        {
            this.gauge = gauge;
            this.Offset = offset;
            this.gaugeDisplay = scene.CreateLinearStatusGauge();
            this.gaugeDisplay.Object = this.gauge;
            // The first update uses unit scale and no run space, so the element is placed and
            // sized but no value is evaluated yet.
            this.UpdateGraphics(DisplayGroupKind.Static, scene, change, Vector3.UNIT_SCALE, null, null, null);
        }

        public void UpdateGraphics(DisplayGroupKind group, IModelScene scene, AgentPopulations.ChangeKind change, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
        {
            // After DestroyGraphics the element is null and updates do nothing.
            if (this.gaugeDisplay is null)
            {
                return;
            }

            // The gauge's location for the given run space is added to the stored offset.
            Vector3 position = this.Offset + LocationExtensions.A(this.gauge, runSpace);
            // Position and size are divided axis by axis by scale: with scale (2, 1, 4), width 10
            // becomes 5, length 8 becomes 2 and height stays as is.
            this.gaugeDisplay.MoveTo((this.gauge.GetCenter() + position) / scale);
            this.gaugeDisplay.SetParameters(this.gauge.GetWidth() / scale.x, this.gauge.GetLength() / scale.z, this.gauge.Rotation, this.gauge.MinimumValue, this.gauge.MaximumValue, this.gauge.Ticks, this.gauge.LookIndex, this.gauge.GetOrientation(), this.gauge.GetHeight() / scale.y);
            // A value is evaluated only when a run space is given and an expression is compiled.
            if (runSpace is not null && this.gauge.compiledExpression is not null)
            {
                if (this.gauge.AttachedObject is not null)
                {
                    // An attached gauge evaluates in the run space of the element it is attached
                    // to.
                    runSpace = ((App.Elements.Element)this.gauge.AttachedObject).GetRunSpace(runSpace) as ObjectRunSpace;
                }

                double value;
                try
                {
                    value = (double)this.gauge.compiledExpression.GetExpressionValue(new RunSpaceContext(runSpace, null, null), runSpace, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, false, new ThrowingErrorSink());
                }
                catch (ExpressionException expressionError)
                {
                    // Both error kinds are reported as runtime warnings tagged with the class name
                    // and expression text, and NaN marks the failure.
                    WarningReporter.ReportRuntimeWarning(expressionError, BitmapFactory.CJ(), this.gauge.GetExpression(), runSpace);
                    value = double.NaN;
                }
                catch (DorvetecRuntimeException runtimeError)
                {
                    WarningReporter.ReportRuntimeWarning(runtimeError, BitmapFactory.CJ(), this.gauge.GetExpression(), runSpace);
                    value = double.NaN;
                }

                // A NaN result, whether from an error or from the expression itself, leaves the
                // gauge's previous value on display.
                if (!double.IsNaN(value))
                {
                    this.gaugeDisplay.Value = (float)value;
                }
            }
        }

        /// <summary>
        /// The element is removed through the transform when one is given, otherwise destroyed
        /// directly; clearing the field makes later calls do nothing.
        /// </summary>
        public void DestroyGraphics(IDisplayTransform transform)
        {
            if (this.gaugeDisplay is not null)
            {
                if (transform is not null)
                {
                    transform.DestroyChild(this.gaugeDisplay);
                }
                else
                {
                    this.gaugeDisplay.Destroy();
                }

                this.gaugeDisplay = null;
            }
        }

        /// <summary>
        /// Yields the single gauge element owned by this display.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IDrawingElement> TopLevelDisplays
        {
            get
            {
                yield return this.gaugeDisplay;
            }
        }

        public Vector3 Offset 
        { 
            get => this.offset; 
            set => this.offset = value; 
        }
        /// <summary>
        /// This display has no child displays and applies no materials.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IDisplayInstance> ChildDisplays => null;

        public IDisplayContainer Source => this.gauge;

        public System.Collections.Generic.IEnumerable<IMaterial> AppliedMaterials => null;
    }
}
