using Destination = App.Facility.ObjectRunSpace;
using ElementContainer = App.Facility.FacilityModel;
using PropertyItemList = PropertyGrid.GridItemList;
namespace Curves
{
	using AutoCompleteProviders;
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using AddInRegistry;
	using App.Entities;
	using App.Modeling;
	using App.Resolving;
	using App.Validation;
	using Bindings;
	using Bindings2;
	using Charts;
	using Collections;
	using Display;
	using EntityBehaviors;
	using GridDataImport;
	using Harvesting;
	using Interop;
	using Layout;
	using Licensing;
	using ModelDefinitions;
	using ObjectRuntime;
	using Packaging;
	using XmlHelper = Parsing.XmlHelper;
	using Packaging2;
	using ReplenishmentPolicies;
	using SequenceProperties;
	using Shapes;
	using AldaLix;
	using NeuralNetworkModel = App.FunctionBases.NeuralNetworkModel;
	using LinkedElement = App.Facility.AttachedObjectType;
	using ElementContext = App.Model.PropertyGridContext;
	using DisplayObjectBase = AgentPopulations.ChangeKind;
	using WorkSchedule = App.Experimentation.WorkSchedule;

	/// <summary>A  Button is a flat, unanimated object, suitable for capturing mouse events.
	/// </summary>
	internal class ButtonObject : FacilityObject, IAnimatable, IGridObject, IAttachedVersionFactory, IAttachable, IChangeListener
	{
		#region Constants
		/// <summary>The XML type name of a Button.</summary>
		public const string XmlTypeName = "Button";

		/// <summary>The default text scale.</summary>
		public const double DefaultTextScale = 1.0;
		#endregion

		// Fields
		internal const string DefaultDisplayName = "Button";
		private string text = "Button";
		private double textScale = 1.0;
		private bool isReadOnly;
		private PropertyNameSelector eventSelector = new PropertyNameSelector();
		private LinkedElement attachedTarget;

		/// <summary>Initializes a new instance of the Button facility.</summary>
		public ButtonObject(Vector3 location, Vector3 rotation, ChartElement model)
				: base(location, rotation, model)
		{
			// Until AttachedTarget is set, event names resolve against the model's default event
			// context.
			this.eventSelector.SetContext(model.GetDefaultEventContext());
		}

