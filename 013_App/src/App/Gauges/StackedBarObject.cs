/*
 * Models a stacked bar gauge that shows a run's contents as coloured layers, plus the display
 * instance that draws it and the editable rows used in expression mode. The bar type selects the
 * source: a queue, a container, a storage bin, a storage area, or a list of expression rows. Each
 * source is a binder rooted at the facility model, or at the attached object once one is set.
 * Saving and loading handle only the attributes that matter for the current bar type, and loading
 * reads the type before the source. At run time the display instance evaluates the source for the
 * current run space and turns each item into a material fraction scaled by the display volume.
 * Change notifications from the parent object go to reference listeners wrapped around each
 * compiled expression; added or deleted references trigger a full recompile under the update lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using AddInContexts;
using AgentModel;
using AgentPopulations;
using AgentStatistics;
using App.Containers;
using App.Drawing;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.Properties;
using App.ResourceLocations;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Displays;
using Engine;
using Parsing;
using Presentation;
using PropertyGrid;
using Dorvetec;
using GalteZa;
using EvlaRex;
using AldaLix;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Gauges
{
	/// <summary>
	/// Holds the bar's settings and source bindings only. Drawing is done by a
	/// StackedBarDisplayInstance per scene, which reads these fields, including the private binders
	/// and compiled expressions, on every update.
	/// </summary>
	internal class StackedBarObject : RotationAwareShape, IAnimatable, IGridObject, IAttachmentFactory, IAttachable, IParentObjectListener, INotifyPropertyChanged
	{
		/// <summary>
		/// These defaults set the fields' starting values, and WriteAttributesToXml omits any value
		/// equal to its default.
		/// </summary>
		public static readonly StackedBarShape DefaultShape = StackedBarShape.Rectangle;

		public static readonly StackedBarScaleType DefaultScaleType = StackedBarScaleType.Volume;

		public static readonly StackedBarFloorDisplayType DefaultFloorDisplayType = StackedBarFloorDisplayType.None;

		/// <summary>
		/// Returned through XmlElementName as the element name used when the bar is saved.
		/// </summary>
		internal const string ElementTag = "StackedBar";

		private StackedBarShape shape = DefaultShape;

		private StackedBarScaleType scaleType = DefaultScaleType;

		private StackedBarFloorDisplayType floorDisplayType = DefaultFloorDisplayType;

		/// <summary>
		/// Each binder holds the text of a reference and resolves it to a typed target. All four
		/// are re-rooted together in the constructor and in SetAttachedObject, so they always share
		/// one root.
		/// </summary>
		private TypedExpressionBinder<QueueDefinitionBase> queueBinder = new TypedExpressionBinder<QueueDefinitionBase>();

		private TypedObjectBinder<Container2> containerBinder = new TypedObjectBinder<Container2>();

		private readonly TypedObjectBinder<StorageBinInstance> storageBinBinder = new TypedObjectBinder<StorageBinInstance>();

		private readonly TypedObjectBinder<ChildStorageLocation> storageAreaBinder = new TypedObjectBinder<ChildStorageLocation>();

		/// <summary>
		/// RefreshReferences acquires this lock, and ExpressionValueRow.SetExpressionText checks
		/// IsActive so a row recompiles even when its text has not changed.
		/// </summary>
		private readonly UpdateLock updateLock = new UpdateLock(null);

		/// <summary>
		/// Chooses the source branch in saving, loading, the property grid and UpdateGraphics.
		/// ReadAttributesFromXml resets it to Queue before reading Type.
		/// </summary>
		private StackedBarType barType;

		/// <summary>
		/// Error message from the last compile of expressionText, shown by the Expression grid row
		/// through its error delegate.
		/// </summary>
		private string expressionErrorText;

		/// <summary>
		/// Raw text as entered. It is kept even when compilation fails, so invalid input survives
		/// editing and saving.
		/// </summary>
		private string expressionText;

		/// <summary>
		/// Compiled form of expressionText, or null when the last compile failed. UpdateGraphics
		/// and ForEachListener treat null as "no expression".
		/// </summary>
		private IExpressionEvaluator expression;

		private string totalExpressionErrorText;

		private string totalExpressionText;

		/// <summary>
		/// Compiled total expression, or null. UpdateGraphics evaluates it against the bar's run
		/// space to get the bar's capacity for Queue and Expressions types.
		/// </summary>
		private IExpressionEvaluator totalExpression;

		/// <summary>
		/// When set, expressions compile against this object's definition and the binders are
		/// rooted at it instead of at the facility model.
		/// </summary>
		private AttachedObjectType attachedTarget;

		/// <summary>
		/// Created lazily by GetExpressionValues. ExpressionValueCollection shares this same list
		/// instance, so grid edits change the bar directly.
		/// </summary>
		private List<ExpressionValueRow> expressionValues;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// All four binders start rooted at the host's facility model. A later SetAttachedObject
		/// call re-roots them at an attached object.
		/// </summary>
		public StackedBarObject(Vector3 minCorner, Vector3 maxCorner, GraphicsContainer container)
			: base(minCorner, maxCorner, container)
		{
			queueBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
			containerBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
			storageBinBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
			storageAreaBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
		}

		public StackedBarShape GetShape()
		{
			return shape;
		}

		/// <summary>
		/// Each of these display setters sends a Graphics change notification so that displays
		/// redraw. Unlike the source setters, they raise no PropertyChanged event.
		/// </summary>
		public void SetShape(StackedBarShape value)
		{
			shape = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
		}

		public StackedBarScaleType GetScaleType()
		{
			return scaleType;
		}

		public void SetScaleType(StackedBarScaleType value)
		{
			scaleType = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
		}

		public StackedBarFloorDisplayType GetFloorDisplayType()
		{
			return floorDisplayType;
		}

		public void SetFloorDisplayType(StackedBarFloorDisplayType value)
		{
			floorDisplayType = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
		}

		/// <summary>
		/// Gets the source for the contents of the stacked bar
		/// </summary>
		public StackedBarType GetBarType()
		{
			return barType;
		}

		/// <summary>
		/// Sets the source for the contents of the stacked bar
		/// </summary>
		public void SetBarType(StackedBarType value)
		{
			barType = value;
			OnPropertyChanged(BitmapFactory.TypeLabel());
		}

		/// <summary>
		/// Gets the name of the queue associated with the contents of this stacked bar
		/// </summary>
		public string GetQueueName()
		{
			return queueBinder.BuildExpressionText();
		}

		/// <summary>
		/// Sets the name of the queue associated with the contents of this stacked bar
		/// </summary>
		public void SetQueueName(string value)
		{
			queueBinder.SetExpressionText(value);
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
			OnPropertyChanged(BitmapFactory.QueueNameLabel());
		}

		private void ResolveQueue()
		{
			if (queueBinder != null)
			{
				queueBinder.Resolve();
			}
		}

		/// <summary>
		/// Gets the name of the container associated with the contents of this stacked bar
		/// </summary>
		public string GetContainer()
		{
			return containerBinder.BuildExpressionText();
		}

		/// <summary>
		/// Sets the name of the container associated with the contents of this stacked bar
		/// </summary>
		public void SetContainer(string value)
		{
			// Works like SetQueueName, but for the container binder that UpdateGraphics uses when
			// the bar type is Container.
			containerBinder.SetExpressionText(value);
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
			OnPropertyChanged(BitmapFactory.ContainerLabel());
		}

		private void ResolveContainer()
		{
			if (containerBinder != null)
			{
				containerBinder.Resolve();
			}
		}

		/// <summary>
		/// Gets the storage bin from which the contents of this stacked bar is taken
		/// </summary>
		public string GetStorageBin()
		{
			return storageBinBinder.BuildExpressionText();
		}

		/// <summary>
		/// Sets the storage bin from which the contents of this stacked bar is taken
		/// </summary>
		public void SetStorageBin(string value)
		{
			// Works like SetQueueName, for the storage bin binder used when the bar type is
			// StorageBin.
			storageBinBinder.SetExpressionText(value);
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
			OnPropertyChanged(BitmapFactory.StorageBinLabel());
		}

		private void ResolveStorageBin()
		{
			storageBinBinder?.Resolve();
		}

		/// <summary>
		/// Gets the storage area from which the contents of this stacked bar is taken
		/// </summary>
		public string GetStorageArea()
		{
			return storageAreaBinder.BuildExpressionText();
		}

		/// <summary>
		/// Sets the storage area from which the contents of this stacked bar is taken
		/// </summary>
		public void SetStorageArea(string value)
		{
			// Works like SetQueueName, for the storage area binder used when the bar type is
			// StorageArea.
			storageAreaBinder.SetExpressionText(value);
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
			OnPropertyChanged(BitmapFactory.StorageAreaLabel());
		}

		private void ResolveStorageArea()
		{
			storageAreaBinder?.Resolve();
		}

		/// <summary>
		/// Gets the expression used to compute the contents of this stacked bar
		/// </summary>
		public string GetExpression()
		{
			// Returns the compiled expression's own text when compilation succeeded, so renames
			// made inside the compiled form show up. Otherwise it returns the raw text so invalid
			// input is not lost.
			if (expression != null)
			{
				return expression.ToString();
			}
			return expressionText;
		}

		/// <summary>
		/// Sets the expression used to compute the contents of this stacked bar
		/// </summary>
		public void SetExpression(string value)
		{
			// Recompiles on every call, even with the same text, so calling it again after an
			// attachment change rebinds the expression. The before and after validity flags let
			// the grid be notified when only validity changed. For example, if "x" compiled before
			// and now fails, textChanged is false and wasInvalid is false, but expression is null,
			// so the event fires and the error appears.
			bool wasInvalid = expression == null;
			bool textChanged = expressionText != value;
			expressionText = value;
			expressionErrorText = null;
			FacilityModel model = ((ObjectHost)Context).GetFacilityModel();
			// When attached, names are looked up in the attached object's definition rather than
			// in the facility model.
			if (GetAttachedTarget() != null)
			{
				model = GetAttachedTarget().definition as FacilityModel;
			}
			// On failure this returns null and fills expressionErrorText, which the grid row
			// shows.
			expression = ExpressionCompiler.Compile(expressionText, model, false, false, true, out expressionErrorText);
			(Context as ObjectHost).RefreshDisplay(this);
			// The condition reads: text differs, or the expression became valid, or it became
			// invalid. Re-applying unchanged text that stays valid raises nothing.
			if (textChanged || (expression != null && wasInvalid) || (expression == null && !wasInvalid))
			{
				OnPropertyChanged(BitmapFactory.ExpressionLabel());
			}
		}

		/// <summary>
		/// Gets the expression used to compute the total contents of this stacked bar
		/// </summary>
		public string GetTotalExpression()
		{
			if (totalExpression != null)
			{
				return totalExpression.ToString();
			}
			return totalExpressionText;
		}

		/// <summary>
		/// Sets the expression used to compute the total contents of this stacked bar
		/// </summary>
		public void SetTotalExpression(string value)
		{
			// Same compile and notify pattern as SetExpression, applied to the total expression
			// and its own error text.
			bool wasInvalid = totalExpression == null;
			bool textChanged = totalExpressionText != value;
			totalExpressionText = value;
			totalExpressionErrorText = null;
			FacilityModel model = ((ObjectHost)Context).GetFacilityModel();
			if (GetAttachedTarget() != null)
			{
				model = GetAttachedTarget().definition as FacilityModel;
			}
			totalExpression = ExpressionCompiler.Compile(totalExpressionText, model, false, false, true, out totalExpressionErrorText);
			(Context as ObjectHost).RefreshDisplay(this);
			if (textChanged || (totalExpression != null && wasInvalid) || (totalExpression == null && !wasInvalid))
			{
				OnPropertyChanged(BitmapFactory.TotalExpressionLabel());
			}
		}

		/// <summary>
		/// Builds a new display instance for each call. Each instance owns its own scene bar until
		/// DestroyGraphics.
		/// </summary>
		public override IDisplayInstance CreateDisplayInstance(IModelScene scene, AgentPopulations.ChangeKind view, DisplayRole role, Vector3 offset)
		{
			return new StackedBarDisplayInstance(this, scene, view, offset);
		}

		protected override string XmlElementName => ElementTag;

		/// <summary>
		/// Type is always written. After that, only the source attribute matching the current type
		/// is written, and blank or whitespace values are skipped. For example, a Container bar
		/// with an empty container name writes Type plus any non-default display settings and
		/// nothing else.
		/// </summary>
		protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			base.WriteAttributesToXml(writer, modelWriter);
			if (GetShape() != DefaultShape)
			{
				XmlHelper.WriteAttribute(writer, "Shape", GetShape());
			}
			if (GetScaleType() != DefaultScaleType)
			{
				XmlHelper.WriteAttribute(writer, "ScaleType", GetScaleType());
			}
			if (GetFloorDisplayType() != DefaultFloorDisplayType)
			{
				XmlHelper.WriteAttribute(writer, "FloorDisplayType", GetFloorDisplayType());
			}
			XmlHelper.WriteAttribute(writer, "Type", GetBarType());
			// The Queue branch also saves Expression, because in queue mode that expression gives
			// each queued item's amount.
			if (GetBarType() == StackedBarType.Queue)
			{
				if (!string.IsNullOrWhiteSpace(GetExpression()))
				{
					XmlHelper.WriteStringAttribute(writer, "Expression", GetExpression());
				}
				if (!string.IsNullOrWhiteSpace(GetQueueName()))
				{
					XmlHelper.WriteStringAttribute(writer, "QueueName", GetQueueName());
				}
			}
			else if (GetBarType() == StackedBarType.Container)
			{
				if (!string.IsNullOrWhiteSpace(GetContainer()))
				{
					XmlHelper.WriteStringAttribute(writer, "Container", GetContainer());
				}
			}
			else if (GetBarType() == StackedBarType.StorageBin)
			{
				if (!string.IsNullOrWhiteSpace(GetStorageBin()))
				{
					XmlHelper.WriteStringAttribute(writer, "StorageBin", GetStorageBin());
				}
			}
			else if (GetBarType() == StackedBarType.StorageArea && !string.IsNullOrWhiteSpace(GetStorageArea()))
			{
				XmlHelper.WriteStringAttribute(writer, "StorageArea", GetStorageArea());
			}
			// TotalExpression is saved only for the two types whose capacity comes from it. For
			// the other types the capacity comes from the source itself.
			if ((GetBarType() == StackedBarType.Queue || GetBarType() == StackedBarType.Expressions) && !string.IsNullOrWhiteSpace(GetTotalExpression()))
			{
				XmlHelper.WriteStringAttribute(writer, "TotalExpression", GetTotalExpression());
			}
		}

		/// <summary>
		/// Rows are written only in Expressions mode. Rows kept in memory while another type is
		/// selected are not saved.
		/// </summary>
		protected override void WriteBodyToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			base.WriteBodyToXml(writer, modelWriter);
			if (GetBarType() == StackedBarType.Expressions && GetExpressionValues().Count > 0)
			{
				writer.WriteStartElement("ExpressionValues");
				foreach (ExpressionValueRow item in GetExpressionValues())
				{
					item.WriteToXml(writer);
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Order matters here. Type must be set before the branches below, because they test
		/// GetBarType to decide which source attribute to read.
		/// </summary>
		protected override void ReadAttributesFromXml(XmlReader reader, ModelReader modelReader)
		{
			base.ReadAttributesFromXml(reader, modelReader);
			// The values pass through the public setters, so each one sends its graphics
			// notification as it is loaded.
			XmlHelper.ReadAttribute<StackedBarShape>(reader, "Shape", SetShape);
			XmlHelper.ReadAttribute<StackedBarScaleType>(reader, "ScaleType", SetScaleType);
			XmlHelper.ReadAttribute<StackedBarFloorDisplayType>(reader, "FloorDisplayType", SetFloorDisplayType);
			// Resets the field directly, so a file with no Type attribute loads as a Queue bar.
			barType = StackedBarType.Queue;
			XmlHelper.ReadAttribute<StackedBarType>(reader, "Type", SetBarType);
			if (GetBarType() == StackedBarType.Queue)
			{
				// SetExpression compiles immediately, against whatever attachment the bar has at
				// load time.
				XmlHelper.ReadAttribute(reader, "Expression", SetExpression);
				XmlHelper.ReadAttribute(reader, "QueueName", SetQueueName);
			}
			else if (GetBarType() == StackedBarType.Container)
			{
				XmlHelper.ReadAttribute(reader, "Container", SetContainer);
			}
			else if (GetBarType() == StackedBarType.StorageBin)
			{
				XmlHelper.ReadAttribute(reader, "StorageBin", SetStorageBin);
			}
			else if (GetBarType() == StackedBarType.StorageArea)
			{
				XmlHelper.ReadAttribute(reader, "StorageArea", SetStorageArea);
			}
			if (GetBarType() == StackedBarType.Queue || GetBarType() == StackedBarType.Expressions)
			{
				XmlHelper.ReadAttribute(reader, "TotalExpression", SetTotalExpression);
			}
		}

		/// <summary>
		/// The base class gets the first chance at each body element. Only elements it does not
		/// consume are tried as the ExpressionValues block.
		/// </summary>
		protected override bool ReadBodyFromXml(XmlReader reader, ModelReader modelReader)
		{
			if (base.ReadBodyFromXml(reader, modelReader))
			{
				return true;
			}
			// ExpressionValueRow.ReadFromXmlReader appends each row it creates to this bar's list,
			// so rows come back in file order.
			return XmlHelper.ReadElements(reader, "ExpressionValues", null, (XmlReader childReader) => ExpressionValueRow.ReadFromXmlReader(reader, this) != null);
		}

		/// <summary>
		/// Indicates that this object is listed in the animation export process.
		/// </summary>
		public bool IsAnimated => true;

		public string GetGridObjectClassName()
		{
			return BitmapFactory.StackedBarClassName();
		}

		public string GetGridObjectDescription()
		{
			return BitmapFactory.StackedBarDescription();
		}

		/// <summary>
		/// Combines the queue name and expression text, for example "Buffer : Entity.Size". For
		/// non-queue bars both parts may be empty, giving " : ".
		/// </summary>
		public string GetGridObjectInstanceName()
		{
			return GetQueueName() + " : " + GetExpression();
		}

		/// <summary>
		/// Gets the property grid rows shown in the Properties window when this element is selected.
		/// </summary>
		public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext gridContext)
		{
			PropertyGridItem category = items.AddCategory(ResourceStrings.GeneralCategory());
			// The attachment row appears only while attached and is read-only, because the
			// attachment is set through AttachedObject and cannot be edited here.
			if (GetAttachedTarget() != null)
			{
				PropertyGridItem attachedItem = new PropertyGridItem(BitmapFactory.AttachedLabel(), category, GetAttachedTarget().InstanceName, null, PropertyGridFeel.edit, BitmapFactory.AttachedDescription(), new GridPropertyBase<string>(() => GetAttachedTarget().InstanceName, null, null, null, null, null, null, null, null));
				attachedItem.SetReadOnly(true);
				items.Add(attachedItem);
			}
			// The choices are the enum's member names, so adding a StackedBarType member adds a
			// grid choice.
			items.Add(new PropertyGridItem(BitmapFactory.TypeLabel(), category, GetBarType(), StackedBarType.Container, PropertyGridFeel.list, BitmapFactory.TypeDescription(), new GridPropertyBase<StackedBarType>(GetBarType, SetBarType, () => Enum.GetNames(typeof(StackedBarType)).ToList().ToArray())));
			// The value is only a row count with an empty setter. The factory delegate supplies an
			// ExpressionValueCollection over the live row list for editing.
			items.Add(new PropertyGridItem(BitmapFactory.ExpressionValuesLabel(), category, GetExpressionValuesSummary(), GetExpressionValuesSummary(), PropertyGridFeel.button, BitmapFactory.ExpressionValuesDescription(), new GridPropertyBase<string>(GetExpressionValuesSummary, (string value) => { }, null, null, null, () => GetBarType() == StackedBarType.Expressions, null, () => new ExpressionValueCollection(this), null)));
			items.Add(new PropertyGridItem(BitmapFactory.QueueNameLabel(), category, GetQueueName(), string.Empty, PropertyGridFeel.editlist, BitmapFactory.QueueNameDescription(), new GridPropertyBase<string>(GetQueueName, SetQueueName, null, () => queueBinder.GetPossibleValues(), () => queueBinder.GetErrorText(), () => GetBarType() == StackedBarType.Queue, null, null, null)));
			items.Add(new PropertyGridItem(BitmapFactory.ExpressionLabel(), category, GetExpression(), string.Empty, PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, BitmapFactory.ExpressionDescription(), new GridPropertyBase<string>(GetExpression, SetExpression, null, null, () => expressionErrorText, () => GetBarType() == StackedBarType.Queue, null, null, null)));
			items.Add(new PropertyGridItem(BitmapFactory.TotalExpressionLabel(), category, GetTotalExpression(), string.Empty, PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, BitmapFactory.TotalExpressionDescription(), new GridPropertyBase<string>(GetTotalExpression, SetTotalExpression, null, null, () => totalExpressionErrorText, () => GetBarType() == StackedBarType.Queue || GetBarType() == StackedBarType.Expressions, null, null, null)));
			items.Add(new PropertyGridItem(BitmapFactory.ContainerLabel(), category, GetContainer(), string.Empty, PropertyGridFeel.editlist, BitmapFactory.ContainerDescription(), new GridPropertyBase<string>(GetContainer, SetContainer, null, () => containerBinder.GetPossibleValues(), () => containerBinder.GetErrorText(), () => GetBarType() == StackedBarType.Container, null, null, null)));
			items.Add(new PropertyGridItem(BitmapFactory.StorageBinLabel(), category, GetStorageBin(), string.Empty, PropertyGridFeel.editlist, BitmapFactory.StorageBinDescription(), new GridPropertyBase<string>(GetStorageBin, SetStorageBin, null, () => storageBinBinder.GetPossibleValues(), () => storageBinBinder.GetErrorText(), () => GetBarType() == StackedBarType.StorageBin, null, null, null)));
			items.Add(new PropertyGridItem(BitmapFactory.StorageAreaLabel(), category, GetStorageArea(), string.Empty, PropertyGridFeel.editlist, BitmapFactory.StorageAreaDescription(), new GridPropertyBase<string>(GetStorageArea, SetStorageArea, null, () => storageAreaBinder.GetPossibleValues(), () => storageAreaBinder.GetErrorText(), () => GetBarType() == StackedBarType.StorageArea, null, null, null)));
			return items;
		}

		public AttachedObjectType GetAttachedTarget()
		{
			return attachedTarget;
		}

		/// <summary>
		/// Only re-roots the four binders and does not recompile anything. The AttachedObject
		/// setter follows this with RefreshReferences so expressions and binders pick up the new
		/// root.
		/// </summary>
		public void SetAttachedObject(AttachedObjectType value)
		{
			attachedTarget = value;
			if (attachedTarget == null)
			{
				queueBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
				containerBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
				storageBinBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
				storageAreaBinder.SetRootObject((context as ObjectHost).GetFacilityModel());
				return;
			}
			queueBinder.SetRootNode(attachedTarget);
			containerBinder.SetRootNode(attachedTarget);
			storageBinBinder.SetRootNode(attachedTarget);
			storageAreaBinder.SetRootNode(attachedTarget);
		}

		/// <summary>
		/// Creates a copy of this stacked bar that is attached to the given object.
		/// </summary>
		/// <param name="host">The host that creates the new element.</param>
		/// <param name="target">The object the new element is attached to.</param>
		/// <param name="offset">The offset applied to the new element.</param>
		/// <returns>The new element.</returns>
		public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType target, Vector3 offset)
		{
			StackedBarObject attached = host.CreateStackedBar(GetMinCorner(), GetMaxCorner(), false);
			attached.SetCenter(GetCenter());
			attached.SetAttachedObject(target);
			attached.SetBarType(GetBarType());
			attached.SetExpression(GetExpression());
			attached.SetScaleType(GetScaleType());
			attached.SetShape(GetShape());
			attached.SetFloorDisplayType(GetFloorDisplayType());
			attached.SetQueueName(GetQueueName());
			attached.SetContainer(GetContainer());
			attached.SetStorageBin(GetStorageBin());
			attached.SetStorageArea(GetStorageArea());
			attached.Rotation = Rotation;
			foreach (ExpressionValueRow item in GetExpressionValues())
			{
				// Each row is created with the copy as its owner, so its compile and notifications
				// go through the copy's context and attachment.
				List<ExpressionValueRow> list = attached.GetExpressionValues();
				ExpressionValueRow row = new ExpressionValueRow(attached);
				row.SetExpressionText(item.GetExpressionText());
				row.SetColor(item.GetColor());
				list.Add(row);
			}
			attached.SetTotalExpression(GetTotalExpression());
			CopyRotationSettingsTo(attached);
			attached.Offset(offset, SymbolAlignment.Relative);
			return attached;
		}

		public bool IsAttached => GetAttachedTarget() != null;

		/// <summary>
		/// The setter re-roots the binders and then refreshes under the update lock, so every
		/// expression row recompiles against the new root.
		/// </summary>
		public AttachedObjectType AttachedObject
		{
			get
			{
				return GetAttachedTarget();
			}
			set
			{
				SetAttachedObject(value);
				RefreshReferences(true);
			}
		}

		/// <summary>
		/// Re-applies the main and total expression texts to recompile them, resolves every binder,
		/// then recompiles the rows. With the lock held, each row recompiles even when its text is
		/// unchanged. Without it, a row recompiles only if its previous compile failed.
		/// </summary>
		private void RefreshReferences(bool useUpdateLock = false)
		{
			// When no lock is wanted the using statement gets null, which C# allows: nothing is
			// disposed at the end.
			using (useUpdateLock ? (IDisposable)updateLock.Acquire() : null)
			{
				SetExpression(GetExpression());
				SetTotalExpression(GetTotalExpression());
				ResolveQueue();
				ResolveContainer();
				ResolveStorageBin();
				ResolveStorageArea();
				foreach (ExpressionValueRow item in GetExpressionValues())
				{
					item.RefreshExpression();
				}
			}
		}

		/// <summary>
		/// Gets the expression value rows of the stacked bar.
		/// </summary>
		public List<ExpressionValueRow> GetExpressionValues()
		{
			if (expressionValues == null)
			{
				expressionValues = new List<ExpressionValueRow>();
			}
			return expressionValues;
		}

		/// <summary>
		/// Gets the read-only text that shows the number of rows in the expression values list.
		/// </summary>
		private string GetExpressionValuesSummary()
		{
			// For example, three rows display as "3 Rows".
			return $"{GetExpressionValues().Count} Rows";
		}

		/// <summary>
		/// Refreshes this stacked bar.
		/// </summary>
		/// <param name="kind">the refresh behavior.</param>
		public void Refresh(ReferenceKind kind)
		{
			// Only indirect refreshes take the update lock, so only they force rows with unchanged
			// text to recompile.
			RefreshReferences(kind == ReferenceKind.Indirect);
		}

		/// <summary>
		/// Calls the passed action for each expression that this stacked bar contains.
		/// </summary>
		/// <param name="action">an action.</param>
		private void ForEachListener(Action<IParentObjectListener> action)
		{
			if (expression != null)
			{
				action(ReferenceListenerFactory.Create(expression, delegate (PropertyGrid.ChangeKind change)
				{
					if (change == PropertyGrid.ChangeKind.Added || change == PropertyGrid.ChangeKind.Deleted)
					{
						RefreshReferences(true);
					}
					else if (change == PropertyGrid.ChangeKind.Renamed)
					{
						// After a rename, GetExpression returns the compiled expression's updated
						// text, so storing it keeps expressionText in step.
						expressionText = GetExpression();
						OnPropertyChanged(BitmapFactory.ValueLabel());
					}
				}, null));
			}
			if (totalExpression != null)
			{
				action(ReferenceListenerFactory.Create(totalExpression, delegate (PropertyGrid.ChangeKind change)
				{
					if (change == PropertyGrid.ChangeKind.Added || change == PropertyGrid.ChangeKind.Deleted)
					{
						RefreshReferences(true);
					}
					else if (change == PropertyGrid.ChangeKind.Renamed)
					{
						totalExpressionText = GetTotalExpression();
						OnPropertyChanged(BitmapFactory.TotalExpressionLabel());
					}
				}, null));
			}
			using List<ExpressionValueRow>.Enumerator enumerator = GetExpressionValues().GetEnumerator();
			while (enumerator.MoveNext())
			{
				ExpressionValueRow row = enumerator.Current;
				if (row.GetExpression() != null)
				{
					action(ReferenceListenerFactory.Create(row.GetExpression(), delegate (PropertyGrid.ChangeKind change)
					{
						if (change == PropertyGrid.ChangeKind.Added || change == PropertyGrid.ChangeKind.Deleted)
						{
							RefreshReferences(true);
						}
						else if (change == PropertyGrid.ChangeKind.Renamed)
						{
							// GetExpressionText returns the renamed compiled text, which now
							// differs from the stored raw text, so the row recompiles and sends a
							// graphics notification.
							row.SetExpressionText(row.GetExpressionText());
							OnPropertyChanged(BitmapFactory.ExpressionValuesLabel());
						}
					}, null));
				}
			}
		}

		/// <summary>
		/// This and the following UpdateFor methods forward the notification unchanged to the
		/// listeners from ForEachListener. Expressions that failed to compile receive nothing.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectPropertyChange(property, change);
			});
		}

		public void UpdateForParentObjectStateChange(StateVariable2 state, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectStateChange(state, change);
			});
		}

		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectEventChange(eventDefinition, change);
			});
		}

		public void UpdateForParentObjectMemberElementChange(Element member, PropertyGrid.ChangeKind change)
		{
			// Deleting the attached object triggers a refresh first. The listeners built
			// afterwards therefore wrap the recompiled expressions.
			if (member == GetAttachedTarget() && change == PropertyGrid.ChangeKind.Deleted)
			{
				RefreshReferences(true);
			}
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectMemberElementChange(member, change);
			});
		}

		public void UpdateForParentObjectListChange(ListDefinition list, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectListChange(list, change);
			});
		}

		public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow tuple, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectListTupleChange(list, tuple, change);
			});
		}

		public void UpdateForParentObjectTableChange(Table2 table, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTableChange(table, change);
			});
		}

		public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTableColumnChange(table, column, change);
			});
		}

		public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow key, PropertyInstance keyColumn, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTableKeyChange(table, key, keyColumn, change);
			});
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule workSchedule, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectWorkScheduleChange(workSchedule, change);
			});
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectDayPatternChange(dayPattern, change);
			});
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 changeoverMatrix, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectChangeoverMatrixChange(changeoverMatrix, change);
			});
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectLookupTableChange(lookupTable, change);
			});
		}

		public void UpdateForParentObjectRateTableChange(RateTable rateTable, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectRateTableChange(rateTable, change);
			});
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModel, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectNeuralNetworkModelChange(neuralNetworkModel, change);
			});
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, change);
			});
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel libraryDefinition, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, change);
			});
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTransferPointChange(transferPoint, change);
			});
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem expressionFunction, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectExpressionFunctionChange(expressionFunction, change);
			});
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 inputParameter, PropertyGrid.ChangeKind change)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentObjectInputParameterChange(inputParameter, change);
			});
		}

		/// <summary>
		/// Called when the parent object has an element function with a duplicate function name.
		/// </summary>
		/// <param name="name">the element function name.</param>
		public void UpdateForParentElementFunctionHasDuplicateName(string name)
		{
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.UpdateForParentElementFunctionHasDuplicateName(name);
			});
		}

		/// <summary>
		/// Called by the parent object to collect the list of referenced objects.
		/// </summary>
		/// <param name="references">A collection to add to.</param>
		public void CollectReferencedObjects(IReferenceCollector references)
		{
			// Only compiled expressions report references. Binder targets and uncompiled text add
			// nothing here.
			ForEachListener(delegate (IParentObjectListener listener)
			{
				listener.CollectReferencedObjects(references);
			});
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Draws one owner bar in one scene. It keeps the scene bar and its own offset, and
		/// recomputes all data from the owner on each update.
		/// </summary>
		private class StackedBarDisplayInstance : IDisplayInstance
		{
			private readonly StackedBarObject owner;

			private IDisplayStackedBar stackedBar;

			private Vector3 offset;

			/// <summary>
			/// The initial update passes no run space, so the bar starts with the empty design-time
			/// size from the end of UpdateGraphics.
			/// </summary>
			public StackedBarDisplayInstance(StackedBarObject owner, IModelScene scene, AgentPopulations.ChangeKind view, Vector3 offset)
			{
				this.owner = owner;
				Offset = offset;
				stackedBar = scene.CreateStatusStackedBar();
				stackedBar.Object = this.owner;
				UpdateGraphics(DisplayGroupKind.Static, scene, view, Vector3.UNIT_SCALE, null, null, null);
			}

			/// <summary>
			/// Returns 0 when there is no evaluator or when evaluation raises an expression or
			/// runtime exception. Such failures become a warning reported against reportContext.
			/// The expression itself is evaluated with target as the object, which is an individual
			/// queue item in queue mode.
			/// </summary>
			private static double EvaluateExpression(IExpressionEvaluator evaluator, string expressionText, ObjectRunSpace target, ObjectRunSpace reportContext)
			{
				double value = 0.0;
				if (evaluator != null)
				{
					try
					{
						value = (double)evaluator.GetExpressionValue(new RunSpaceContext(target, null, null), target, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, new ThrowingErrorSink());
					}
					catch (ExpressionException ex)
					{
						WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), expressionText, reportContext);
						value = 0.0;
					}
					catch (DorvetecRuntimeException ex)
					{
						WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), expressionText, reportContext);
						value = 0.0;
					}
				}
				return value;
			}

			/// <summary>
			/// Position, size parameters and decorations are applied on every update. Live data is
			/// computed only when a run space is given and the bar has a source. Otherwise the bar
			/// gets the empty placeholder size.
			/// </summary>
			public void UpdateGraphics(DisplayGroupKind group, IModelScene scene, AgentPopulations.ChangeKind view, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
			{
				// After DestroyGraphics the bar reference is null, so later updates do nothing.
				if (stackedBar == null)
				{
					return;
				}
				// The instance offset is added to the per-run-space offset of the owner. The
				// result is divided by the scale so that the parent transform's scaling yields the
				// owner's true position and size.
				Vector3 location = Offset + LocationExtensions.GetOffset(owner, runSpace);
				stackedBar.MoveTo((owner.GetCenter() + location) / scale);
				stackedBar.SetParameters(owner.GetWidth() / scale.x, owner.GetLength() / scale.z, owner.Rotation, owner.GetShape(), owner.GetScaleType(), owner.GetFloorDisplayType());
				owner.ApplyDecorations(stackedBar, scene);
				if (runSpace != null)
				{
					// Container, storage and Expressions bars always take the live path. A Queue
					// bar takes it only if its main or total expression compiled; otherwise it
					// falls through to the placeholder.
					if (owner.GetBarType() == StackedBarType.Container || owner.GetBarType() == StackedBarType.StorageBin || owner.GetBarType() == StackedBarType.StorageArea || owner.expression != null || owner.totalExpression != null || owner.GetBarType() == StackedBarType.Expressions)
					{
						// For an attached bar, binders and expressions are evaluated in the
						// attached element's run space rather than the given one.
						if (owner.AttachedObject != null)
						{
							runSpace = ((Element)owner.AttachedObject).GetRunSpace(runSpace) as ObjectRunSpace;
						}
						// An unresolved binder for the selected type, or a view without a host,
						// clears the bar with a total of 0. Expressions mode has no binder and is
						// not checked here.
						if ((owner.GetBarType() == StackedBarType.Queue && !owner.queueBinder.HasResolvedTarget()) || (owner.GetBarType() == StackedBarType.Container && !owner.containerBinder.HasResolvedTarget()) || (owner.GetBarType() == StackedBarType.StorageBin && !owner.storageBinBinder.HasResolvedTarget()) || (owner.GetBarType() == StackedBarType.StorageArea && !owner.storageAreaBinder.HasResolvedTarget()) || view == null || view.Host == null)
						{
							stackedBar.SetData(null, 0.0);
							return;
						}
						Entity2 queueContents = null;
						ContainerRunSpace container = null;
						StorageRunSpaceBase storageBin = null;
						StorageGroup storageArea = null;
						if (owner.GetBarType() == StackedBarType.Queue)
						{
							ElementRunSpace queueOwner = null;
							// Evaluation is skipped for an unattached bar whose binder reference
							// is of the AssociatedObject element type, leaving the owner null and
							// the bar without data.
							if (owner.GetAttachedTarget() != null || owner.queueBinder.GetEvalState().GetElementType() != Dorvetec.ElementType.AssociatedObject)
							{
								try
								{
									queueOwner = owner.queueBinder.EvaluateFor(runSpace);
								}
								catch (ExpressionException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.queueBinder.BuildExpressionText(), runSpace);
								}
								catch (DorvetecRuntimeException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.queueBinder.BuildExpressionText(), runSpace);
								}
							}
							if (queueOwner != null)
							{
								// The resolved queue definition's IntegerValue indexes the owner's
								// state run spaces. A slot that is not an Entity2 gives null
								// contents.
								queueContents = queueOwner.StateRunSpaces[((QueueDefinitionBase)owner.queueBinder.GetResolvedTarget()).IntegerValue] as Entity2;
							}
						}
						else if (owner.GetBarType() == StackedBarType.Container)
						{
							if (owner.GetAttachedTarget() != null || owner.containerBinder.GetEvalState().GetElementType() != Dorvetec.ElementType.AssociatedObject)
							{
								try
								{
									container = owner.containerBinder.EvaluateFor(runSpace) as ContainerRunSpace;
								}
								catch (ExpressionException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.containerBinder.BuildExpressionText(), runSpace);
								}
								catch (DorvetecRuntimeException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.containerBinder.BuildExpressionText(), runSpace);
								}
							}
							if (container != null)
							{
								// A container's content queue takes the same per-item path as a
								// queue's contents below.
								queueContents = container.ContentQueue();
							}
						}
						else if (owner.GetBarType() == StackedBarType.StorageBin)
						{
							if (owner.GetAttachedTarget() != null || owner.storageBinBinder.GetEvalState().GetElementType() != Dorvetec.ElementType.AssociatedObject)
							{
								try
								{
									storageBin = owner.storageBinBinder.EvaluateFor(runSpace) as StorageRunSpaceBase;
								}
								catch (ExpressionException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.storageBinBinder.BuildExpressionText(), runSpace);
								}
								catch (DorvetecRuntimeException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.storageBinBinder.BuildExpressionText(), runSpace);
								}
							}
						}
						else if (owner.GetBarType() == StackedBarType.StorageArea)
						{
							if (owner.GetAttachedTarget() != null || owner.storageAreaBinder.GetEvalState().GetElementType() != Dorvetec.ElementType.AssociatedObject)
							{
								try
								{
									storageArea = owner.storageAreaBinder.EvaluateFor(runSpace) as StorageGroup;
								}
								catch (ExpressionException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.storageAreaBinder.BuildExpressionText(), runSpace);
								}
								catch (DorvetecRuntimeException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.storageAreaBinder.BuildExpressionText(), runSpace);
								}
							}
						}
						// Set only when the secondary capacity is finite and the primary capacity
						// is infinite. In that case both the item amounts and the total use the
						// secondary measures. For example, primary ∞ and secondary 100 give a
						// total of 100, with amounts from GetStartingCost.
						bool useMinimumTime = false;
						if (container != null && !double.IsInfinity(container.SecondaryCapacity().GetValue()) && double.IsInfinity(container.PrimaryCapacity().GetValue()))
						{
							useMinimumTime = true;
						}
						// The product of the three scale components. With scale (2, 2, 2), an
						// amount of 8 becomes a fraction of 1.
						double volumeDivisor = scale.x * scale.y * scale.z;
						MaterialFraction[] fractions = null;
						double total = 0.0;
						if (queueContents != null)
						{
							// One fraction per inserted object, in list order, which sets the
							// layer order passed to the bar.
							List<ObjectRunSpace> list = new List<ObjectRunSpace>();
							queueContents.AddInsertedObjectsToList(list);
							fractions = list.Select(delegate (ObjectRunSpace entity)
							{
								double amount = 0.0;
								IMaterial material = null;
								if (owner.GetBarType() == StackedBarType.Container)
								{
									TravelingEntity traveler = entity as TravelingEntity;
									if (traveler != null)
									{
										// Objects that are not TravelingEntity keep an amount of 0
										// and are removed by the positive-fraction filter below.
										amount = useMinimumTime ? traveler.GetStartingCost().GetValue() : traveler.GetRunSpaceOwner().GetValue();
									}
								}
								else if (owner.GetBarType() == StackedBarType.Queue)
								{
									amount = EvaluateExpression(owner.expression, owner.GetExpression(), entity, runSpace);
								}
								// The material comes from the chart settings' symbol when settings
								// exist, otherwise from the object view's symbol set. If neither
								// applies, the material stays null.
								AttachedObjectType definition = entity.Definition as AttachedObjectType;
								ChartSettings settings = ObjectView.FindObjectNode(definition);
								if (settings != null)
								{
									IStaticSymbol symbol = settings.GetSymbolFor(entity, entity.CurrentParentObjectRunSpace, view as ObjectView).Symbol;
									if (symbol != null && symbol.Material != null)
									{
										material = symbol.Material.GetMaterial(scene.MaterialProvider);
									}
								}
								else
								{
									ObjectView objectView = ObjectView.FromObject(definition);
									if (objectView != null)
									{
										MaterialBase symbolSet = objectView.GetSymbolSetFor(entity);
										if (symbolSet != null)
										{
											material = symbolSet.GetMaterial(scene.MaterialProvider);
										}
									}
								}
								return new MaterialFraction
								{
									Fraction = amount / volumeDivisor,
									Material = material
								};
							}).ToArray();
						}
						else if (owner.GetBarType() == StackedBarType.StorageBin && storageBin != null)
						{
							// Each (amount, colour) pair in the snapshot becomes one layer.
							// Colours map to shared materials through ColorMaterial.GetOrCreate in
							// the bar's model context.
							fractions = storageBin.GetRankingSnapshot().Select(delegate ((double, System.Drawing.Color) level)
							{
								ModelContext modelContext = owner.Context.GetModelContext();
								double amount = level.Item1;
								IMaterial material = ColorMaterial.GetOrCreate(level.Item2, modelContext).GetMaterial(scene.MaterialProvider);
								return new MaterialFraction
								{
									Fraction = amount / volumeDivisor,
									Material = material
								};
							}).ToArray();
						}
						else if (owner.GetBarType() == StackedBarType.StorageArea && storageArea != null)
						{
							// Same mapping as the storage bin branch, using the storage area's
							// level colours.
							fractions = storageArea.GetLevelColors().Select(delegate ((double, System.Drawing.Color) level)
							{
								ModelContext modelContext = owner.Context.GetModelContext();
								double amount = level.Item1;
								IMaterial material = ColorMaterial.GetOrCreate(level.Item2, modelContext).GetMaterial(scene.MaterialProvider);
								return new MaterialFraction
								{
									Fraction = amount / volumeDivisor,
									Material = material
								};
							}).ToArray();
						}
						else if (owner.GetBarType() == StackedBarType.Expressions)
						{
							fractions = owner.GetExpressionValues().Select(delegate (ExpressionValueRow row)
							{
								// Each row is evaluated against the bar's run space itself, not
								// against individual items. Failures count as 0, and that row is
								// then filtered out.
								double amount = EvaluateExpression(row.GetExpression(), row.GetExpressionText(), runSpace, runSpace);
								ModelContext modelContext = owner.Context.GetModelContext();
								IMaterial material = ColorMaterial.GetOrCreate(row.GetColor(), modelContext).GetMaterial(scene.MaterialProvider);
								return new MaterialFraction
								{
									Fraction = amount / volumeDivisor,
									Material = material
								};
							}).ToArray();
						}
						// The total stays infinite for storage bars, for a missing container, for
						// a missing total expression, and when evaluating the total throws.
						total = double.PositiveInfinity;
						if (owner.GetBarType() == StackedBarType.Container)
						{
							if (container != null)
							{
								total = (useMinimumTime ? container.SecondaryCapacity().GetValue() : container.PrimaryCapacity().GetValue());
							}
						}
						else if (owner.GetBarType() == StackedBarType.Queue || owner.GetBarType() == StackedBarType.Expressions)
						{
							if (owner.totalExpression != null)
							{
								try
								{
									total = (double)owner.totalExpression.GetExpressionValue(new RunSpaceContext(runSpace, null, null), runSpace, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, new ThrowingErrorSink());
								}
								catch (ExpressionException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.GetTotalExpression(), runSpace);
								}
								catch (DorvetecRuntimeException ex)
								{
									WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StackedBarClassName(), owner.GetTotalExpression(), runSpace);
								}
							}
						}
						// Layers with a zero or negative amount are dropped. Amounts [3, 0, −1]
						// leave only the first layer. Counting first avoids building a new array
						// when nothing needs removing.
						if (fractions != null && fractions.Count((MaterialFraction fraction) => fraction.Fraction <= 0.0) > 0)
						{
							fractions = fractions.Where((MaterialFraction fraction) => fraction.Fraction > 0.0).ToArray();
						}
						// When no source produced fractions, for example a queue owner that was
						// not found, SetData is not called and the bar keeps its previous data.
						if (fractions != null)
						{
							stackedBar.SetData(fractions, total);
						}
						return;
					}
				}
				// The placeholder is sized only for Container bars, from the larger footprint
				// side. With width 2 and length 4 the size is 4, giving 4 under None and 4·4·4·0.5
				// = 32 under Volume. Other scale types and bar types get 0.
				double emptySize = 0.0;
				if (owner.GetBarType() == StackedBarType.Container)
				{
					double size = Math.Max(owner.GetWidth(), owner.GetLength());
					switch (owner.GetScaleType())
					{
						case StackedBarScaleType.None:
							emptySize = size;
							break;
						case StackedBarScaleType.Volume:
							emptySize = size * size * size * 0.5;
							break;
					}
				}
				stackedBar.SetData(null, emptySize);
			}

			/// <summary>
			/// Destroys the underlying stacked bar display and clears the reference to it.
			/// </summary>
			public void DestroyGraphics(IDisplayTransform transform)
			{
				if (stackedBar != null)
				{
					if (transform != null)
					{
						transform.DestroyChild(stackedBar);
					}
					else
					{
						stackedBar.Destroy();
					}
					stackedBar = null;
				}
			}

			/// <summary>
			/// Yields the bar even after DestroyGraphics has set it to null.
			/// </summary>
			public IEnumerable<IDrawingElement> TopLevelDisplays
			{
				get
				{
					yield return stackedBar;
				}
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

			public IEnumerable<IDisplayInstance> ChildDisplays => null;

			public IDisplayContainer Source => owner;

			public IEnumerable<IMaterial> AppliedMaterials => null;
		}

		/// <summary>
		/// One layer of an Expressions bar. It compiles and notifies through its owner bar, so its
		/// compile target follows the owner's attachment.
		/// </summary>
		public class ExpressionValueRow : IGridObject
		{
			private const string ElementName = "ExpressionValue";

			/// <summary>
			/// Used for new rows and as the Colour grid row's default value.
			/// </summary>
			private static readonly System.Drawing.Color DefaultColor = System.Drawing.Color.Green;

			private StackedBarObject owner;

			private string expressionText;

			private IExpressionEvaluator expression;

			private string expressionErrorText;

			private System.Drawing.Color color = DefaultColor;

			public ExpressionValueRow(StackedBarObject owner)
			{
				this.owner = owner;
			}

			public string GetExpressionText()
			{
				if (expression != null)
				{
					return expression.ToString();
				}
				return expressionText;
			}

			/// <summary>
			/// Does nothing when the text is unchanged and already compiled, unless the owner's
			/// update lock is active. This lets a locked refresh force a recompile after a root
			/// change.
			/// </summary>
			public void SetExpressionText(string value)
			{
				if (expressionText != value || expression == null || owner.updateLock.IsActive())
				{
					bool wasInvalid = expression == null;
					bool textChanged = expressionText != value;
					expressionText = value;
					expressionErrorText = null;
					FacilityModel model = ((ObjectHost)owner.Context).GetFacilityModel();
					ReferenceStore references = null;
					// When attached, the row compiles against the attached definition, with the
					// facility model's definition registry passed as references. Unattached rows
					// pass null references.
					if (owner.GetAttachedTarget() != null)
					{
						model = owner.GetAttachedTarget().definition as FacilityModel;
						references = ((ObjectHost)owner.Context).GetFacilityModel().GetDefinitionRegistry();
					}
					expression = ExpressionCompiler.CompileWithReferences(expressionText, model, references, false, false, true, out expressionErrorText);
					(owner.Context as ObjectHost).RefreshDisplay(owner);
					if (expression != null)
					{
						// On success the stored text is replaced by the compiled text, so the
						// saved and shown text match the compiled form.
						expressionText = expression.ToString();
					}
					// A graphics notification is sent when the text changed or validity flipped in
					// either direction.
					if (textChanged || (expression == null && !wasInvalid) || (expression != null && wasInvalid))
					{
						owner.Context.NotifyChanged(owner, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
					}
				}
			}

			public System.Drawing.Color GetColor()
			{
				return color;
			}

			/// <summary>
			/// Always sends a graphics notification, even when the colour is unchanged.
			/// </summary>
			public void SetColor(System.Drawing.Color value)
			{
				color = value;
				owner.Context.NotifyChanged(owner, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
			}

			public string GetExpressionErrorText()
			{
				return expressionErrorText;
			}

			public IExpressionEvaluator GetExpression()
			{
				return expression;
			}

			/// <summary>
			/// Causes the expression to recompile.
			/// </summary>
			public void RefreshExpression()
			{
				SetExpressionText(expressionText);
			}

			public string GetGridObjectClassName()
			{
				return string.Empty;
			}

			public string GetGridObjectDescription()
			{
				return null;
			}

			public string GetGridObjectInstanceName()
			{
				return expressionText;
			}

			public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext gridContext)
			{
				PropertyGridItem category = items.AddCategory(ResourceStrings.GeneralCategory());
				items.Add(new PropertyGridItem(BitmapFactory.ValueLabel(), category, GetExpressionText(), string.Empty, PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, BitmapFactory.ValueDescription(), new GridPropertyBase<string>(GetExpressionText, SetExpressionText, null, null, () => expressionErrorText, null, null, null, null)));
				items.Add(new PropertyGridItem(BitmapFactory.ColorLabel(), category, GetColor(), DefaultColor, PropertyGridFeel.color, BitmapFactory.ColorDescription(), new GridPropertyBase<System.Drawing.Color>(GetColor, SetColor, null, null, null, null, null, null, null)));
				return items;
			}

			public override string ToString()
			{
				return expressionText;
			}

			/// <summary>
			/// The Expression attribute is omitted when empty. Colour is always written.
			/// </summary>
			internal void WriteToXml(XmlWriter writer)
			{
				writer.WriteStartElement(ElementName);
				if (!string.IsNullOrEmpty(GetExpressionText()))
				{
					XmlHelper.WriteExpressionAttribute(writer, "Expression", GetExpressionText());
				}
				XmlHelper.WriteAttribute(writer, "Color", GetColor());
				writer.WriteEndElement();
			}

			private void ReadFromXml(XmlReader reader)
			{
				// The expression is compiled as it is read, against the owner's attachment at load
				// time.
				XmlHelper.ReadElements(reader, ElementName, delegate (XmlReader elementReader)
				{
					SetExpressionText(elementReader.GetAttribute("Expression"));
					XmlHelper.ReadAttribute(reader, "Color", SetColor);
				}, null);
			}

			/// <summary>
			/// Returns null when the reader is not on an ExpressionValue element, which the
			/// caller's callback turns into false. The row is added to the owner's list before
			/// reading, so it is kept even if reading fills in nothing.
			/// </summary>
			internal static ExpressionValueRow ReadFromXmlReader(XmlReader reader, StackedBarObject owner)
			{
				if (reader.Name == ElementName)
				{
					ExpressionValueRow row = new ExpressionValueRow(owner);
					owner.GetExpressionValues().Add(row);
					row.ReadFromXml(reader);
					return row;
				}
				return null;
			}
		}

		/// <summary>
		/// Adapts the owner's live row list for the grid's collection editor. Each add, insert,
		/// remove or swap changes the bar immediately, then sends a graphics notification and
		/// raises the matching row event.
		/// </summary>
		private class ExpressionValueCollection : IObjectCollection, IEnumerable<IGridObject>, IEnumerable
		{
			private readonly StackedBarObject owner;

			private readonly List<ExpressionValueRow> rows;

			private event EventHandler DeletedHandlers;

			public event EventHandler<RowInsertedArgs> RowInserted;

			public event EventHandler<RowRemovedArgs> RowRemoved;

			public event EventHandler<RowsSwappedArgs> RowsSwapped;

			public ExpressionValueCollection(StackedBarObject owner)
			{
				this.owner = owner;
				rows = this.owner.GetExpressionValues();
			}

			public IGridObject AddNew()
			{
				// A new row has no expression and the default colour. It is appended, so its index
				// is Count − 1.
				ExpressionValueRow row = new ExpressionValueRow(owner);
				rows.Add(row);
				owner.Context.NotifyChanged(owner, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
				RowInserted?.Invoke(this, new RowInsertedArgs(row, rows.Count - 1));
				return row;
			}

			public object Insert(int index, IGridObject item, object state)
			{
				// List.Insert accepts indexes from 0 to Count and throws outside that range.
				rows.Insert(index, item as ExpressionValueRow);
				owner.Context.NotifyChanged(owner, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
				RowInserted?.Invoke(this, new RowInsertedArgs(item, index));
				return null;
			}

			public object Remove(IGridObject item, object state)
			{
				// List.Remove removes the first matching entry and does nothing if the item is
				// absent. The notifications below are raised either way.
				rows.Remove(item as ExpressionValueRow);
				owner.Context.NotifyChanged(owner, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
				RowRemoved?.Invoke(this, new RowRemovedArgs(item));
				return null;
			}

			public void Swap(int first, int second)
			{
				// Both indexes must be valid list positions. Swapping an index with itself leaves
				// the list unchanged but still notifies.
				ExpressionValueRow row = rows[first];
				rows[first] = rows[second];
				rows[second] = row;
				owner.Context.NotifyChanged(owner, AgentPopulations.ChangeKind.ObjectChangeKind.Graphics, true);
				RowsSwapped?.Invoke(this, new RowsSwappedArgs(first, second));
			}

			public object KeyObject => rows;

			/// <summary>
			/// Each subscription also registers OnContainerDeleted with the owner's context, which
			/// filters deletions down to this bar.
			/// </summary>
			public event EventHandler Deleted
			{
				add
				{
					owner.Context.AddDeletedHandler(OnContainerDeleted);
					DeletedHandlers += value;
				}
				remove
				{
					owner.Context.RemoveDeletedHandler(OnContainerDeleted);
					DeletedHandlers -= value;
				}
			}

			private void OnContainerDeleted(object sender, IDisplayContainer container)
			{
				// Other elements being deleted pass through without raising Deleted.
				if (container == owner)
				{
					DeletedHandlers?.Invoke(this, EventArgs.Empty);
				}
			}

			public int Count => rows.Count;

			/// <summary>
			/// Adds a " {0}" format placeholder after the row label.
			/// </summary>
			public string CollectionNameFormat => BitmapFactory.ExpressionValueLabel() + " {0}";

			/// <summary>
			/// The accessors keep no handlers, so subscribers to this event are never called.
			/// </summary>
			public event EventHandler CollectionNameChanged
			{
				add
				{
				}
				remove
				{
				}
			}

			public IGridObject this[int index] => rows[index];

			public void FinishEdits()
			{
			}

			public bool CanAdd => true;

			public bool CanRemove => true;

			/// <summary>
			/// A List of ExpressionValueRow can be enumerated as IGridObject through interface
			/// covariance, so no copy is made.
			/// </summary>
			public IEnumerator<IGridObject> GetEnumerator()
			{
				return ((IEnumerable<IGridObject>)rows).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return rows.GetEnumerator();
			}
		}
	}
}
