/*
 * Models a rotatable floor label whose text may contain braced expressions that are evaluated
 * while a model runs. ParseText turns the text into a composite format string plus a list of
 * compiled tokens. BuildDisplayText fills that format with token values from a run space, or with
 * zeros when there is none. The nested FloorLabelDisplay owns one scene rich label, and each
 * UpdateGraphics call moves it, rebuilds its text and applies size, color and font. Setters notify
 * the context of appearance changes, XML stores only non-default settings, and parent-object
 * change notices go to one reference listener per token, whose callback reparses the text.
 */
using WorkSchedule = App.Experimentation.WorkSchedule;
namespace App.Gauges
{
	using System;
	using System.Collections.Generic;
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
	using EvlaRex;
	using AldaLix;
	using ValueProviders;

	internal class FloorLabel : RotationAwareShape, IAnimatable, IAttachmentFactory, IAttachable, IGridObject, IParentObjectListener, IHeightful
	{

		/// <summary>
		/// One rendering of a label in a scene. It keeps the rich label it created, so later
		/// updates and destruction act on that same element.
		/// </summary>
		private class FloorLabelDisplay : IDisplayInstance
		{

			private FloorLabel label;
			private IDisplayRichLabel richLabel;
			private Vector3 offset;

			public FloorLabelDisplay(FloorLabel label, IModelScene scene, AgentPopulations.ChangeKind kind, Vector3 offset)
			{
				this.label = label;
				Offset = offset;
				richLabel = scene.CreateRichLabel();
				richLabel.Object = this.label;
				// Renders once right away, with unit scale and no run space, so a new label shows
				// its text with zeros in place of any tokens.
				UpdateGraphics(DisplayGroupKind.Static, scene, kind, Vector3.UNIT_SCALE, null, null, null);
			}

			public IEnumerable<IDrawingElement> TopLevelDisplays
			{
				get
				{
					yield return richLabel;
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

			public IEnumerable<IMaterial> AppliedMaterials
			{
				get
				{
					return null;
				}
			}

			public void UpdateGraphics(DisplayGroupKind groupKind, IModelScene scene, AgentPopulations.ChangeKind kind, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
			{
				// DestroyGraphics clears the field, so any update that arrives afterwards does
				// nothing.
				if (richLabel == null)
				{
					return;
				}
				// The display offset and any attachment offset are added to the label center, and
				// the sum is divided by the scale to place the label correctly inside a scaled
				// parent.
				Vector3 position = Offset + LocationExtensions.GetAttachmentOffset(label, runSpace);
				richLabel.MoveTo((label.GetCenter() + position) / scale);
				// The text built with zeros is the fallback. It is replaced only when a run space
				// is given and the label has tokens. For an attached label, the run space is first
				// swapped for the attached element's own one, so expressions are evaluated against
				// that object.
				string displayText = label.BuildDisplayText(null);
				if (runSpace != null)
				{
					if (label.AttachedObject != null)
					{
						runSpace = ((Element)label.AttachedObject).GetRunSpace(runSpace) as ObjectRunSpace;
					}
					if (label.GetTokens().Count > 0)
					{
						displayText = label.BuildDisplayText(runSpace);
					}
				}
				richLabel.Text = displayText;
				// Width, length and height are each divided by the matching scale axis so they
				// keep their absolute size in a scaled parent. For example, a width of 8 under
				// scale.x 2 is passed as 4. Rotation, color, wrap width and font are passed
				// unscaled.
				richLabel.SetParameters(label.GetWidth() / scale.x, label.GetLength() / scale.z, label.Rotation, label.GetBackColor(), label.GetCharsPerLine(), label.GetYHeight() / scale.y, label.GetDefaultFont());
			}

			/// <summary>
			/// When a transform is given, it destroys the label as its child; without one, the
			/// label destroys itself. The field is cleared either way, so a second call does
			/// nothing.
			/// </summary>
			public void DestroyGraphics(IDisplayTransform transform)
			{
				if (richLabel != null)
				{
					if (transform != null)
					{
						transform.DestroyChild(richLabel);
					}
					else
					{
						richLabel.Destroy();
					}
					richLabel = null;
				}
			}
		}

		/// <summary>
		/// One compiled braced expression from the label text, with its source kept for warning
		/// messages. Its index in the token list is the placeholder number it fills in the format
		/// text.
		/// </summary>
		private struct LabelToken
		{

			public readonly IExpressionEvaluator expression;
			public readonly string source;

			public LabelToken(IExpressionEvaluator expression, string source)
			{
				this.expression = expression;
				this.source = source;
			}
		}

		/// <summary>
		/// These defaults are used by new labels, by the factory's preview element, and by the XML
		/// writer to decide which attributes it can omit.
		/// </summary>
		public static readonly uint DefaultBackColor = (uint) System.Drawing.Color.White.ToArgb();
		public static readonly string DefaultText = BitmapFactory.GetDefaultFloorLabelText();
		public static readonly int DefaultCharsPerLine = 20;
		public static double DefaultYHeight = 0;
		public static RichLabelDefaultFont DefaultFontStyle = RichLabelDefaultFont.Proportional;
		private uint backColor = DefaultBackColor;
		private string text = DefaultText;
		/// <summary>
		/// The composite format string built by ParseText, in which each compiled expression is
		/// replaced by an indexed placeholder such as {0}.
		/// </summary>
		private string formatText;
		/// <summary>
		/// The text as last built without a run space; SetText refreshes it.
		/// </summary>
		private string displayText = DefaultText;
		/// <summary>
		/// Set when at least one braced expression failed to compile, so Refresh reparses even on
		/// direct reference changes.
		/// </summary>
		private bool hasUnresolvedExpressions;
		private int charsPerLine = DefaultCharsPerLine;
		private double yHeight = DefaultYHeight;
		private RichLabelDefaultFont defaultFont = DefaultFontStyle;
		/// <summary>
		/// The object this label is attached to, or null. When set, its definition is the model
		/// that expressions compile against.
		/// </summary>
		public AttachedObjectType attachedObject;
		/// <summary>
		/// Created lazily by GetTokens, so read it only through that method.
		/// </summary>
		private List<LabelToken> tokens;
		internal const string ElementName = "FloorLabel";

		public FloorLabel(Vector3 minCorner, Vector3 maxCorner, GraphicsContainer container) : base(minCorner, maxCorner, container)
		{
		}

		public uint GetBackColor()
		{
			return backColor;
		}

		public void SetBackColor(uint value)
		{
			backColor = value;
			Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Appearance, true);
		}

		public string GetText()
		{
			return text;
		}

		/// <summary>
		/// Parsing and rebuilding run on every call, even for the same text, which lets Reparse
		/// recompile expressions after the model changes. The change notification is sent only when
		/// the text really differs.
		/// </summary>
		public void SetText(string value)
		{
			bool changed = text != value;
			text = value;
			ParseText();
			displayText = BuildDisplayText(null);
			if (changed)
			{
				Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Appearance, true);
			}
		}

