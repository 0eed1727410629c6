/*
 * Shows the value of an expression as a text label placed in the model, either standing alone or
 * copied onto another object. The expression text is compiled against the host facility model, or
 * against the attached object's definition when attached. The cached evaluator is rebuilt through
 * SetExpressionText whenever the text, the attachment or a referenced item changes. Parent-object
 * change notifications go to a listener built around the compiled evaluator, which calls
 * OnReferenceChanged back to recompile or to pick up renamed names. The nested display reads
 * colours, size and height from the label, evaluates the expression when a run space is given, and
 * falls back to an error text when evaluation fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using Dorvetec;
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
using App.ResourceLocations;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Displays;
using Engine;
using Parsing;
using Presentation;
using PropertyGrid;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Gauges
{
	/// <summary>
	/// Implements the grid, attachment and parent-listener interfaces so the same label can be
	/// edited in the property grid, copied onto another object, and kept in step with references
	/// that are renamed or removed.
	/// </summary>
	internal class StatusLabel : RotationAwareShape, IAnimatable, IGridObject, IAttachmentFactory, IAttachable, IParentObjectListener, INotifyPropertyChanged, IHeightful
	{
		/// <summary>
		/// When set, GetGridPropertyItemList marks every item in the returned list read-only,
		/// including items that were already in the list passed in.
		/// </summary>
		private bool readOnly;
		/// <summary>
		/// Packed ARGB value; colours equal to these defaults are not written to XML and are handed
		/// to the grid items as their default values.
		/// </summary>
		public const uint DefaultBackColorArgb = 4289374890U;
		private uint backColorArgb = 4289374890U;
		public const uint DefaultTextColorArgb = 4278190080U;
		private uint textColorArgb = 4278190080U;
		/// <summary>
		/// Equals 0.0, the value WriteAttributesToXml compares against when deciding to skip the
		/// YHeight attribute.
		/// </summary>
		public const double DefaultYHeight = default;
		/// <summary>
		/// Set by SetExpressionText: "0" when the text compiled, otherwise the raw text, or "0"
		/// when that text is null or empty.
		/// </summary>
		private string fallbackText = "0";
		private double yHeight;
		internal const string ElementNameText = "StatusLabel";
		internal const string DefaultExpression = "0";
		/// <summary>
		/// While false and the label is attached, compilation uses the attached object's definition
		/// and the host's reference store; when true, both fall back to the host facility model
		/// with no store.
		/// </summary>
		private bool ignoreAttachedContext;
		private string expressionText;
		/// <summary>
		/// Null when the text did not compile; when present, its ToString is what GetExpressionText
		/// reports, so names updated inside the evaluator show up.
		/// </summary>
		private IExpressionEvaluator compiledExpression;
		private string compileError;
		/// <summary>
		/// While active, SetExpressionText recompiles even if the text is unchanged and an
		/// evaluator already exists; Recompile(true) holds it for that one call.
		/// </summary>
		private readonly UpdateLock updateLock = new UpdateLock(null);
		/// <summary>
		/// Custom numeric format: up to seventeen optional decimal places and never an exponent.
		/// </summary>
		public const string ValueFormat = "0.#################";
		/// <summary>
		/// The object this label copy is attached to; null for a free-standing label.
		/// </summary>
		public AttachedObjectType attachedObject;

		public StatusLabel(AldaLix.Vector3 min, AldaLix.Vector3 max, GraphicsContainer container) : base(min, max, container)
		{}

		public string GetGridObjectClassName()
		{
			return BitmapFactory.StatusLabelName();
		}

		public string GetGridObjectDescription()
		{
			return BitmapFactory.StatusLabelDescription();
		}

		/// <summary>
		/// The grid lists the label under its expression text, in the compiled form when one
		/// exists.
		/// </summary>
		public string GetGridObjectInstanceName()
		{
			return GetExpressionText();
		}

		/// <summary>
		/// Adds Logic and Appearance categories; the attached-object row appears only for an
		/// attached label and is always read-only. Colours are converted from the packed uint
		/// values to Color for the grid.
		/// </summary>
		public GridItemList GetGridPropertyItemList(GridItemList list, PropertyGridContext gridContext)
		{
			PropertyGridItem appearanceCategory = list.AddCategory(ResourceStrings.AppearanceCategory());
			PropertyGridItem logicCategory = list.AddCategory(ResourceStrings.LogicCategory());
			if (attachedObject != null)
			{
				PropertyGridItem attachedItem = new PropertyGridItem(BitmapFactory.AttachedObjectCaption(), logicCategory, attachedObject.InstanceName, null, PropertyGridFeel.none, BitmapFactory.AttachedObjectHelp(), new GridPropertyBase<string>(GetAttachedInstanceName, null, null, null, null, null, null, null, null));
				attachedItem.SetReadOnly(true);
				list.Add(attachedItem);
			}
			list.Add(new PropertyGridItem(BitmapFactory.ExpressionCaption(), logicCategory, GetExpressionText(), string.Empty, PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, BitmapFactory.ExpressionHelp(), new GridPropertyBase<string>(GetExpressionForGrid, SetExpressionFromGrid, null, null, static delegate { return null; }, null, null, null, null)));
			list.Add(new PropertyGridItem(BitmapFactory.BackgroundColorCaption(), appearanceCategory, Color.FromArgb((int)GetBackColorArgb()), DefaultBackColorArgb, PropertyGridFeel.none, BitmapFactory.BackgroundColorHelp(), new GridPropertyBase<Color>(GetBackColor, SetBackColor, null, null, null, null, null, null, null)));
			list.Add(new PropertyGridItem(BitmapFactory.TextColorCaption(), appearanceCategory, Color.FromArgb((int)GetTextColorArgb()), DefaultTextColorArgb, PropertyGridFeel.none, BitmapFactory.TextColorHelp(), new GridPropertyBase<Color>(GetTextColor, SetTextColor, null, null, null, null, null, null, null)));
			if (readOnly)
			{
				list.ForEach(static delegate(PropertyGridItem item) { item.SetReadOnly(true); });
			}
			return list;
		}

		public uint GetBackColorArgb()
		{
			return backColorArgb;
		}

		/// <summary>
		/// Each appearance setter reports an Appearance change to the context so display instances
		/// are rebuilt with the new value.
		/// </summary>
		public void SetBackColorArgb(uint argb)
		{
			backColorArgb = argb;
			context.NotifyChanged(this, global::AgentPopulations.ChangeKind.Appearance, true);
		}

		public uint GetTextColorArgb()
		{
			return textColorArgb;
		}

		public void SetTextColorArgb(uint argb)
		{
			textColorArgb = argb;
			context.NotifyChanged(this, global::AgentPopulations.ChangeKind.Appearance, true);
		}

		public double GetYHeight()
		{
			return yHeight;
		}

		public void SetYHeight(double height)
		{
			yHeight = height;
			context.NotifyChanged(this, global::AgentPopulations.ChangeKind.Appearance, true);
		}

		/// <summary>
		/// The display role is not used; every role gets the same text display.
		/// </summary>
		public override IDisplayInstance CreateDisplayInstance(IModelScene scene, global::AgentPopulations.ChangeKind change, DisplayRole role, AldaLix.Vector3 offset)
		{
			return new StatusLabelDisplay(this, scene, change, offset);
		}

		protected override string XmlElementName
		{
			get
			{
				return ElementNameText;
			}
		}

		/// <summary>
		/// Base attributes go first. Each label attribute is written only when it differs from its
		/// default, so a label with default colours, zero height and an empty expression adds
		/// nothing. The expression is written through GetExpressionText, so the compiled form with
		/// current names is saved.
		/// </summary>
		protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			base.WriteAttributesToXml(writer, modelWriter);
			if (GetBackColorArgb() != DefaultBackColorArgb)
			{
				XmlHelper.WriteAttribute(writer, "BackColor", Color.FromArgb((int)GetBackColorArgb()));
			}
			if (GetTextColorArgb() != DefaultTextColorArgb)
			{
				XmlHelper.WriteAttribute(writer, "TextColor", Color.FromArgb((int)GetTextColorArgb()));
			}
			if (GetYHeight() != 0.0)
			{
				XmlHelper.WriteAttribute(writer, "YHeight", GetYHeight(), 0.0);
			}
			if (!string.IsNullOrEmpty(GetExpressionText()))
			{
				XmlHelper.WriteStringAttribute(writer, "Expression", GetExpressionText());
			}
		}

		/// <summary>
		/// Colours pass through their setters and notify the context, while YHeight is stored by
		/// ReadYHeight without notification. When the Expression attribute is absent, GetAttribute
		/// returns null and SetExpressionText still runs a compile attempt.
		/// </summary>
		protected override void ReadAttributesFromXml(XmlReader reader, ModelReader modelReader)
		{
			base.ReadAttributesFromXml(reader, modelReader);
			XmlHelper.ReadAttribute(reader, "BackColor", ReadBackColor);
			XmlHelper.ReadAttribute(reader, "TextColor", ReadTextColor);
			XmlHelper.ReadAttribute(reader, "YHeight", ReadYHeight);
			SetExpressionText(reader.GetAttribute("Expression"));
		}

		private string GetFallbackText()
		{
			return fallbackText;
		}

		/// <summary>
		/// Returns the host's facility model unless the label is attached and not ignoring that
		/// context. The attached definition is then cast with "as", so a definition that is not a
		/// FacilityModel yields a null owner.
		/// </summary>
		private FacilityModel GetExpressionOwner()
		{
			FacilityModel owner = ((ObjectHost)Context).GetFacilityModel();
			if (attachedObject != null && !ignoreAttachedContext)
			{
				owner = attachedObject.definition as FacilityModel;
			}
			return owner;
		}

		/// <summary>
		/// A reference store is supplied only in the attached case; a free-standing label compiles
		/// with null.
		/// </summary>
		private ReferenceStore GetReferenceStore()
		{
			if (attachedObject != null && !ignoreAttachedContext)
			{
				return ((ObjectHost)Context).GetFacilityModel().GetDefinitionRegistry();
			}
			return null;
		}

		protected IExpressionEvaluator GetCompiledExpression()
		{
			return compiledExpression;
		}

		public string GetExpressionText()
		{
			if (compiledExpression != null)
			{
				return compiledExpression.ToString();
			}
			return expressionText;
		}

		/// <summary>
		/// Work is done only when the text differs, nothing is compiled yet, or the update lock is
		/// held. For example, with "A.B" already compiled, a second call with "A.B" returns at once
		/// unless made through Recompile(true).
		/// </summary>
		public void SetExpressionText(string text)
		{
			if (expressionText != text || compiledExpression == null || updateLock.IsActive())
			{
				bool wasUncompiled = compiledExpression == null;
				bool textChanged = expressionText != text;
				string previousText = expressionText;
				expressionText = text;
				// Clears ignoreAttachedContext only when both the old and new text are non-empty
				// and NameComparer reports that they do not match.
				if (!string.IsNullOrEmpty(previousText) && !string.IsNullOrEmpty(expressionText) && !NameComparer.Matches(previousText, expressionText))
				{
					ignoreAttachedContext = false;
				}
				// Cleared first so a stale message never survives a successful compile.
				compileError = null;
				compiledExpression = ExpressionCompiler.CompileWithReferences(expressionText, GetExpressionOwner(), GetReferenceStore(), false, false, true, out compileError);
				fallbackText = ((compiledExpression == null) ? (string.IsNullOrEmpty(expressionText) ? "0" : expressionText) : "0");
				// Notifies only when the text changed or compilation flipped state. For example,
				// "Foo" compiled before and the same "Foo" now fails because Foo was removed: the
				// evaluator becomes null while wasUncompiled is false, so a notification is sent.
				// The display refresh below runs every time this block is entered.
				if (textChanged || (compiledExpression == null && !wasUncompiled) || (compiledExpression != null && wasUncompiled))
				{
					Context.NotifyChanged(this, global::AgentPopulations.ChangeKind.Appearance, true);
				}
				(Context as ObjectHost).RefreshDisplay(this);
			}
		}

		/// <summary>
		/// Design-time text used when no run space is available. A non-NaN StaticValue is preferred
		/// and printed with double.ToString, so it follows the current culture. A non-null
		/// StringValue comes next, then "0". Uncompiled text is shown as typed.
		/// </summary>
		public string GetEvaluatedText()
		{
			if (compiledExpression == null)
			{
				if (!string.IsNullOrEmpty(expressionText))
				{
					return expressionText;
				}
				return "0";
			}
			else
			{
				if (!double.IsNaN(compiledExpression.StaticValue))
				{
					return compiledExpression.StaticValue.ToString();
				}
				if (compiledExpression.StringValue != null)
				{
					return compiledExpression.StringValue;
				}
				return "0";
			}
		}

		/// <summary>
		/// Always reported as animated, so its displays are updated while a run is in progress.
		/// </summary>
		public bool IsAnimated
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// attachedObject is set before SetExpressionText so that the copy's expression compiles
		/// against the target's definition. Rotation settings are copied before the relative offset
		/// is applied.
		/// </summary>
		public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType attachTo, AldaLix.Vector3 offset)
		{
			StatusLabel attached = host.CreateStatusLabel(GetMinCorner(), GetMaxCorner(), false);
			attached.SetCenter(GetCenter());
			attached.attachedObject = attachTo;
			attached.SetExpressionText(GetExpressionText());
			attached.SetTextColorArgb(GetTextColorArgb());
			attached.SetBackColorArgb(GetBackColorArgb());
			attached.Rotation = Rotation;
			attached.SetYHeight(GetYHeight());
			CopyRotationSettingsTo(attached);
			attached.Offset(offset, SymbolAlignment.Relative);
			return attached;
		}

		public bool IsAttached
		{
			get
			{
				return attachedObject != null;
			}
		}

		/// <summary>
		/// Changing the attachment changes both the compile owner and the reference store, so the
		/// setter forces a recompile even though the text is the same.
		/// </summary>
		public AttachedObjectType AttachedObject
		{
			get
			{
				return attachedObject;
			}
			set
			{
				attachedObject = value;
				Recompile(true);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised only for "Expression", after a referenced name was renamed.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Same effect as SetYHeight: stores the height and reports an Appearance change.
		/// </summary>
		double IHeightful.Height
		{
			get
			{
				return yHeight;
			}
			set
			{
				yHeight = value;
				context.NotifyChanged(this, global::AgentPopulations.ChangeKind.Appearance, true);
			}
		}

		/// <summary>
		/// Feeds the label's own current text back in. Without force, this recompiles only when
		/// nothing is compiled yet; with force, the held lock makes SetExpressionText recompile
		/// anyway. A null resource in using is allowed and simply not disposed.
		/// </summary>
		private void Recompile(bool force = false)
		{
			using (IDisposable lockScope = force ? updateLock.Acquire() : null)
			{
				SetExpressionText(GetExpressionText());
			}
		}

		/// <summary>
		/// Indirect references force a recompile; other kinds rebuild only a label whose expression
		/// has not compiled.
		/// </summary>
		public void Refresh(ReferenceKind kind)
		{
			Recompile(kind == ReferenceKind.Indirect);
		}

		/// <summary>
		/// Drops the notification when nothing is compiled. Otherwise each call builds a new
		/// listener around the current evaluator, which reports back through OnReferenceChanged.
		/// </summary>
		private void ForwardToListener(Action<IParentObjectListener> action)
		{
			if (compiledExpression != null)
			{
				action(ReferenceListenerFactory.Create(compiledExpression, OnReferenceChanged, null));
			}
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectPropertyChange(property, change);
			});
		}

		public void UpdateForParentObjectStateChange(StateVariable2 state, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectStateChange(state, change);
			});
		}

		public void UpdateForParentObjectEventChange(EventDefinition parentEvent, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectEventChange(parentEvent, change);
			});
		}

		/// <summary>
		/// When the removed element is this label's own attachment, the recompile runs before
		/// forwarding. The forward then goes to the rebuilt evaluator, or is dropped if it no
		/// longer compiles.
		/// </summary>
		public void UpdateForParentObjectMemberElementChange(Element element, global::PropertyGrid.ChangeKind change)
		{
			Action<IParentObjectListener> forward = delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectMemberElementChange(element, change);
			};
			if (ReferenceEquals(element, attachedObject) && change == global::PropertyGrid.ChangeKind.Removed)
			{
				Recompile(true);
			}
			ForwardToListener(forward);
		}

		public void UpdateForParentObjectListChange(ListDefinition parentList, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectListChange(parentList, change);
			});
		}

		public void UpdateForParentObjectListTupleChange(ListDefinition parentList, TableRow tuple, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectListTupleChange(parentList, tuple, change);
			});
		}

		public void UpdateForParentObjectTableChange(Table2 table, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTableChange(table, change);
			});
		}

		public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTableColumnChange(table, column, change);
			});
		}

		public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow key, PropertyInstance keyValue, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTableKeyChange(table, key, keyValue, change);
			});
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectWorkScheduleChange(schedule, change);
			});
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 pattern, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectDayPatternChange(pattern, change);
			});
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectChangeoverMatrixChange(matrix, change);
			});
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectLookupTableChange(lookupTable, change);
			});
		}

		public void UpdateForParentObjectRateTableChange(RateTable rateTable, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectRateTableChange(rateTable, change);
			});
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectNeuralNetworkModelChange(model, change);
			});
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, change);
			});
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel libraryDefinition, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, change);
			});
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectTransferPointChange(transferPoint, change);
			});
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectExpressionFunctionChange(function, change);
			});
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, global::PropertyGrid.ChangeKind change)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentObjectInputParameterChange(parameter, change);
			});
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.UpdateForParentElementFunctionHasDuplicateName(functionName);
			});
		}

		/// <summary>
		/// References are collected only from a compiled expression; an uncompiled label reports
		/// none.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector collector)
		{
			ForwardToListener(delegate(IParentObjectListener listener)
			{
				listener.CollectReferencedObjects(collector);
			});
		}

		/// <summary>
		/// Only wired into the grid when attachedObject is non-null, so it never sees a null
		/// attachment there.
		/// </summary>
		private string GetAttachedInstanceName()
		{
			return attachedObject.InstanceName;
		}

		private string GetExpressionForGrid()
		{
			return GetExpressionText();
		}

		private void SetExpressionFromGrid(string text)
		{
			SetExpressionText(text);
		}

		private Color GetBackColor()
		{
			return Color.FromArgb((int)GetBackColorArgb());
		}

		/// <summary>
		/// Color.ToArgb returns an int; the uint cast keeps the same 32 bits, and Color.FromArgb
		/// with an int cast reverses it.
		/// </summary>
		private void SetBackColor(Color color)
		{
			SetBackColorArgb((uint)color.ToArgb());
		}

		private Color GetTextColor()
		{
			return Color.FromArgb((int)GetTextColorArgb());
		}

		private void SetTextColor(Color color)
		{
			SetTextColorArgb((uint)color.ToArgb());
		}

		private void ReadBackColor(Color color)
		{
			SetBackColorArgb((uint)color.ToArgb());
		}

		private void ReadTextColor(Color color)
		{
			SetTextColorArgb((uint)color.ToArgb());
		}

		/// <summary>
		/// Unlike SetYHeight, stores the height without notifying the context.
		/// </summary>
		private void ReadYHeight(double height)
		{
			yHeight = height;
		}

		/// <summary>
		/// A default-valued kind or Removed forces a recompile. Renamed copies the evaluator's
		/// updated text into expressionText and raises PropertyChanged. Any other kind is ignored.
		/// </summary>
		private void OnReferenceChanged(global::PropertyGrid.ChangeKind change)
		{
			if (change == default(global::PropertyGrid.ChangeKind) || change == global::PropertyGrid.ChangeKind.Removed)
			{
				Recompile(true);
				return;
			}
			if (change == global::PropertyGrid.ChangeKind.Renamed)
			{
				expressionText = GetExpressionText();
				OnPropertyChanged("Expression");
			}
		}

		/// <summary>
		/// Owns one scene text element for a label. It is created in the constructor, repositioned
		/// and retexted in UpdateGraphics, and released in DestroyGraphics.
		/// </summary>
		private class StatusLabelDisplay : IDisplayInstance
		{
			private StatusLabel label;
			private IDisplayText labelText;
			private AldaLix.Vector3 offset;

			/// <summary>
			/// Offset is stored before the first update because UpdateGraphics reads it for
			/// positioning. That update has unit scale and no run space, so it shows the
			/// design-time text.
			/// </summary>
			public StatusLabelDisplay(StatusLabel owner, IModelScene scene, global::AgentPopulations.ChangeKind change, AldaLix.Vector3 displayOffset)
			{
				label = owner;
				Offset = displayOffset;
				labelText = scene.CreateStatusLabel();
				labelText.Object = label;
				UpdateGraphics(DisplayGroupKind.Static, scene, change, AldaLix.Vector3.UNIT_SCALE, null, null, null);
			}

			/// <summary>
			/// Does nothing once destroyed. Position is the label centre plus Offset plus the
			/// attachment offset, divided by scale. For example, centre (4,0,2), zero offsets and
			/// scale (2,1,2) move the text to (2,0,1). Width, length and height are divided by
			/// scale x, z and y respectively.
			/// </summary>
			public void UpdateGraphics(DisplayGroupKind groupKind, IModelScene scene, global::AgentPopulations.ChangeKind change, AldaLix.Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
			{
				if (labelText == null)
				{
					return;
				}
				AldaLix.Vector3 position = Offset + LocationExtensions.GetAttachmentOffset(label, runSpace);
				labelText.MoveTo((label.GetCenter() + position) / scale);
				labelText.SetParameters(label.GetWidth() / scale.x, label.GetLength() / scale.z, label.Rotation, label.GetBackColorArgb(), label.GetTextColorArgb(), label.GetYHeight() / scale.y);
				string text = label.GetEvaluatedText();
				// Run-time evaluation needs both a run space and a compiled expression. An
				// attached label evaluates in the attached element's run space instead of the one
				// passed in.
				if (runSpace != null && label.GetCompiledExpression() != null)
				{
					if (label.AttachedObject != null)
					{
						runSpace = ((Element)label.AttachedObject).GetRunSpace(runSpace) as ObjectRunSpace;
					}
					try
					{
						// The throwing error sink turns evaluation errors into exceptions, which
						// the catch blocks below handle.
						ExpressionValue value = label.GetCompiledExpression().GetExpressionValue(new RunSpaceContext(runSpace, null, null), runSpace, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, ((ElementRunSpace)runSpace).GetRunSpaceContext().GetTraceSink(), new ThrowingErrorSink());
						// The enum's default result type is formatted as a number. Round-trip text
						// is tried first; when it ends in "0" or contains "E", it is re-formatted
						// with ValueFormat so no exponent form is shown.
						if (value.ResultType == default(ExpressionResultType))
						{
							text = value.FormatNumber("R");
							if (text.EndsWith("0") || text.Contains("E"))
							{
								text = value.FormatNumber(ValueFormat);
							}
						}
						else if (value.ResultType == ExpressionResultType.ElementReference)
						{
							// Element results show the run-space element's hierarchical name, or
							// the value's own text when there is no element.
							ElementRunSpace element = value.GetElement();
							text = ((element != null) ? element.HierarchicalName : value.ToString());
						}
						else
						{
							text = value.ToString();
						}
					}
					catch (ExpressionException ex)
					{
						// A failed evaluation is reported as a runtime warning under the label's
						// name and expression, and the label shows the error text instead of a
						// value.
						WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StatusLabelName(), label.GetExpressionText(), runSpace);
						text = BitmapFactory.EvaluationErrorText();
					}
					catch (GalteZa.DorvetecRuntimeException ex)
					{
						WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.StatusLabelName(), label.GetExpressionText(), runSpace);
						text = BitmapFactory.EvaluationErrorText();
					}
				}
				labelText.Text = text;
			}

			/// <summary>
			/// Removes the element through the parent transform when one is given, otherwise
			/// destroys it directly. Nulling it makes later calls to this method and to
			/// UpdateGraphics do nothing.
			/// </summary>
			public void DestroyGraphics(IDisplayTransform transform)
			{
				if (labelText != null)
				{
					if (transform != null)
					{
						transform.DestroyChild(labelText);
					}
					else
					{
						labelText.Destroy();
					}
					labelText = null;
				}
			}

			/// <summary>
			/// Yields the single text element as the only top-level display.
			/// </summary>
			public IEnumerable<IDrawingElement> TopLevelDisplays
			{
				get
				{
					yield return labelText;
				}
			}

			public AldaLix.Vector3 Offset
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
			/// A label has no child displays and applies no materials, so both properties return
			/// null.
			/// </summary>
			public IEnumerable<IDisplayInstance> ChildDisplays
			{
				get
				{
					return null;
				}
			}

			public IDisplayContainer Source
			{
				get
				{
					return label;
				}
			}

			public IEnumerable<AldaLix.IMaterial> AppliedMaterials
			{
				get
				{
					return null;
				}
			}
		}
	}
}