		/// <summary>
		///   <para>The text on the button.</para>
		/// </summary>
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
				// The value is stored as is, including null. The display is told the appearance
				// changed on every assignment.
				this.ParentModel.NotifyDisplayChanged(this, DisplayObjectBase.ChangeType.Appearance, true);
			}
		}

		/// <summary>
		///   <para>The scale of the button text, 100% = 1.0.</para>
		/// </summary>
		public double TextScale
		{
			get
			{
				return this.textScale;
			}
			set
			{
				// Zero and negative scales are ignored without notice, keeping the previous scale.
				// For example, setting 0.0 leaves 1.0 in place.
				if (value > 0.0)
				{
					this.textScale = value;
					this.ParentModel.NotifyDisplayChanged(this, DisplayObjectBase.ChangeType.Appearance, true);
				}
			}
		}

		/// <summary>
		/// Creates the display instance.
		/// </summary>
		/// <param name="view">The display context.</param>
		/// <param name="simulationContext">The simulation context.</param>
		/// <param name="displayContext">The gizmo mode of the display.</param>
		/// <param name="position">The position.</param>
		/// <returns>The display instance.</returns>
		public override IGraphicsNode CreateDisplayInstance(IDisplayContext view, DisplayObjectBase simulationContext, GizmoMode displayContext, Vector3 position)
		{
			return new ButtonDisplay(this, view, simulationContext, position);
		}

		/// <summary>
		///   <para>XML tag defining the "Button" object type.</para>
		/// </summary>
		protected override string XmlElementName
		{
			get
			{
				return "Button";
			}
		}

		/// <summary>
		///   <para>Writes Button-specific attributes to XML.</para>
		/// </summary>
		/// <param name="xmlWriter">XML stream.</param>
		/// <param name="miscData">Miscellaneous data supplied by the caller.</param>
		protected override void WriteAttributesToXml(XmlWriter xmlWriter, ItemWriter miscData)
		{
			base.WriteAttributesToXml(xmlWriter, miscData);
			// Empty text is not written. Reading back then assigns null, because GetAttribute
			// returns null for an absent attribute.
			if (!string.IsNullOrEmpty(this.Text))
			{
				XmlHelper.WriteStringAttribute(xmlWriter, "Text", this.Text);
			}
			if (!string.IsNullOrEmpty(this.EventName))
			{
				XmlHelper.WriteStringAttribute(xmlWriter, "Event", this.EventName);
			}
			// ReadAttributesFromXml routes this value through SetTextScale, so a stored scale that
			// is not positive is ignored on load.
			XmlHelper.WriteAttribute(xmlWriter, "TextScale", this.TextScale, ButtonObject.DefaultTextScale);
		}

		/// <summary>
		///   <para>Reads Button-specific attributes from XML.</para>
		/// </summary>
		/// <param name="xmlReader">XML stream.</param>
		/// <param name="miscData">Miscellaneous data supplied by the caller.</param>
		protected override void ReadAttributesFromXml(XmlReader xmlReader, ItemReader miscData)
		{
			// Base attributes are read first. The Text and EventName setters below notify the
			// parent model, so it must already be set up.
			base.ReadAttributesFromXml(xmlReader, miscData);
			this.Text = xmlReader.GetAttribute("Text");
			// The name is handed to eventSelector under whatever context it holds at this point:
			// either the constructor's default or the one from AttachedTarget.
			this.EventName = xmlReader.GetAttribute("Event");
			// Goes through SetTextScale so the positive-only rule of TextScale also applies to
			// loaded values.
			XmlHelper.ReadAttribute(xmlReader, "TextScale", new Action<double>(this.SetTextScale));
		}

		/// <summary>
		///   <para>The simulation element event name to execute when the button is clicked.</para>
		/// </summary>
		public string EventName
		{
			get
			{
				return this.eventSelector.GetName();
			}
			set
			{
				this.eventSelector.SetName(value);
				(this.Context as ChartElement).NotifyObjectChanged(this);
			}
		}

		/// <summary>
		///   <para>Resets the context used to resolve <see cref="EventName"/> and notifies the model.</para>
		/// </summary>
		public void ClearEvent()
		{
			this.eventSelector.ResetContext();
			(this.Context as ChartElement).NotifyObjectChanged(this);
		}

		/// <summary>
		/// Executes the button's event.
		/// </summary>
		/// <param name="rootObject">The run space object in which the event is executed.</param>
		public void ApplyToObject(Destination rootObject)
		{
			// Nothing happens without a run space or a selected event. Clicking an unconfigured
			// button is a no-op.
			if (rootObject != null && eventSelector != null && eventSelector.GetSelectedProperty() != null)
			{
				try
				{
					var ctx = eventSelector.Resolve(rootObject);
					if (ctx != null)
					{
						// The selected property's Index is used directly as the position in the
						// resolved context's Events. This assumes both use the same ordering.
						var currentEvent = ctx.Events[((NamedProperty)eventSelector.GetSelectedProperty()).Index];
						if (currentEvent != null)
						{
							var currentRunner = currentEvent.GetDefinition().GetRunner();
							// On the runner's own thread the event fires synchronously. Otherwise
							// it is posted and fires later.
							if (currentRunner.IsCurrent())
							{
								currentEvent.Fire(rootObject);
							}
							else
							{
								// A posted Fire runs after this method has returned, so the catch
								// blocks below do not cover it.
								currentRunner.Post(() => currentEvent.Fire(rootObject));
							}
						}
					}
				}
				catch (ModelEvaluationException ex)
				{
					RuntimeErrorLog.Report(ex, StringProvider.ButtonClassName(), eventSelector.GetName(), rootObject);
				}
				catch (GalteZa.DorvetecRuntimeException ex)
				{
					RuntimeErrorLog.Report(ex, StringProvider.ButtonClassName(), eventSelector.GetName(), rootObject);
				}
			}
		}

		/// <summary>
		///   <para>Returns a string that represents the Button grid object class.</para>
		/// </summary>
		/// <returns>Class name.</returns>
		public string GetGridObjectClassName()
		{
			return StringProvider.ButtonClassName();
		}

		/// <summary>
		///   <para>Returns a string that provides information about the Button in grid view.</para>
		/// </summary>
		/// <returns>Grid description.</returns>
		public string GetGridObjectDescription()
		{
			return StringProvider.ButtonDescription();
		}

		/// <summary>
		///   <para>Returns the Button instance name property.</para>
		/// </summary>
		/// <returns>Instance name.</returns>
		public string GetGridObjectInstanceName()
		{
			// The grid shows the button text as the instance name, so it can be null or empty.
			return this.Text;
		}

		/// <summary>
		///   <para>Returns the Button properties.</para>
		/// </summary>
		/// <param name="gridItems">Container to which items will be added.</param>
		/// <param name="context">The element context.</param>
		/// <returns>Complete grid container.</returns>
		public PropertyItemList GetGridPropertyItemList(PropertyItemList gridItems, ElementContext context)
		{
			PropertyGridItem appearanceCategory = gridItems.AddCategory(ErrorMessages.AppearanceCategory());
			PropertyGridItem gridItem2 = gridItems.AddCategory(ErrorMessages.GeneralCategory());
			// "Button" is the default the grid shows for the Text row.
			PropertyGridItem gridItem = new PropertyGridItem(StringProvider.TextPropertyName(), appearanceCategory, this.Text, "Button", Dorvetec.PropertyGridFeel.none, StringProvider.TextPropertyDescription(), new PropertyBinding<string>(new Func<string>(GetText), new Action<string>(SetText), null, null, null, null, null, null, null));
			gridItems.Add(gridItem);
			// The read-only "Attached To" row appears only while attached. Its binding has no
			// setter.
			if (AttachedTarget != null)
			{
				PropertyGridItem hc = new PropertyGridItem(StringProvider.AttachedToPropertyName(), gridItem2, AttachedTarget.InstanceName, null, Dorvetec.PropertyGridFeel.edit, StringProvider.AttachedToPropertyDescription(), new PropertyBinding<string>(new Func<string>(GetAttachedTargetName), null, null, null, null, null, null, null, null));
				hc.SetReadOnly(true);
				gridItems.Add(hc);
			}

			// The event row offers the names eventSelector reports as available and shows its
			// current error text.
			gridItems.Add(new PropertyGridItem(StringProvider.EventPropertyName(), gridItem2, this.EventName, string.Empty, Dorvetec.PropertyGridFeel.editlist, StringProvider.EventPropertyDescription(), new PropertyBinding<string>(new Func<string>(GetEventName), new Action<string>(SetEventName), null, new Func<string[]>(GetEventNames), new Func<string>(GetEventErrorText), null, null, null, null)));
			if (isReadOnly)
			{
				// Marks every item in gridItems read-only, including items the caller added before
				// this call.
				gridItems.ForEach(gx => gx.SetReadOnly(true));
			}
			return gridItems;
		}

		#region Container Overrides

		/// <summary>
		/// Gets a value indicating whether this instance is animated.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is animated; otherwise, <c>false</c>.
		/// </value>
		public bool IsAnimated => true;

		/// <summary>
		/// Gets or sets the attached object and the matching event context.
		/// </summary>
		public LinkedElement AttachedTarget
		{
			get
			{
				return this.attachedTarget;
			}
			set
			{
				this.attachedTarget = value;
				// Detaching falls back to the model's default event context. Attaching makes the
				// attached element the event context. Neither branch notifies the model or clears
				// the event; AttachedObject does both.
				if (this.attachedTarget == null)
				{
					eventSelector.SetContext((this.ParentModel as ChartElement).GetDefaultEventContext());
				}
				else
				{
					eventSelector.SetContext(attachedTarget);
				}
			}
		}

		/// <summary>
		/// Creates an attached container version.
		/// </summary>
		/// <param name="context">The context to which to attach.</param>
		/// <param name="attachedObject">The optional object to attach to.</param>
		/// <param name="attachPosition">The position relative to the modified object container to attach.</param>
		/// <returns>The new attached container.</returns>
		public IDisplayObject CreateAttachedVersion(ChartElement context, LinkedElement attachedObject, Vector3 attachPosition)
		{
			// Cast with as: if CreateElement returns something other than a ButtonObject, the next
			// line throws NullReferenceException.
			ButtonObject container = context.CreateElement(this.GetCreationLocation(), this.GetCreationRotation(), false) as ButtonObject;

			container.SetLocation(this.GetLocation());
			// AttachedTarget is set before EventName, so the copied event name is applied under
			// the attached element's context.
			container.AttachedTarget = attachedObject;
			container.Text = this.Text;
			container.EventName = this.EventName;
			container.Rotation = Rotation;
			container.TextScale = TextScale;
			// The copy is registered as an attached version before it is offset by attachPosition.
			this.AddAttachedVersion(container);

			container.Offset(attachPosition, AxisLock.Free);

			return container;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is attached.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is attached; otherwise, <c>false</c>.
		/// </value>
		public bool IsAttached
		{
			get { return AttachedTarget != null; }
		}

		/// <summary>
		/// Gets or sets the attached object.
		/// </summary>
		/// <value>
		/// The attached object.
		/// </value>
		public LinkedElement AttachedObject
		{
			get { return AttachedTarget; }
			set
			{
				AttachedTarget = value;
				// Runs after AttachedTarget has switched the context, so the event setting is
				// reset against the new context.
				ClearEvent();
			}
		}

		/// <summary>
		/// Refreshes the specified origins.
		/// </summary>
		/// <param name="origins">The origin for this refresh.  This indicates what happened that caused this refresh to occur</param>
		public new void Refresh(GridVisibility origins)
		{
			// The event is reset when the grid becomes visible, or whenever the selector reports
			// an error, such as a name that no longer resolves.
			if (origins == GridVisibility.Visible || !string.IsNullOrEmpty(eventSelector.GetErrorText()))
			{
				ClearEvent();
			}
		}

		/// <summary>
		/// Updates to reflect properties change in parent object.
		/// </summary>
		/// <param name="propBase">The property base.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectPropertyChange(PropertyEditor propBase, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect state change in parent object.
		/// </summary>
		/// <param name="stateBase">The state base.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectStateChange(ModelItemBase stateBase, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect event change in parent object.
		/// </summary>
		/// <param name="eventBase">The event base.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectEventChange(NamedProperty eventBase, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect member element change in parent object.
		/// </summary>
		/// <param name="memberBase">The member base.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectMemberElementChange(ModelObject memberBase, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect list change in parent object.
		/// </summary>
		/// <param name="objectList">The object list.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectListChange(ObjectList objectList, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect list tuple(row) change in parent object.
		/// </summary>
		/// <param name="objectList">The object list.</param>
		/// <param name="changedTuple">The changed tuple.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectListTupleChange(ObjectList objectList, ProcessItem changedTuple, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect table change in parent object.
		/// </summary>
		/// <param name="objectTable">The object table.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectTableChange(DataTable objectTable, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect table column change in parent object.
		/// </summary>
		/// <param name="objectTable">The object table.</param>
		/// <param name="changedColumn">The changed column.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectTableColumnChange(DataTable objectTable, PropertyEditor changedColumn, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect table row key change in parent object.
		/// </summary>
		/// <param name="objectTable">The object table.</param>
		/// <param name="rowKey">The row key.</param>
		/// <param name="column">The column.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectTableKeyChange(DataTable objectTable, ProcessItem rowKey, ErrorDetail column, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect work schedule change in parent object.
		/// </summary>
		/// <param name="changedWorkSchedule">The changed work schedule.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule changedWorkSchedule, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect day pattern change in parent object.
		/// </summary>
		/// <param name="changedDayPattern">The changed day pattern.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectDayPatternChange(DayPattern changedDayPattern, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect changeover matirx change in parent object.
		/// </summary>
		/// <param name="changedChangeoverMatrix">The changed changeover matrix.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix changedChangeoverMatrix, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect lookup table change in parent object.
		/// </summary>
		/// <param name="changedGridTable">The changed grid table.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectLookupTableChange(LookupTable changedGridTable, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect rate table change in parent object.
		/// </summary>
		/// <param name="changedRateTable">The changed rate table.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectRateTableChange(RateTable changedRateTable, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect neural network model change in parent object.
		/// </summary>
		/// <param name="changedModel">The changed model.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel changedModel, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect token definition change in parent object.
		/// </summary>
		/// <param name="changedToken">The changed token.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectTokenDefinitionChange(RunSpaceDefinition changedToken, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect library definition change in parent object.
		/// </summary>
		/// <param name="changedLibraryElement">The changed library element.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectLibraryDefinitionChange(ElementContainer changedLibraryElement, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect transfer point change in parent object.
		/// </summary>
		/// <param name="changedTransferPoint">The changed transfer point.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectTransferPointChange(PointSequence changedTransferPoint, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect expression function change in parent object.
		/// </summary>
		/// <param name="changedFunction">The changed function.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction changedFunction, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>
		/// Updates to reflect input parameter change in parent object.
		/// </summary>
		/// <param name="changedParameter">The changed parameter.</param>
		/// <param name="qacheter">The qacheter.</param>
		public void UpdateForParentObjectInputParameterChange(InputParameter changedParameter, SelectionScope qacheter) {
			// do nothing 
		}

		/// <summary>Updates to reflect a duplicate name in one of the parent elements functions.</summary>	  
		/// <param name="functionName">the duplicate function name</param>   
		public void UpdateForParentElementFunctionHasDuplicateName(string functionName) {
			// do nothing 
		}

		/// <summary>
		///   <para>Appends to existing information about model elements 
		/// referenced by this container.  Ordinarily does nothing.</para>
		/// </summary>
		/// <param name="hasReferencesBase">Collection of element infos.</param>
		public void CollectReferencedObjects(IObjectReferenceVisitor hasReferencesBase) {
			// Container does not contain any references to other objects
		}
		#endregion

		/// <summary>
		/// Sets the text scale.
		/// </summary>
		private void SetTextScale(double text_scale)
		{
			this.TextScale = text_scale;
		}

		private string GetText()
		{
			return this.Text;
		}
		private void SetText(string text)
		{
			this.Text = text;
		}
		private string GetAttachedTargetName()
		{
			// Only bound when AttachedTarget was non-null at the time the grid list was built.
			return this.AttachedTarget.InstanceName;
		}
		private string GetEventName()
		{
			return this.EventName;
		}
		private void SetEventName(string eventName)
		{
			this.EventName = eventName;
		}
		private string[] GetEventNames()
		{
			return this.eventSelector.GetAvailableNames();
		}
		private string GetEventErrorText()
		{
			return this.eventSelector.GetErrorText();
		}


		#region Button Graphics class
		/// <summary>
		/// Graphical display for Button in run space with grid layout.
		/// </summary>
		private class ButtonDisplay : IGraphicsNode
		{
			private IAnimatedRenderer renderer;
			private ButtonObject owner;
			private Vector3 offset;
			private Destination rootObject;
			private bool isVisible;
			private DisplayObjectBase simulationContext;

			/// <summary>
			/// Initializes a new instance of the <see cref="ButtonDisplay"/> class.
			/// </summary>
			/// <param name="baseObject">The base object.</param>
			/// <param name="view">The display context.</param>
			/// <param name="context">The simulation context.</param>
			/// <param name="offset">The offset.</param>
			public ButtonDisplay(ButtonObject baseObject, IDisplayContext view, DisplayObjectBase context, Vector3 offset)
			{
				owner = baseObject;
				simulationContext = context;
				Offset = offset;
				renderer = view.GetTerrainStyle();

				renderer.SetSource(owner);
				// Animation completion is the click path: each completed animation fires the
				// button's event through OnAnimationCompleted.
				renderer.AddAnimationCompletedHandler(this.OnAnimationCompleted);
				// First layout uses unit scale and no parent run space, so rootObject stays null
				// until a later UpdateGraphics. Box is neither Lasso nor None, so visibility is
				// left untouched.
				UpdateGraphics(SelectionShape.Box, view, context, Vector3.UNIT_SCALE, null, null, null);
			}

			private void OnAnimationCompleted(IAnimatedRenderer data)
			{
				// Prefers the run space captured by the last UpdateGraphics. Otherwise it falls
				// back to the simulation context's run space if that context holds one. With
				// neither, the click does nothing.
				if (rootObject != null)
				{
					owner.ApplyToObject(rootObject);
				}
				else
				{
					IRunSpaceHolder eot = simulationContext as IRunSpaceHolder;
					if (eot != null)
					{
						Destination rootState = eot.ObjectRunSpace;
						owner.ApplyToObject(rootState);
					}
				}


			}
			#region interface implementations

			#region IDisplay implementation
			/// <summary>
			/// Updates the graphics.
			/// </summary>
			/// <param name="updateType">Type of the update being made.</param>
			/// <param name="view">The display context.</param>
			/// <param name="context">The simulation context.</param>
			/// <param name="scale">
			///   <para>
			/// The scaling factor to be applied to the model's display size.  The current and maximum allowed zoom factors are both already applied in the view control
			/// so changing this value is typically not required.  Rather it is used when the model is acting as a sub-model of a larger geometry.
			/// </para>
			/// </param>
			/// <param name="newOffset">The new offset.</param>		
			/// <param name="parentState">
			///   <para>
			/// The parent state. Used when the model is acting as a sub-model of a larger geometry. If the source is the root, will be null.
			/// </para>
			/// </param>
			/// <param name="activeValtrackData">
			///   <para>
			/// The active valtrack data.
			/// </para>
			/// </param>
			public void UpdateGraphics(SelectionShape updateType, IDisplayContext view, DisplayObjectBase context, Vector3 scale, IObjectPlacement newOffset, Destination parentState, ContextParams activeValtrackData)
			{
				if (owner.AttachedTarget != null)
				{
					// An attached button acts in the attached element's run space. If that does
					// not resolve to a Destination, the parent run space is kept.
					parentState = (((ModelObject)owner.AttachedTarget).ResolveRunSpace(parentState) as Destination) ?? parentState;
				}

				this.rootObject = parentState;
				// Only Lasso shows and only None hides. Other update types leave visibility
				// unchanged, and isVisible avoids repeated SetVisible calls.
				if (updateType == SelectionShape.Lasso && !isVisible)
				{
					renderer.SetVisible(true);
					isVisible = true;
				}
				else if (updateType == SelectionShape.None && isVisible)
				{
					renderer.SetVisible(false);
					isVisible = false;
				}
				// The world position is the owner location plus the creation offset plus the
				// attachment offset, then divided by scale. For example, location (4,0,2) with
				// zero offsets and uniform scale 2 gives (2,0,1).
				var defaultOffset = Offset + LayoutHelper.GetAttachmentOffset(owner, parentState);

				Vector3 position = owner.GetLocation() + defaultOffset;
				renderer.SetLocation((position) / scale);

				// Width is divided by scale.x and height by scale.z, so the height runs along the
				// z axis.
				renderer.DrawAnimation(owner.GetWidth() / scale.x, owner.GetHeight() / scale.z, owner.Rotation, owner.Text, owner.TextScale);
			}

			/// <summary>
			/// Destroys the graphics.
			/// </summary>
			/// <param name="newOffset">The placement from which to detach the display, if any.</param>
			public void DestroyGraphics(IObjectPlacement newOffset)
			{
				if (renderer != null)
				{
					// The handler is removed first so a late animation completion cannot fire the
					// event after destruction.
					renderer.RemoveAnimationCompletedHandler(this.OnAnimationCompleted);
					if (newOffset != null)
					{
						newOffset.DetachChild(renderer);
					}
					else
					{
						renderer.GetPathStyle();
					}
					// After this, a repeated DestroyGraphics is a no-op and TopLevelDisplays
					// yields null.
					renderer = null;
				}
			}

			/// <summary>
			///   <para>Returns the list of top-level displays for adding/removing.</para>
			///   <para>Top-level displays are the actual display nodes that may be modified.</para>
			/// </summary>
			/// <value>A collection of top-level node displays</value>
			public IEnumerable<IAddInAccessor> TopLevelDisplays
			{
				get
				{
					yield return renderer;
				}
			}

			/// <summary>
			///   <para>Gets the offset parameter passed when the display was created.</para>
			/// </summary>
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

			/// <summary>
			/// Gets child displays.
			/// </summary>
			public IEnumerable<IGraphicsNode> ChildDisplays
			{
				// Returns null rather than an empty sequence; callers must check for it.
				get { return null; }
			}

			/// <summary>
			/// Gets the source strucutre generating this display.
			/// </summary>
			public IDisplayObject Source
			{
				get { return owner; }
			}

			/// <summary>
			/// Gets the applied materials.
			/// </summary>
			public IEnumerable<IMaterial> AppliedMaterials
			{
				// Returns null rather than an empty sequence; callers must check for it.
				get { return null; }
			}

			#endregion


			#endregion

		}
		#endregion
	}
}
