/*
 * Binds an input parameter to one numeric column of a model table and supplies sample values drawn
 * from that column's cells. The column is set as "Table.Column" text through SetTableColumnText,
 * and RefreshColumnBinding turns that text into the tableDefinition and tableColumn pair. Sampling
 * goes from GetSampleValueCore through GetSampleValue to GetCellValue. When ignore-zeroes or a
 * start/end row bound is set, samples are taken only from a filtered set of row indexes. That set
 * is cached per ObjectInstance under cacheLock and dropped whenever the table, the parent element
 * or a row bound changes. ParentChangeListener re-resolves the binding and the row bounds after
 * model edits and renames, and the settings round-trip through a nested XML element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Resources;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Properties
{
	class TableColumnParameter : InputParameter2
	{
		///<summary>
		///Create a new input parameter.
		///</summary>
		public TableColumnParameter(FacilityModel objectDefinition) : base(objectDefinition)
		{
			// The cached row subsets depend on the parent element's values, so any property change
			// there clears them; with no parent element no handler is attached.
			if (objectDefinition.ParentElement != null)
				objectDefinition.ParentElement.PropertyChanged += OnLibraryDefinitionPropertyChanged;
			// Both row bounds resolve against the owning model's property definitions, either as
			// an integer literal or as the name of a numeric property.
			startIntervalParameter = new ColumnReference(objectDefinition);
			endIntervalParameter = new ColumnReference(objectDefinition);
		}

		//------------------------------------------------------------------------------------
		// Properties Functions
		//------------------------------------------------------------------------------------

		protected override string NamePrefix
		{
			get { return "TableValue"; }
		}

		public override string ObjectType
		{
			get { return ResourceStrings.TableValueTypeName(); }
		}

		public override int IconIndex
		{
			get { return 19; }
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.TableValueTypeName();
		}

		/// <summary>
		/// Gets the summary text of this table value input parameter.
		/// </summary>
		public override string Summary
		{
			get { return BuildDisplayName(); }
		}

		/// <summary>
		/// Gets or sets the numeric units for this table value input parameter.
		/// </summary>
		public override Dorvetec.DorvetecEnums.UnitType UnitType
		{
			get
			{
				// While a numeric column is bound, the units come from that column and the value
				// kept by the setter is ignored; when unbound, the base value is returned.
				NumericPropertyDefinition numericTableColumn = tableColumn as NumericPropertyDefinition;
				if (numericTableColumn != null)
					return numericTableColumn.GetUnitTypeEnum();
				else
					return base.UnitType;
			}
			set
			{
				base.UnitType = value;
			}
		}

		public override bool IsHistogramable { get { return false; } }

		//------------------------------------------------------------------------------------
		// Public Methods
		//------------------------------------------------------------------------------------

		// Returns the name of the referenced table column for summary text, or the original name in case
		// the referenced table column or table cannot be identified by name.
		public string BuildDisplayName()
		{
			// Only a fully resolved binding yields the rebuilt name, e.g. table "Rates" and column
			// "Cost" give "Rates.Cost". Otherwise the raw text is returned as entered, so invalid
			// input stays visible.
			if (tableDefinition != null && tableColumn != null)
				return string.Format("{0}.{1}", tableDefinition.Name, tableColumn.Name);
			else
				return tableColumnSummary;
		}

		/// <summary>
		/// Sets the name of the table column used in the table value input parameter.
		/// </summary>
		/// <param name="tableDotColumnName">Name of the table followed by a period, followed by the name of the column to be used in this input parameter.</param>
		public void SetTableColumnText(string tableDotColumnName)
		{
			// The change check happens before assignment, but the binding is re-resolved even when
			// the text is unchanged; only a real change marks the model modified and raises
			// Summary.
			bool changed = tableColumnSummary != tableDotColumnName;
			tableColumnSummary = tableDotColumnName;
			RefreshColumnBinding();
			if (changed)
			{
				GetOwner().Update(FacilityModel.ChangeKind.Modified);
				OnPropertyChanged(PropertyNameResolver<Dorvetec.IItemDescriptor>.GetName(i => i.Summary));
			}
		}

		private string GetTableColumnError()
		{
			return parseError;
		}

		//------------------------------------------------------------------------------------
		// Tuple Element Resolution
		//------------------------------------------------------------------------------------

		private bool IsNumericTableColumn(PropertyDefinition column)
		{
			if (column == null) return false;
			// The type must match exactly, so a class derived from NumericPropertyDefinition is
			// rejected. Among numeric types, only Real and Integer pass.
			if (column.GetType() != typeof(NumericPropertyDefinition)) return false;

			Dorvetec.DorvetecEnums.NumericDataType type = ((NumericPropertyDefinition)column).GetDataType();

			return (type == Dorvetec.DorvetecEnums.NumericDataType.Real || type == Dorvetec.DorvetecEnums.NumericDataType.Integer);
		}

		public string[] GetSortedColumnNames()
		{
			// Tables are ordered by name, and within each table its numeric columns are ordered by
			// name. For example, tables B{z} and A{y,x} give A.x, A.y, B.z.
			return GetOwner().GetTables()
				.OrderBy<Table2, string>(t => t.Name)
				.SelectMany(t => GetQualifiedColumnNames(t))
				.ToArray();
		}

		///<summary>
		/// Resolve the table element and table column based on the current summary.  This
		/// method must be able to deal with the current summary being an invalid tuple, in which case the
		/// element and column will be null and the parseError variable will be set to the error message.
		///</summary>
		internal void RefreshColumnBinding()
		{
			// The previous validity is captured before ResolveTableReference overwrites parseError
			// through its out argument; the transition checks at the end compare against it.
			bool wasInvalid = parseError != null;

			string innerMostUnresolvedName = null;
			Tuple<Table2, PropertyDefinition> resolvedTuple = Table2.ResolveTableReference(tableColumnSummary, GetOwner(), null, out parseError, out innerMostUnresolvedName);

			// Work is done only when the resolved pair differs from the current one. The old
			// table's change handler is removed first, so a rebinding never leaves a handler on
			// the previous table.
			if (resolvedTuple.Item1 != tableDefinition || resolvedTuple.Item2 != tableColumn)
			{
				if (tableDefinition != null)
					tableDefinition.RemoveChangedHandler(OnTableDefinitionChanged);
				tableDefinition = null;
				tableColumn = null;
				if (resolvedTuple.Item1 != null)
				{
					// A table that resolves with a missing or non-numeric column leaves the
					// parameter unbound, and the error names the innermost unresolved part. If no
					// table resolves, the resolver's own error is kept.
					if (resolvedTuple.Item2 != null && IsNumericTableColumn(resolvedTuple.Item2))
					{
						tableDefinition = resolvedTuple.Item1;
						if (tableDefinition != null)
							tableDefinition.AddChangedHandler(OnTableDefinitionChanged);
						tableColumn = resolvedTuple.Item2;
						parseError = null;
					}
					else
						parseError = string.Format(ResourceStrings.InvalidTableColumnFormat(), innerMostUnresolvedName);
				}
				OnPropertyChanged(ResourceStrings.TableColumnPropertyName());
			}

			// Check for errors and add validation if necessary.
			if (parseError != null && !wasInvalid)
			{
				// Errors are forwarded only on a change of state. Valid to invalid forwards an
				// error once, invalid to valid sends the clearing notification, and a parameter
				// that stays invalid or valid sends nothing.
				GetOwner().ForwardElementRenamed(this, ResourceStrings.TableColumnPropertyName());
				return;
			}
			if (parseError == null && wasInvalid)
			{
				GetOwner().ForwardElementRenamedNotify(this, ResourceStrings.TableColumnPropertyName());
			}
		}

		/// <summary>
		/// Get the cached valid cell indexes.
		/// </summary>
		private int[] GetRandomIndexSubset(ObjectInstance localContext)
		{
			// GetValue computes the subset through ComputeRandomIndexSubset only when this
			// ObjectInstance has no entry yet. The lock serialises that with
			// ResetRandomIndexSubset swapping the table.
			lock (cacheLock)
			{
				return random_malfunction_loan.GetValue(localContext, ComputeRandomIndexSubset);
			}
		}

		/// <summary>
		/// Reset the cached valid cell indexes
		/// </summary>
		private void ResetRandomIndexSubset()
		{
			lock (cacheLock)
			{
				// Replacing the whole table discards the cached subset of every ObjectInstance at
				// once.
				random_malfunction_loan = new System.Runtime.CompilerServices.ConditionalWeakTable<ObjectInstance, int[]>();
			}
		}

		/// <summary>
		/// Common logic to compute/filter the valid cell indexes.
		/// </summary>
		private int[] ComputeRandomIndexSubset(ObjectInstance localContext)
		{
			// An absent start bound means row 1, and a start of 0 is also treated as 1. An absent
			// end bound means the last row. A column bound whose instance is not numeric resolves
			// to -1, so the start check below rejects it and the subset is empty.
			int start = startIntervalParameter.ResolveRowCount(localContext) ?? 1;
			if (start == 0)
				start = 1;
			int? endInterval = endIntervalParameter.ResolveRowCount(localContext);
			int end = endInterval ?? tableDefinition.GetNameStore().GetRows().Count;
			// For example, with 10 rows, start 4 and end 12 give an empty subset because end
			// exceeds the row count, and start 5 with end 5 is also empty because end must exceed
			// start.
			if (end <= start || end > tableDefinition.GetNameStore().GetRows().Count || start <= 0)
				return new int[0];

			List<int> valid = new List<int>(tableDefinition.GetNameStore().GetRows().Count);
			// Rows are taken from a 1-based inclusive range: start 3 and end 5 read table rows 2,
			// 3 and 4. The loop drops rows whose value is 0.0 only when ignore-zeroes
			// is set.
			for (int i = start - 1; i <= end - 1; i++)
			{
				// The condition short-circuits, so cell values are read only when ignore-zeroes is
				// on.
				if (!GetIgnoreZeroValues() || (double)GetCellValue(i, localContext) != 0.0)
					valid.Add(i);
			}

			return valid.ToArray();
		}

		/// <summary>
		/// Get number of valid cells
		/// </summary>
		private int GetNumberOfValidCells(ObjectInstance localContext)
		{
			// Without refinement, every row counts, so the count is the table's row count and no
			// subset is built.
			if (IsRefineable())
				return this.GetRandomIndexSubset(localContext).Length;
			else
				return tableDefinition.GetNameStore().GetRows().Count;
		}

		/// <summary>
		/// Get the table cell index for the specified random cell
		/// </summary>
		/// <param name="sampleIndex">The cell index from the set of valid cells</param>
		/// <param name="localContext">The local run context.</param>
		/// <returns>The table cell index for the sampleIndex valid cell.</returns>
		private int GetTableIndexForRandomSample(int sampleIndex, ObjectInstance localContext)
		{
			// With refinement, the sample ordinal indexes into the cached subset. For example,
			// subset {2,5,7} maps ordinal 1 to row 5. Without refinement the ordinal already is
			// the row index.
			if (IsRefineable())
				return this.GetRandomIndexSubset(localContext)[sampleIndex];
			
			return sampleIndex;
		}

		//------------------------------------------------------------------------------------
		// Callbacks
		//------------------------------------------------------------------------------------

		private void OnTableDefinitionChanged(object sender, EventArgs e)
		{
			// A changed table can alter both the column list and the cell values, so the grid is
			// told to refresh and the cached subsets are dropped.
			OnPropertyChanged(ResourceStrings.TableColumnPropertyName());
			ResetRandomIndexSubset();
		}

		private void OnLibraryDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ResetRandomIndexSubset();
		}

		public int GetRandomStreamIndex()
		{
			return random_stream;
		}

		public void SetListIndex(int value)
		{
			// The comparison uses the raw value, but a negative value is stored as 0. For example,
			// with a stream of 0 and input -3, the stream stays 0 and the model is still marked
			// modified.
			if (random_stream != value)
			{
				random_stream = Math.Max(0, value);
				GetOwner().Update(FacilityModel.ChangeKind.Modified);
			}
		}

		/// <summary>
		/// Whether or not zero values are ignored in the random selection.
		/// </summary>
		public bool GetIgnoreZeroValues() { return ignore_zeroes; }

		public void SetIgnoreZeroValues(bool value) { ignore_zeroes = value; }

		private bool HasValidCellRangeInformation()
		{
			// Only a bound that parsed as a number or matched a numeric property counts. Text that
			// produced a name error does not enable refinement.
			return startIntervalParameter.HasReference() || endIntervalParameter.HasReference();
		}

		/// <summary>
		/// The first valid cell in the range of values.
		/// </summary>
		public string GetStartRow() { return startIntervalParameter.GetReferenceText(); }

		/// <summary>
		/// The cache is cleared before the error state is reported. Unlike the column binding, the
		/// error or clearing notification is forwarded on every set, not only on a change of state.
		/// </summary>
		public void SetStartRow(string value) { startIntervalParameter.SetReference(value); ResetRandomIndexSubset(); if (startIntervalParameter.GetNameError() != null) GetOwner().ForwardElementRenamed(this, ResourceStrings.StartRowPropertyName()); else GetOwner().ForwardElementRenamedNotify(this, ResourceStrings.StartRowPropertyName()); OnPropertyChanged(ResourceStrings.StartRowPropertyName()); }

		/// <summary>
		/// The last valid cell in the range of values.
		/// </summary>
		public string GetEndRow() { return endIntervalParameter.GetReferenceText(); }

		/// <summary>
		/// This mirrors SetStartRow for the end bound.
		/// </summary>
		public void SetEndRow(string value) { endIntervalParameter.SetReference(value); ResetRandomIndexSubset(); if (endIntervalParameter.GetNameError() != null) GetOwner().ForwardElementRenamed(this, ResourceStrings.EndRowPropertyName()); else GetOwner().ForwardElementRenamedNotify(this, ResourceStrings.EndRowPropertyName()); OnPropertyChanged(ResourceStrings.EndRowPropertyName()); }

		/// <summary>
		/// Determines if the valid cells values can be refined by a range of valid cells and/or ignoring zero values
		/// </summary>
		/// <returns>True if refinement is possible; false otherwise.</returns>
		private bool IsRefineable()
		{
			// Refinement means the row set may be a strict subset of the table. It is off only
			// when zeroes are kept and neither bound resolved.
			return this.GetIgnoreZeroValues() || HasValidCellRangeInformation();
		}

		//------------------------------------------------------------------------------------
		// PropertyGrid Functions
		//------------------------------------------------------------------------------------

		///<summary>
		/// Short description override, not general summary.
		///</summary>
		public override string Description
		{
			get { return BuildDisplayName(); }
		}

		protected override bool ShowUnitType
		{
			get { return false; }
		}

		protected override void AddAdditionalProperties(GridItemList properties)
		{
			PropertyGridItem category = properties.FindCategory(ResourceStrings.ValueCategoryName());

			// The column item is a list whose choices come from GetSortedColumnNames and whose
			// error text comes from GetTableColumnError. The start and end items report their own
			// ColumnReference name errors.
			properties.Add(new PropertyGridItem(ResourceStrings.TableColumnPropertyName(), category, BuildDisplayName(), string.Empty, Dorvetec.PropertyGridFeel.list, ResourceStrings.TableColumnDescription(), new GridPropertyBase<string>(BuildDisplayName, SetTableColumnText, null, GetSortedColumnNames, GetTableColumnError, null, null, null, null)));
			properties.Add(new PropertyGridItem(ResourceStrings.RandomStreamPropertyName(), category, GetRandomStreamIndex(), 0, Dorvetec.PropertyGridFeel.edit, ResourceStrings.RandomStreamDescription(), new GridPropertyBase<int>(GetRandomStreamIndex, SetListIndex, null, null, null, null, null, null, null)));
			properties.Add(new PropertyGridItem(ResourceStrings.IgnoreZeroValuesPropertyName(), category, GetIgnoreZeroValues(), false, Dorvetec.PropertyGridFeel.list, ResourceStrings.IgnoreZeroValuesDescription(), new GridPropertyBase<bool>(GetIgnoreZeroValues, SetIgnoreZeroValues, null, null, null, null, null, null, null)));
			properties.Add(new PropertyGridItem(ResourceStrings.StartRowPropertyName(), category, GetStartRow(), string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.StartRowDescription(), new GridPropertyBase<string>(GetStartRow, SetStartRow, null, null, startIntervalParameter.GetNameError, null, null, null, null)));
			properties.Add(new PropertyGridItem(ResourceStrings.EndRowPropertyName(), category, GetEndRow(), string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.EndRowDescription(), new GridPropertyBase<string>(GetEndRow, SetEndRow, null, null, endIntervalParameter.GetNameError, null, null, null, null)));
		}

		//------------------------------------------------------------------------------------
		// Expression Functions
		//------------------------------------------------------------------------------------

		protected override ExpressionValue GetSampleValueCore(IRunSpaceContext state, ObjectRunSpace objectRunSpace, ElementRunSpace callerRunSpace, ElementRunSpace contextRunSpace, bool useAverage, UnitConversionsSet unitConversions, IRuleReporter errorReporter)
		{
			if (tableDefinition != null && tableColumn != null)
			{
				SimulationRun dataStates = base.GetSampleRunSpace(objectRunSpace, state);

				double[] senderStateValues;
				int senderIndex;
				// With a recorder factory, the value is drawn from the values recorded under this
				// parameter's Name instead of from the table. Next() scaled by the count picks the
				// index, e.g. 0.75 with 4 values gives index 3, and the clamp keeps a result equal
				// to the count in range.
				if (dataStates.GetRecorderFactory() != null)
				{
					// get values to pick from
					senderStateValues = dataStates.GetRecorderFactory().GetValues(Name);

					// get index for selecting one instance
					senderIndex = (int)(dataStates.GetRandomStreams().GetStream(GetRandomStreamIndex()).Next() * senderStateValues.Length);
					senderIndex = Math.Min(senderIndex, senderStateValues.Length - 1);

					return (ExpressionValue)senderStateValues[senderIndex];
				}
				else
				{
					RandomNumberSource randomNumber = dataStates.GetRandomStreams().GetStream(GetRandomStreamIndex());
					// Without recorded values, the table is sampled directly with the same random
					// stream.
					return GetSampleValue(randomNumber, objectRunSpace.Definition as AttachedObjectType, useAverage);
				}
			}
			else
				return ExpressionValue.AnyValue;
		}

		private ExpressionValue GetSampleValue(RandomNumberSource randomNumber, ObjectInstance localContext, bool avg)
		{
			// An unbound parameter yields AnyValue here, as in GetSampleValueCore.
			if (tableDefinition == null)
				return ExpressionValue.AnyValue;

			// Get the number of random instances
			int totalInstances = GetNumberOfValidCells(localContext);
			// Zero valid cells is reported; the report throws a run error, so execution stops here.
			if (totalInstances == 0)
				ReportInvalidCellsError();

			// Return the average of all instances
			if (avg)
			{
				// The average runs over the valid cells only, through the same ordinal-to-row
				// mapping. For example, cells 2, 4 and 6 give 4.
				double total = 0.0;
				for (int i = 0; i < totalInstances; i++)
					total += (double)GetSingleCellValue(GetTableIndexForRandomSample(i, localContext), localContext);

				return (ExpressionValue)(total / totalInstances);
			}

			// Get a random instance
			int selected = (int)(randomNumber.Next() * totalInstances);
			// Next() * totalInstances can equal totalInstances when Next() returns 1.0, so it is
			// clamped to the last index.
			selected = Math.Min(selected, totalInstances - 1);

			// The clamped ordinal is mapped to a table row. For example, Next() of 0.5 with 3
			// valid cells gives ordinal 1, which becomes the second index of the subset.
			selected = GetTableIndexForRandomSample(selected, localContext);
			return GetSingleCellValue(selected, localContext);
		}

		private ExpressionValue GetSingleCellValue(int cellIndex, ObjectInstance localContext)
		{
			// The valid-cell count is checked again on each read. With refinement on, this goes
			// through the locked cache lookup.
			if (GetNumberOfValidCells(localContext) == 0)
				ReportInvalidCellsError();

			return GetCellValue(cellIndex, localContext);
		}

		private void ReportInvalidCellsError()
		{
			// When no table is bound, "[None]" takes the table name's place in the message.
			ErrorReporter.Report(string.Format(ResourceStrings.NoValidCellsFormat(), Name, tableDefinition?.Name ?? "[None]"));
		}

		private ExpressionValue GetCellValue(int cellIndex, ObjectInstance localContext)
		{
			// The row is selected by cellIndex and the cell by the bound column's Index. A
			// referencing cell is resolved against the given instance, or against the owner's
			// parent element when none is given.
			NumericProperty cell = tableDefinition.GetNameStore().GetRows()[cellIndex][tableColumn.Index] as NumericProperty;
			if (cell.IsAReference())
			{
				ObjectInstance context = localContext ?? GetOwner().ParentElement;
				cell = ((PropertyInstance)cell).ResolveReference(context) as NumericProperty;
			}
			// The value is converted to base units, using the runtime's conversions when a runtime
			// exists. A reference that resolves to something other than a numeric property yields
			// NaN.
			if (cell != null)
				return (ExpressionValue)UnitConverter.ConvertToBase(cell.GetUnitType(), cell.GetIntegerValue(), GetOwner().Runtime != null ? GetOwner().Runtime.UnitConversions : null, cell.GetRealValue());
			return (ExpressionValue)double.NaN;
		}

		public override int GetNumberOfDataSamplesForBootstrap(ObjectInstance localContext)
		{
			// The bootstrap draws from the valid cells, so the sample count honours ignore-zeroes
			// and the row bounds.
			if (tableDefinition != null)
				return GetNumberOfValidCells(localContext);
			else
				return base.GetNumberOfDataSamplesForBootstrap(localContext);
		}

		public override ExpressionValue GetBootstrapSample(ObjectInstance localContext, RandomNumberSource rw)
		{
			// A bootstrap sample is always a single random cell, never the average.
			return GetSampleValue(rw, localContext, false);
		}

		public override double GetSumOfSamplesAddend(double x)
		{
			// Samples are summed as they are, with no transform.
			return x;
		}

		public override SampleMoments CalculateMoments(ObjectInstance localContext)
		{
			// The raw moments are accumulated over the valid cells and divided by n, then
			// converted to central moments passed in the order variance, third, fourth. For
			// example, values 1 and 3 give m1=2, m2=5, m3=14, m4=41, and so variance 1, third
			// moment 0 and fourth moment 1.
			double m1 = 0.0, m2 = 0.0, m3 = 0.0, m4 = 0.0;
			double n = GetNumberOfValidCells(localContext);
			for (int i = 0; i < n; i++)
			{
				int index = GetTableIndexForRandomSample(i, localContext);
				double x = (double)GetSingleCellValue(index, localContext);
				m1 += x;
				m2 += x * x;
				m3 += x * x * x;
				m4 += x * x * x * x;
			}

			m1 /= n;
			m2 /= n;
			m3 /= n;
			m4 /= n;

			return new SampleMoments(m2 - m1 * m1, m3 - 3.0 * m2 * m1 + 2.0 * m1 * m1 * m1, m4 - 4.0 * m3 * m1 + 6.0 * m2 * m1 * m1 - 3.0 * m1 * m1 * m1 * m1);
		}

		//------------------------------------------------------------------------------------
		// Serialization
		//------------------------------------------------------------------------------------

		/// <summary>
		/// Returns the XML element name.
		/// </summary>
		public override string XmlElementName
		{
			get { return XMLElementName; }
		}

		///<summary>
		/// Serialize.
		///</summary>
		public override void WriteXmlBody(XmlWriter writer)
		{
			writer.WriteStartElement(XmlTableColumnElementName);
			// The name is written through BuildDisplayName, so a bound column is saved under its
			// current "Table.Column" name and an unresolved one is saved as its raw text.
			XmlHelper.WriteString(writer, "Name", BuildDisplayName());
			XmlHelper.WriteValue(writer, "RandomStream", GetRandomStreamIndex(), 0);
			XmlHelper.WriteValue(writer, "IgnoreZeroValues", GetIgnoreZeroValues());
			XmlHelper.WriteString(writer, "StartRow", GetStartRow());
			XmlHelper.WriteString(writer, "EndRow", GetEndRow());
			writer.WriteEndElement();
		}
		
		///<summary>
		/// Deserialize.
		///</summary>
		public override bool ReadXmlBody(XmlReader reader, LoadContext listenerDispatcher)
		{
			// The settings are nested in their own child element, which ReadTableColumnElement
			// reads.
			return XmlHelper.ReadElement(reader, XmlTableColumnElementName, ReadTableColumnElement, null);
		}

		private void ReadTableColumnElement(XmlReader reader)
		{
			// The values are read back through the public setters, so loading re-runs column
			// resolution, clamps the stream and reports row-bound errors just as edits do.
			XmlHelper.ReadValue(reader, "Name", SetTableColumnText);
			XmlHelper.ReadValue(reader, "RandomStream", SetListIndex);
			XmlHelper.ReadValue(reader, "IgnoreZeroValues", SetIgnoreZeroValues);
			XmlHelper.ReadValue(reader, "StartRow", SetStartRow);
			XmlHelper.ReadValue(reader, "EndRow", SetEndRow);
		}

		///<summary>
		/// Read XML and create a new input parameter instance.
		///</summary>
		internal static TableColumnParameter ReadInputParameter(XmlReader reader, LoadContext lsd, FacilityModel parent)
		{
			// Only the matching element name builds a parameter. The new instance is added to the
			// parent's parameter list before its XML body is read.
			if (reader.Name == XMLElementName)
			{
				TableColumnParameter tc = new TableColumnParameter(parent);
				parent.GetInputParameters().Add(tc);
				tc.ReadXml(reader, lsd);
				return tc;
			}
			return null;
		}

		///<summary>
		/// The listener registered with children of this object for updating the table column
		/// upon table changes.
		///</summary>
		public override IParentObjectListener ChildObjectChangeListener
		{
			get
			{
				// Each read of this property creates a new listener wrapping this parameter.
				return new ParentChangeListener(this);
			}
		}

		private IEnumerable<string> GetQualifiedColumnNames(Table2 table)
		{
			string tableName = table.Name;
			// The column names are qualified with the table name captured once per table and
			// limited to Real and Integer numeric columns, as IsNumericTableColumn requires.
			return table.GetScopeContext().GetPropertyDefinitions()
				.Where(tc => IsNumericTableColumn(tc))
				.OrderBy(tc => tc.Name)
				.Select(tc => $"{tableName}.{tc.Name}");
		}

		private const string XMLElementName = "InputParameterTableColumn";
		private const string XmlTableColumnElementName = "TableColumn";

		/// <summary>
		/// tableDefinition and tableColumn are set and cleared together in RefreshColumnBinding, so
		/// both are null or both are bound.
		/// </summary>
		private Table2 tableDefinition;
		private PropertyDefinition tableColumn;
		/// <summary>
		/// This holds the user's "Table.Column" text, which is kept even when it does not resolve.
		/// parseError holds the resolution error, or null when valid.
		/// </summary>
		private string tableColumnSummary;
		private string parseError;
		private int random_stream;
		private bool ignore_zeroes;
		private readonly ColumnReference startIntervalParameter;
		private readonly ColumnReference endIntervalParameter;
		/// <summary>
		/// The cache maps each ObjectInstance to its filtered row indexes. Keys are held weakly,
		/// and every access goes through cacheLock.
		/// </summary>
		private System.Runtime.CompilerServices.ConditionalWeakTable<ObjectInstance, int[]> random_malfunction_loan = new System.Runtime.CompilerServices.ConditionalWeakTable<ObjectInstance, int[]>();
		private readonly object cacheLock = new object();

		/// <summary>
		/// One row bound, which resolves either to a fixed integer or to a numeric property of the
		/// owner whose value is read per instance at run time.
		/// </summary>
		private class ColumnReference
		{
			private readonly FacilityModel owner;
			private string nameError;
			private PropertyDefinition column;
			private int? number;
			private string text = string.Empty;

			public ColumnReference(FacilityModel owner)
			{
				this.owner = owner;
			}

			public PropertyDefinition GetColumn()
			{
				return this.column;
			}

			public void SetReference(string value)
			{
				// All previous state is cleared first. An integer parse wins over a name lookup,
				// so "5" never matches a property named 5.
				this.text = value ?? string.Empty;
				this.nameError = null;
				this.column = null;
				this.number = null;
				int result;
				if (int.TryParse(this.text, out result))
				{
					this.number = result;
					return;
				}
				// The first property whose name matches under NameComparer and that is numeric is
				// taken. Empty or null text ends with no reference and no error.
				foreach (PropertyDefinition property in this.owner.GetPropertyDefinitions().GetItems())
				{
					if (NameComparer.AreEqual(property.Name, this.text) && property is NumericPropertyDefinition)
					{
						this.column = property;
						return;
					}
				}
				if (!string.IsNullOrEmpty(this.text))
					this.nameError = string.Format(ResourceStrings.InvalidRowReferenceFormat(), this.text);
			}

			public string GetReferenceText()
			{
				// A bound property reports its current name, so a renamed property shows the new
				// name. A number is re-formatted, e.g. "007" comes back as "7", and unresolved
				// text is returned unchanged.
				if (this.column != null)
					return this.column.Name;
				return this.number?.ToString() ?? this.text;
			}

			public string GetNameError()
			{
				return this.nameError;
			}

			public int? ResolveRowCount(ObjectInstance context)
			{
				// null means no bound, and callers then use their defaults. A property-backed
				// bound is converted to base units and truncated to int, and -1 marks an instance
				// that is not numeric.
				if (this.number.HasValue)
					return this.number.Value;
				if (this.column != null)
				{
					NumericProperty property = PropertyInstance.GetInstance(this.column, context) as NumericProperty;
					if (property != null)
						return (int)UnitConverter.ConvertToBase(property.GetUnitType(), property.GetIntegerValue(), this.owner.Runtime != null ? this.owner.Runtime.UnitConversions : null, property.GetRealValue());
					return -1;
				}
				return null;
			}

			public bool HasReference()
			{
				return this.number.HasValue || this.column != null;
			}
		}

		private class ParentChangeListener : IParentObjectListener
		{
			private readonly TableColumnParameter sender;

			public ParentChangeListener(TableColumnParameter sender)
			{
				this.sender = sender;
			}

			public void Refresh(ReferenceKind referenceKind)
			{
				// An indirect change re-resolves everything. Otherwise only the parts currently in
				// error are retried, by feeding their own text back through the setters.
				if (referenceKind == ReferenceKind.Indirect || this.sender.GetTableColumnError() != null)
					this.sender.RefreshColumnBinding();
				if (referenceKind == ReferenceKind.Indirect || this.sender.startIntervalParameter.GetNameError() != null)
					this.sender.SetStartRow(this.sender.GetStartRow());
				if (referenceKind == ReferenceKind.Indirect || this.sender.endIntervalParameter.GetNameError() != null)
					this.sender.SetEndRow(this.sender.GetEndRow());
			}

			public void UpdateForParentObjectPropertyChange(PropertyDefinition parentObject, ChangeKind parentChangeType)
			{
				// Only modifications matter here. A changed property that backs a row bound is
				// re-applied so that its value and error state are recomputed.
				if (parentChangeType != ChangeKind.Modified)
					return;
				if (parentObject == this.sender.startIntervalParameter.GetColumn())
					this.sender.SetStartRow(this.sender.GetStartRow());
				if (parentObject != this.sender.endIntervalParameter.GetColumn())
					return;
				this.sender.SetEndRow(this.sender.GetEndRow());
			}

			/// <summary>
			/// This and the other empty handlers accept changes that do not affect this parameter
			/// and ignore them. Only Refresh and the property, table and table-column handlers act.
			/// </summary>
			public void UpdateForParentObjectStateChange(StateVariable2 parentObject, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectEventChange(EventDefinition parentObject, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectMemberElementChange(Element memberElement, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectListChange(ListDefinition item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectListTupleChange(ListDefinition item, TableRow tuple, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectTableChange(Table2 item, ChangeKind parentChangeType)
			{
				// A modification of the bound table re-resolves the binding. A rename rebuilds the
				// stored text from the new names, so saved data follows the rename, and then
				// raises Summary.
				if (parentChangeType == ChangeKind.Modified && item == this.sender.tableDefinition)
				{
					this.sender.RefreshColumnBinding();
				}
				else
				{
					if (parentChangeType != ChangeKind.Renamed || item != this.sender.tableDefinition)
						return;
					this.sender.tableColumnSummary = this.sender.BuildDisplayName();
					this.sender.OnPropertyChanged(PropertyNameResolver<Dorvetec.IItemDescriptor>.GetName(i => i.Summary));
				}
			}

			public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind parentChangeType)
			{
				// This mirrors the table handler but applies only when both the table and the
				// column are the bound ones.
				if (parentChangeType == ChangeKind.Modified && table == this.sender.tableDefinition && column == this.sender.tableColumn)
				{
					this.sender.RefreshColumnBinding();
				}
				else
				{
					if (parentChangeType != ChangeKind.Renamed || table != this.sender.tableDefinition || column != this.sender.tableColumn)
						return;
					this.sender.tableColumnSummary = this.sender.BuildDisplayName();
					this.sender.OnPropertyChanged(PropertyNameResolver<Dorvetec.IItemDescriptor>.GetName(i => i.Summary));
				}
			}

			public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectWorkScheduleChange(WorkSchedule item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectDayPatternChange(DayPattern2 item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectLookupTableChange(UserFunctionTable item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectRateTableChange(RateTable item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectTransferPointChange(ExternalNode item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentObjectInputParameterChange(InputParameter2 item, ChangeKind parentChangeType)
			{
			}

			public void UpdateForParentElementFunctionHasDuplicateName(string name)
			{
			}

			public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel item, ChangeKind parentChangeType)
			{
			}

			public void CollectReferencedObjects(IReferenceCollector collector)
			{
			}
		}
	}
}
