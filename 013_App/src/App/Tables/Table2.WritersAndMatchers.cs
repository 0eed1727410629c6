/*
 * Helper objects for a table: they write its rows and target results as separator-delimited text,
 * build autocomplete choices, read its settings and bindings from XML, and test bindings or
 * relations by identity or by name. Each helper holds what it needs in public fields that the
 * caller fills before passing one of its methods on as a callback. The settings readers cache the
 * setter delegates they give to XmlHelper, so later reads reuse them. Active and last-imported
 * bindings are matched by name only when the settings attributes were read before the bindings.
 * The CSV helpers share one HasWritten flag, so columns written by different helpers form one
 * line.
 */
namespace App.Tables;

using AddInContexts;
using App.Definitions;
using App.Memory;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Storage;
using Csv;
using Parsing;
using PropertyGrid;
using Targets;
using ValueProviders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;
using Properties;

internal partial class Table2 : IAutoCompleteSource, Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, GalteZa.ITable, GalteZa.ITableImportBindings, GalteZa.INamedDorvetecCollection<GalteZa.ITableImportBinding>, GalteZa.IDorvetecCollection<GalteZa.ITableImportBinding>, IEnumerable<GalteZa.ITableImportBinding>, IEnumerable, GalteZa.IDataExportBindings, GalteZa.INamedDorvetecCollection<GalteZa.IDataExportBinding>, GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>, IEnumerable<GalteZa.IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
{
	private sealed partial class ConnectedBindingSource
	{
		private sealed partial class BindingSourceEnumerator : IEnumerable<GridDataExporter.ColumnInfo>, IEnumerable, IEnumerator<GridDataExporter.ColumnInfo>, IEnumerator, IDisposable
		{
			/// <summary>
			/// Returns the item stored by the most recent successful step. It is not meaningful
			/// before the first step or after the sequence ends.
			/// </summary>
			object IEnumerator.Current
			{
				get
				{
					return this.current;
				}
			}