		private List<LabelToken> GetTokens()
		{
			if (tokens == null)
			{
				tokens = new List<LabelToken>();
			}
			return tokens;
		}

		internal string GetDisplayText()
		{
			return displayText;
		}

		/// <summary>
		/// With no tokens, the raw text is returned. Otherwise each token fills its placeholder.
		/// With no run space it gets 0, so "Count: {a}" shows "Count: 0". With a run space it gets
		/// the evaluated number, formatted with up to 17 decimals and no trailing zeros, so 2.50
		/// shows as "2.5".
		/// </summary>
		protected string BuildDisplayText(ObjectRunSpace runSpace)
		{
			object[] values;
			int i;
			int j;
			string result;
			if (GetTokens().Count > 0)
			{
				values = new object[GetTokens().Count];
				if (runSpace == null)
				{
					for (i = 0; i < values.Length; i++)
					{
						values[i] = 0;
					}
				}
				else
				{
					for (j = 0; j < values.Length; j++)
					{
						// A failing expression reports a runtime warning naming the label and the
						// expression source, and shows "[ERROR]" in its place, so one bad token
						// does not stop the others.
						try
						{
							values[j] = GetTokens()[j].expression.GetExpressionValue(new RunSpaceContext(runSpace, null, null), runSpace, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, false, new ThrowingErrorSink()).FormatNumber("0.#################");
						}
						catch (ExpressionException ex)
						{
							WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.GetFloorLabelName(), GetTokens()[j].source, runSpace);
							values[j] = "[ERROR]";
						}
						catch (GalteZa.DorvetecRuntimeException ex)
						{
							WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.GetFloorLabelName(), GetTokens()[j].source, runSpace);
							values[j] = "[ERROR]";
						}
					}
				}
				// If formatting throws, the raw text is shown instead.
				try
				{
					result = string.Format(formatText, values);
				}
				catch
				{
					result = text;
				}
			}
			else
			{
				return text;
			}
			return result;
		}

