/*
 * Defines a clickable button shape for the model. It stores a label, a text scale and an event
 * reference, and fires that event when the button is clicked during a run. The reference binder
 * targets the host's X() result while the button stands alone, and the attached object once one is
 * set, so the same event name is looked up against whichever owner is current. The nested display
 * owns one scene button and hands clicks back to RunEvent with the run space it last received. An
 * animated-group update switches clicking on and a static-group update switches it off. Grid
 * edits, XML reading and attached copies all go through the same setters, so the context
 * notification and the host's b call happen on each path.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AddInContexts;
using AgentPopulations;
using AgentStatistics;
using App.Drawing;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Displays;
using Engine;
using Presentation;
using PropertyGrid;
using GalteZa;
using AldaLix;
using ValueProviders;
using XmlHelper = Parsing.XmlHelper;
using WorkSchedule = App.Experimentation.WorkSchedule;
using ChangeoverMatrix2 = ValueProviders.ChangeoverMatrix2;

namespace AgentModel
{
    /// <summary>
    /// Acts as a grid object, an attachment factory and a parent-object listener; of the listener
    /// methods, only Refresh has any effect.
    /// </summary>
    internal class ButtonObject : RotationAwareShape, IAnimatable, IGridObject, IAttachmentFactory, IAttachable, IParentObjectListener
    {
        public const string DefaultTextValue = "Button";
        private string text = DefaultTextValue;

        public const double DefaultTextScale = 1d;
        /// <summary>
        /// Multiplier handed to the scene button along with the label. SetTextScale keeps it
        /// positive by ignoring zero or negative input, so it starts at 1 and stays above 0.
        /// </summary>
        private double textScale = DefaultTextScale;

        /// <summary>
        /// Holds the event reference. It is given host.X() here and is re-targeted by
        /// SetAttachedObject, so each event lookup follows the current owner.
        /// </summary>
        private ReferenceBinder eventBinder = new ReferenceBinder();

        internal const string ElementName = "Button";
        private bool readOnly;

        /// <summary>
        /// Null while the button stands alone. A non-null value makes IsAttached true, changes the
        /// binder's target, and adds a read-only row to the grid.
        /// </summary>
        private AttachedObjectType attachedObject;

        public ButtonObject(Vector3 location, Vector3 size, ObjectHost host)
           : base(location, size, host)
        {
            // Gives the binder a target from construction on, before ReadAttributesFromXml or the
            // grid calls SetEvent.
            eventBinder.A(host.X());
        }

        #region Button-Specific Properties
        // Properties specific to Button objects

        public string GetText()
        {
            return text;
        }

        public void SetText(string value)
        {
            text = value;
            // The context is notified with change kind EfD on every set, even when the text is
            // unchanged. Null is stored as given.
            Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        public double GetTextScale()
        {
            return textScale;
        }

        public void SetTextScale(double value)
        {
            // Zero, negative and NaN values fail this check and are dropped silently with no
            // notification. For example, 0.5 is stored and notifies, while -1 keeps the old scale.
            if (value > 0)
            {
                textScale = value;
                Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
            }
        }
        #endregion Button-Specific Properties
        #region Display Instance

        // Return a new instance of the display class for this object
        public override IDisplayInstance CreateDisplayInstance(IModelScene scene, AgentPopulations.ChangeKind context, DisplayRole role, Vector3 offset)
        {
            // Each call builds a new display bound to this button. The role argument is not passed
            // on.
            return new ButtonDisplay(this, scene, context, offset);
        }

        public bool IsAnimated
        {
            get { return true; }
        }

        #endregion Display Instance

        #region Attachment Support
        // Methods for supporting attachment capability

        public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType attachTo, Vector3 offset)
        {
            // The copy is created through host.e from this button's corners, and then each setting
            // is copied onto it.
            ButtonObject attached = host.e(GetMinCorner(), GetMaxCorner(), false);
            attached.SetCenter(GetCenter());
            // The copy is attached before its event is copied, so the event name is set on a
            // binder that already targets attachTo.
            attached.SetAttachedObject(attachTo);
            attached.SetText(GetText());
            attached.SetEvent(GetEvent());
            attached.Rotation = Rotation;
            attached.SetTextScale(GetTextScale());
            CopyRotationSettingsTo(attached);
            // The offset is applied last, after the center has been copied, so it moves the copy
            // away from this button's center.
            attached.Offset(offset, SymbolAlignment.CWv);

            return attached;
        }

        public bool IsAttached
        {
            get { return GetAttachedObject() != null; }
        }

        public AttachedObjectType AttachedObject
        {
            get
            {
                return GetAttachedObject();
            }
            set
            {
                // Unlike calling SetAttachedObject directly, assigning through this property also
                // clears the event reference, which in turn calls the host's b.
                SetAttachedObject(value);
                ClearEvent();
            }
        }

        public AttachedObjectType GetAttachedObject()
        {
            return attachedObject;
        }

        public void SetAttachedObject(AttachedObjectType value)
        {
            attachedObject = value;
            // A null value re-targets the binder to Context's X(), the same target the constructor
            // used. This assumes Context is an ObjectHost.
            if (attachedObject == null)
            {
                eventBinder.A((Context as ObjectHost).X());
            }
            else
            {
                eventBinder.A(attachedObject);
            }
        }

        #endregion Attachment Support

        #region Properties, serialization, and Cloning
        // Methods for adding properties to the object and providing for persistence and cloning

        protected override string XmlElementName
        {
            get { return DefaultTextValue; }
        }


        //Write out any object specific attributes in this method
        protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter context)
        {
            // First call our superclass's version of this method
            base.WriteAttributesToXml(writer, context);

            // Write out Button-specific atributes
            if (!string.IsNullOrEmpty(GetText()))
            {
                // Empty or null text is not written. Reading such a file back therefore passes
                // null, not an empty string, to SetText.
                XmlHelper.a(writer, "Text", GetText());
            }

            if (!string.IsNullOrEmpty(GetEvent()))
            {
                XmlHelper.a(writer, "Event", GetEvent());
            }

            XmlHelper.A(writer, "TextScale", GetTextScale(), DefaultTextScale);
        }

        //Read in any object specific attributes in this method
        protected override void ReadAttributesFromXml(XmlReader reader, ModelReader context)
        {
            // First call our superclass's version of this method
            base.ReadAttributesFromXml(reader, context);

            // Read in the object specific attributes
            SetText(reader.GetAttribute("Text"));
            // For a missing attribute GetAttribute returns null, so a file without Text or Event
            // passes null to SetText above and to SetEvent here.
            SetEvent(reader.GetAttribute("Event"));
            // Any value read goes through SetTextScale, so a non-positive scale in the file leaves
            // the current scale in place, which is 1 by default.
            XmlHelper.A(reader, "TextScale", delegate(double value)
            {
                SetTextScale(value);
            });
        }
        #endregion Properties, Serialization, and Cloning
        #region ExitEvent Selection

        public string GetEvent()
        {
            // The grid, the XML writer and equality checks on the event all read it through here.
            return eventBinder.c();
        }

        public void SetEvent(string value)
        {
            // Every set, whether from the grid, from XML reading or from CreateAttachedVersion,
            // updates the binder first and then calls b on the host with this button. Context must
            // be an ObjectHost, or the as-cast yields null and the call throws.
            eventBinder.A(value);
            (Context as ObjectHost).b(this);
        }

        public void ClearEvent()
        {
            // Used by the AttachedObject setter and by Refresh. As with SetEvent, the host's b
            // runs after the binder changes.
            eventBinder.E();
            (Context as ObjectHost).b(this);
        }

        public void RunEvent(ObjectRunSpace runSpace)
        {
            // Does nothing without a run space or a bound event definition from the binder's b.
            if (runSpace != null && eventBinder != null && eventBinder.b() != null)
            {
                try
                {
                    // The binder maps the given run space to an element run space; a null result
                    // means nothing fires.
                    ElementRunSpace elementRunSpace = eventBinder.A(runSpace);
                    if (elementRunSpace != null)
                    {
                        // The binder's b result must be an EventDefinition. Its index selects the
                        // slot in EventRunSpaces, and an empty slot is skipped silently.
                        ElementEvent elementEvent = elementRunSpace.EventRunSpaces[((EventDefinition)eventBinder.b()).index];
                        if (elementEvent != null)
                        {
                            CalendarCore calendar = elementEvent.GetRunSpace().GetTimeSource();
                            // The event fires at once when the calendar allows changes from the
                            // calling thread. Otherwise the firing is posted to the calendar and
                            // may run after this method returns.
                            if (calendar.CanChangeFromThisThread())
                            {
                                elementEvent.Fire(runSpace);
                            }
                            else
                            {
                                calendar.Post(delegate
                                {
                                    elementEvent.Fire(runSpace);
                                });
                            }
                        }
                    }
                }
                catch (ExpressionException ex)
                {
                    // Expression and runtime failures while resolving or firing are reported as
                    // run-time warnings, carrying the event name and run space, instead of
                    // propagating. A posted delegate runs outside this try block.
                    WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.e(), eventBinder.c(), runSpace);
                }
                catch (DorvetecRuntimeException exception)
                {
                    WarningReporter.ReportRuntimeWarning(exception, BitmapFactory.e(), eventBinder.c(), runSpace);
                }
            }
        }
        #endregion ExitEvent Selection

        #region Grid Object

        public string GetGridObjectClassName()
        {
            return BitmapFactory.e();
        }

        public string GetGridObjectDescription()
        {
            return BitmapFactory.E();
        }

        public string GetGridObjectInstanceName()
        {
            // The label doubles as the instance name shown for the object.
            return GetText();
        }

        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            // The text goes in the first category; the attached object and the event go in the
            // second.
            PropertyGridItem displayCategory = items.AddCategory(ResourceStrings.cS());
            PropertyGridItem logicCategory = items.AddCategory(ResourceStrings.cr());

            // Text row: its default is DefaultTextValue, and edits go through SetText, so every
            // edit notifies the context.
            items.Add(new PropertyGridItem(BitmapFactory.ad(), displayCategory, GetText(), DefaultTextValue, Dorvetec.PropertyGridFeel.none, BitmapFactory.aE(),
                new GridPropertyBase<string>(() => GetText(), value => SetText(value), null, null, null, null, null, null, null)));

            // The attached-object row appears only while attached. It has a getter and no setter
            // and is also marked read-only.
            if (GetAttachedObject() != null)
            {
                PropertyGridItem attachedItem = new PropertyGridItem(BitmapFactory.C(), logicCategory, GetAttachedObject().InstanceName, null, Dorvetec.PropertyGridFeel.edit, BitmapFactory.c(),
                    new GridPropertyBase<string>(() => GetAttachedObject().InstanceName, null, null, null, null, null, null, null, null));
                attachedItem.SetReadOnly(true);
                items.Add(attachedItem);
            }

            // Event row: edits go through SetEvent, and the binder's D and F are passed as the
            // property's two extra delegates.
            items.Add(new PropertyGridItem(BitmapFactory.at(), logicCategory, GetEvent(), string.Empty, Dorvetec.PropertyGridFeel.editlist, BitmapFactory.aU(),
                new GridPropertyBase<string>(() => GetEvent(), value => SetEvent(value), null, () => eventBinder.D(), () => eventBinder.F(), null, null, null, null)));

            if (readOnly)
            {
                // Locks every item in the list, including any the caller passed in before this
                // method added its own.
                items.ForEach(item => item.SetReadOnly(true));
            }

            return items;
        }

        #endregion Grid Object

        #region Parent Object Changes

        /// <summary>
        /// Clears the event when the reference kind is Indirect or when the binder's F result is
        /// non-empty; otherwise the event is kept.
        /// </summary>
        public void Refresh(ReferenceKind kind)
        {
            if (kind == ReferenceKind.Indirect || !string.IsNullOrEmpty(eventBinder.F()))
            {
                ClearEvent();
            }
        }

        /// <summary>
        /// This and the following parent-change callbacks do nothing, so property, table, schedule
        /// and other parent changes leave the button unchanged.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectStateChange(StateVariable2 state, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectMemberElementChange(Element element, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectListChange(ListDefinition list, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectTableChange(Table2 table, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTable, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, PropertyGrid.ChangeKind change)
        {
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string name)
        {
        }

        /// <summary>
        /// Adds nothing to the collector.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector collector)
        {
        }

        #endregion Parent Object Changes

        /// <summary>
        /// Scene-side counterpart of a ButtonObject. It owns one clickable scene button, keeps the
        /// run space from its latest UpdateGraphics, and removes the button in DestroyGraphics.
        /// </summary>
        private class ButtonDisplay : IDisplayInstance
        {
            private ButtonObject owner;
            private IDisplayClickable button;
            private AgentPopulations.ChangeKind context;
            private Vector3 offset;
            /// <summary>
            /// Run space from the most recent UpdateGraphics, already mapped to the attached
            /// object's run space when attached. It is null after the constructor's initial update.
            /// </summary>
            private ObjectRunSpace runSpace;
            /// <summary>
            /// Tracks whether clicking is currently enabled on the scene button, so EnableClicking
            /// is called only when the state changes.
            /// </summary>
            private bool clickingEnabled;

            public ButtonDisplay(ButtonObject owner, IModelScene scene, AgentPopulations.ChangeKind context, Vector3 offset)
            {
                this.owner = owner;
                this.context = context;
                Offset = offset;

                // The click handler is attached before the first update.
                button = scene.CreateButton();
                button.Object = this.owner;
                button.Clicked += OnClicked;
                // The initial update uses the static group, unit scale and no run space. With
                // clickingEnabled still false, EnableClicking is not called here.
                UpdateGraphics(DisplayGroupKind.Static, scene, context, Vector3.UNIT_SCALE, null, null, null);
            }

            private void OnClicked(IDisplayClickable sender)
            {
                // Prefers the run space stored by the last update. Without one, the click uses the
                // display context's run space when the context implements IRunSpaceHost, and is
                // ignored otherwise. A null ObjectRunSpace makes RunEvent do nothing.
                if (runSpace != null)
                {
                    owner.RunEvent(runSpace);
                }
                else
                {
                    IRunSpaceHost host = context as IRunSpaceHost;
                    if (host != null)
                    {
                        ObjectRunSpace hostRunSpace = host.ObjectRunSpace;
                        owner.RunEvent(hostRunSpace);
                    }
                }
            }

            public void UpdateGraphics(DisplayGroupKind group, IModelScene scene, AgentPopulations.ChangeKind context, Vector3 scale, IDisplayTransform parent, ObjectRunSpace runSpace, PlacementContext placement)
            {
                // For an attached button, the run space is replaced by what the attached object,
                // cast to Element, returns from GetRunSpace for it. If that result is not an
                // ObjectRunSpace, the as-cast yields null and later clicks fall back to the
                // context.
                if (owner.AttachedObject != null && runSpace != null)
                {
                    runSpace = ((Element)owner.AttachedObject).GetRunSpace(runSpace) as ObjectRunSpace;
                }
                this.runSpace = runSpace;

                // Animated updates switch clicking on and static updates switch it off; other
                // groups leave it as it is. For example, a static update followed by two animated
                // ones enables clicking once and the second animated update does nothing.
                if (group == DisplayGroupKind.Animated && !clickingEnabled)
                {
                    button.EnableClicking(true);
                    clickingEnabled = true;
                }
                else if (group == DisplayGroupKind.Static && clickingEnabled)
                {
                    button.EnableClicking(false);
                    clickingEnabled = false;
                }

                // The stored offset plus LocationExtensions.A for the owner and the current run
                // space.
                Vector3 displayOffset = Offset + LocationExtensions.A(owner, runSpace);

                button.MoveTo((owner.Position + displayOffset) / scale);
                // Width is divided by scale.x and length by scale.z. A 4 by 6 button under scale
                // (2, 1, 3) is therefore sized 2 by 2.
                button.SetParameters(owner.GetWidth() / scale.x, owner.GetLength() / scale.z, owner.Rotation, owner.GetText(), owner.GetTextScale());
            }

            public void DestroyGraphics(IDisplayTransform parent)
            {
                // Unhooks OnClicked first so the scene button no longer calls back. It removes
                // through the parent when one is given and destroys directly otherwise. Nulling
                // the field makes a second call do nothing.
                if (button != null)
                {
                    button.Clicked -= OnClicked;
                    if (parent != null)
                    {
                        parent.DestroyChild(button);
                    }
                    else
                    {
                        button.Destroy();
                    }
                    button = null;
                }
            }

            public IEnumerable<IDrawingElement> TopLevelDisplays
            {
                // Yields the single scene button, which is null after DestroyGraphics.
                get { yield return button; }
            }

            public Vector3 Offset
            {
                get
                {
                    return offset;
                }
                set
                {
                    offset = value;
                }
            }

            public IEnumerable<IDisplayInstance> ChildDisplays
            {
                get
                {
                    // Both this property and AppliedMaterials return null rather than an empty
                    // sequence.
                    return null;
                }
            }

            public IDisplayContainer Source
            {
                get
                {
                    return owner;
                }
            }

            public IEnumerable<IMaterial> AppliedMaterials
            {
                get
                {
                    return null;
                }
            }
        }
    }
}
