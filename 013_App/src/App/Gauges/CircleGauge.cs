/*
 * Defines a circular gauge shape that shows an expression's value between a minimum and a maximum,
 * with a tick count, a look and a height, and whose setters notify the context of each change. The
 * expression is compiled against the host's model, or against the attached object's definition and
 * the host's definition registry when attached, and its compile error is kept for the property
 * grid. Parent-object change callbacks go to a listener wrapped around the compiled expression,
 * which can trigger a recompile. The nested display repositions its drawing element on each update
 * and, given a run space, evaluates the expression for the shown value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using AddInContexts;
using AgentPopulations;
using App.Drawing;
using App.Elements;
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
using Presentation;
using PropertyGrid;
using AldaLix;
using ValueProviders;
using ChangeKind = PropertyGrid.ChangeKind;
using XmlHelper = Parsing.XmlHelper;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Gauges
{
    /// <summary>
    /// The raw expression text, its compiled form and the last compile error change together inside
    /// SetExpression. GetExpressionText prefers the compiled form, so writing expressionText alone
    /// does not change what is reported while a compiled expression exists.
    /// </summary>
    class CircleGauge : RotationAwareShape, IAnimatable, IGridObject, ILookSettings, IAttachmentFactory, IAttachable, IParentObjectListener, IHeightful
    {
        // Constants
        public const float MinimumValueDefault = 0.0f;
        public const float MaximumValueDefault = 1.0f;
        public const int TicksDefault = 6;
        public const double YHeightDefault = 0.0d;
        internal const string GaugeElementName = "CircleGauge";

        // Variables
        private string lookIndex = DefaultLookIndex;
        private float minimumValue = MinimumValueDefault;
        private float maximumValue = MaximumValueDefault;
        private int ticks = TicksDefault;
        private double yHeight = YHeightDefault;

        /// <summary>
        /// SetExpression resets this to null and then fills it from the compiler's out parameter,
        /// so a successful compile clears an old message; the grid's expression row reads it
        /// through a callback.
        /// </summary>
        private string expressionError = null;
        private string expressionText = null;

        /// <summary>
        /// While this is null, NotifyReferenceListener forwards no notification and the display
        /// evaluates no value.
        /// </summary>
        private IExpressionEvaluator compiledExpression = null;
        /// <summary>
        /// Decides the compile scope in SetExpression; assigning this field directly does not
        /// recompile, while the AttachedObject setter does.
        /// </summary>
        public AttachedObjectType AttachedTarget = null; // the object we attached to

        /// <summary>
        /// Raised only from OnReferenceChanged, for the Expression property.
        /// </summary>
        private event PropertyChangedEventHandler propertyChanged;

        // Constructor
        public CircleGauge(Vector3 minCorner, Vector3 maxCorner, GraphicsContainer container) : base(minCorner, maxCorner, container)
        {
        }

        // Properties
        public static readonly string DefaultLookIndex = string.Empty;
        /// <summary>
        /// Each setter below stores the value before notifying the context, so a listener that
        /// reads the property sees the new value.
        /// </summary>
        public string LookIndex
        {
            get => lookIndex;
            set {
            lookIndex = value;
            this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }
        }
        public float MinimumValue
        {
            get => minimumValue;
            set {
            minimumValue = value;
            this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }
        }
        public float MaximumValue
        {
            get => maximumValue;
            set {
            maximumValue = value;
            this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }
        }
        /// <summary>
        /// Values below 2 are clamped: setting 0, 1 or any negative number stores 2, while 6 stores
        /// 6.
        /// </summary>
        public int Ticks {
            get => ticks;
            set {ticks = System.Math.Max(2, value); this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);}
        }

        // Methods
        public double GetYHeight()
        {
            return yHeight;
        }
        /// <summary>
        /// Notifies the context like the property setters, so height edits made through
        /// IHeightful.Height are reported as well.
        /// </summary>
        public void SetYHeight(double value)
        {
            yHeight = value;
            this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        double IHeightful.Height
        {
            get { return this.GetYHeight(); }
            set { this.SetYHeight(value); }
        }

        /// <summary>
        /// Each call makes a new display bound to this gauge. It reads width, rotation, range,
        /// ticks, look and height again on every update, so later edits show without recreating it.
        /// </summary>
        public override IDisplayInstance CreateDisplayInstance(IModelScene rep, AgentPopulations.ChangeKind defaultProperties, DisplayRole overrideProperties, Vector3 offset)
        {
            return new CircleGaugeDisplay(this, rep, defaultProperties, offset);
        }

        protected override string XmlElementName
        {
            get { return GaugeElementName; }
        }
        /// <summary>
        /// Min, Max and Ticks are always passed on; Look is included only when non-empty, YHeight
        /// only when nonzero and Expression only when there is text to report.
        /// </summary>
        protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter context)
        {
            base.WriteAttributesToXml(writer, context);
            if (!string.IsNullOrEmpty(this.LookIndex))
                XmlHelper.a(writer, "Look", this.LookIndex);
            XmlHelper.A(writer, "Min", this.MinimumValue);
            XmlHelper.A(writer, "Max", this.MaximumValue);
            XmlHelper.A(writer, "Ticks", this.Ticks, 0);
            if (this.GetYHeight() != 0.0)
                XmlHelper.A(writer, "YHeight", this.GetYHeight(), 0.0);
            if (!string.IsNullOrEmpty(this.GetExpressionText()))
                XmlHelper.a(writer, "Expression", this.GetExpressionText());
        }
        /// <summary>
        /// Every value goes through its property setter or SetYHeight, so each loaded value also
        /// notifies the context; a missing or empty Look attribute keeps the current look.
        /// </summary>
        protected override void ReadAttributesFromXml(XmlReader reader, ModelReader context)
        {
            base.ReadAttributesFromXml(reader, context);

            string look = reader.GetAttribute("Look");
            if (!string.IsNullOrEmpty(look))
                this.LookIndex = look;
            XmlHelper.A(reader, "Min", new System.Action<float>(value => this.MinimumValue = value));
            XmlHelper.A(reader, "Max", new System.Action<float>(value => this.MaximumValue = value));
            XmlHelper.A(reader, "Ticks", new System.Action<int>(value => this.Ticks = value));
            XmlHelper.A(reader, "YHeight", new System.Action<double>(value => this.SetYHeight(value)));
            // Runs last and also when the attribute is absent (passing null), so the expression
            // compiles against whatever attachment is set at read time and any old error is reset.
            this.SetExpression(reader.GetAttribute("Expression"));
        }

        /// <summary>
        /// After a compile, the compiled form's text is returned instead of the text last passed to
        /// SetExpression.
        /// </summary>
        public string GetExpressionText()
        {
            if (compiledExpression != null)
                return compiledExpression.ToString();
            return expressionText;
        }
        /// <summary>
        /// Recompiles from scratch on every call: it records the text, clears the old error, picks
        /// the compile scope, compiles, then calls the host's RefreshDisplay for this gauge.
        /// </summary>
        public void SetExpression(string text)
        {
            expressionText = text;
            expressionError = null;
            FacilityModel model = ((ObjectHost)Context).X();
            ReferenceStore references = null;
            // When attached, the attached object's definition becomes the scope and the host's
            // definition registry resolves references; if that definition is not a FacilityModel,
            // model becomes null. Unattached gauges compile against the host model with no
            // reference store.
            if (this.AttachedTarget != null)
            {
                model = this.AttachedTarget.definition as FacilityModel;
                references = ((ObjectHost)Context).X().GetDefinitionRegistry();
            }
            // Any error lands in expressionError for the grid; the result replaces the previous
            // compiled expression even when it is null.
            compiledExpression = ExpressionCompiler.CompileWithReferences(expressionText, model, references, false, false, true, out expressionError);
            (Context as ObjectHost).RefreshDisplay(this);
        }

        public string GetGridObjectClassName()
        {
            return BitmapFactory.CH();
        }
        public string GetGridObjectDescription()
        {
            return BitmapFactory.Cg();
        }
        /// <summary>
        /// The expression text is the name shown for this object in the grid.
        /// </summary>
        public string GetGridObjectInstanceName()
        {
            return this.GetExpressionText();
        }
        /// <summary>
        /// Adds one category. When the gauge is attached, a read-only row shows the attached
        /// object's instance name, followed by an editable expression row whose setter calls
        /// SetExpression and whose error callback returns expressionError.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList list, PropertyGridContext host)
        {
            PropertyGridItem categorySource = list.AddCategory(ResourceStrings.cr());
            if (this.AttachedTarget != null)
            {
                PropertyGridItem item = new PropertyGridItem(
                    BitmapFactory.C(), categorySource,
                    this.AttachedTarget.InstanceName,
                    null,
                    Dorvetec.PropertyGridFeel.edit,
                    BitmapFactory.c(),
                    new GridPropertyBase<string>(() => this.AttachedTarget.InstanceName, null, null, null, null, null, null, null, null));
                item.SetReadOnly(true);
                list.Add(item);
            }

            // Add spec for the expression.
            list.Add(new PropertyGridItem(
                BitmapFactory.au(), categorySource,
                this.GetExpressionText(),
                string.Empty,
                Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects,
                BitmapFactory.aV(),
                new GridPropertyBase<string>(() => this.GetExpressionText(), value => this.SetExpression(value), null, null, () => expressionError, null, null, null, null)));

            return list;
        }

        public bool IsAnimated
        {
            get { return true; }
        }
        /// <summary>
        /// Copies each setting onto a new gauge for an attached object. AttachedTarget is set
        /// before SetExpression so that the copy compiles against the attached object's definition
        /// rather than the host model.
        /// </summary>
        public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType attachedObj, Vector3 offset)
        {
            // Copy all the properties from self
            CircleGauge gauge = host.D(this.GetMinCorner(), this.GetMaxCorner(), false);
            // Center and rotation settings are copied first and Offset runs last, so the offset
            // acts on the copied placement.
            gauge.SetCenter(this.GetCenter());
            gauge.AttachedTarget = attachedObj;
            gauge.SetExpression(this.GetExpressionText());
            gauge.LookIndex = this.LookIndex;
            gauge.MinimumValue = this.MinimumValue;
            gauge.MaximumValue = this.MaximumValue;
            gauge.Ticks = this.Ticks;
            gauge.Rotation = this.Rotation;
            gauge.SetYHeight(this.GetYHeight());

            this.CopyRotationSettingsTo(gauge);
            gauge.Offset(offset, SymbolAlignment.CWv);

            return gauge;
        }
        public bool IsAttached
        {
            get { return AttachedTarget != null; }
        }
        public AttachedObjectType AttachedObject
        {
            get { return AttachedTarget; }
            // Recompiles because the compile scope depends on the attachment.
            set {AttachedTarget = value; RecompileExpression();}
        }

        public void AddPropertyChanged(PropertyChangedEventHandler handler)
        {
            propertyChanged += handler;
        }
        public void RemovePropertyChanged(PropertyChangedEventHandler handler)
        {
            propertyChanged -= handler;
        }
        /// <summary>
        /// Checks for subscribers first, because invoking a null delegate would throw.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
                propertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Feeds the current text back through SetExpression; after a compile that text is the
        /// compiled form's text, so the rebuilt expression starts from it rather than from the
        /// typed text.
        /// </summary>
        private void RecompileExpression()
        {
            this.SetExpression(this.GetExpressionText());
        }

        /// <summary>
        /// The kind of reference change is ignored; every refresh recompiles.
        /// </summary>
        public void Refresh(ReferenceKind context)
        {
            RecompileExpression();
        }

        /// <summary>
        /// Wraps the compiled expression in a fresh listener on each call, with OnReferenceChanged
        /// as its callback, and hands that listener to the action; with no compiled expression
        /// nothing is forwarded.
        /// </summary>
        private void NotifyReferenceListener(Action<IParentObjectListener> action)
        {
            if (compiledExpression != null)
                action.Invoke(ReferenceListenerFactory.Create(compiledExpression, new Action<ChangeKind>(OnReferenceChanged), null));
        }

        /// <summary>
        /// Each forwarding method below passes its arguments unchanged to the listener's method of
        /// the same name.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition pdef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectPropertyChange(pdef, changeType));
        }
        public void UpdateForParentObjectStateChange(StateVariable2 sdef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectStateChange(sdef, changeType));
        }
        public void UpdateForParentObjectEventChange(EventDefinition edef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectEventChange(edef, changeType));
        }
        public void UpdateForParentObjectMemberElementChange(Element element, ChangeKind changeType)
        {
            // A change of kind CmE on the attached object itself recompiles first, so the
            // forwarding below sees the new compiled expression.
            if (element == this.AttachedTarget && changeType == ChangeKind.CmE)
            {
                RecompileExpression();
            }
            NotifyReferenceListener(listener => listener.UpdateForParentObjectMemberElementChange(element, changeType));
        }
        public void UpdateForParentObjectListChange(ListDefinition list, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectListChange(list, changeType));
        }
        public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow tuple, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectListTupleChange(list, tuple, changeType));
        }
        public void UpdateForParentObjectTableChange(Table2 table, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectTableChange(table, changeType));
        }
        public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectTableColumnChange(table, column, changeType));
        }
        public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow key, PropertyInstance updateType, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectTableKeyChange(table, key, updateType, changeType));
        }
        public void UpdateForParentObjectWorkScheduleChange(WorkSchedule sdef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectWorkScheduleChange(sdef, changeType));
        }
        public void UpdateForParentObjectDayPatternChange(DayPattern2 pdef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectDayPatternChange(pdef, changeType));
        }
        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 mdef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectChangeoverMatrixChange(mdef, changeType));
        }
        public void UpdateForParentObjectLookupTableChange(UserFunctionTable table, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectLookupTableChange(table, changeType));
        }
        public void UpdateForParentObjectRateTableChange(RateTable table, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectRateTableChange(table, changeType));
        }
        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel ndef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(ndef, changeType));
        }
        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition mdef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectTokenDefinitionChange(mdef, changeType));
        }
        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel ldef, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectLibraryDefinitionChange(ldef, changeType));
        }
        public void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectTransferPointChange(transferPoint, changeType));
        }
        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem func, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectExpressionFunctionChange(func, changeType));
        }
        public void UpdateForParentObjectInputParameterChange(InputParameter2 param, ChangeKind changeType)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentObjectInputParameterChange(param, changeType));
        }
        public void UpdateForParentElementFunctionHasDuplicateName(string name)
        {
            NotifyReferenceListener(listener => listener.UpdateForParentElementFunctionHasDuplicateName(name));
        }
        /// <summary>
        /// Also goes through the listener, so this gauge contributes nothing while its expression
        /// is uncompiled.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector collector)
        {
            NotifyReferenceListener(listener => listener.CollectReferencedObjects(collector));
        }

        /// <summary>
        /// The default kind and CmE recompile. Cmd only resynchronizes the stored text and raises
        /// Expression. Any other kind is ignored.
        /// </summary>
        private void OnReferenceChanged(ChangeKind changeKind)
        {
            if (changeKind == default(ChangeKind) || changeKind == ChangeKind.CmE)
            {
                RecompileExpression();
                return;
            }
            if (changeKind == ChangeKind.Cmd)
            {
                // Copies the compiled form's text into expressionText without recompiling, then
                // tells subscribers that Expression changed.
                expressionText = this.GetExpressionText();
                RaisePropertyChanged("Expression");
            }
        }

        /// <summary>
        /// Draws one circular gauge element for a CircleGauge. The gauge's geometry and settings
        /// are copied onto the element on each UpdateGraphics, and the expression is evaluated only
        /// when a run space is supplied.
        /// </summary>
        private class CircleGaugeDisplay : IDisplayInstance
        {
            private CircleGauge gauge;
            private IDisplayGauge display;
            private Vector3 offset;

            public CircleGaugeDisplay(CircleGauge gauge, IModelScene rep, AgentPopulations.ChangeKind defaultProperties, Vector3 offset)
            {
                this.gauge = gauge;
                Offset = offset;
                display = rep.CreateCircularStatusGauge();
                display.Object = this.gauge;
                // The first update uses unit scale and no run space, so it places and sizes the
                // element but evaluates no value.
                UpdateGraphics(DisplayGroupKind.Static, rep, defaultProperties, Vector3.UNIT_SCALE, null, null, null);
            }

            public void UpdateGraphics(DisplayGroupKind group, IModelScene rep, AgentPopulations.ChangeKind defaultProperties, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
            {
                // After DestroyGraphics, display is null and updates do nothing.
                if (display == null)
                    return;

                // The position adds the display's own offset and the location extension for this
                // run space to the gauge center, then divides the sum by the scale.
                Vector3 totalOffset = Offset + LocationExtensions.A(gauge, runSpace);
                display.MoveTo((gauge.GetCenter() + totalOffset) / scale);
                // Sizes are divided per axis: a width of 4 with scale.x 2 gives 2, and a y-height
                // of 3 with scale.y 1 stays 3.
                display.SetParameters(gauge.GetWidth() / scale.x, gauge.GetLength() / scale.z, gauge.Rotation, gauge.MinimumValue, gauge.MaximumValue, gauge.Ticks, gauge.LookIndex, gauge.GetYHeight() / scale.y);
                if (runSpace != null && gauge.compiledExpression != null)
                {
                    // An attached gauge evaluates in the attached element's run space; the as-cast
                    // yields null if that run space is not an ObjectRunSpace.
                    if (gauge.AttachedObject != null)
                        runSpace = ((Element)gauge.AttachedObject).GetRunSpace(runSpace) as ObjectRunSpace;

                    double value;
                    try
                    {
                        // Both caught exception kinds are reported as runtime warnings and turned
                        // into NaN; other exceptions propagate.
                        value = (double)gauge.compiledExpression.GetExpressionValue(new RunSpaceContext(runSpace, null, null), runSpace, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, false, new ThrowingErrorSink());
                    }
                    catch (ExpressionException ex)
                    {
                        WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.CH(), gauge.GetExpressionText(), runSpace);
                        value = double.NaN;
                    }
                    catch (GalteZa.DorvetecRuntimeException ex)
                    {
                        WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.CH(), gauge.GetExpressionText(), runSpace);
                        value = double.NaN;
                    }
                    // NaN is never passed on, so a failed evaluation leaves the last shown value
                    // in place.
                    if (!double.IsNaN(value))
                        display.Value = (float)value;
                }
            }

            /// <summary>
            /// Removes the element through its parent transform when one is given, otherwise
            /// destroys it directly; clearing display makes repeat calls no-ops.
            /// </summary>
            public void DestroyGraphics(IDisplayTransform transform)
            {
                if (display != null)
                {
                    if (transform != null)
                        transform.DestroyChild(display);
                    else
                        display.Destroy();
                    display = null;
                }
            }

            /// <summary>
            /// Yields the single gauge element.
            /// </summary>
            public IEnumerable<IDrawingElement> TopLevelDisplays
            {
                get
                {
                    yield return display;
                }
            }

            public Vector3 Offset
            {
                get { return offset; }
                set { offset = value; }
            }

            public IEnumerable<IDisplayInstance> ChildDisplays
            {
                get { return null; }
            }

            public IDisplayContainer Source
            {
                get { return gauge; }
            }

            public IEnumerable<IMaterial> AppliedMaterials
            {
                get { return null; }
            }
        }
    }
}
