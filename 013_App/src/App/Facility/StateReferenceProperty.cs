/*
 * Defines a table column whose cells name a model state, and the per-row StateReference logic that
 * turns such a name into a state variable, index expressions, a parameter position or a run-space
 * slot. The column keeps a reference kind that limits which other columns it accepts, plus flags
 * that feed its value provider and property grid. It also keeps a default-index collection that
 * LoadDefaultValueFrom overwrites from a row's index expressions and RestoreDefaultValue swaps
 * back and forth. Nested editors hold X, Y and Z texts that are either invariant-culture numbers
 * or names of numeric columns; they re-resolve those names when tables, columns or properties
 * change, and read or write values through rows. Removal handlers share one delegate field,
 * updated by compare-and-swap and invoked before the base removal runs.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

using AddInContexts;
using App.Bindings;
using App.Expressions2;
using App.Model;
using App.Properties;
using App.Tables;
using Csv;
using Parsing;
using PropertyGrid;
using ValueProviders;

using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

using GalteZa;

namespace App.Facility
{
	[PropertyDefinitionName("StateProperty")]
	internal class StateReferenceProperty : NumericPropertyDefinition, IStateReferencePropertyDefinition, GalteZa.IStateReferenceTableColumn
	{
		#region Private State
		/// <summary>
		/// Passed to the ValueNameCollector and written as an XML attribute on every save; false
		/// after construction.
		/// </summary>
		private bool _isAssignable;
		/// <summary>
		/// Limits which columns QualifyAsValidReference accepts; starts as AnyState, which is also
		/// the value WriteXmlAttributes leaves out.
		/// </summary>
		private StateReferenceType _stateReferenceType;
		/// <summary>
		/// Handed to the ValueNameCollector by the ValueProvider getter.
		/// </summary>
		private bool _dontUseAssociatedObjects;
		private bool _suppressNotification;
		/// <summary>
		/// Delegate chain of removal handlers, replaced as a whole by the compare-and-swap loops
		/// below and invoked by NotifyPropertyRemoved; null when no handler is registered.
		/// </summary>
		private EventHandler _notificationHandler;
		/// <summary>
		/// The column's own default indices, which GetIndexValuesFor returns when the context has
		/// no node of its own.
		/// </summary>
		private DefaultIndexCollection _indexDefaultValues;
		#endregion

		#region Constructor
		/// <summary>
		/// The base is set up as Real numeric, but NativeObjectType reports string because the
		/// cells hold state names.
		/// </summary>
		public StateReferenceProperty(string name) : base(name, NumericDataType.Real)
		{
			// Create Default Indices
			this.StatePropertyIndexDefaultValue = new DefaultIndexCollection(this);

			// Initialize properties
			this._stateReferenceType = StateReferenceType.AnyState;
			duQ = NullString;
			duY = DataFormat.List;
			this._isAssignable = false;
		}
		#endregion

		/// <summary>
		/// Each row gets a StateReference, whose partial part below parses the cell text.
		/// </summary>
		public override PropertyInstance CreateInstance(TableRow table)
		{
			return new StateReference(this, table);
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.aKg();
		}

		public override string GetGridObjectDescription()
		{
			return ResourceStrings.aKH();
		}


		#region IsAssignable
		public bool GetIsAssignable()
		{
			return _isAssignable;
		}

		/// <summary>
		/// Unlike ReadIsAssignable, which the XML reader uses, this setter also calls A with the
		/// property name and a null set.
		/// </summary>
		public void SetIsAssignable(bool value)
		{
			_isAssignable = value;
			this.A("IsAssignable", (PropertyDefinitionSet)null);
		}
		#endregion

		#region DontUseAssociatedObjects
		public bool GetDontUseAssociatedObjects()
		{
			return _dontUseAssociatedObjects;
		}

		/// <summary>
		/// Same pattern as SetIsAssignable: store the value, then call A with the property name.
		/// </summary>
		public void SetDontUseAssociatedObjects(bool value)
		{
			_dontUseAssociatedObjects = value;
			this.A("DontUseAssociatedObjects", (PropertyDefinitionSet)null);
		}
		#endregion

		#region SuppressNotification
		public bool GetSuppressNotification()
		{
			return _suppressNotification;
		}

		public void SetSuppressNotification(bool value)
		{
			_suppressNotification = value;
		}
		#endregion


		#region ReferenceType
		public StateReferenceType GetReferenceType()
		{
			return _stateReferenceType;
		}

		/// <summary>
		/// Makes no A call, unlike the two setters above; the grid item, CopyFrom and the XML
		/// reader all go through it.
		/// </summary>
		public void SetReferenceType(StateReferenceType value)
		{
			_stateReferenceType = value;
		}
		#endregion

		/// <summary>
		/// The base test is a precondition: if it fails, the kinds are not compared at all.
		/// </summary>
		public override bool QualifyAsValidReference(PropertyDefinition property)
		{
			if (base.QualifyAsValidReference(property))
			{
				//AnyState - Any type of state reference
				if (_stateReferenceType == StateReferenceType.AnyState)
					return true;

				//Check Object of certain type
				var obj = property as StateReferenceProperty;
				// A State reference accepts StateVariable and Task properties. StateVariable and
				// Task accept each other, and any kind accepts its own kind. Only AnyState accepts
				// everything.
				if (this.GetReferenceType() == StateReferenceType.State
					&& obj.GetReferenceType() == StateReferenceType.StateVariable)
					return true;

				if (this.GetReferenceType() == StateReferenceType.State
					&& obj.GetReferenceType() == StateReferenceType.Task)
					return true;

				if (GetReferenceType() == StateReferenceType.StateVariable
					&& obj.GetReferenceType() == StateReferenceType.Task)
					return true;

				if (GetReferenceType() == StateReferenceType.Task
					&& obj.GetReferenceType() == StateReferenceType.StateVariable)
					return true;

				if (obj.GetReferenceType() == _stateReferenceType)
					return true;

			}
			return false;
		}

		/// <summary>
		/// Puts the number of default indices for the given set into the acD format string; a null
		/// collection counts as 0.
		/// </summary>
		private string GetQueueSetAutoPlacementButtonLabel(PropertyDefinitionSet propertyBagDefinition)
		{
			return string.Format(ResourceStrings.aeD(), this.GetIndexValuesFor(propertyBagDefinition)?.Count ?? 0);
		}

		/// <summary>
		/// After the base items, adds a category holding the reference kind, the numeric format and
		/// a button item that shows the default-index count and exposes that collection.
		/// </summary>
		public override GridItemList GetGridPropertyItemList(
		  GridItemList itemList,
		  PropertyGridContext propBagDef)
		{
			base.GetGridPropertyItemList(itemList, propBagDef);
			PropertyGridItem lsVar = itemList.AddCategory(ResourceStrings.df());
			// The item's default is AnyState, matching the constructor.
			itemList.Add(new PropertyGridItem(ResourceStrings.aKI(), lsVar, (object)this.GetReferenceType(), (object)StateReferenceType.AnyState, PropertyGridFeel.none, ResourceStrings.aKh(), (IGridProperty)new GridPropertyBase<StateReferenceType>(new Func<StateReferenceType>(this.GetReferenceType), new Action<StateReferenceType>(this.SetReferenceType), (PropertyValidator<StateReferenceType>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<Color>)null)));
			itemList.Add(new PropertyGridItem(ResourceStrings.YM(), lsVar, (object)this.NumericDataFormat, (object)NumericFormat.Real, PropertyGridFeel.none, ResourceStrings.Yl(), (IGridProperty)new GridPropertyBase<NumericFormat>(new Func<NumericFormat>(() => this.NumericDataFormat), new Action<NumericFormat>(value => this.NumericDataFormat = value), (PropertyValidator<NumericFormat>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<Color>)null)));
			// Stays null without a grid context; the button then works on whatever
			// GetIndexValuesFor returns for a null set.
			PropertyDefinitionSet propertyGroup = null;
			if (propBagDef != null)
				propertyGroup = propBagDef.GetPropertyGroupDefinition(duy.dvH);
			// The button's setter ignores input. Its label and collection are recomputed from
			// propertyGroup on each call, so the shown count follows edits to the indices.
			PropertyGridItem ls = new PropertyGridItem(ResourceStrings.aCW(), lsVar, (object)this.GetQueueSetAutoPlacementButtonLabel(propertyGroup), (object)this.GetQueueSetAutoPlacementButtonLabel(propertyGroup), PropertyGridFeel.button, ResourceStrings.aCw(), (IGridProperty)new GridPropertyBase<string>(new Func<string>(() => this.GetQueueSetAutoPlacementButtonLabel(propertyGroup)), (Action<string>)(o => { }), new Func<IObjectCollection>(() => this.GetIndexValuesFor(propertyGroup))));
			ls.SetDynamic(true);
			// The button goes directly after the item that SequenceHelper.A locates by the acA
			// text, not at the end of the list.
			int firstIndex = SequenceHelper.A<PropertyGridItem>(itemList, pg => pg.HtD == ResourceStrings.acA());
			itemList.Insert(firstIndex + 1, ls);
			return itemList;
		}

		/// <summary>
		/// Builds a fresh collector on every read, so later flag or kind changes show up at the
		/// next access.
		/// </summary>
		internal override IValueSource ValueProvider
		{
			get
			{
				return new ValueNameCollector(NullString, GetIsAssignable(), GetDontUseAssociatedObjects(), _stateReferenceType, null);
			}
		}

		#region Serialize
		protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet propertyBagDefinition)
		{
			base.WriteXmlAttributes(writer, context, propertyBagDefinition);
			// AnyState is left out, so the attribute appears only for a narrowed kind; a freshly
			// constructed column already holds AnyState.
			if (this.GetReferenceType() != StateReferenceType.AnyState)
				XmlHelper.a(writer, "ReferenceType", this.GetReferenceType().ToString());
			XmlHelper.A(writer, "IsAssignable", this.GetIsAssignable());
		}

		protected override void ReadXmlAttributes(XmlReader reader, LoadContext context, PropertyDefinitionSet propertyBagDefinition)
		{
			base.ReadXmlAttributes(reader, context, propertyBagDefinition);
			// The private Read* helpers serve as the callbacks for the two attributes.
			XmlHelper.A<StateReferenceType>(reader, "ReferenceType", new Action<StateReferenceType>(this.ReadReferenceType));
			XmlHelper.A(reader, "IsAssignable", new Action<bool>(this.ReadIsAssignable));
		}

		protected override void WriteXmlBody(XmlWriter writer, XmlWriteContext context)
		{
			base.WriteXmlBody(writer, context);
			this.StatePropertyIndexDefaultValue.WriteXml(writer, context);
		}

		/// <summary>
		/// The base reader gets the first chance at the element; only when it declines does the
		/// default-index collection try it, and its result is returned.
		/// </summary>
		protected override bool ReadXmlBody(XmlReader reader, LoadContext context, INameValidator setter)
		{
			if (base.ReadXmlBody(reader, context, setter))
				return true;
			return this.StatePropertyIndexDefaultValue.ReadXml(reader, context);
		}
		#endregion

		public override Type NativeObjectType
		{
			get
			{
				return typeof(string);
			}
		}

		/// <summary>
		/// Only the reference kind is copied here, before base.CopyFrom runs; a source that is not
		/// a StateReferenceProperty leaves the kind as it is.
		/// </summary>
		public override void CopyFrom(PropertyDefinition a_in)
		{
			StateReferenceProperty sr = a_in as StateReferenceProperty;
			if (sr != null)
			{
				this.SetReferenceType(sr.GetReferenceType());
			}
			base.CopyFrom(a_in);
		}

		#region Default Value
		/// <summary>
		/// Overwrites the set's default indices with the row's index expressions. Returns a memento
		/// tuple for RestoreDefaultValue: the old array, the new array, the set and the base
		/// result.
		/// </summary>
		public override object LoadDefaultValueFrom(PropertyInstance element, PropertyDefinitionSet propertyBag)
		{
			// Get the result from the base property.
			object baseResult = base.LoadDefaultValueFrom(element, propertyBag);

			// Load the table object default indices state variables
			DefaultIndex[] defaultIndexArray = null;
			DefaultIndex[] defaultIndexArrayCopy = null;
			var table = element as StateReference;
			// With no cells, both arrays stay null, and a later restore leaves the indices as they are.
			if (table.GetIndexExpressions()?.Length > 0)
			{
				// This is the live collection; it is cleared and refilled below.
				var indexValues = GetIndexValuesFor(propertyBag);

				// Make a snapshot of the current indices default value array, which we're going to replace.
				defaultIndexArray = indexValues.ToArray();

				// Keys are the 1-based Dimension. Values are fresh DefaultIndex objects, so
				// changing them leaves the snapshot entries untouched. A repeated Dimension makes
				// ToDictionary throw.
				var map = defaultIndexArray.ToDictionary(p => p.Dimension, p => new DefaultIndex(indexValues) { DefaultIndexValue = p.DefaultIndexValue });
				// Example: stored dimensions 1 and 3 hold 'a' and 'c', and the row is 'Q[i, j]'.
				// Dimension 1 becomes 'i', 2 is added as 'j' and 3 keeps 'c', giving i, j, c after
				// sorting.
				for (int i = 0; i < table.GetIndexExpressions().Length; i++)
				{
					var value = table.GetIndexExpressions()[i];
					if (map.ContainsKey(i + 1))
						map[i + 1].DefaultIndexValue = value.Text;
					else
						map[i + 1] = new DefaultIndex(indexValues)
						{
							DefaultIndexValue = value.Text
						};
				}

				// Sort the indices, and find the values of the sorted indices
				defaultIndexArrayCopy = map
						.OrderBy(p => p.Key)
						.Select(p => p.Value)
						.ToArray();

				// Dimensions beyond the row's expression count survive, as dimension 3 did in the
				// example above.
				indexValues.Clear();
				indexValues.AddRange(defaultIndexArrayCopy);
			}

			return Tuple.Create(defaultIndexArray, defaultIndexArrayCopy, propertyBag, baseResult);
		}

		/// <summary>
		/// Accepts only the exact tuple type LoadDefaultValueFrom builds; anything else, including
		/// null, returns null without restoring the base value.
		/// </summary>
		public override object RestoreDefaultValue(object memento)
		{
			var tuple = memento as Tuple<DefaultIndex[], DefaultIndex[], PropertyDefinitionSet, object>;
			if (tuple != null)
			{
				var indices = tuple.Item1;
				var cloned = tuple.Item2;
				var propertyBag = tuple.Item3;
				var baseResult = tuple.Item4;

				// Replace the current indices with the saved ones.
				var actualIndices = GetIndexValuesFor(propertyBag);
				// A null saved array leaves the collection unchanged.
				if (indices != null)
				{
					actualIndices.Clear();
					actualIndices.AddRange(indices);
				}

				// Restore the underlying default value.
				baseResult = base.RestoreDefaultValue(baseResult);

				// Swap the snapshots, so that the next call restores the other state.
				return Tuple.Create(cloned, indices, propertyBag, baseResult);
			}

			return null;
		}
		#endregion

		#region Notifications
		/// <summary>
		/// Add a notification handler, to be called immediately before we are removed.
		/// </summary>
		/// <param name="handler"></param>
		internal void AddPropertyRemovedHandler(EventHandler handler)
		{
			// Adds without a lock: read the chain, build a combined delegate, and publish it only
			// if the field still holds what was read. Otherwise another thread changed it, and the
			// loop retries with the new value. Delegates are immutable, so the chain that was read
			// is never altered.
			EventHandler h;
			EventHandler comparand;
			do
			{
				h = _notificationHandler;
				var value = (EventHandler)Delegate.Combine(h, handler);
				comparand = h;
				h = Interlocked.CompareExchange(ref _notificationHandler, value, comparand);
			} while ((object)h != comparand);
		}

		/// <summary>
		/// Remove a notification handler that was added using AddPropertyRemovedHandler.
		/// </summary>
		/// <param name="handler"></param>
		internal void RemovePropertyRemovedHandler(EventHandler handler)
		{
			EventHandler h;
			EventHandler comparand;
			do
			{
				h = _notificationHandler;
				// Delegate.Remove drops the last occurrence of handler, or returns the same chain
				// when it is absent; removing the only handler leaves null.
				var value = (EventHandler)Delegate.Remove(h, handler);
				comparand = h;
				h = Interlocked.CompareExchange(ref _notificationHandler, value, comparand);
			} while ((object)h != comparand);
		}

		/// <summary>
		/// Notify handlers that were added via AddPropertyRemovedHandler immediately before we are removed
		/// </summary>
		public override void NotifyPropertyRemoved()
		{
			// Call "notification handlers" that were added for our removal notifications,
			// immediately prior to removal.
			_notificationHandler?.Invoke(this, EventArgs.Empty);
			base.NotifyPropertyRemoved();
		}
		#endregion

		#region Default Indices
		private DefaultIndexCollection StatePropertyIndexDefaultValue
		{
			get => this._indexDefaultValues;
			set => this._indexDefaultValues = value;
		}

		/// <summary>
		/// Retrieves the default indices for the given context.
		/// </summary>
		public DefaultIndexCollection GetIndexValuesFor(PropertyDefinitionSet context)
		{
			// When the context is duy itself, the own collection is returned without asking A.
			if (context == duy)
				return this.StatePropertyIndexDefaultValue;
			// Otherwise A(dup, context) may yield a node with context-specific indices; without
			// one, the own collection is the fallback.
			BagNode node = this.A(dup, context);
			if (node != null)
				return node.GetDefaultIndices();
			return this.StatePropertyIndexDefaultValue;
		}

		/// <summary>
		/// Retrieve StatePropertyDefaultIndices from given context.
		/// </summary>
		public IStatePropertyDefaultIndices GetIndexDefaultValues(IPropertyDefinitions context)
		{
			// A context that is not a PropertyDefinitionSet arrives as null.
			return GetIndexValuesFor(context as PropertyDefinitionSet);
		}

		#endregion

		#region Xml Body Helpers
		private void ReadReferenceType(StateReferenceType value)
		{
			this.SetReferenceType(value);
		}
		/// <summary>
		/// Writes the field directly, so loading skips the A call that SetIsAssignable makes.
		/// </summary>
		private void ReadIsAssignable(bool value)
		{
			_isAssignable = value;
		}
		#endregion

		/// <summary>
		/// Number editor for the placement coordinates. Text is parsed and formatted with the
		/// invariant culture, an empty value converts to 0, and unparsable text never falls back to
		/// a number.
		/// </summary>
		private sealed class NullableDoubleValueEditor : ValueEditorBase<NumericPropertyDefinition, NumericProperty, double?, double>
		{
			public NullableDoubleValueEditor(StateReferenceProperty owner, Func<string> getName, bool allowParentReference = false, IGridObject errorNotificationObject = null)
				: base(owner, getName, allowParentReference, errorNotificationObject)
			{
			}

			protected override string FormatNullableValue(double? value)
			{
				if (!value.HasValue)
					return null;
				return value.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
			}

			protected override string FormatValue(double value)
			{
				return value.ToString(CultureInfo.InvariantCulture);
			}

			protected override double Convert(double? value)
			{
				return value.GetValueOrDefault();
			}

			/// <summary>
			/// NumberStyles.Any accepts signs, exponents, thousands separators and the like, so
			/// '1,000' and '1e3' both become 1000; a comma is never a decimal separator here.
			/// </summary>
			protected override bool TryParse(string text, out double? value)
			{
				value = null;
				double parsed;
				if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out parsed))
				{
					value = parsed;
					return true;
				}
				return false;
			}

			protected override bool FallbackToDefaultValue
			{
				get { return false; }
			}

			/// <summary>
			/// Not reached while FallbackToDefaultValue is false.
			/// </summary>
			protected override double? FallbackValueFrom(string text)
			{
				return null;
			}

			/// <summary>
			/// Anything other than a NumericProperty, null included, yields the fallback.
			/// </summary>
			protected override double GetValueFromProperty(PropertyInstance instance, double fallback)
			{
				return (instance as NumericProperty)?.GetRealValue() ?? fallback;
			}
		}

		/// <summary>
		/// Holds the X, Y and Z texts of a placement, each backed by an editor once an owner is
		/// known. Before that, the plain strings, which start as '0', are stored and returned.
		/// </summary>
		public class QueueSetPlacementEditor : IGridObject
		{
			private const string ElementName = "QueueSetAutoPlacement";
			private StateReferenceProperty _owner;
			private readonly Func<string[]> _getCandidates;
			private readonly Action _onChanged;
			private NullableDoubleValueEditor _xEditor;
			private NullableDoubleValueEditor _yEditor;
			private NullableDoubleValueEditor _zEditor;
			private string _xValue = "0";
			private string _yValue = "0";
			private string _zValue = "0";

			public QueueSetPlacementEditor(Func<string[]> getCandidates, Action onChanged = null, StateReferenceProperty owner = null)
			{
				// A null candidate source becomes an empty list, so the grid can call it without a
				// check.
				_getCandidates = getCandidates ?? (() => Array.Empty<string>());
				_onChanged = onChanged;
				_owner = owner;
				// Creates nothing while owner is null; Refresh builds the editors later.
				this.EnsureEditors();
			}

			/// <summary>
			/// Rebuilds the editors when the owner changes or none exist yet, carrying the current
			/// texts over. A null owner is ignored, and an unchanged owner that already has editors
			/// is a no-op.
			/// </summary>
			public void Refresh(StateReferenceProperty owner)
			{
				if (owner == null)
					return;
				bool ownerChanged = _owner != owner;
				_owner = owner;
				if (!ownerChanged && _xEditor != null)
					return;
				// Read through the getters before the editors are dropped, so the editors' own
				// text is what gets reapplied, for example '2.5' for an entered '2.50'.
				string x = this.GetXValue();
				string y = this.GetYValue();
				string z = this.GetZValue();
				_xEditor = null;
				_yEditor = null;
				_zEditor = null;
				this.EnsureEditors();
				// Set again after EnsureEditors, so the new editors resolve the texts against the
				// new owner and the plain strings match them.
				this.SetXValue(x);
				this.SetYValue(y);
				this.SetZValue(z);
			}

			/// <summary>
			/// The X editor stands for all three: they are created and cleared together.
			/// </summary>
			private void EnsureEditors()
			{
				if (_owner == null || _xEditor != null)
					return;
				_xEditor = this.CreateEditor(ResourceStrings.acS(), _xValue);
				_yEditor = this.CreateEditor(ResourceStrings.acT(), _yValue);
				_zEditor = this.CreateEditor(ResourceStrings.acU(), _zValue);
			}

			private NullableDoubleValueEditor CreateEditor(string label, string value)
			{
				// Parent references are allowed, and errors are reported against this placement
				// rather than the owner column.
				NullableDoubleValueEditor editor = new NullableDoubleValueEditor(_owner, () => label, true, this);
				editor.SetText(value ?? string.Empty);
				return editor;
			}

			public string GetXValue()
			{
				// Editor text wins; the stored string is used only while no editor exists.
				return _xEditor?.GetText() ?? _xValue;
			}

			public void SetXValue(string value)
			{
				// Null is stored as an empty string; an existing editor re-parses the text at
				// once.
				_xValue = value ?? string.Empty;
				if (_xEditor != null)
					_xEditor.SetText(_xValue);
			}

			public string GetYValue()
			{
				return _yEditor?.GetText() ?? _yValue;
			}

			public void SetYValue(string value)
			{
				_yValue = value ?? string.Empty;
				if (_yEditor != null)
					_yEditor.SetText(_yValue);
			}

			public string GetZValue()
			{
				return _zEditor?.GetText() ?? _zValue;
			}

			public void SetZValue(string value)
			{
				_zValue = value ?? string.Empty;
				if (_zEditor != null)
					_zEditor.SetText(_zValue);
			}

			/// <summary>
			/// When set, takes the place of the editor's ErrorMessage in the grid item's string
			/// callback for X; the Y and Z providers below work the same way.
			/// </summary>
			public Func<string> XFallbackProvider { get; set; }

			public Func<string> YFallbackProvider { get; set; }

			public Func<string> ZFallbackProvider { get; set; }

			public string GetGridObjectClassName()
			{
				return ResourceStrings.acp();
			}

			public string GetGridObjectDescription()
			{
				return ResourceStrings.acQ();
			}

			public string GetGridObjectInstanceName()
			{
				return "Queue Set Location";
			}

			public GridItemList GetGridPropertyItemList(GridItemList itemList, PropertyGridContext propertyBagDefinition)
			{
				PropertyGridItem group = itemList.AddCategory(ResourceStrings.Up());
				// Each setter stores the text and then invokes _onChanged; the candidate list is
				// fetched anew on each request.
				itemList.Add(new PropertyGridItem(ResourceStrings.acS(), group, (object)this.GetXValue(), (object)"0", PropertyGridFeel.editlist, ResourceStrings.acs(), (IGridProperty)new GridPropertyBase<string>(new Func<string>(this.GetXValue), new Action<string>(value => { this.SetXValue(value); _onChanged?.Invoke(); }), (PropertyValidator<string>)null, new Func<string[]>(() => _getCandidates()), new Func<string>(() => XFallbackProvider != null ? XFallbackProvider() : _xEditor?.ErrorMessage), (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<Color>)null)));
				itemList.Add(new PropertyGridItem(ResourceStrings.acT(), group, (object)this.GetYValue(), (object)"0", PropertyGridFeel.editlist, ResourceStrings.act(), (IGridProperty)new GridPropertyBase<string>(new Func<string>(this.GetYValue), new Action<string>(value => { this.SetYValue(value); _onChanged?.Invoke(); }), (PropertyValidator<string>)null, new Func<string[]>(() => _getCandidates()), new Func<string>(() => YFallbackProvider != null ? YFallbackProvider() : _yEditor?.ErrorMessage), (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<Color>)null)));
				itemList.Add(new PropertyGridItem(ResourceStrings.acU(), group, (object)this.GetZValue(), (object)"0", PropertyGridFeel.editlist, ResourceStrings.acu(), (IGridProperty)new GridPropertyBase<string>(new Func<string>(this.GetZValue), new Action<string>(value => { this.SetZValue(value); _onChanged?.Invoke(); }), (PropertyValidator<string>)null, new Func<string[]>(() => _getCandidates()), new Func<string>(() => ZFallbackProvider != null ? ZFallbackProvider() : _zEditor?.ErrorMessage), (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<Color>)null)));
				return itemList;
			}

			/// <summary>
			/// No editor yields an empty array, as does a text that failed to resolve.
			/// </summary>
			public double[] GetXValues(TableRow row)
			{
				return _xEditor?.GetValueArray(row) ?? Array.Empty<double>();
			}

			public double[] GetYValues(TableRow row)
			{
				return _yEditor?.GetValueArray(row) ?? Array.Empty<double>();
			}

			public double[] GetZValues(TableRow row)
			{
				return _zEditor?.GetValueArray(row) ?? Array.Empty<double>();
			}

			/// <summary>
			/// True when any of the three editors references the instance; a missing editor counts
			/// as false.
			/// </summary>
			public bool HasValueFor(PropertyInstance instance)
			{
				if (!(_xEditor?.IsReferenceTo(instance) ?? false) && !(_yEditor?.IsReferenceTo(instance) ?? false))
				{
					return _zEditor?.IsReferenceTo(instance) ?? false;
				}
				return true;
			}

			/// <summary>
			/// The same any-of-three test against a table, through IsReferenceInObject.
			/// </summary>
			public bool HasValueIn(Table2 table)
			{
				if (!(_xEditor?.IsReferenceInObject(table) ?? false) && !(_yEditor?.IsReferenceInObject(table) ?? false))
				{
					return _zEditor?.IsReferenceInObject(table) ?? false;
				}
				return true;
			}

			/// <summary>
			/// Forwards to each existing editor; each one decides for itself whether to re-resolve
			/// its text.
			/// </summary>
			public void OnReferenceKindChanged(ReferenceKind kind)
			{
				_xEditor?.OnReferenceKindChanged(kind);
				_yEditor?.OnReferenceKindChanged(kind);
				_zEditor?.OnReferenceKindChanged(kind);
			}

			public void OnTableChanged(Table2 table, ChangeKind change)
			{
				_xEditor?.OnTableChanged(table, change);
				_yEditor?.OnTableChanged(table, change);
				_zEditor?.OnTableChanged(table, change);
			}

			public void OnColumnChanged(Table2 table, PropertyDefinition property, ChangeKind change)
			{
				_xEditor?.OnColumnChanged(table, property, change);
				_yEditor?.OnColumnChanged(table, property, change);
				_zEditor?.OnColumnChanged(table, property, change);
			}

			public void OnPropertyChanged(PropertyDefinition property, ChangeKind change)
			{
				_xEditor?.OnPropertyChanged(property, change);
				_yEditor?.OnPropertyChanged(property, change);
				_zEditor?.OnPropertyChanged(property, change);
			}

			/// <summary>
			/// Puts the X, Y and Z texts, as the getters return them, inside one
			/// QueueSetAutoPlacement element; ReadXmlElement reads the same names back.
			/// </summary>
			internal void WriteXmlElement(XmlWriter xmlWriter, XmlWriteContext context)
			{
				xmlWriter.WriteStartElement(ElementName);
				XmlHelper.B(xmlWriter, "X", this.GetXValue());
				XmlHelper.B(xmlWriter, "Y", this.GetYValue());
				XmlHelper.B(xmlWriter, "Z", this.GetZValue());
				xmlWriter.WriteEndElement();
			}

			/// <summary>
			/// Returns null unless the reader is on a QueueSetAutoPlacement element; the result has
			/// an empty candidate list and no change callback.
			/// </summary>
			internal static QueueSetPlacementEditor FromXml(XmlReader reader, LoadContext context, StateReferenceProperty owner)
			{
				if (reader.Name != ElementName)
					return null;
				QueueSetPlacementEditor editor = new QueueSetPlacementEditor(() => Array.Empty<string>(), null, owner);
				editor.ReadXmlElement(reader, context);
				return editor;
			}

			internal bool ReadXmlElement(XmlReader reader, LoadContext context)
			{
				return XmlHelper.A(reader, ElementName, new XmlHelper.ElementReadAction(elementReader =>
				{
					// Values read go through the setters, so with an owner each one is parsed and
					// resolved as it arrives.
					XmlHelper.A(reader, "X", new Action<string>(this.SetXValue));
					XmlHelper.A(reader, "Y", new Action<string>(this.SetYValue));
					XmlHelper.A(reader, "Z", new Action<string>(this.SetZValue));
				}), null);
			}

			/// <summary>
			/// Only column references count; a plain number on every axis gives false.
			/// </summary>
			internal bool HasAnyValue()
			{
				if (!(_xEditor?.HasReference() ?? false) && !(_yEditor?.HasReference() ?? false))
				{
					return _zEditor?.HasReference() ?? false;
				}
				return true;
			}
		}

		/// <summary>
		/// Shared core of the coordinate editors. The text is either a number the subclass parses,
		/// or the name of a column of type TDefinition, optionally 'Table.Column' in parent mode.
		/// The result is kept as a value, a cached value array or a referenced property, plus an
		/// error message.
		/// </summary>
		private abstract class ValueEditorBase<TDefinition, TInstance, TNullable, TValue>
			where TDefinition : PropertyDefinition
			where TInstance : PropertyInstance
		{
			/// <summary>
			/// ToString returns this for an empty text when the owner's ba() is true.
			/// </summary>
			private const string UnresolvedPlaceholder = "□";
			private readonly StateReferenceProperty _owner;
			private readonly Func<string> _getName;
			private readonly bool _allowParentReference;
			private readonly IGridObject _errorNotificationObject;
			private TNullable _value;
			/// <summary>
			/// Caches the one-element array for a numeric text; it is null for references and
			/// errors, for which GetValueArray computes values per row.
			/// </summary>
			private TValue[] _values;
			private TDefinition _referencedProperty;
			private string _text;
			private string _errorMessage;

			protected abstract string FormatNullableValue(TNullable value);
			protected abstract string FormatValue(TValue value);
			protected abstract TValue Convert(TNullable value);
			protected abstract bool TryParse(string text, out TNullable value);
			protected abstract TNullable FallbackValueFrom(string text);
			protected abstract TValue GetValueFromProperty(PropertyInstance instance, TValue fallback);

			public ValueEditorBase(StateReferenceProperty owner, Func<string> getName, bool allowParentReference = false, IGridObject errorNotificationObject = null)
			{
				_owner = owner;
				_getName = getName;
				_allowParentReference = allowParentReference;
				_errorNotificationObject = errorNotificationObject;
				_value = default(TNullable);
			}

			/// <summary>
			/// Sets a number directly, dropping any reference and error without the change report
			/// that SetText makes.
			/// </summary>
			public void SetValue(TNullable value)
			{
				_value = value;
				_values = new TValue[] { Convert(value) };
				_text = FormatNullableValue(_value);
				_referencedProperty = default(TDefinition);
				_errorMessage = null;
			}

			public TNullable Value
			{
				get { return _value; }
			}

			internal TDefinition ReferencedProperty
			{
				get { return _referencedProperty; }
			}

			/// <summary>
			/// Gives 'Table.Column' when parent references are allowed, both owner and referenced
			/// column report ba(), and the column has an HXb; otherwise the bare column name.
			/// </summary>
			internal string ReferencedName
			{
				get
				{
					if (_referencedProperty == null)
						return null;
					if (_allowParentReference && _owner.ba() && _referencedProperty.ba() && _referencedProperty.HXb != null)
						return _referencedProperty.HXb.Name + "." + _referencedProperty.Name;
					return _referencedProperty.Name;
				}
			}

			public bool HasReference()
			{
				return _referencedProperty != null;
			}

			protected virtual bool FallbackToDefaultValue
			{
				get { return false; }
			}

			/// <summary>
			/// The order is: formatted number, then referenced name, then the raw text, so an
			/// unresolved entry shows as typed. Example: after SetText('2.50') this returns '2.5'.
			/// </summary>
			public string GetText()
			{
				return FormatNullableValue(_value) ?? ReferencedName ?? _text ?? string.Empty;
			}

			/// <summary>
			/// Clears all state, then tries in order a number, a column of the owner's duy and, in
			/// parent mode, a 'Table.Column' path. It records an error when none applies and
			/// reports only a change of error message.
			/// </summary>
			public void SetText(string text)
			{
				// Kept to detect at the end whether the error changed.
				string previousError = _errorMessage;
				_value = default(TNullable);
				_values = null;
				_referencedProperty = default(TDefinition);
				_errorMessage = null;
				_text = text;
				// Blank or null text ends with no value, no reference and no error.
				if (!string.IsNullOrWhiteSpace(_text))
				{
					TNullable parsed;
					if (TryParse(_text, out parsed))
					{
						_value = parsed;
						_values = new TValue[] { Convert(parsed) };
					}
					else
					{
						_value = default(TNullable);
						_values = null;
						// The match must be exactly TDefinition, not a subclass.
						TDefinition found = _owner.duy?.A(_text, RuleOrigin.Cod) as TDefinition;
						if (found != null && found.GetType() == typeof(TDefinition))
							_referencedProperty = found;
						if (_allowParentReference && _owner.ba())
						{
							// When the path resolves to a parent table, its column lookup replaces
							// any earlier match.
							ExpressionParser.ParsedPath path = ExpressionParser.A(_text, (List<Token2>)null);
							if (path.a() == null)
							{
								// Only a two-part path of two Member1 tokens, like
								// 'Orders.Weight', counts as Table.Column; the table is searched
								// among the tables of the owner's HXb Parent.
								if (path.A()?.Length == 2 && path.A()[0].Kind == ItemState.Member1 && path.A()[1].Kind == ItemState.Member1)
								{
									Table2 parentTable = _owner.HXb?.Parent.GetTables().FindTable(path.A()[0].Text);
									if (parentTable != null)
										_referencedProperty = parentTable.GetScopeContext().GetPropertyColumns().A(path.A()[1].Text, RuleOrigin.Cod) as TDefinition;
								}
							}
						}
						// Never true for NullableDoubleValueEditor, whose FallbackToDefaultValue
						// is false.
						if (_referencedProperty == null && FallbackToDefaultValue)
						{
							_value = FallbackValueFrom(_text);
							_values = new TValue[] { Convert(_value) };
						}
					}
					// For double? the default is null, so a parsed 0 still counts as a value; only
					// text that is neither a number nor a column name sets the error.
					if (EqualityComparer<TNullable>.Default.Equals(_value, default(TNullable)) && _referencedProperty == null)
						_errorMessage = string.Format("'{0}' not recognized as a valid number or numeric property name.", _text);
				}
				// HXD hears only of a change: B is called when an error is set or its text
				// changes, b when it clears. The message embeds the text, so retyping a different
				// bad entry reports again.
				if (!string.Equals(previousError, _errorMessage, StringComparison.Ordinal) && _owner.HXD != null)
				{
					if (_errorMessage != null)
					{
						_owner.HXD.B(_errorNotificationObject ?? _owner, _getName());
						return;
					}
					_owner.HXD.b(_errorNotificationObject ?? _owner, _getName());
				}
			}

			public string ErrorMessage
			{
				get { return _errorMessage; }
			}

			/// <summary>
			/// An error wins over everything, then a stored number. A reference is read only from
			/// the same table, at position dup when that is in range and the cell there belongs to
			/// the referenced column. Every other case gives errorValue.
			/// </summary>
			public TValue GetValueFromRow(TableRow row, TValue errorValue, TValue missingValue)
			{
				if (_errorMessage != null)
					return errorValue;
				if (_value != null)
					return Convert(_value);
				if (_referencedProperty != null && _owner.HXb == _referencedProperty.HXb && _referencedProperty.dup >= 0 && _referencedProperty.dup < row.Count)
				{
					PropertyInstance instance = row[_referencedProperty.dup];
					if (instance.Bv() == _referencedProperty)
						return GetValueFromProperty(instance, missingValue);
				}
				return errorValue;
			}

			/// <summary>
			/// A stored number returns the cached one-element array, and a same-table reference
			/// gives one value from this row. A parent reference gives one value per child row, in
			/// row order, from the first foreign key of the referenced table that points at the
			/// owner's table and yields rows.
			/// </summary>
			public TValue[] GetValueArray(TableRow row)
			{
				if (_errorMessage != null)
					return Array.Empty<TValue>();
				if (_values != null)
					return _values;
				if (_owner.HXb == _referencedProperty?.HXb)
					return new TValue[] { this.GetValueFromRow(row, default(TValue), default(TValue)) };
				if (_allowParentReference && _owner.ba() && _referencedProperty != null)
				{
					Table2 ownerTable = _owner.HXb;
					Table2 referencedTable = _referencedProperty.HXb;
					if (ownerTable != null && referencedTable != null)
					{
						using (List<PropertyDefinition>.Enumerator columns = referencedTable.GetScopeContext().GetPropertyColumns().a())
						{
							while (columns.MoveNext())
							{
								ForeignKeyProperty foreignKey = columns.Current as ForeignKeyProperty;
								if (foreignKey == null || foreignKey.ParentTable != ownerTable || foreignKey.ParentColumn == null)
									continue;
								// row.dvn must be a TableEditor for the child rows to be obtained;
								// otherwise this key is skipped.
								ViewBindingList childRows = (row.dvn as TableEditor)?.GetEditor(row, foreignKey);
								if (childRows == null)
									continue;
								TValue[] values = new TValue[childRows.Count];
								int index = 0;
								foreach (TableRow childRow in childRows)
								{
									// A child cell that is not numeric contributes
									// default(TValue), which is 0 for double.
									values[index] = GetValueFromProperty(childRow[_referencedProperty.dup], default(TValue));
									index++;
								}
								return values;
							}
						}
					}
				}
				return Array.Empty<TValue>();
			}

			/// <summary>
			/// Writes a number into the referenced column. In parent mode with an index, when the
			/// column lives in another table, it writes into child row childIndex; otherwise into
			/// this row's cell.
			/// </summary>
			public void SetValueInRow(TNullable value, TableRow row, int? childIndex = null)
			{
				if (_referencedProperty == null)
					return;
				// Every matching foreign key is written, not just the first, and an out-of-range
				// index writes nothing; the row itself is then left alone.
				if (_allowParentReference && _owner.ba() && childIndex.HasValue)
				{
					Table2 ownerTable = _owner.HXb;
					Table2 referencedTable = _referencedProperty.HXb;
					if (ownerTable != null && referencedTable != null && ownerTable != referencedTable)
					{
						using (List<PropertyDefinition>.Enumerator columns = referencedTable.GetScopeContext().GetPropertyColumns().a())
						{
							while (columns.MoveNext())
							{
								ForeignKeyProperty foreignKey = columns.Current as ForeignKeyProperty;
								if (foreignKey == null || foreignKey.ParentTable != ownerTable || foreignKey.ParentColumn == null)
									continue;
								ViewBindingList childRows = (row.dvn as TableEditor)?.GetEditor(row, foreignKey);
								if (childRows != null && childIndex.Value >= 0 && childIndex.Value < childRows.Count)
								{
									TInstance childInstance = childRows[childIndex.Value][_referencedProperty.dup] as TInstance;
									if (childInstance != null)
										childInstance.HXJ = FormatNullableValue(value);
								}
							}
						}
						return;
					}
				}
				// Only NumericProperty cells are written, and only when the formatted text
				// differs, so an unchanged value is not rewritten.
				NumericProperty instance = row[_referencedProperty.dup] as NumericProperty;
				if (instance != null)
				{
					string text = FormatNullableValue(value);
					if (instance.HXJ != text)
						instance.HXJ = text;
				}
			}

			/// <summary>
			/// Parent mode only. Child rows are paired with values through Zip, so the shorter side
			/// decides: three child rows and two values write the first two rows and leave the
			/// third.
			/// </summary>
			public void SetValuesInRows(IEnumerable<TValue> values, TableRow row)
			{
				if (!_allowParentReference || !_owner.ba())
					return;
				Table2 ownerTable = _owner.HXb;
				Table2 referencedTable = _referencedProperty?.HXb;
				if (ownerTable == null || referencedTable == null || _referencedProperty == null)
					return;
				using (List<PropertyDefinition>.Enumerator columns = referencedTable.GetScopeContext().GetPropertyColumns().a())
				{
					while (columns.MoveNext())
					{
						ForeignKeyProperty foreignKey = columns.Current as ForeignKeyProperty;
						if (foreignKey == null || foreignKey.ParentTable != ownerTable || foreignKey.ParentColumn == null)
							continue;
						ViewBindingList childRows = (row.dvn as TableEditor)?.GetEditor(row, foreignKey);
						if (childRows == null)
							continue;
						foreach (var pair in Enumerable.Zip(childRows, values, (childRow, value) => new { Row = childRow, Value = value }))
						{
							TInstance childInstance = pair.Row[_referencedProperty.dup] as TInstance;
							if (childInstance != null)
								childInstance.HXJ = FormatValue(pair.Value);
						}
					}
				}
			}

			/// <summary>
			/// Matches the instance's own column or, for an IGanttRowInfo instance, any column
			/// whose Bv() shares the referenced column's HXb.
			/// </summary>
			public bool IsReferenceTo(PropertyInstance instance)
			{
				if (instance != null && _referencedProperty != null)
				{
					if (instance.Bv() == _referencedProperty)
						return true;
					if (instance is IGanttRowInfo && instance.Bv().HXb == _referencedProperty.HXb)
						return true;
				}
				return false;
			}

			public bool IsReferenceInObject(Table2 table)
			{
				return _referencedProperty != null && table != null && _referencedProperty.HXb == table;
			}

			/// <summary>
			/// Blank text shows '0' when there is no owner or its ba() is false, and the
			/// placeholder otherwise.
			/// </summary>
			public override string ToString()
			{
				if (!string.IsNullOrWhiteSpace(this.GetText()))
					return this.GetText();
				if (!(_owner?.ba() ?? false))
					return "0";
				return UnresolvedPlaceholder;
			}

			/// <summary>
			/// An Indirect change or a standing error re-runs SetText on the current text,
			/// rebinding by name.
			/// </summary>
			public void OnReferenceKindChanged(ReferenceKind kind)
			{
				if (kind == ReferenceKind.Indirect || _errorMessage != null)
					this.SetText(this.GetText());
			}

			public void OnTableChanged(Table2 table, ChangeKind change)
			{
				// The default ChangeKind re-resolves a parent reference into that table, and a
				// standing error always triggers a retry; CmE retries only when nothing is
				// referenced yet.
				if ((change == default(ChangeKind) && _allowParentReference && _referencedProperty?.HXb == table) || _errorMessage != null)
				{
					this.SetText(this.GetText());
					return;
				}
				if (change == ChangeKind.CmE && _referencedProperty == null)
					this.SetText(this.GetText());
			}

			public void OnColumnChanged(Table2 table, PropertyDefinition property, ChangeKind change)
			{
				// GetText returns the referenced column's current name, so re-running SetText
				// rebinds after a rename; with a standing error, the text is simply tried again.
				if (_referencedProperty == property || _errorMessage != null)
					this.SetText(this.GetText());
			}

			public void OnPropertyChanged(PropertyDefinition property, ChangeKind change)
			{
				if (_referencedProperty == property || _errorMessage != null)
					this.SetText(this.GetText());
			}

			/// <summary>
			/// Only an erroring editor whose text equals the instance's name writes the value into
			/// that instance's HXJ, in invariant format.
			/// </summary>
			public void UpdateFromProperty(PropertyInstance instance, double value)
			{
				if (ErrorMessage != null && this.GetText() == instance.Name)
					instance.HXJ = value.ToString(CultureInfo.InvariantCulture);
			}

			public enum ValueEditorMode
			{
				Primary = 0,
				Secondary = 1,
			}
		}
	}

	/// <summary>
	/// Errors met while resolving the named state's element index (an index out of range, an index
	/// expression that fails) are reported as errors of this property, through its ReportError; it
	/// has no compiled expression of its own to give the reporter's users.
	/// </summary>
	internal partial class StateReference : IRuleReporter
	{
		global::Engine.IExpressionEvaluator IRuleReporter.ExpressionEvaluator => null;

		/// <summary>
		/// The state variable of the model the value names: the name before any index part
		/// ("[...]"), looked up among the states of the model the row belongs to; null when there
		/// is no such state or the row belongs to no model.
		/// </summary>
		public StateVariable2 GetStateVariable()
		{
			// Example: ' Queue [2] ' trims to 'Queue [2]' and is looked up as 'Queue'.
			string name = HXJ?.Trim();
			if (string.IsNullOrEmpty(name))
				return null;
			int bracket = name.IndexOf('[');
			if (bracket >= 0)
				name = name.Substring(0, bracket).Trim();
			// A dotted value such as 'A.B' is looked up whole; ResolveStateRunSpace handles the
			// dotted forms itself.
			return HXm?.GetStates().FindByName(name);
		}

		/// <summary>
		/// The run space of the state the value names, as the object run space resolves it (the
		/// state's own value, no parameter); null when the name resolves to no state.
		/// </summary>
		public StateRunSpace GetStateRunSpace(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, App.Elements.ElementRunSpace element)
		{
			return new App.Expressions3.StateReference(this, context, objectRunSpace, -1, element).Variable;
		}

		/// <summary>
		/// The object the value names while a model runs: the property value as an object, resolved
		/// as every property instance resolves its own; callers take it as the entity it names.
		/// </summary>
		public object EvaluateElement(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, App.Elements.ElementRunSpace element)
		{
			return A(context, objectRunSpace, element, -1);
		}

		/// <summary>
		/// The index expressions of the value: the comma-separated parts of its index part
		/// ("Name[i, j]"), each compiled against the model the row belongs to; commas inside
		/// parentheses or brackets belong to their part. Empty when the value has no index part.
		/// </summary>
		public App.Expressions3.IndexExpression[] GetIndexExpressions()
		{
			string text = HXJ?.Trim();
			if (string.IsNullOrEmpty(text))
				return new App.Expressions3.IndexExpression[0];
			int open = text.IndexOf('[');
			int close = text.LastIndexOf(']');
			if (open < 0)
				return new App.Expressions3.IndexExpression[0];
			// A missing ']', or one placed before '[', makes the part take everything after '['.
			string inner = close > open ? text.Substring(open + 1, close - open - 1) : text.Substring(open + 1);
			List<App.Expressions3.IndexExpression> indices = new List<App.Expressions3.IndexExpression>();
			int depth = 0;
			int start = 0;
			// Running to inner.Length with a sentinel comma flushes the last part. Example:
			// 'f(a,b), c' splits into 'f(a,b)' and 'c', while 'Q[]' gives one empty expression.
			for (int i = 0; i <= inner.Length; i++)
			{
				char c = i < inner.Length ? inner[i] : ',';
				if (c == '(' || c == '[')
					depth++;
				else if (c == ')' || c == ']')
					depth--;
				else if (c == ',' && depth <= 0)
				{
					indices.Add(new App.Expressions3.IndexExpression(inner.Substring(start, i - start).Trim(), HXm, this));
					start = i + 1;
				}
			}
			return indices.ToArray();
		}

		/// <summary>
		/// The parameter of the state the value names ("Name.Parameter"), as its position among the
		/// state's parameters; -1 for the state's own value, an indexed value or an unknown name.
		/// </summary>
		public int ParameterIndex()
		{
			string text = HXJ?.Trim();
			// An indexed value has no parameter position, even 'S[1].P'.
			if (string.IsNullOrEmpty(text) || text.IndexOf('[') >= 0)
				return -1;
			int dot = text.IndexOf('.');
			if (dot < 0)
				return -1;
			string parameterName = text.Substring(dot + 1).Trim();
			App.Expressions3.TextPair[] parameters = HXm?.GetStates().FindByName(text.Substring(0, dot).Trim())?.Parameters;
			if (parameters == null)
				return -1;
			// Example: 'Machine.Speed' with parameters Rate, Speed gives 1; names are compared
			// with Csv.NameComparer.AreEqual.
			for (int i = 0; i < parameters.Length; i++)
			{
				if (Csv.NameComparer.AreEqual(parameters[i].Name, parameterName))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The run space of the state the value names in the object run space given: the state's
		/// slot in its StateRunSpaces (the state's IntegerValue); owner is that object run space.
		/// A value "Table.State" names a state column of the model's table: its slot in the run
		/// space of the row the context references now, found as an expression finds the row of
		/// "Table.State" (RowReferenceInfo.ResolveElement). A value "State.Parameter" names the
		/// state's slot (its parameter is ParameterIndex); a value "TokenClass.State" names a state
		/// of the model's token class in the run space of the token the context is, as an
		/// expression reads it. Null when the value names no state or there is no run space to
		/// hold it.
		/// </summary>
		public StateRunSpace ResolveStateRunSpace(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, int parameterIndex, out ObjectRunSpace owner, App.Elements.ElementRunSpace element)
		{
			// owner is the given run space on every path; only the holder of the slot varies.
			owner = objectRunSpace;
			StateVariable2 state = GetStateVariable();
			App.Elements.ElementRunSpace holder = objectRunSpace;
			string name = HXJ?.Trim() ?? string.Empty;
			int dot = name.IndexOf('.');
			// Tried only when the whole name is not a model state and a dot follows a non-empty
			// prefix. GetStateVariable looks 'X.Y' up whole, so dotted values normally reach these
			// branches.
			Table2 table = state == null && dot > 0 ? HXm?.GetTables().FindTable(name.Substring(0, dot).Trim()) : null;
			if (table != null)
			{
				state = table.GetScopeContext().FindState(name.Substring(dot + 1).Trim());
				holder = new RowReferenceInfo(table, null, null, null).ResolveElement(context, objectRunSpace, element, this);
			}
			else if (state == null && dot > 0 && ParameterIndex() >= 0)
			{
				// ParameterIndex has already confirmed that the prefix is a state with that
				// parameter; the slot used is the state's own.
				state = HXm.GetStates().FindByName(name.Substring(0, dot).Trim());
			}
			else if (state == null && dot > 0 && HXm?.GetTokenClasses().FindByName(name.Substring(0, dot).Trim()) is App.Tokens.TokenDefinition tokenClass)
			{
				state = tokenClass.GetStates().FindByName(name.Substring(dot + 1).Trim());
				// When the context is not a TokenRunSpace, holder becomes null and the check below
				// returns null.
				holder = context as App.Tokens.TokenRunSpace;
			}
			// IntegerValue must be a valid slot in the holder's StateRunSpaces; out of range gives
			// null rather than an exception.
			if (state == null || holder?.StateRunSpaces == null || state.IntegerValue < 0 || state.IntegerValue >= holder.StateRunSpaces.Length)
				return null;
			return holder.StateRunSpaces[state.IntegerValue];
		}

		/// <summary>
		/// The state the value names while a model runs, bound for the object run space given.
		/// </summary>
		public App.Expressions3.StateReference GetState(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, int execIndex)
		{
			// Unlike GetStateRunSpace, this uses the caller's execIndex and binds no element.
			return new App.Expressions3.StateReference(this, context, objectRunSpace, execIndex, null);
		}
	}
}