			/// <summary>
			/// An instance in state -2 is handed out as its own enumerator only on the thread that
			/// created it. Every other request gets a new instance starting at 0, with Owner copied
			/// across, so two enumerations never share a position. Either way, column is taken from
			/// Source, so Source must be set before enumeration begins.
			/// </summary>
			IEnumerator<GridDataExporter.ColumnInfo> IEnumerable<GridDataExporter.ColumnInfo>.GetEnumerator()
			{
				BindingSourceEnumerator enumerator;
				if (this.state == -2 && this.threadId == Environment.CurrentManagedThreadId)
				{
					this.state = 0;
					enumerator = this;
				}
				else
				{
					enumerator = new BindingSourceEnumerator(0);
					enumerator.Owner = this.Owner;
				}
				enumerator.column = this.Source;
				return enumerator;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<GridDataExporter.ColumnInfo>)this).GetEnumerator();
			}
		}
	}

	/// <summary>
	/// Collects autocomplete choices into Items, which the caller must create first. A null list
	/// fails on the first Add.
	/// </summary>
	private sealed class AutoCompleteState
	{
		public List<AutoCompleteChoice> Items;

		/// <summary>
		/// A state is offered only when it is a statistic or has statistic members, and the two
		/// flags copy those two tests. For example, a state that is not a statistic but has
		/// statistic members is added with IsStatistic false and HasStatisticMembers true.
		/// </summary>
		internal void AddStatisticColumn(StateVariable2 state)
		{
			if (state.IsStatisticState() || state.HasStatisticVariablesOrFunctions)
			{
				AutoCompleteChoice choice = new AutoCompleteChoice(state.Name, state.GetAutoCompleteChoiceType(), (int)state.GetAutoCompleteCategory(), state.Description, null);
				choice.SetIsStatistic(state.IsStatisticState());
				choice.SetHasStatisticMembers(state.HasStatisticVariablesOrFunctions);
				this.Items.Add(choice);
			}
		}

		/// <summary>
		/// Property columns are added unconditionally, with category 0 and both statistic flags
		/// forced to true.
		/// </summary>
		internal void AddPropertyColumn(PropertyDefinition property)
		{
			AutoCompleteChoice choice = new AutoCompleteChoice(property.Name, Dorvetec.AutoCompleteChoiceType.Property, 0, property.Description, null);
			choice.SetIsStatistic(true);
			choice.SetHasStatisticMembers(true);
			this.Items.Add(choice);
		}

		/// <summary>
		/// Unlike AddStatisticColumn, this skips the statistic test and forces both flags to true,
		/// so the state is always offered.
		/// </summary>
		internal void AddForcedColumn(StateVariable2 state)
		{
			AutoCompleteChoice choice = new AutoCompleteChoice(state.Name, state.GetAutoCompleteChoiceType(), (int)state.GetAutoCompleteCategory(), state.Description, null);
			choice.SetIsStatistic(true);
			choice.SetHasStatisticMembers(true);
			this.Items.Add(choice);
		}
	}

	/// <summary>
	/// Writes one delimited line field by field. The separator goes before every field except the
	/// first, and HasWritten tracks whether a field has been written. A caller starting a new line
	/// must clear HasWritten, or the line begins with a separator.
	/// </summary>
	private sealed class CsvRowWriter
	{
		public bool HasWritten;

		public StreamWriter Writer;

		public char Separator;

		/// <summary>
		/// Chooses between the two interactive columns and the four plan columns for each target.
		/// It also chooses whether values come from GetTargetValue or GetValue.
		/// </summary>
		public bool UseTargets;

		public Table2 Owner;

		/// <summary>
		/// Row index passed to the child collection when WriteValue looks up a value.
		/// </summary>
		public int ConfigIndex;

		public Action<StateVariable2> ValueSetter;

		internal void WriteName(PropertyDefinition property)
		{
			if (this.HasWritten)
			{
				this.Writer.Write(this.Separator);
			}
			this.HasWritten = true;
			this.Writer.Write(CsvEscaping.Escape(property.Name, this.Separator));
		}

		internal void WriteName(StateVariable2 state)
		{
			if (this.HasWritten)
			{
				this.Writer.Write(this.Separator);
			}
			this.HasWritten = true;
			this.Writer.Write(CsvEscaping.Escape(state.Name, this.Separator));
		}

		/// <summary>
		/// The header for one target must match the values ColumnValueWriter.WriteTargetValues
		/// writes, in both count and order. For a target named X with UseTargets false, this writes
		/// two names: TargetX plus the interactive suffix, then TargetX plus the interactive status
		/// suffix. With UseTargets true it writes four: plan, plan status, mean and in-bounds.
		/// </summary>
		internal void WriteTargetColumns(TableTarget target)
		{
			if (this.HasWritten)
			{
				this.Writer.Write(this.Separator);
			}
			this.HasWritten = true;
			if (!this.UseTargets)
			{
				// Each column name is escaped on its own, so a name containing the separator does
				// not split into extra columns.
				this.Writer.Write(CsvEscaping.Escape("Target" + target.Name + ColumnNameParser.InteractiveSuffix, this.Separator));
				this.Writer.Write(this.Separator);
				this.Writer.Write(CsvEscaping.Escape("Target" + target.Name + ColumnNameParser.InteractiveStatusSuffix, this.Separator));
				return;
			}
			this.Writer.Write(CsvEscaping.Escape("Target" + target.Name + ColumnNameParser.PlanSuffix, this.Separator));
			this.Writer.Write(this.Separator);
			this.Writer.Write(CsvEscaping.Escape("Target" + target.Name + ColumnNameParser.PlanStatusSuffix, this.Separator));
			this.Writer.Write(this.Separator);
			this.Writer.Write(CsvEscaping.Escape("Target" + target.Name + ColumnNameParser.MeanSuffix, this.Separator));
			this.Writer.Write(this.Separator);
			this.Writer.Write(CsvEscaping.Escape("Target" + target.Name + ColumnNameParser.InBoundsSuffix, this.Separator));
		}

		/// <summary>
		/// Reads the value for ConfigIndex, from the target store or the plain store depending on
		/// UseTargets. Key columns are turned into their display form, and a missing value becomes
		/// an empty field rather than being skipped, so the columns stay aligned with the header.
		/// </summary>
		internal void WriteValue(StateVariable2 state)
		{
			object value = null;
			if (this.UseTargets)
			{
				value = this.Owner.GetChildCollection().GetTargetValue(this.ConfigIndex, state);
			}
			else
			{
				value = this.Owner.GetChildCollection().GetValue(this.ConfigIndex, state);
			}
			TableKeyProperty keyProperty = state as TableKeyProperty;
			// The null check keeps ConvertToDisplay from being called for a key column that has no
			// value.
			if (keyProperty != null && value != null)
			{
				value = keyProperty.ConvertToDisplay(value);
			}
			string text = value != null ? value.ToString() : string.Empty;
			if (this.HasWritten)
			{
				this.Writer.Write(this.Separator);
			}
			this.HasWritten = true;
			this.Writer.Write(CsvEscaping.Escape(text, this.Separator));
		}
	}

	/// <summary>
	/// Writes one row's target fields through Parent2, so it shares Parent2's writer, separator and
	/// HasWritten flag. Its fields therefore continue the line that Parent2 started.
	/// </summary>
	private sealed class ColumnValueWriter
	{
		public TableRow Binding;

		public CsvRowWriter Parent2;

		internal void WriteTargetValues(TableTarget target)
		{
			// One result per row index and target holds both the interactive values and the plan
			// values. Only the branch below decides which of them are written.
			TargetResult result = this.Parent2.Owner.GetExportTracker().GetResult(this.Binding.Index, target);
			if (!this.Parent2.UseTargets)
			{
				if (this.Parent2.HasWritten)
				{
					this.Parent2.Writer.Write(this.Parent2.Separator);
				}
				this.Parent2.HasWritten = true;
				// A formatted value of null is written as an empty field. Status text is escaped
				// directly.
				this.Parent2.Writer.Write(CsvEscaping.Escape(target.GetValueForFormat(result.InteractiveValue)?.ToString() ?? string.Empty, this.Parent2.Separator));
				this.Parent2.Writer.Write(this.Parent2.Separator);
				this.Parent2.Writer.Write(CsvEscaping.Escape(result.InteractiveStatus, this.Parent2.Separator));
				return;
			}
			if (this.Parent2.HasWritten)
			{
				this.Parent2.Writer.Write(this.Parent2.Separator);
			}
			this.Parent2.HasWritten = true;
			this.Parent2.Writer.Write(CsvEscaping.Escape(target.GetValueForFormat(result.PlanValue)?.ToString() ?? string.Empty, this.Parent2.Separator));
			this.Parent2.Writer.Write(this.Parent2.Separator);
			this.Parent2.Writer.Write(CsvEscaping.Escape(result.PlanStatus, this.Parent2.Separator));
			this.Parent2.Writer.Write(this.Parent2.Separator);
			this.Parent2.Writer.Write(CsvEscaping.Escape(target.GetValueForFormat(result.Mean())?.ToString() ?? string.Empty, this.Parent2.Separator));
			this.Parent2.Writer.Write(this.Parent2.Separator);
			// The in-bounds field is the result's confidence-bound test for the target's interval
			// type, written with ToString. Unlike the other value fields it has no null fallback.
			this.Parent2.Writer.Write(CsvEscaping.Escape(result.InBoundsConfidenceBound(target.GetConfidenceIntervalType()).ToString(), this.Parent2.Separator));
		}
	}

	/// <summary>
	/// Raises importTypeChanged for one property, wrapped in a ColumnPropertyDescriptor. It passes
	/// ImportType2 and NewType in that order, so both fields must be set before the callback runs.
	/// </summary>
	private sealed class ImportTypeInvoker
	{
		public Table2 Owner;

		public TableImportType ImportType2;

		public TableImportType NewType;

		internal void InvokeImportType(PropertyDefinition property)
		{
			this.Owner.importTypeChanged.Invoke(new ColumnPropertyDescriptor(property), this.ImportType2, this.NewType);
		}
	}

	/// <summary>
	/// Same pattern as ImportTypeInvoker, but for importModeChanged. It passes Mode and then
	/// NewMode.
	/// </summary>
	private sealed class ImportModeInvoker
	{
		public Table2 Owner;

		public TableImportMode Mode;

		public TableImportMode NewMode;

		internal void InvokeImportMode(PropertyDefinition property)
		{
			this.Owner.importModeChanged.Invoke(new ColumnPropertyDescriptor(property), this.Mode, this.NewMode);
		}
	}

	/// <summary>
	/// This and the three matchers below test identity: a binding matches only when its AddIn is
	/// the very same object. Another add-in that has the same name does not match.
	/// </summary>
	private sealed class SourceFieldMatcher
	{
		public DataImporter SourceField;

		internal bool MatchesSourceField(NamedDataBinding binding)
		{
			return ReferenceEquals(binding.AddIn, this.SourceField);
		}
	}

	private sealed class SourceColumnMatcher
	{
		public GridDataExporter SourceColumn;

		internal bool MatchesSourceColumn(NamedDataBinding binding)
		{
			return ReferenceEquals(binding.AddIn, this.SourceColumn);
		}
	}

	private sealed class TargetFieldMatcher
	{
		public DataImporter TargetField;

		internal bool MatchesTargetField(NamedDataBinding binding)
		{
			return ReferenceEquals(binding.AddIn, this.TargetField);
		}
	}

	private sealed class TargetColumnMatcher
	{
		public GridDataExporter TargetColumn;

		internal bool MatchesTargetColumn(NamedDataBinding binding)
		{
			return ReferenceEquals(binding.AddIn, this.TargetColumn);
		}
	}

	private sealed class FieldMatcher
	{
		public DataImporter Field;

		/// <summary>
		/// Uses C# string equality, which is exact and case-sensitive, unlike the name matchers
		/// further down that use NameComparer. Field must be set, or reading its Name throws.
		/// </summary>
		internal bool MatchesFieldName(NamedDataBinding binding)
		{
			return binding.Name == this.Field.Name;
		}

		internal bool MatchesFieldRef(NamedDataBinding binding)
		{
			return ReferenceEquals(binding.AddIn, this.Field);
		}
	}

	private sealed class ColumnMatcher
	{
		public GridDataExporter Column;

		/// <summary>
		/// Exact string comparison against the column's name. Column must be non-null.
		/// </summary>
		internal bool MatchesColumnName(NamedDataBinding binding)
		{
			return binding.Name == this.Column.Name;
		}

		internal bool MatchesColumnRef(NamedDataBinding binding)
		{
			return ReferenceEquals(binding.AddIn, this.Column);
		}
	}

	private sealed class NameMatcher
	{
		public string Name12;

		/// <summary>
		/// Exact, case-sensitive name comparison. A null Name12 matches only a binding whose Name
		/// is null.
		/// </summary>
		internal bool MatchesName(NamedDataBinding binding)
		{
			return binding.Name == this.Name12;
		}
	}

	/// <summary>
	/// Found is only ever set to true, so it accumulates over every property and state visited.
	/// Once any one of them links back to Owner, the result stays true.
	/// </summary>
	private sealed class ParentLinkChecker
	{
		public Table2 Owner;

		public bool Found;

		internal void MarkParentField(PropertyDefinition property)
		{
			ForeignKeyProperty foreignKey = property as ForeignKeyProperty;
			if (foreignKey != null && foreignKey.ParentTable != null)
			{
				// A link counts when the parent is Owner itself, or when the parent table reports
				// that it references Owner.
				if (ReferenceEquals(foreignKey.ParentTable, this.Owner) || foreignKey.ParentTable.ReferencesTable(this.Owner))
				{
					this.Found = true;
				}
			}
		}

		internal void MarkParentColumn(StateVariable2 state)
		{
			TableKeyProperty keyProperty = state as TableKeyProperty;
			if (keyProperty != null && keyProperty.ParentTable != null)
			{
				// Applies the same two tests as MarkParentField, but to key properties rather than
				// foreign keys.
				if (ReferenceEquals(keyProperty.ParentTable, this.Owner) || keyProperty.ParentTable.ReferencesTable(this.Owner))
				{
					this.Found = true;
				}
			}
		}
	}

	private sealed class TableAttributeReader
	{
		public Table2 Table;

		public LoadContext Context;

		public XmlReader Reader;

		public Action<bool> OutputOnlySetter;

		public Action<bool> PersistSetter;

		public Action<Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption> KeepValuesSetter;

		public Action<bool> TimeIndexedSetter;

		public Action<DateTime> StartTimeSetter;

		public Action<int> IntervalSizeSetter;

		public Action<string> IntervalTypeSetter;

		public Action<string> ProcessNameSetter;

		public Action<DateTime> LastImportSetter;

		/// <summary>
		/// Applies the table's XML attributes. Name, Description and Category come from the reader
		/// passed in, while the flag and time attributes are read through the Reader field, so both
		/// must point at the same element. Description and Category are overwritten only by
		/// non-empty values.
		/// </summary>
		internal void ReadAttributes(XmlReader reader)
		{
			string name = reader.GetAttribute("Name");
			// A missing name, or one equal to the current name under NameComparer, leaves the name
			// unchanged.
			if (!string.IsNullOrEmpty(name) && !NameComparer.AreEqual(this.Table.Name, name))
			{
				// Without a parent there is nothing to clash with, so the requested name is used
				// as is.
				string uniqueName = this.Table.Parent?.GetUniqueName(name, false) ?? name;
				// Merge loads always take the unique name, with no warning.
				if (this.Context.GetExperimentFormat() == LoadContext.ExperimentFormat.Merge && this.Table.Parent != null)
				{
					this.Table.Name = uniqueName;
				}
				else if (name != uniqueName && this.Table.Parent?.FindElement(name, null) != null)
				{
					this.Context.AddWarning(string.Format(ResourceStrings.DuplicateNameRenamed(), name, uniqueName), null);
					this.Table.Name = uniqueName;
				}
				else
				{
					this.Table.Name = name;
				}
			}
			string description = reader.GetAttribute("Description");
			if (!string.IsNullOrEmpty(description))
			{
				this.Table.Description = description;
			}
			string category = reader.GetAttribute("Category");
			if (!string.IsNullOrEmpty(category))
			{
				this.Table.Category = category;
			}
			XmlHelper.ReadAttribute(this.Reader, "OutputOnly", this.OutputOnlySetter ?? (this.OutputOnlySetter = new Action<bool>(this.ApplyOutputOnly)));
			// Only top-level tables read the keep-values attributes. Both attributes go through
			// SetKeepValuesOption, and KeepValuesBetweenRuns is applied second, so when both are
			// present its value is the one that remains.
			if (this.Table.IsTopLevel())
			{
				XmlHelper.ReadAttribute(this.Reader, "PersistBetweenRuns", this.PersistSetter ?? (this.PersistSetter = new Action<bool>(this.ApplyPersist)));
				XmlHelper.ReadAttribute<Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption>(this.Reader, "KeepValuesBetweenRuns", this.KeepValuesSetter ?? (this.KeepValuesSetter = new Action<Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption>(this.ApplyKeepValues)));
			}
			// Only tables that are not top-level read the time-indexed attributes.
			if (!this.Table.IsTopLevel())
			{
				XmlHelper.ReadAttribute(this.Reader, "TimeIndexed", this.TimeIndexedSetter ?? (this.TimeIndexedSetter = new Action<bool>(this.ApplyTimeIndexed)));
				XmlHelper.ReadAttribute(this.Reader, "TimeIndexedStartTime", this.StartTimeSetter ?? (this.StartTimeSetter = new Action<DateTime>(this.ApplyStartTime)));
				XmlHelper.ReadAttribute(this.Reader, "TimeIndexedIntervalSize", this.IntervalSizeSetter ?? (this.IntervalSizeSetter = new Action<int>(this.ApplyIntervalSize)));
				XmlHelper.ReadAttribute(this.Reader, "TimeIndexedIntervalType", this.IntervalTypeSetter ?? (this.IntervalTypeSetter = new Action<string>(this.ApplyIntervalType)));
				XmlHelper.ReadAttribute(this.Reader, "TimeIndexedIntervalProcessName", this.ProcessNameSetter ?? (this.ProcessNameSetter = new Action<string>(this.ApplyProcessName)));
			}
			XmlHelper.ReadUtcAttribute(this.Reader, "LastImportTimeUTC", this.LastImportSetter ?? (this.LastImportSetter = new Action<DateTime>(this.ApplyLastImport)));
		}

		internal void ApplyOutputOnly(bool value)
		{
			// False is ignored, so the attribute can only mark a table output-only, never clear
			// the mark.
			if (value)
			{
				this.Table.GetScopeContext().MarkOutputOnly();
			}
		}

		internal void ApplyPersist(bool value)
		{
			// Maps true to option value 2 and false to option value 0.
			this.Table.SetKeepValuesOption((Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption)(value ? 2 : 0));
		}

		internal void ApplyKeepValues(Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption value)
		{
			this.Table.SetKeepValuesOption(value);
		}

		internal void ApplyTimeIndexed(bool value)
		{
			this.Table.TimeIndexed = value;
		}

		internal void ApplyStartTime(DateTime value)
		{
			this.Table.TimeIndexedStartTime = value;
		}

		internal void ApplyIntervalSize(int value)
		{
			this.Table.TimeIndexedIntervalSize = value;
		}

		internal void ApplyIntervalType(string value)
		{
			// The text is parsed as a unit subtype of the Time unit type.
			this.Table.TimeIndexedIntervalUnitSubType = UnitConverter.ParseUnitSubType(Dorvetec.DorvetecEnums.UnitType.Time, value, false);
		}

		internal void ApplyProcessName(string value)
		{
			this.Table.TimeIndexedIntervalProcessName = value;
		}

		internal void ApplyLastImport(DateTime value)
		{
			// lastImportTime gets a value only when the attribute was present and read. Otherwise
			// it keeps its previous state.
			this.Table.lastImportTime = new DateTime?(value);
		}

		/// <summary>
		/// Offers a child element to each handler in turn and stops at the first that accepts it.
		/// Order matters when more than one handler could read the same element. Returning false
		/// leaves the element to the caller.
		/// </summary>
		internal bool ReadChildElement(XmlReader reader)
		{
			if (this.Table.GetScopeContext().ReadElement(reader, this.Context))
			{
				return true;
			}
			if (this.Table.GetNameStore().ReadElement(reader, this.Context, this.Table))
			{
				return true;
			}
			if (this.Table.ReadDataBindings(reader, this.Context))
			{
				return true;
			}
			if (this.Table.ReadExportBindings(reader, this.Context))
			{
				return true;
			}
			if (this.Table.ReadDataBinding(reader, this.Context))
			{
				return true;
			}
			return false;
		}
	}

	private sealed class ImportSettingsReader
	{
		public XmlReader Reader;

		public Table2 Owner;

		public string ActiveBindingName;

		public string LastImportedName;

		public LoadContext Context;

		public Action<TableImportMode> ImportModeSetter;

		public Action<bool> ManualOperationalSetter;

		public Action<bool> ImportOnLoadSetter;

		public Action<string> ActiveBindingSetter;

		public Action<string> LastImportedSetter;

		public Action<TableImportType> ImportTypeSetter;

		public Action<bool> ExperimentSetter;

		public Action FinishSetter;

		/// <summary>
		/// Reads the import attributes. The binding names are only held here, because
		/// ReadImportBinding uses them later to pick the active and last-imported bindings.
		/// </summary>
		internal void ReadImportSettings(XmlReader reader)
		{
			XmlHelper.ReadAttribute<TableImportMode>(this.Reader, "ImportMode", this.ImportModeSetter ?? (this.ImportModeSetter = new Action<TableImportMode>(this.SetImportMode)));
			XmlHelper.ReadAttribute(this.Reader, "AllowManualImportForOperationalPlanning", this.ManualOperationalSetter ?? (this.ManualOperationalSetter = new Action<bool>(this.SetManualOperational)));
			XmlHelper.ReadAttribute(this.Reader, "ImportDataOnModelLoad", this.ImportOnLoadSetter ?? (this.ImportOnLoadSetter = new Action<bool>(this.SetImportOnLoad)));
			XmlHelper.ReadAttribute(this.Reader, "ActiveDataBinding", this.ActiveBindingSetter ?? (this.ActiveBindingSetter = new Action<string>(this.SetActiveBinding)));
			XmlHelper.ReadAttribute(this.Reader, "LastImportedBinding", this.LastImportedSetter ?? (this.LastImportedSetter = new Action<string>(this.SetLastImported)));
			XmlHelper.ReadAttribute<TableImportType>(this.Reader, "ImportType", this.ImportTypeSetter ?? (this.ImportTypeSetter = new Action<TableImportType>(this.SetImportType)));
			XmlHelper.ReadAttribute(this.Reader, "ImportForExperimentScenarios", this.ExperimentSetter ?? (this.ExperimentSetter = new Action<bool>(this.SetImportForExperiments)));
			// Files with a version below 231 whose import mode is Manual get a RefreshBindingState
			// call queued. It runs after the whole load, when all bindings exist.
			if (this.Context.GetFileVersion() < 231 && this.Owner.ImportMode == TableImportMode.Manual)
			{
				this.Context.AddPostLoadAction(this.FinishSetter ?? (this.FinishSetter = new Action(this.FinishImportSettings)));
			}
		}

		internal void SetImportMode(TableImportMode value)
		{
			this.Owner.ImportMode = value;
		}

		internal void SetManualOperational(bool value)
		{
			this.Owner.SetLinked(value);
		}

		internal void SetImportOnLoad(bool value)
		{
			this.Owner.SetReadOnly(value);
		}

		internal void SetActiveBinding(string value)
		{
			this.ActiveBindingName = value;
		}

		internal void SetLastImported(string value)
		{
			this.LastImportedName = value;
		}

		internal void SetImportType(TableImportType value)
		{
			this.Owner.ImportType = value;
		}

		internal void SetImportForExperiments(bool value)
		{
			this.Owner.SetImportEnabled(value);
		}

		internal void FinishImportSettings()
		{
			this.Owner.RefreshBindingState();
		}

		/// <summary>
		/// Reads one binding element against the parent's importers. Owner.Parent must be non-null.
		/// A null result means the element was not a binding and is reported as unread.
		/// </summary>
		internal bool ReadImportBinding(XmlReader reader)
		{
			bool isActive;
			bool isLastImported;
			NamedDataBinding binding = NamedDataBinding.ReadBinding(reader, this.Context, this.Owner, null, "Importer", (IEnumerable<ImporterBase>)this.Owner.Parent.GetImporters(), out isActive, out isLastImported);
			if (binding != null)
			{
				this.Owner.importBindings.Add(binding);
				// A binding becomes active either through its own flag or because its name equals
				// the ActiveDataBinding attribute read earlier. With several candidates, the last
				// one read wins.
				if (isActive || this.ActiveBindingName == binding.Name)
				{
					this.Owner.activeExportBinding = binding;
				}
				if (isLastImported || this.LastImportedName == binding.Name)
				{
					this.Owner.lastImportedBinding = binding;
				}
				// Registers the table with the binding's add-in, so the add-in knows which tables
				// use it.
				if (binding.AddIn != null)
				{
					binding.AddIn.AddItem(this.Owner);
				}
				// Non-empty provider ids are recorded in the parent's element registry.
				if (binding.GetProviderId() != Guid.Empty)
				{
					this.Owner.Parent.GetElementRegistry().RegisterProviderId(binding.GetProviderId());
				}
				return true;
			}
			return false;
		}
	}

	private sealed class ExportSettingsReader
	{
		public XmlReader Reader;

		public Table2 Owner;

		public string ActiveBindingName;

		public LoadContext Context;

		public Action<bool> ExportOnRunSetter;

		public Action<bool> ExportOnRiskSetter;

		public Action<bool> ExportOnReplicationSetter;

		public Action<bool> ExportOnPublishSetter;

		public Action<bool> ExportOnSaveSetter;

		public Action<bool> ExportPlanOnSaveSetter;

		public Action<string> BindingNameSetter;

		/// <summary>
		/// Each export attribute goes to its own Owner setter. ActiveExportDataBinding is only held
		/// here and applied when the export bindings are read.
		/// </summary>
		internal void ReadExportSettings(XmlReader reader)
		{
			XmlHelper.ReadAttribute(this.Reader, "ExportOnRunComplete", this.ExportOnRunSetter ?? (this.ExportOnRunSetter = new Action<bool>(this.SetExportOnRun)));
			XmlHelper.ReadAttribute(this.Reader, "ExportOnRiskAnalysisRunComplete", this.ExportOnRiskSetter ?? (this.ExportOnRiskSetter = new Action<bool>(this.SetExportOnRisk)));
			XmlHelper.ReadAttribute(this.Reader, "ExportOnExperimentReplicationRunComplete", this.ExportOnReplicationSetter ?? (this.ExportOnReplicationSetter = new Action<bool>(this.SetExportOnReplication)));
			XmlHelper.ReadAttribute(this.Reader, "ExportOnPublishPlan", this.ExportOnPublishSetter ?? (this.ExportOnPublishSetter = new Action<bool>(this.SetExportOnPublish)));
			XmlHelper.ReadAttribute(this.Reader, "ExportOnProjectSave", this.ExportOnSaveSetter ?? (this.ExportOnSaveSetter = new Action<bool>(this.SetExportOnSave)));
			XmlHelper.ReadAttribute(this.Reader, "ExportPlanOnProjectSave", this.ExportPlanOnSaveSetter ?? (this.ExportPlanOnSaveSetter = new Action<bool>(this.SetExportPlanOnSave)));
			XmlHelper.ReadAttribute(this.Reader, "ActiveExportDataBinding", this.BindingNameSetter ?? (this.BindingNameSetter = new Action<string>(this.SetBindingName)));
		}

		internal void SetExportOnRun(bool value)
		{
			this.Owner.SetRequired(value);
		}

		internal void SetExportOnRisk(bool value)
		{
			this.Owner.SetHidden(value);
		}

		internal void SetExportOnReplication(bool value)
		{
			this.Owner.SetCached(value);
		}

		internal void SetExportOnPublish(bool value)
		{
			this.Owner.SetDirty(value);
		}

		internal void SetExportOnSave(bool value)
		{
			this.Owner.SetLocked(value);
		}

		internal void SetExportPlanOnSave(bool value)
		{
			this.Owner.SetVisible(value);
		}

		internal void SetBindingName(string value)
		{
			this.ActiveBindingName = value;
		}

		/// <summary>
		/// Works like ReadImportBinding, but against the parent's exporters and the export binding
		/// list. The last-imported flag is read but not used.
		/// </summary>
		internal bool ReadExportBinding(XmlReader reader)
		{
			bool isActive;
			bool isLastImported;
			NamedDataBinding binding = NamedDataBinding.ReadBinding(reader, this.Context, this.Owner, null, "Exporter", (IEnumerable<ImporterBase>)this.Owner.Parent.GetExporters(), out isActive, out isLastImported);
			if (binding != null)
			{
				this.Owner.exportBindings.Add(binding);
				if (isActive || this.ActiveBindingName == binding.Name)
				{
					this.Owner.exportBinding = binding;
				}
				if (binding.AddIn != null)
				{
					binding.AddIn.AddItem(this.Owner);
				}
				return true;
			}
			return false;
		}
	}

	private sealed class ProviderSettingsReader
	{
		public Guid ProviderId;

		public XmlReader Reader;

		public Table2 Owner;

		public byte[] ProviderData;

		public string ProviderName;

		public Action<TableImportMode> ImportModeSetter;

		public Action<bool> ManualOperationalSetter;

		public Action<TableImportType> ImportTypeSetter;

		public Action<byte[]> ProviderDataSetter;

		public XmlHelper.ElementHandler ProviderReadHandler;

		/// <summary>
		/// Reads the ProviderId, ImportMode and ImportType attributes. A malformed ProviderId makes
		/// the Guid constructor throw a FormatException. A missing one leaves ProviderId as it was.
		/// </summary>
		internal void ReadProviderHeader(XmlReader reader)
		{
			ImportModeHolder holder = new ImportModeHolder();
			string providerId = reader.GetAttribute("ProviderId");
			if (!string.IsNullOrEmpty(providerId))
			{
				this.ProviderId = new Guid(providerId);
			}
			// -1 serves as a marker. Only the integer codes 0 and 1 are mapped directly. Any other
			// code, including the -1 left when no integer was stored, falls back to reading the
			// same attribute as a TableImportMode.
			holder.ModeCode = -1;
			XmlHelper.ReadAttribute(this.Reader, "ImportMode", new Action<int>(holder.SetModeCode));
			if (holder.ModeCode == 0)
			{
				this.Owner.ImportMode = TableImportMode.Automatic;
			}
			else if (holder.ModeCode == 1)
			{
				this.Owner.ImportMode = TableImportMode.Manual;
			}
			else
			{
				XmlHelper.ReadAttribute<TableImportMode>(this.Reader, "ImportMode", this.ImportModeSetter ?? (this.ImportModeSetter = new Action<TableImportMode>(this.SetImportMode)));
			}
			XmlHelper.ReadAttribute(this.Reader, "AllowManualImportForOperationalPlanning", this.ManualOperationalSetter ?? (this.ManualOperationalSetter = new Action<bool>(this.SetManualOperational)));
			XmlHelper.ReadAttribute<TableImportType>(this.Reader, "ImportType", this.ImportTypeSetter ?? (this.ImportTypeSetter = new Action<TableImportType>(this.SetImportType)));
		}

		internal void SetImportMode(TableImportMode value)
		{
			this.Owner.ImportMode = value;
		}

		internal void SetManualOperational(bool value)
		{
			this.Owner.SetLinked(value);
		}

		internal void SetImportType(TableImportType value)
		{
			this.Owner.ImportType = value;
		}

		internal bool ReadProviderSettings(XmlReader reader)
		{
			// Reads the ProviderSettings element and hands its content to ReadProviderData.
			return XmlHelper.ReadElement(reader, "ProviderSettings", (XmlHelper.ElementReadAction)null, this.ProviderReadHandler ?? (this.ProviderReadHandler = new XmlHelper.ElementHandler(this.ReadProviderData)));
		}

		internal bool ReadProviderData(XmlReader reader)
		{
			// The element content is decoded from base64 and stored in ProviderData.
			return XmlHelper.ReadBase64(reader, this.ProviderDataSetter ?? (this.ProviderDataSetter = new Action<byte[]>(this.SetProviderData)));
		}

		internal void SetProviderData(byte[] data)
		{
			this.ProviderData = data;
		}

		/// <summary>
		/// Builds a binding from the ProviderName, ProviderId and ProviderData gathered earlier, so
		/// the header and data must be read first. The binding becomes activeExportBinding and is
		/// also added to importBindings.
		/// </summary>
		internal void RegisterProviderBinding(XmlReader reader)
		{
			this.Owner.activeExportBinding = new NamedDataBinding(this.ProviderName, this.Owner, this.ProviderId, this.ProviderData);
			this.Owner.importBindings.Add(this.Owner.activeExportBinding);
		}
	}

	/// <summary>
	/// Receives the integer read of ImportMode, so ReadProviderHeader can tell whether a numeric
	/// code was stored.
	/// </summary>
	private sealed class ImportModeHolder
	{
		public int ModeCode;

		internal void SetModeCode(int value)
		{
			this.ModeCode = value;
		}
	}

	private sealed class ImportBindingMatcher
	{
		public GalteZa.ITableImportBinding Binding;

		/// <summary>
		/// Matches by identity, so only the same binding object matches, not an equal-looking copy.
		/// </summary>
		internal bool MatchesBinding(NamedDataBinding binding)
		{
			return ReferenceEquals(binding, this.Binding);
		}
	}

	private sealed class ImportNameMatcher
	{
		public string Name13;

		internal bool MatchesImportName(NamedDataBinding binding)
		{
			// Unlike NameMatcher, this compares names through NameComparer.
			return NameComparer.AreEqual(binding.Name, this.Name13);
		}
	}

	private sealed class ExportBindingMatcher
	{
		public GalteZa.IDataExportBinding Binding;

		internal bool MatchesExportBinding(NamedDataBinding binding)
		{
			return ReferenceEquals(binding, this.Binding);
		}
	}

	private sealed class ExportNameMatcher
	{
		public string Name14;

		internal bool MatchesExportName(NamedDataBinding binding)
		{
			return NameComparer.AreEqual(binding.Name, this.Name14);
		}
	}

	private sealed class ImportSourceFinder
	{
		public PropertyDefinition Found;

		/// <summary>
		/// Keeps the last ColorProperty seen across all calls. Found stays null when none is seen.
		/// </summary>
		internal void FindSourceTable(PropertyDefinition property)
		{
			if (property is ColorProperty)
			{
				this.Found = property;
			}
		}
	}

	private sealed class FirstKeyMatcher
	{
		public ForeignKeyProperty Key;

		/// <summary>
		/// Two relations match when they come from the same table (their row lists are named by it).
		/// </summary>
		internal bool MatchesFirstKey(ForeignKeyProperty relation)
		{
			return ReferenceEquals(relation.HXb, this.Key.HXb);
		}
	}

	private sealed class FirstIdMatcher
	{
		public TableKeyProperty Id;

		/// <summary>
		/// Two links match when their parent states are the very same object.
		/// </summary>
		internal bool MatchesFirstId(TableKeyProperty link)
		{
			return ReferenceEquals(link.GetParentState(), this.Id.GetParentState());
		}
	}

	private sealed class RelationRemoveClosure
	{
		public ForeignKeyProperty Key;

		/// <summary>
		/// Applies the same identity test as FirstKeyMatcher, comparing HXb by reference.
		/// </summary>
		internal bool MatchesSecondKey(ForeignKeyProperty relation)
		{
			return ReferenceEquals(relation.HXb, this.Key.HXb);
		}
	}

	private sealed class LinkRemoveClosure
	{
		public TableKeyProperty Id;

		/// <summary>
		/// Same parent-state identity test as FirstIdMatcher.
		/// </summary>
		internal bool MatchesSecondId(TableKeyProperty link)
		{
			return ReferenceEquals(link.GetParentState(), this.Id.GetParentState());
		}
	}

	private sealed class RelationCountClosure
	{
		public ForeignKeyProperty Key;

		/// <summary>
		/// Same HXb reference test as the two key matchers above.
		/// </summary>
		internal bool MatchesThirdKey(ForeignKeyProperty relation)
		{
			return ReferenceEquals(relation.HXb, this.Key.HXb);
		}
	}

	private sealed class LinkCountClosure
	{
		public TableKeyProperty Id;

		/// <summary>
		/// Same parent-state identity test as the two id matchers above.
		/// </summary>
		internal bool MatchesThirdId(TableKeyProperty link)
		{
			return ReferenceEquals(link.GetParentState(), this.Id.GetParentState());
		}
	}

	/// <summary>
	/// The four columns each target adds to the bindings, in order: value, text, count, then the
	/// within-bounds probability.
	/// </summary>
	private IEnumerable<object> EnumerateColumnValues(TableTarget target)
	{
		// The enumerable starts in state -2, so the first GetEnumerator on this thread reuses it
		// rather than allocating. Nothing is built until the first MoveNext.
		ChildItemEnumerator enumerator = new ChildItemEnumerator(-2);
		enumerator.Source = target;
		return enumerator;
	}

	private sealed class ChildItemEnumerator : IEnumerable<object>, IEnumerable, IEnumerator<object>, IEnumerator, IDisposable
	{
		public ChildItemEnumerator(int initialState)
		{
			this.state = initialState;
			this.threadId = Thread.CurrentThread.ManagedThreadId;
		}

		void IDisposable.Dispose()
		{
			this.state = -2;
		}

		/// <summary>
		/// Yields one object per step: a ValueSuffix, a TextSuffix, a CountSuffix, then a
		/// DescriptorNotification, each built for target. The state is set to -1 while an item is
		/// produced and then moves to the next step. State 4 ends the sequence, and any other state
		/// returns false at once.
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			switch (this.state)
			{
			default:
				return false;
			case 0:
				this.state = -1;
				this.current = new ValueSuffix(this.target);
				this.state = 1;
				return true;
			case 1:
				this.state = -1;
				this.current = new TextSuffix(this.target);
				this.state = 2;
				return true;
			case 2:
				this.state = -1;
				this.current = new CountSuffix(this.target);
				this.state = 3;
				return true;
			case 3:
				this.state = -1;
				this.current = new DescriptorNotification(this.target);
				this.state = 4;
				return true;
			case 4:
				this.state = -1;
				return false;
			}
		}

		object IEnumerator<object>.Current
		{
			get
			{
				return this.current;
			}
		}

		void IEnumerator.Reset()
		{
			// The sequence cannot be restarted. A new pass needs a new GetEnumerator call.
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			get
			{
				return this.current;
			}
		}

		/// <summary>
		/// Reuses this instance only when it is in state -2 and on the creating thread. Otherwise
		/// it starts a fresh instance at 0. Disposal also sets state to -2, so a disposed instance
		/// can be handed out again on that thread.
		/// </summary>
		IEnumerator<object> IEnumerable<object>.GetEnumerator()
		{
			ChildItemEnumerator enumerator;
			if (this.state == -2 && this.threadId == Thread.CurrentThread.ManagedThreadId)
			{
				this.state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new ChildItemEnumerator(0);
			}
			enumerator.target = this.Source;
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<object>)this).GetEnumerator();
		}

		private int state;

		private object current;

		private int threadId;

		public TableTarget Source;

		private TableTarget target;
	}

	public enum DisplayMode
	{
		Default,
		Alternate
	}

	private enum ExportMode
	{
		Full,
		Partial
	}

	[System.Reflection.Obfuscation(Exclude = true)]
	public enum TableImportMode
	{
		/// <summary>
		/// ReadProviderHeader maps code 0 to Automatic and code 1 to Manual, matching the values of
		/// these members.
		/// </summary>
		Automatic,
		Manual
	}

	[System.Reflection.Obfuscation(Exclude = true)]
	public enum TableImportType
	{
		/// <summary>
		/// Replace and ReplaceAppend share the value 0, so parsing either name gives the same
		/// member.
		/// </summary>
		Replace,
		UpdateAppend,
		UpdateAppendDelete,
		ReplaceAppend = Replace
	}

	public enum ColumnRole
	{
		Key,
		Value,
		/// <summary>The role of a plain run's import, the only one that opens the bound-table import scope.</summary>
		Default = Key
	}

	public enum ValueSource
	{
		Literal,
		Computed
	}
}