		/// <summary>
		/// The attached object's definition takes precedence over the host's facility model. The
		/// result is null when neither applies, and then no expression is compiled.
		/// </summary>
		private FacilityModel GetOwnerModel()
		{
			FacilityModel model = null;
			if (Context is ObjectHost)
			{
				model = (Context as ObjectHost).GetFacilityModel();
			}
			if (attachedObject != null)
			{
				model = attachedObject.Definition as FacilityModel;
			}
			return model;
		}

		/// <summary>
		/// A definition registry is supplied only for attached labels hosted in an ObjectHost;
		/// otherwise compilation gets null.
		/// </summary>
		private ReferenceStore GetReferenceStore()
		{
			if (attachedObject != null && Context is ObjectHost)
			{
				return (Context as ObjectHost).GetFacilityModel().GetDefinitionRegistry();
			}
			return null;
		}

		/// <summary>
		/// Scans the text once while tracking brace depth. Outer braces delimit an expression,
		/// inner braces stay inside it, and a stray closing brace at depth zero is escaped as "}}".
		/// A compiled expression becomes placeholder {n}, where n is its token index. One that
		/// fails to compile stays as escaped literal braces and sets hasUnresolvedExpressions. For
		/// example, "Rate {x} of {y" becomes "Rate {0} of {{y" with one token if x compiles.
		/// </summary>
		private void ParseText()
		{
			formatText = string.Empty;
			GetTokens().Clear();
			hasUnresolvedExpressions = false;
			int depth = 0;
			string expression = string.Empty;
			if (text != null)
			{
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					if (c == '{')
					{
						depth++;
						if (depth > 1)
						{
							expression += c;
						}
					}
					else
					{
						if (c == '}')
						{
							if (depth == 0)
							{
								formatText += "}}";
							}
							else
							{
								depth--;
								if (depth == 0)
								{
									IExpressionEvaluator evaluator = null;
									if (GetOwnerModel() != null)
									{
										string error = null;
										// Compilation is attempted only when an owner model
										// exists. The error text is not used here; a null
										// evaluator alone marks failure.
										evaluator = ExpressionCompiler.CompileWithReferences(expression, GetOwnerModel(), GetReferenceStore(), false, false, true, out error);
									}
									if (evaluator != null)
									{
										formatText += '{' + GetTokens().Count.ToString() + '}';
										GetTokens().Add(new LabelToken(evaluator, expression));
									}
									else
									{
										formatText += "{{" + expression + "}}";
										hasUnresolvedExpressions = true;
									}
									expression = string.Empty;
								}
								else
								{
									expression += c;
								}
							}
						}
						else if (depth > 0)
						{
							expression += c;
						}
						else if (depth == 0)
						{
							formatText += c;
						}
					}
				}
			}
			// An unclosed brace keeps its partial expression as literal text, escaped so that
			// string.Format shows a single "{".
			if (depth > 0)
			{
				formatText += "{{" + expression;
			}
		}

		public int GetCharsPerLine()
		{
			return charsPerLine;
		}

		/// <summary>
		/// Values below 5 are raised to 5, so 3 is stored as 5. Values read from XML pass through
		/// this as well.
		/// </summary>
		public void SetCharsPerLine(int value)
		{
			charsPerLine = Math.Max(5, value);
			Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Appearance, true);
		}

		public double GetYHeight()
		{
			return yHeight;
		}

		public void SetYHeight(double value)
		{
			yHeight = value;
			Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Appearance, true);
		}

		public RichLabelDefaultFont GetDefaultFont()
		{
			return defaultFont;
		}

		public void SetDefaultFont(RichLabelDefaultFont value)
		{
			defaultFont = value;
			Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Appearance, true);
		}

		/// <summary>
		/// Maps the IHeightful height onto the label's Y height, with the same notification as
		/// SetYHeight.
		/// </summary>
		double IHeightful.Height
		{
			get
			{
				return GetYHeight();
			}
			set
			{
				SetYHeight(value);
			}
		}

		public override IDisplayInstance CreateDisplayInstance(IModelScene scene, AgentPopulations.ChangeKind kind, DisplayRole role, Vector3 offset)
		{
			return new FloorLabelDisplay(this, scene, kind, offset);
		}

		protected override string XmlElementName
		{
			get
			{
				return ElementName;
			}
		}

		/// <summary>
		/// Attributes are written only when they differ from the defaults, and Text only when it is
		/// non-empty, so a reader must treat a missing attribute as its default.
		/// </summary>
		protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			base.WriteAttributesToXml(writer, modelWriter);
			if (GetBackColor() != DefaultBackColor)
			{
				Parsing.XmlHelper.WriteAttribute(writer, "BackColor", System.Drawing.Color.FromArgb((int) GetBackColor()));
			}
			if (GetCharsPerLine() != DefaultCharsPerLine)
			{
				Parsing.XmlHelper.WriteAttribute(writer, "CharsPerLine", GetCharsPerLine(), 0);
			}
			if (GetYHeight() != DefaultYHeight)
			{
				Parsing.XmlHelper.WriteAttribute(writer, "YHeight", GetYHeight(), 0d);
			}
			if (GetDefaultFont() != DefaultFontStyle)
			{
				Parsing.XmlHelper.WriteAttribute<RichLabelDefaultFont>(writer, "DefaultFont", GetDefaultFont());
			}
			if (!string.IsNullOrEmpty(GetText()))
			{
				Parsing.XmlHelper.WriteStringAttribute(writer, "Text", GetText());
			}
		}

		/// <summary>
		/// Text is applied last and unconditionally. A missing Text attribute gives null from
		/// GetAttribute, which becomes null text with no tokens.
		/// </summary>
		protected override void ReadAttributesFromXml(XmlReader reader, ModelReader modelReader)
		{
			base.ReadAttributesFromXml(reader, modelReader);
			Parsing.XmlHelper.ReadAttribute(reader, "BackColor", new Action<System.Drawing.Color>(SetBackColorFromXml));
			Parsing.XmlHelper.ReadAttribute(reader, "CharsPerLine", new Action<int>(SetCharsPerLineFromXml));
			Parsing.XmlHelper.ReadAttribute(reader, "YHeight", new Action<double>(SetYHeightFromXml));
			Parsing.XmlHelper.ReadAttribute<RichLabelDefaultFont>(reader, "DefaultFont", new Action<RichLabelDefaultFont>(SetDefaultFontFromXml));
			SetText(reader.GetAttribute("Text"));
		}

		/// <summary>
		/// Always reports true, whatever the text holds.
		/// </summary>
		public bool IsAnimated
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// attachedObject is set before SetText, so the copy's expressions compile against the
		/// attached object's definition. The offset is then applied relative to the copied
		/// position.
		/// </summary>
		public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType attachedTo, Vector3 offset)
		{
			FloorLabel copy = ((GraphicsContainer)host).CreateFloorLabel(GetMinCorner(), GetMaxCorner(), false);
			copy.SetCenter(GetCenter());
			copy.attachedObject = attachedTo;
			copy.SetText(GetText());
			copy.SetCharsPerLine(GetCharsPerLine());
			copy.SetBackColor(GetBackColor());
			copy.Rotation = Rotation;
			copy.SetYHeight(GetYHeight());
			copy.SetDefaultFont(GetDefaultFont());
			CopyRotationSettingsTo(copy);
			copy.Offset(offset, SymbolAlignment.Relative);
			return copy;
		}

		public bool IsAttached
		{
			get
			{
				return attachedObject != null;
			}
		}

		public AttachedObjectType AttachedObject
		{
			get
			{
				return attachedObject;
			}
			// Reparses because the owner model and reference store used for compiling depend on
			// the attached object.
			set
			{
				attachedObject = value;
				Reparse();
			}
		}

		public string GetGridObjectClassName()
		{
			return BitmapFactory.GetFloorLabelName();
		}

		public string GetGridObjectDescription()
		{
			return BitmapFactory.GetFloorLabelDescription();
		}

		public string GetGridObjectInstanceName()
		{
			return BitmapFactory.GetFloorLabelName();
		}

		/// <summary>
		/// Adds a read-only attached-to entry under the attached category only for attached labels;
		/// otherwise the list comes back unchanged.
		/// </summary>
		public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
		{
			if (attachedObject != null)
			{
				PropertyGridItem category = items.GetCategory(ResourceStrings.GetAttachedCategoryName());
				PropertyGridItem item = new PropertyGridItem(BitmapFactory.GetAttachedToName(), category, attachedObject.InstanceName, null, Dorvetec.PropertyGridFeel.edit, BitmapFactory.GetAttachedToDescription(), new GridPropertyBase<string>(GetAttachedObjectName, null, null, null, null, null, null, null, null));
				item.SetReadOnly(true);
				items.Add(item);
			}
			return items;
		}

		/// <summary>
		/// Reapplying the same text recompiles every expression without sending a change
		/// notification.
		/// </summary>
		private void Reparse()
		{
			SetText(GetText());
		}

		/// <summary>
		/// Reparses on indirect reference changes, or on any change while some expression still
		/// fails to compile, giving those expressions another chance to compile.
		/// </summary>
		public void Refresh(ReferenceKind kind)
		{
			if (kind == ReferenceKind.Indirect || hasUnresolvedExpressions)
			{
				Reparse();
			}
		}

		/// <summary>
		/// Iterates over a copy because a listener's callback can reparse, which clears and refills
		/// the token list; changing a List while enumerating it would throw. A new reference
		/// listener wraps each token's expression on every call, with OnReferenceChanged as its
		/// callback.
		/// </summary>
		private void ForEachListener(Action<IParentObjectListener> action)
		{
			foreach (LabelToken token in new List<LabelToken>(GetTokens()))
			{
				action(ReferenceListenerFactory.Create(token.expression, new Action<PropertyGrid.ChangeKind>(OnReferenceChanged), null));
			}
		}

		/// <summary>
		/// This and each UpdateFor method below pass their change to one listener per token through
		/// ForEachListener.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectPropertyChange(property, kind);});
		}

		public void UpdateForParentObjectStateChange(StateVariable2 state, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectStateChange(state, kind);});
		}

		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectEventChange(eventDefinition, kind);});
		}

		public void UpdateForParentObjectMemberElementChange(Element element, PropertyGrid.ChangeKind kind)
		{
			// Removing the attached element reparses the text first, and the change is then passed
			// to the listeners like the others.
			if ((object)element == attachedObject && kind == PropertyGrid.ChangeKind.Removed)
			{
				Reparse();
			}
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectMemberElementChange(element, kind);});
		}

		public void UpdateForParentObjectListChange(ListDefinition list, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectListChange(list, kind);});
		}

		public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow tuple, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectListTupleChange(list, tuple, kind);});
		}

		public void UpdateForParentObjectTableChange(Table2 table, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectTableChange(table, kind);});
		}

		public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectTableColumnChange(table, column, kind);});
		}

		public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow tuple, PropertyInstance key, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectTableKeyChange(table, tuple, key, kind);});
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectWorkScheduleChange(schedule, kind);});
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 pattern, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectDayPatternChange(pattern, kind);});
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectChangeoverMatrixChange(matrix, kind);});
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable table, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectLookupTableChange(table, kind);});
		}

		public void UpdateForParentObjectRateTableChange(RateTable table, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectRateTableChange(table, kind);});
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectNeuralNetworkModelChange(model, kind);});
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition definition, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectTokenDefinitionChange(definition, kind);});
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel definition, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectLibraryDefinitionChange(definition, kind);});
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode point, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectTransferPointChange(point, kind);});
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectExpressionFunctionChange(function, kind);});
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, PropertyGrid.ChangeKind kind)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentObjectInputParameterChange(parameter, kind);});
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string name)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.UpdateForParentElementFunctionHasDuplicateName(name);});
		}

		/// <summary>
		/// Gathers the objects referenced by every token's expression.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector collector)
		{
			ForEachListener(delegate(IParentObjectListener listener){listener.CollectReferencedObjects(collector);});
		}

		/// <summary>
		/// These XML callbacks go through the public setters, so loaded values get the same
		/// clamping and notifications.
		/// </summary>
		private void SetBackColorFromXml(System.Drawing.Color value)
		{
			SetBackColor((uint) value.ToArgb());
		}

		private void SetCharsPerLineFromXml(int value)
		{
			SetCharsPerLine(value);
		}

		private void SetYHeightFromXml(double value)
		{
			SetYHeight(value);
		}

		private void SetDefaultFontFromXml(RichLabelDefaultFont value)
		{
			SetDefaultFont(value);
		}

		/// <summary>
		/// Dereferences attachedObject directly, so it throws when the label is not attached. The
		/// grid item that uses it exists only for attached labels.
		/// </summary>
		private string GetAttachedObjectName()
		{
			return attachedObject.InstanceName;
		}

		/// <summary>The name of the instance the label is attached to, as the label text prompt lists it; read only when IsAttached.</summary>
		public string AttachedInstanceName => GetAttachedObjectName();

		/// <summary>
		/// Any change reported by a token's reference listener reparses the whole text.
		/// </summary>
		private void OnReferenceChanged(PropertyGrid.ChangeKind kind)
		{
			Reparse();
		}
	}
}
