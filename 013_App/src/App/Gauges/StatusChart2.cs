/*
 * Represents a chart shape in a model. It holds display settings (chart type, title, look, legend
 * flags, text scale, height, summarization and aggregation) and a collection of expression rows
 * that supply its data. The settings are saved to and read from an XML element named "Pie", and
 * they are shown in a property grid. The chart can be copied as a version bound to an attached
 * object, and it forwards parent-object change notifications to listener wrappers built over its
 * expressions, so that changes can force the expressions to recompile. The nested
 * StatusChartDisplay class pushes the settings and computed data points into a scene chart and
 * keeps that chart's point list in step from one update to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EvlaRex;
using EvlaRex.StatusObjects.DataSource;
using AldaLix;
using Dorvetec;
using App.Adapters;
using App.Elements;
using App.Properties;
using App.Drawing;
using App.Facility;
using App.Tables;
using App.Tokens;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.FunctionBases;
using App.ResourceLocations;
using AddInContexts;
using Engine;
using PropertyGrid;
using AgentPopulations;
using Presentation;
using AutoCompleteProviders;
using Displays;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Gauges
{
	internal class StatusChart2 : RotationAwareShape, IAnimatable, IGridObject, IAttachmentFactory, IAttachable, IParentObjectListener, IHeightful, IExpressionHost
	{
		public const EvlaRex.StatusChartPieType DefaultChartType = EvlaRex.StatusChartPieType.Pie;

		public const string DefaultTitle = "Values";

		public const string DefaultLook = "Mixed";

		public const bool DefaultLegendVisible = true;

		public const bool DefaultHideZeroValuesInLegend = true;

		public const float DefaultTextScale = 0.2f;

		public const double DefaultYHeight = 0.0;

		public const EvlaRex.Aggregation DefaultAggregation = EvlaRex.Aggregation.None;

		public const EvlaRex.Summarization DefaultSummarization = EvlaRex.Summarization.None;

		internal const string DefaultXmlElementName = "Pie";

		private EvlaRex.StatusChartPieType pieType = DefaultChartType;

		private string title = DefaultTitle;

		private string look = DefaultLook;

		/// <summary>
		/// Stored inverted, so the default false means the legend is shown, which agrees with
		/// DefaultLegendVisible; GetShowLegend and SetShowLegend flip it at the boundary.
		/// </summary>
		private bool hideLegend;

		private bool hideZeroValuesInLegend = DefaultHideZeroValuesInLegend;

		private float textScale = DefaultTextScale;

		private double yHeight;

		private EvlaRex.Aggregation aggregationType;

		private EvlaRex.Summarization summarizationFunction;

		/// <summary>
		/// Null means the chart is not attached; IsAttached and the read-only name row in the
		/// property grid both test this field.
		/// </summary>
		private AttachedObjectType associatedObjectInstance;

		/// <summary>
		/// When set, GetGridPropertyItemList turns every grid item read-only, including the items
		/// the data source adds.
		/// </summary>
		private bool dataSourceEditFlag;

		/// <summary>
		/// Created once in the constructor and never replaced, so GetDataSource always returns this
		/// same instance, and the display, XML, grid and listener code all share it.
		/// </summary>
		private readonly GridElementCollection dataSourceTupleList;

		private readonly UpdateLock expressionCompileLock = new UpdateLock(null);

		public StatusChart2(AldaLix.Vector3 minCorner, AldaLix.Vector3 maxCorner, GraphicsContainer container) : this(minCorner, maxCorner, container, null)
		{
		}

		public StatusChart2(AldaLix.Vector3 minCorner, AldaLix.Vector3 maxCorner, GraphicsContainer container, string listState) : base(minCorner, maxCorner, container)
		{
			this.dataSourceTupleList = new GridElementCollection(this, BitmapFactory.CK());
			// Without a list state the collection starts as it was constructed; a null or empty
			// string is never passed on.
			if (!string.IsNullOrEmpty(listState))
			{
				this.GetDataSource().A(listState);
			}
		}

		public EvlaRex.StatusChartPieType GetChartType()
		{
			return pieType;
		}

		public void SetChartType(EvlaRex.StatusChartPieType value)
		{
			pieType = value;
			// Every setter in this class reports the change with affectsLayout true, so even a
			// title edit is reported as affecting layout.
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		public string GetTitle()
		{
			return title;
		}

		public void SetTitle(string value)
		{
			title = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		public string GetLook()
		{
			return look;
		}

		public void SetLook(string value)
		{
			look = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		public bool GetShowLegend()
		{
			return !hideLegend;
		}

		public void SetShowLegend(bool value)
		{
			hideLegend = !value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		public bool GetHideZeroValuesInLegend()
		{
			return hideZeroValuesInLegend;
		}

		public void SetHideZeroValuesInLegend(bool value)
		{
			hideZeroValuesInLegend = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		/// <summary>
		/// Returns DefaultTextScale whenever the field is zero, so callers never see a zero scale.
		/// </summary>
		public float GetTextScale()
		{
			if (textScale != 0f)
			{
				return textScale;
			}
			return DefaultTextScale;
		}

		public void SetTextScale(float value)
		{
			// Zero and negative values are dropped silently with no change notification; for
			// example, SetTextScale(0) on a new chart leaves the scale at 0.2.
			if (value > 0f)
			{
				textScale = value;
				context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
			}
		}

		public double GetYHeight()
		{
			return yHeight;
		}

		public void SetYHeight(double value)
		{
			yHeight = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		/// <summary>
		/// Maps the interface height onto YHeight, so writes through IHeightful also raise the
		/// change notification.
		/// </summary>
		double IHeightful.Height
		{
			get
			{
				return GetYHeight();
			}
			set
			{
				this.SetYHeight(value);
			}
		}

		public EvlaRex.Aggregation GetAggregation()
		{
			return aggregationType;
		}

		public void SetAggregation(EvlaRex.Aggregation value)
		{
			aggregationType = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}
		/// <summary>
		/// Returns a single point with argument "Data" and value 1.0; UpdateGraphics adds it only
		/// when there is no run space and the data source yields nothing, so a chart in the editor
		/// still draws something.
		/// </summary>
		internal static IEnumerable<DataPoint> CreateSampleDataPoints()
		{
			return new DataPoint[]
            {
                new DataPoint()
                {
                    Argument = "Data",
                    Series = string.Empty,
                    Value = 1.0
                }
            };
		}

		public EvlaRex.Summarization GetSummarization()
		{
			return summarizationFunction;
		}

		public void SetSummarization(EvlaRex.Summarization value)
		{
			summarizationFunction = value;
			context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		/// <summary>
		/// The context argument is not passed on; the display gets only this chart, the scene, the
		/// run space and the offset.
		/// </summary>
		public override IDisplayInstance CreateDisplayInstance(IModelScene parent, AgentPopulations.ChangeKind runSpace, DisplayRole context, AldaLix.Vector3 offset)
		{
			return new StatusChart2.StatusChartDisplay(this, parent, runSpace, offset);
		}

		protected override string XmlElementName
		{
			get
			{
				return DefaultXmlElementName;
			}
		}

		/// <summary>
		/// Each attribute is written only when it differs from its default, so reading it back with
		/// the default left in place gives the same value.
		/// </summary>
		protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter config)
		{
			base.WriteAttributesToXml(writer, config);
			if (this.GetChartType() != EvlaRex.StatusChartPieType.Pie)
			{
				Parsing.XmlHelper.A<EvlaRex.StatusChartPieType>(writer, "Type", this.GetChartType());
			}
			// Title and Look are written whenever they are non-empty, even when they equal
			// DefaultTitle or DefaultLook.
			if (!string.IsNullOrEmpty(this.GetTitle()))
			{
				Parsing.XmlHelper.a(writer, "Title", this.GetTitle());
			}
			if (!string.IsNullOrEmpty(this.GetLook()))
			{
				Parsing.XmlHelper.a(writer, "Look", this.GetLook());
			}
			if (this.GetTextScale() != DefaultTextScale)
			{
				Parsing.XmlHelper.A(writer, "TextScale", this.GetTextScale());
			}
			// ShowLegend and HideZeroValuesInLegend are written only when false, because true is
			// the default for both.
			if (!this.GetShowLegend())
			{
				Parsing.XmlHelper.a(writer, "ShowLegend", this.GetShowLegend());
			}
			if (!this.GetHideZeroValuesInLegend())
			{
				Parsing.XmlHelper.a(writer, "HideZeroValuesInLegend", this.GetHideZeroValuesInLegend());
			}
			if (this.GetYHeight() != 0.0)
			{
				Parsing.XmlHelper.A(writer, "YHeight", this.GetYHeight(), 0.0);
			}
			if (this.GetSummarization() != EvlaRex.Summarization.None)
			{
				Parsing.XmlHelper.A<EvlaRex.Summarization>(writer, "SummarizationFunction", this.GetSummarization());
			}
			if (this.GetAggregation() != EvlaRex.Aggregation.None)
			{
				Parsing.XmlHelper.A<EvlaRex.Aggregation>(writer, "AggregationType", this.GetAggregation());
			}
		}

		protected override void WriteBodyToXml(XmlWriter writer, ModelWriter config)
		{
			base.WriteBodyToXml(writer, config);
			this.GetDataSource().A(writer);
		}

		protected override void ReadAttributesFromXml(XmlReader reader, ModelReader config)
		{
			base.ReadAttributesFromXml(reader, config);
			// Each optional attribute is handed to a private Read callback that calls the public
			// setter, so each value read also raises a change notification.
			Parsing.XmlHelper.A<EvlaRex.StatusChartPieType>(reader, "Type", new Action<EvlaRex.StatusChartPieType>(this.ReadChartType));
			// XmlReader.GetAttribute returns null for a missing attribute, and that null is stored
			// as is, replacing the "Values" or "Mixed" default.
			this.SetTitle(reader.GetAttribute("Title"));
			this.SetLook(reader.GetAttribute("Look"));
			string attribute = reader.GetAttribute("ListState");
			if (!string.IsNullOrEmpty(attribute))
			{
				this.GetDataSource().A(attribute);
			}
			// The checks run in order: a value below 5 is also below 208, so it ends with 0.5, not
			// 1. The TextScale attribute is processed afterwards, so any value it delivers
			// replaces either fallback.
			if (config.L() < 5)
			{
				this.SetTextScale(1f);
			}
			if (config.L() < 208)
			{
				this.SetTextScale(0.5f);
			}
			Parsing.XmlHelper.A(reader, "TextScale", new Action<float>(this.ReadTextScale));
			Parsing.XmlHelper.A(reader, "ShowLegend", new Action<bool>(this.ReadShowLegend));
			Parsing.XmlHelper.A(reader, "HideZeroValuesInLegend", new Action<bool>(this.ReadHideZeroValuesInLegend));
			Parsing.XmlHelper.A(reader, "YHeight", new Action<double>(this.ReadYHeight));
			Parsing.XmlHelper.A<EvlaRex.Summarization>(reader, "SummarizationFunction", new Action<EvlaRex.Summarization>(this.ReadSummarization));
			Parsing.XmlHelper.A<EvlaRex.Aggregation>(reader, "AggregationType", new Action<EvlaRex.Aggregation>(this.ReadAggregation));
		}

		protected override bool ReadBodyFromXml(XmlReader reader, ModelReader config)
		{
			// The || chain stops at the first reader that returns true. The base class gets the
			// first chance, then the data source, then a "DataPoints" element, which is turned
			// into data-source rows.
			return base.ReadBodyFromXml(reader, config) || this.GetDataSource().A(reader, config) || Parsing.XmlHelper.A(reader, "DataPoints", null, new Parsing.XmlHelper.ElementHandler(this.ReadDataPoints));
		}

		public AttachedObjectType AssociatedObjectInstance
		{
			get
			{
				return this.associatedObjectInstance;
			}
		}

		/// <summary>
		/// Only stores the object and notifies the data source; it does not recompile expressions.
		/// The AttachedObject setter adds a forced recompile.
		/// </summary>
		public void SetAssociatedObject(AttachedObjectType instance)
		{
			this.associatedObjectInstance = instance;
			this.GetDataSource().A();
		}

		public bool IsAnimated
		{
			get
			{
				return true;
			}
		}

		public void RecompileExpressions(bool forceRecompileExpressions = false)
		{
			// When forced, the disposable from expressionCompileLock.b() is held for the whole
			// refresh. When not forced, the using statement gets null, which C# allows, and
			// nothing is disposed.
			using (forceRecompileExpressions ? (IDisposable)this.expressionCompileLock.b() : null)
			{
				this.GetDataSource().RefreshExpressions();
			}
		}

		public string GetGridObjectClassName()
		{
			return BitmapFactory.CK();
		}

		public string GetGridObjectDescription()
		{
			return BitmapFactory.Cj();
		}

		public string GetGridObjectInstanceName()
		{
			return BitmapFactory.CK();
		}

		/// <summary>
		/// The data source adds its own items first, and then this chart's category follows with an
		/// optional associated-object row, summarization and aggregation.
		/// </summary>
		public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext info)
		{
			this.GetDataSource().A(items, info);
			PropertyGridItem category = items.AddCategory(ResourceStrings.cY());
			// The object-name row appears only for an attached chart, so GetAssociatedObjectName
			// never runs with a null associated object.
			if (this.AssociatedObjectInstance != null)
			{
				PropertyGridItem ls = new PropertyGridItem(BitmapFactory.C(), category, this.AssociatedObjectInstance.InstanceName, null, PropertyGridFeel.edit, BitmapFactory.c(), new GridPropertyBase<string>(new Func<string>(this.GetAssociatedObjectName), null, null, null, null, null, null, null, null));
				ls.SetReadOnly(true);
				items.Add(ls);
			}
			// Summarization and aggregation are marked writable here, but their editability
			// callbacks allow edits only when the data source has a table.
			PropertyGridItem ls2 = new PropertyGridItem(BitmapFactory.CS(), category, this.GetSummarization(), EvlaRex.Summarization.None.ToString(), PropertyGridFeel.list, BitmapFactory.aF(), new GridPropertyBase<EvlaRex.Summarization>(new Func<EvlaRex.Summarization>(this.GetSummarizationForGrid), new Action<EvlaRex.Summarization>(this.SetSummarizationFromGrid), null, null, null, new Func<bool>(this.IsSummarizationEditable), null, null, null));
			ls2.SetReadOnly(false);
			items.Add(ls2);
			PropertyGridItem ls3 = new PropertyGridItem(BitmapFactory.CG(), category, this.GetAggregation(), EvlaRex.Aggregation.None.ToString(), PropertyGridFeel.list, BitmapFactory.ae(), new GridPropertyBase<EvlaRex.Aggregation>(new Func<EvlaRex.Aggregation>(this.GetAggregationForGrid), new Action<EvlaRex.Aggregation>(this.SetAggregationFromGrid), null, null, null, new Func<bool>(this.IsAggregationEditable), null, null, null));
			ls3.SetReadOnly(false);
			items.Add(ls3);
			if (this.dataSourceEditFlag)
			{
				items.ForEach(delegate(PropertyGridItem item)
				{
					item.SetReadOnly(true);
				});
			}
			return items;
		}

		/// <summary>
		/// Builds a copy under the destination parent bound to attachedObject. Summarization and
		/// aggregation are copied. Offset is applied last, after center and rotation are set.
		/// </summary>
		public IDisplayContainer CreateAttachedVersion(ObjectHost destParentObject, AttachedObjectType attachedObject, AldaLix.Vector3 localOffset)
		{
			StatusChart2 attached = destParentObject.C(base.GetMinCorner(), base.GetMaxCorner(), false);
			attached.SetCenter(base.GetCenter());
			attached.SetAssociatedObject(attachedObject);
			attached.SetTitle(this.GetTitle());
			attached.SetLook(this.GetLook());
			attached.SetShowLegend(this.GetShowLegend());
			attached.SetHideZeroValuesInLegend(this.GetHideZeroValuesInLegend());
			// The source's GetTextScale is always positive, so SetTextScale on the copy never
			// drops the value.
			attached.SetTextScale(this.GetTextScale());
			// Rotation is set before CopyRotationSettingsTo and before the offset is applied, so
			// the offset is applied to an already rotated copy.
			attached.Rotation = base.Rotation;
			attached.SetChartType(this.GetChartType());
			attached.SetYHeight(this.GetYHeight());
			attached.SetSummarization(this.GetSummarization());
			attached.SetAggregation(this.GetAggregation());
			this.GetDataSource().A(attached.GetDataSource());
			this.CopyRotationSettingsTo(attached);
			attached.Offset(localOffset, SymbolAlignment.CWv);
			return attached;
		}
		public bool IsAttached
		{
			get
			{
				return this.AssociatedObjectInstance != null;
			}
		}

		public AttachedObjectType AttachedObject
		{
			get
			{
				return this.AssociatedObjectInstance;
			}
			// Unlike SetAssociatedObject, assigning through this property also forces an
			// expression recompile, so expressions bound to the previous object are rebuilt.
			set
			{
				this.SetAssociatedObject(value);
				this.RecompileExpressions(true);
			}
		}

		public GridElementCollection GetDataSource()
		{
			return this.dataSourceTupleList;
		}

		/// <summary>
		/// Reports the state of the lock that RecompileExpressions takes during a forced recompile.
		/// </summary>
		public bool InForceRecompileExpressions
		{
			get
			{
				return this.expressionCompileLock.A();
			}
		}

		/// <summary>
		/// Unlike the setters, this lets the caller report a data change that does not affect
		/// layout.
		/// </summary>
		public void NotifyDataSourceUpdated(bool affectsLayout = true)
		{
			base.Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, affectsLayout);
		}

		/// <summary>
		/// Always null, and IExpressionHost.FixedArgumentValue returns it as well.
		/// </summary>
		public string DataSourceName
		{
			get
			{
				return null;
			}
		}

		string IExpressionHost.FixedArgumentValue => DataSourceName;

		public bool SupportsSeries
		{
			get
			{
				return true;
			}
		}

		public bool SupportsColor
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// Only an Indirect reference event forces the recompile; any other kind refreshes without
		/// the lock.
		/// </summary>
		public void Refresh(ReferenceKind event_context)
		{
			this.RecompileExpressions(event_context == ReferenceKind.Indirect);
		}

		/// <summary>
		/// Builds a new listener wrapper for each non-null expression on every call and passes it
		/// to the action. Each wrapper reports back through OnListenerChange, so a change seen by
		/// any expression can trigger a forced recompile of all of them.
		/// </summary>
		private void ForEachListener(Action<IParentObjectListener> action)
		{
			foreach (IExpressionEvaluator evaluator in this.GetDataSource().GetExpressions())
			{
				if (evaluator != null)
				{
					action.Invoke(ReferenceListenerFactory.Create(evaluator, new Action<PropertyGrid.ChangeKind>(this.OnListenerChange), null));
				}
			}
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectPropertyChange(property, change);
			});
		}

		public void UpdateForParentObjectStateChange(StateVariable2 state, PropertyGrid.ChangeKind change)
		{
			// The data source is told about the state change first, and then each expression
			// listener is told.
			this.GetDataSource().A(state, change);
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectStateChange(state, change);
			});
		}

		public void UpdateForParentObjectEventChange(EventDefinition aEvent, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectEventChange(aEvent, change);
			});
		}

		public void UpdateForParentObjectMemberElementChange(Element changedMemberElement, PropertyGrid.ChangeKind change)
		{
			// A CmE change on the attached object forces the recompile before the change is
			// forwarded; for other elements it is only forwarded.
			if (changedMemberElement == this.AssociatedObjectInstance && change == PropertyGrid.ChangeKind.CmE)
			{
				this.RecompileExpressions(true);
			}
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectMemberElementChange(changedMemberElement, change);
			});
		}

		public void UpdateForParentObjectListChange(ListDefinition changedList, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectListChange(changedList, change);
			});
		}

		public void UpdateForParentObjectListTupleChange(ListDefinition changedList, TableRow tuple, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectListTupleChange(changedList, tuple, change);
			});
		}

		public void UpdateForParentObjectTableChange(Table2 changedTable, PropertyGrid.ChangeKind change)
		{
			// Like the state change, a table change goes to the data source before it reaches the
			// expression listeners.
			this.GetDataSource().A(changedTable, change);
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectTableChange(changedTable, change);
			});
		}

		public void UpdateForParentObjectTableColumnChange(Table2 changedTable, PropertyDefinition changedPropertyTemplate, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectTableColumnChange(changedTable, changedPropertyTemplate, change);
			});
		}

		public void UpdateForParentObjectTableKeyChange(Table2 changedTable, TableRow tuple, PropertyInstance rowStateDefnTemplate, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectTableKeyChange(changedTable, tuple, rowStateDefnTemplate, change);
			});
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule changedSchedule, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectWorkScheduleChange(changedSchedule, change);
			});
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 changedDayPattern, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectDayPatternChange(changedDayPattern, change);
			});
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 changedChangeoverMatrix, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectChangeoverMatrixChange(changedChangeoverMatrix, change);
			});
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable changedLookupTable, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectLookupTableChange(changedLookupTable, change);
			});
		}

		public void UpdateForParentObjectRateTableChange(RateTable changedRateTable, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectRateTableChange(changedRateTable, change);
			});
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel changedNeuralNetworkModel, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectNeuralNetworkModelChange(changedNeuralNetworkModel, change);
			});
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition changedToken, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectTokenDefinitionChange(changedToken, change);
			});
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel changedLibraryDefn, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectLibraryDefinitionChange(changedLibraryDefn, change);
			});
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode changedPoint, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectTransferPointChange(changedPoint, change);
			});
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem changedExpressionFunction, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectExpressionFunctionChange(changedExpressionFunction, change);
			});
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 changedParameter, PropertyGrid.ChangeKind change)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentObjectInputParameterChange(changedParameter, change);
			});
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string name)
		{
			this.ForEachListener(delegate(IParentObjectListener script)
			{
				script.UpdateForParentElementFunctionHasDuplicateName(name);
			});
		}

		/// <summary>
		/// Reference collection uses the same per-expression wrappers, so only non-null expressions
		/// contribute references.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector references)
		{
			this.ForEachListener(delegate (IParentObjectListener script)
			{
				script.CollectReferencedObjects(references);
			});
		}

		private void ReadChartType(EvlaRex.StatusChartPieType value)
		{
			this.SetChartType(value);
		}

		private void ReadTextScale(float value)
		{
			this.SetTextScale(value);
		}

		private void ReadShowLegend(bool value)
		{
			this.SetShowLegend(value);
		}

		private void ReadHideZeroValuesInLegend(bool value)
		{
			this.SetHideZeroValuesInLegend(value);
		}

		private void ReadYHeight(double value)
		{
			this.SetYHeight(value);
		}

		private void ReadSummarization(EvlaRex.Summarization value)
		{
			this.SetSummarization(value);
		}

		private void ReadAggregation(EvlaRex.Aggregation value)
		{
			this.SetAggregation(value);
		}

		/// <summary>
		/// Each "DataPoint" child is handed to ReadDataPoint, which adds one data-source row.
		/// </summary>
		private bool ReadDataPoints(XmlReader reader)
		{
			return Parsing.XmlHelper.A(reader, "DataPoint", new Parsing.XmlHelper.ElementReadAction(this.ReadDataPoint), null);
		}

		/// <summary>
		/// Each element adds a new row, so the rows keep the element order. Expression becomes the
		/// value expression, even when it is absent.
		/// </summary>
		private void ReadDataPoint(XmlReader reader)
		{
			string attribute = reader.GetAttribute("Expression");
			string attribute2 = reader.GetAttribute("Label");
			DataSourceExpressions defaultStatusDefnList = this.GetDataSource().AddRow();
			defaultStatusDefnList.GetValueExpression().SetExpressionString(attribute);
			if (!string.IsNullOrEmpty(attribute2))
			{
				// The label is wrapped in double quotes so that it becomes a string-literal
				// expression; for example, a label of Busy becomes the expression "Busy".
				defaultStatusDefnList.GetArgumentExpression().SetExpressionString("\"" + attribute2 + "\"");
			}
		}

		private string GetAssociatedObjectName()
		{
			return this.AssociatedObjectInstance.InstanceName;
		}

		private EvlaRex.Summarization GetSummarizationForGrid()
		{
			return this.GetSummarization();
		}

		private void SetSummarizationFromGrid(EvlaRex.Summarization value)
		{
			this.SetSummarization(value);
		}

		/// <summary>
		/// Summarization and aggregation follow the same rule: the grid lets you edit them only
		/// when the data source reports a table.
		/// </summary>
		private bool IsSummarizationEditable()
		{
			return this.GetDataSource().HasTable();
		}

		private EvlaRex.Aggregation GetAggregationForGrid()
		{
			return this.GetAggregation();
		}

		private void SetAggregationFromGrid(EvlaRex.Aggregation value)
		{
			this.SetAggregation(value);
		}

		private bool IsAggregationEditable()
		{
			return this.GetDataSource().HasTable();
		}

		/// <summary>
		/// Only CmI and CmE changes from an expression listener force a recompile; any other change
		/// kind is ignored.
		/// </summary>
		private void OnListenerChange(PropertyGrid.ChangeKind action)
		{
			if (action == PropertyGrid.ChangeKind.CmI || action == PropertyGrid.ChangeKind.CmE)
			{
				this.RecompileExpressions(true);
			}
		}

		/// <summary>
		/// Draws the chart in a scene. It keeps a reference to its StatusChart2 and reads all
		/// settings from it on each update. The scene chart is created once in the constructor and
		/// released in DestroyGraphics.
		/// </summary>
		private class StatusChartDisplay : IDisplayInstance
		{
			public StatusChartDisplay(StatusChart2 parentVsDataSource, IModelScene guis, AgentPopulations.ChangeKind runSpace, AldaLix.Vector3 offset)
			{
				this.pieDataSource = parentVsDataSource;
				this.Offset = offset;
				this.pieChart = guis.CreateStatusChart();
				this.pieChart.Object = this.pieDataSource;
				// The first update runs the static pass with unit scale and no run space, so an
				// empty data source shows the sample point at once.
				this.UpdateGraphics(DisplayGroupKind.Static, guis, runSpace, AldaLix.Vector3.UNIT_SCALE, null, null, null);
			}

			/// <summary>
			/// Finds the facility model that owns the run space, either from an ObjectHost or
			/// through an IRunSpaceHost's object run space definition. It returns null when neither
			/// applies.
			/// </summary>
			private FacilityModel findContainerLibrary(AgentPopulations.ChangeKind runSpace)
			{
				ObjectHost host = runSpace as ObjectHost;
				if (host != null)
				{
					return host.X();
				}
				IRunSpaceHost runSpaceHost = runSpace as IRunSpaceHost;
				if (runSpaceHost != null)
				{
					return runSpaceHost.ObjectRunSpace?.Definition.definition as FacilityModel;
				}
				return null;
			}

			/// <summary>
			/// Returns at once after DestroyGraphics has cleared the chart. Otherwise it moves the
			/// chart, sets its parameters, computes the data points and syncs them to the chart.
			/// </summary>
			public void UpdateGraphics(DisplayGroupKind pass, IModelScene guis, AgentPopulations.ChangeKind runSpace, AldaLix.Vector3 scale, IDisplayTransform creator, ObjectRunSpace EOLeader, PlacementContext portalData)
			{
				if (this.pieChart == null)
				{
					return;
				}
				// Position is the shape's center plus this display's offset and the extra offset
				// from LocationExtensions.A, and the sum is then divided by the scale.
				AldaLix.Vector3 offset = this.Offset + LocationExtensions.A(this.pieDataSource, EOLeader);
				this.pieChart.MoveTo((this.pieDataSource.GetCenter() + offset) / scale);
				// With aggregation, arguments are treated as dates measured from the runtime start
				// time, and a Summarization of None is passed as Average; for example, Aggregation
				// set with Summarization None sends Average. Without aggregation, the argument
				// type is Automatic with no start time.
				if (this.pieDataSource.GetAggregation() != EvlaRex.Aggregation.None)
				{
					this.pieChart.SetParameters(this.pieDataSource.GetWidth() / scale.x, this.pieDataSource.GetLength() / scale.z, this.pieDataSource.Rotation, this.pieDataSource.GetTitle(), this.pieDataSource.GetLook(), this.pieDataSource.GetShowLegend(), this.pieDataSource.GetHideZeroValuesInLegend(), this.pieDataSource.GetTextScale(), this.pieDataSource.GetYHeight() / scale.y, (EvlaRex.StatusChartType)this.pieDataSource.GetChartType(), EvlaRex.StatusChartArgumentType.DateTime, new DateTime?(this.findContainerLibrary(runSpace).Runtime.GetSettings().StartTime), null, null, null, null, (this.pieDataSource.GetSummarization() == EvlaRex.Summarization.None && this.pieDataSource.GetAggregation() != EvlaRex.Aggregation.None) ? EvlaRex.Summarization.Average : this.pieDataSource.GetSummarization(), this.pieDataSource.GetAggregation());
				}
				else
				{
					this.pieChart.SetParameters(this.pieDataSource.GetWidth() / scale.x, this.pieDataSource.GetLength() / scale.z, this.pieDataSource.Rotation, this.pieDataSource.GetTitle(), this.pieDataSource.GetLook(), this.pieDataSource.GetShowLegend(), this.pieDataSource.GetHideZeroValuesInLegend(), this.pieDataSource.GetTextScale(), this.pieDataSource.GetYHeight() / scale.y, (EvlaRex.StatusChartType)this.pieDataSource.GetChartType(), EvlaRex.StatusChartArgumentType.Automatic, null, null, null, null, null, this.pieDataSource.GetSummarization(), this.pieDataSource.GetAggregation());
				}
				// For an attached chart in a run, the data is taken from the attached object's run
				// space, not the one passed in.
				if (EOLeader != null && this.pieDataSource.AttachedObject != null)
				{
					EOLeader = ((Element)this.pieDataSource.AttachedObject).GetRunSpace(EOLeader) as ObjectRunSpace;
				}
				List<DataPoint> list = this.pieDataSource.GetDataSource().A(EOLeader).ToList<DataPoint>();
				// The sample point is added only outside a run; an empty result during a run gives
				// an empty chart.
				if (EOLeader == null && list.Count == 0)
				{
					list.AddRange(StatusChart2.CreateSampleDataPoints());
				}
				if (this.pieDataSource.GetAggregation() != EvlaRex.Aggregation.None)
				{
					foreach (DataPoint dataPoint in list)
					{
						// With aggregation on, a string argument cannot be placed on the date
						// axis. It is reported as a runtime warning when there is a run space and
						// left unchanged.
						if (dataPoint.Argument is string)
						{
							if (EOLeader != null)
							{
								WarningReporter.ReportRuntimeWarning(new ExpressionException(BitmapFactory.Cz()), BitmapFactory.CK(), dataPoint.ArgumentString, EOLeader);
							}
						}
						else
						{
							object argument = dataPoint.Argument;
							if (argument is double)
							{
								// A double argument is read as hours from the start time; for
								// example, 1.5 becomes the start time plus 1 hour 30 minutes.
								// Arguments of other types are left unchanged.
								double totalHours = (double)argument;
								dataPoint.Argument = this.findContainerLibrary(runSpace).Runtime.GetSettings().StartTime + TimeSpan.FromHours(totalHours);
							}
						}
					}
				}

				// lastDataCount is the number of points already in the scene chart. Points below
				// it are updated in place, and points beyond it are appended.
				for (int i = 0; i < list.Count; i++)
				{
					if (i >= this.lastDataCount)
					{
						this.pieChart.AddData(list[i]);
						this.lastDataCount++;
					}
					else
					{
						this.pieChart.UpdateData(i, list[i]);
					}
				}
				// Extra points are removed from the end. For example, going from 5 points to 3
				// updates indexes 0 to 2, then removes index 4 and then index 3.
				while (this.lastDataCount > list.Count)
				{
					this.pieChart.RemoveData(this.lastDataCount - 1);
					this.lastDataCount--;
				}
			}

			/// <summary>
			/// Through a creator, the chart is removed as that creator's child; without one, it
			/// destroys itself. The count is reset so that later syncing starts from zero.
			/// </summary>
			public void DestroyGraphics(IDisplayTransform creator)
			{
				if (this.pieChart != null)
				{
					if (creator != null)
					{
						creator.DestroyChild(this.pieChart);
					}
					else
					{
						this.pieChart.Destroy();
					}
					this.pieChart = null;
					this.lastDataCount = 0;
				}
			}

			public IEnumerable<IDrawingElement> TopLevelDisplays
			{
				get
				{
					yield return this.pieChart;
					yield break;
				}
			}

			public AldaLix.Vector3 Offset
			{
				get
				{
					return this.offset;
				}
				set
				{
					this.offset = value;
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
					return this.pieDataSource;
				}
			}

			public IEnumerable<AldaLix.IMaterial> AppliedMaterials
			{
				get
				{
					return null;
				}
			}

			private StatusChart2 pieDataSource;

			private IDisplayStatusChart pieChart;

			/// <summary>
			/// Counts the points pushed to pieChart; UpdateGraphics keeps it equal to the length of
			/// the last list, and DestroyGraphics sets it back to zero.
			/// </summary>
			private int lastDataCount;

			private AldaLix.Vector3 offset;
		}
	}
}
