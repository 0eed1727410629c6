/*
 * Represents one editable work schedule in a facility model: a repeating cycle of day pattern
 * entries, a start date, and lists of work day and work period exceptions. Edits come in through
 * properties, grid and validator interfaces. When direct changes are connected, they are passed on
 * to the owning model as renames, updates or forwarded notifications. Day pattern entries are
 * watched through their PropertyChanged events, and their errors are reported per day column,
 * using names supplied by the parent schedule collection. Schedules are saved to a "Schedule" XML
 * element and loaded back from it, including an older "Cycle" form that is split into per-day
 * patterns.
 */
using AutoCompleteProviders;
using AddInContexts;
using AddInRegistry;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using Csv;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;
using System;
using System.Xml;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GalteZa;
using Dorvetec.Containers;
using ValueProviders;
using WorkDays;
using IInputValidator = LibraryServices.IPromptValidator;
namespace App.Experimentation
{
	internal class WorkSchedule : WorkDays.WorkSchedule, INotifyPropertyChanged, IWorkSchedule, IDayPatternReferences, IDorvetecCollection<IDayPattern>, IEnumerable<IDayPattern>, IEnumerable, IItemDescriptor, IDataErrorInfo, IInputValidator, IFieldEditability, IParentObjectListener, IGridObject, IOwnershipCheck, ISearchable
	{
		/// <summary>
		/// Asks the model for a unique default name and fills the cycle with seven subscribed day
		/// entries through the Days setter. The start date is the date part of the runtime's start
		/// time setting. The exception lists get this schedule as their owner so they can report
		/// changes back through MarkDayExceptionsChanged and MarkPeriodExceptionsChanged.
		/// </summary>
		internal WorkSchedule(FacilityModel _model, WorkScheduleCollection parentWorkSchedules, bool directChangesConnectedToModel = true)
		{
			connectDirectChangesToModel = true;
			_modelRef = _model;
			_parentWorkSchedulesRef = parentWorkSchedules;
			connectDirectChangesToModel = directChangesConnectedToModel;
			_name = _modelRef.GetUniqueName("WorkSchedule");
			_days = new DayPatternList(_model);
			Days = 7;
			_workDayExceptions = new WorkDayExceptionList(_model, this);
			_workPeriodExceptions = new WorkPeriodExceptionList(_model, this);
			_description = string.Empty;
			_startDate = DateParser.ToDate(_modelRef.Runtime.GetSettings().StartTime);
		}
		public WorkSchedule(FacilityModel _model, bool directChangesConnectedToModel = true) : this(_model, null, directChangesConnectedToModel)
		{
		}

		/// <summary>
		/// For a schedule read from a table, which keeps its own name and model.
		/// </summary>
		protected WorkSchedule()
		{
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// A null or empty name is ignored without an error, so the schedule always keeps
				// its previous name.
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				// The old name is captured before the assignment because the model needs it to
				// locate and rename its entry.
				string _nameOld = _name;
				_name = value;
				OnPropertyChanged("Name");
				if (connectDirectChangesToModel)
				{
					_modelRef.RenameWorkSchedule(this, _nameOld);
				}
			}
		}
		public override string GetName()
		{
			return Name;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		[Dorvetec.Containers.SpecialEditor(VisitStage.Date)]
		public DateTime StartDate
		{
			get
			{
				return _startDate;
			}
			set
			{
				// Only the date is kept, so a value carrying a time of day is stored as midnight
				// of that day.
				_startDate = value.Date;
				OnPropertyChanged("StartDate");
			}
		}
		public override DateTime GetStartDate(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return StartDate;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
				OnPropertyChanged("Description");
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public int Days
		{
			get
			{
				// The cycle length is not stored separately; it is always the number of day
				// entries.
				return _days.Count;
			}
			set
			{
				// Growing or shrinking happens only at the end of the list, so existing days keep
				// their positions. For example, going from 7 to 10 appends three new entries, and
				// going from 7 to 5 removes the last two. This setter does not check the range;
				// the 1 through 28 limit is applied in Validate.
				while (_days.Count < value)
				{
					_days.AddNew().PropertyChanged += dayPattern_PropertyChanged;
				}
				while (_days.Count > value)
				{
					// The handler is detached before removal, so a removed entry no longer raises
					// change events on this schedule.
					_days[^1].PropertyChanged -= dayPattern_PropertyChanged;
					_days.RemoveAt(_days.Count - 1);
				}
				OnPropertyChanged("Days");
			}
		}
		public override TimeSpan GetCycleLength(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			// For example, a schedule with 14 day entries has a cycle of 14 days.
			return TimeSpan.FromDays(Days);
		}

		private void dayPattern_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to a day's pattern name matter here. The property change is raised
			// under that day's column name, which is empty when there is no parent collection.
			if (e.PropertyName == "DayPatternName")
			{
				DayPatternEntry dp = sender as DayPatternEntry;
				if (dp != null)
				{
					int index = _days.IndexOf(dp);
					string propertyName = _parentWorkSchedulesRef?.GetDayColumnName(index) ?? string.Empty;
					OnPropertyChanged(propertyName);
					if (connectDirectChangesToModel)
					{
						// An entry with no error is forwarded as a notifying rename; an entry with
						// an error is forwarded as a plain rename. Refresh,
						// UpdateForParentObjectDayPatternChange and RefreshDayPattern make the
						// same choice.
						if (string.IsNullOrWhiteSpace(dp.GetError()))
						{
							_modelRef.ForwardElementRenamedNotify(this, propertyName);
						}
						else
						{
							_modelRef.ForwardElementRenamed(this, propertyName);
						}
					}
				}
			}
		}

		[Browsable(false)]
		public DayPatternList DayPatterns
		{
			get
			{
				return _days;
			}
		}
		public override IEnumerable<DayPatternEntry> GetDayPatternReferences()
		{
			return DayPatterns;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public WorkDayExceptionList WorkDayExceptions
		{
			get
			{
				return _workDayExceptions;
			}
		}
		public override IEnumerable<WorkDayException> GetWorkDayExceptions(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return WorkDayExceptions;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public WorkPeriodExceptionList WorkPeriodExceptions
		{
			get
			{
				return _workPeriodExceptions;
			}
		}
		public override IEnumerable<ICostWindow> GetWorkPeriodExceptions(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return WorkPeriodExceptions;
		}
		public override NonOverlappingPeriod[] GetNonOverlappingWorkPeriods(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			// This schedule has no precomputed non-overlapping periods and always returns an empty
			// array.
			return Array.Empty<NonOverlappingPeriod>();
		}
		public override CyclePeriod[] GetNonOverlappingWorkCyclePeriods(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return Array.Empty<CyclePeriod>();
		}

		[Browsable(false)]
		public override FacilityModel Definition
		{
			get
			{
				return _modelRef;
			}
		}

		[Browsable(false)]
		public override bool AreAllReferencesValid
		{
			get
			{
				// A day or day exception without a resolved pattern does not count as invalid;
				// only a resolved pattern that reports itself invalid fails the check.
				foreach (DayPatternEntry dp in _days)
				{
					if (dp.DayPattern != null && !dp.DayPattern.IsValid)
					{
						return false;
					}
				}
				foreach (WorkDayException cycleDayException in _workDayExceptions)
				{
					if (cycleDayException.Pattern != null && !cycleDayException.Pattern.IsValid)
					{
						return false;
					}
				}
				foreach (WorkPeriodException wpex in _workPeriodExceptions)
				{
					// Every work period exception must have static values for the schedule's
					// references to count as valid.
					if (!wpex.HasStaticValues)
					{
						return false;
					}
				}
				return true;
			}
		}

		internal void CopyTo(WorkSchedule clone)
		{
			// Fields are assigned directly, bypassing the property setters, so the clone raises no
			// change notifications and no model rename. Each list in the clone is cleared first
			// and then refilled with copies of this schedule's entries.
			clone._name = _name;
			clone._description = _description;
			clone._startDate = _startDate;
			clone._days.Clear();
			foreach (DayPatternEntry dp in _days)
			{
				dp.CopyTo(clone._days.AddNew());
			}
			clone._workPeriodExceptions.Clear();
			foreach (WorkPeriodException cp in _workPeriodExceptions)
			{
				cp.CopyTo(clone._workPeriodExceptions.AddNew());
			}
			clone._workDayExceptions.Clear();
			foreach (WorkDayException cycleDayException in _workDayExceptions)
			{
				cycleDayException.CopyTo(clone._workDayExceptions.AddNew());
			}
		}
		internal void MarkDayExceptionsChanged(WorkDayExceptionList col)
		{
			// Changes inside the exception lists become a schedule-level update on the model, but
			// only when there is a model and direct changes are connected.
			if (_modelRef != null && connectDirectChangesToModel)
			{
				_modelRef.Update(FacilityModel.ChangeKind.WorkSchedules);
			}
		}
		internal void MarkPeriodExceptionsChanged(WorkPeriodExceptionList col)
		{
			if (_modelRef != null && connectDirectChangesToModel)
			{
				_modelRef.Update(FacilityModel.ChangeKind.WorkSchedules);
			}
		}

		/// <summary>
		/// When false, edits stay on this object: renames, updates and forwarded notifications are
		/// not sent to the model.
		/// </summary>
		private bool connectDirectChangesToModel;

		// Name
		private string _name;

		// StartDate
		private DateTime _startDate;

		// Description
		private string _description;

		// Days
		private DayPatternList _days;

		// WorkDayExceptions
		private WorkDayExceptionList _workDayExceptions;

		// WorkPeriodExceptions
		private WorkPeriodExceptionList _workPeriodExceptions;

		// Model
		protected FacilityModel _modelRef;

		/// <summary>
		/// Source of the column names used for day entries; when null, every day maps to an empty
		/// name and no day index.
		/// </summary>
		internal WorkScheduleCollection _parentWorkSchedulesRef;

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// Events are raised synchronously to whatever subscribers exist at the moment; with
			// none, nothing happens.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		// Dorvetec.IItemDescriptor implementation
		object IItemDescriptor.Item
		{
			get
			{
				return this;
			}
		}

		// Dorvetec.IItemDescriptor implementation
		string IItemDescriptor.Group
		{
			get
			{
				return ResourceStrings.WorkScheduleClassNamePlural();
			}
		}

		// Dorvetec.IItemDescriptor implementation
		int IItemDescriptor.GroupImportance
		{
			get
			{
				return 0;
			}
		}

		// Dorvetec.IItemDescriptor implementation
		string IItemDescriptor.DisplayName
		{
			get
			{
				return Name;
			}
		}

		// Dorvetec.IItemDescriptor implementation
		string IItemDescriptor.ObjectType
		{
			get
			{
				return ResourceStrings.WorkScheduleClassName();
			}
		}

		// Dorvetec.IItemDescriptor implementation
		[Browsable(false)]
		public string Category
		{
			get
			{
				return null;
			}
		}

		// Dorvetec.IItemDescriptor implementation
		int IItemDescriptor.IconIndex
		{
			get
			{
				return 0;
			}
		}

		// Dorvetec.IItemDescriptor implementation
		Image IItemDescriptor.Icon
		{
			get
			{
				return null;
			}
		}

		// Dorvetec.IItemDescriptor implementation
		int IItemDescriptor.StateIconIndex
		{
			get
			{
				return 0;
			}
		}

		// Dorvetec.IItemDescriptor implementation
		string IItemDescriptor.Summary
		{
			get
			{
				return null;
			}
		}

		void IItemDescriptor.Rename(string name)
		{
			Name = name;
		}
		bool IItemDescriptor.CanRenameTo(string name, ref string errorText)
		{
			// A new name must first pass the general name rules. It is checked against the model's
			// identifiers only when it differs from the current name, so renaming to the same name
			// is always accepted.
			if (!NameValidator.TryValidateName(name, ref errorText))
			{
				return false;
			}
			if (!NameComparer.AreEqual(Name, name))
			{
				if (!_modelRef.IsValidIdentifier(name, ref errorText))
				{
					return false;
				}
			}
			return true;
		}

		// IDataErrorInfo implementation
		[Browsable(false)]
		string IDataErrorInfo.Error
		{
			get
			{
				return string.Empty;
			}
		}

		// IDataErrorInfo implementation
		string IDataErrorInfo.this[string columnName]
		{
			get
			{
				// The column name is mapped back to a day index by the parent collection. An
				// unknown column, a missing parent or an index beyond the current day count all
				// give an empty error.
				int i = _parentWorkSchedulesRef?.GetDayIndex(columnName) ?? (-1);
				if (i >= 0 && i < DayPatterns.Count)
				{
					return DayPatterns[i].GetError();
				}
				return string.Empty;
			}
		}

		public bool Validate(string fieldName, string newValue, ref string errorText, ref object promptDecisionCache)
		{
			// Only the Name, Days and StartDate fields are checked; any other field name is
			// accepted as it is.
			if (NameComparer.AreEqual(fieldName, "Name"))
			{
				if (!((IItemDescriptor)this).CanRenameTo(newValue, ref errorText))
				{
					return false;
				}
			}
			else if (NameComparer.AreEqual(fieldName, "Days"))
			{
				try
				{
                     // The value is parsed with the invariant culture. For example, "0" or "29"
                     // fails the range check, and "abc" makes int.Parse throw, whose message
                     // becomes the error text.
                     int result = int.Parse(newValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                     if (result < 1 || result > 28)
                    {
						errorText = "Valid values are 1 through 28.";
						return false;
                    }
                }
				catch (Exception ex)
				{
					errorText = ex.Message;
					return false;
				}
			}
			else if (NameComparer.AreEqual(fieldName, "StartDate"))
			{
				try 
				{
					DateTime result;
					// The current culture is tried first and the invariant format second, so a
					// date is accepted if either one can read it.
					if (!DateTime.TryParse(newValue, out result) && !DateTime.TryParse(newValue, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out result))
                    {
						errorText = "Invalid date";
						return false;
                    }
                }
				catch (Exception ex)
				{
					errorText = ex.Message;
					return false;
				}
			}
			return true;
		}

		public bool FieldIsEditable(string fieldName)
		{
			// A field named like "Day 5" is editable only while the cycle has at least that many
			// days. For example, with Days at 7, "Day 3" is editable and "Day 9" is not. Names of
			// any other shape, including "Day x", are always editable.
			string[] tokens = fieldName.Split(' ');
			if (tokens.Length == 2 && NameComparer.Matches(tokens[0], "Day"))
			{
				int len = 0;
				if (int.TryParse(tokens[1], out len))
				{
					return len <= Days;
				}
			}
			return true;
		}

		public void Refresh(ReferenceKind editMode)
		{
			for (int i = 0; i < Days; i++)
			{
				DayPatternEntry dayPatternReference = DayPatterns[i];
				// Every day is reprocessed in indirect mode. Otherwise only days whose name is set
				// but whose pattern did not resolve are reprocessed.
				if (editMode == ReferenceKind.Indirect || (dayPatternReference.DayPattern == null && !string.IsNullOrWhiteSpace(dayPatternReference.DayPatternName)))
				{
					// Assigning the stored name back to the entry sends it through the entry's
					// setter again.
					dayPatternReference.DayPatternName = dayPatternReference.DayPatternName;
					if (connectDirectChangesToModel)
					{
						string propertyName = _parentWorkSchedulesRef?.GetDayColumnName(i) ?? string.Empty;
						// The day's error is read through this object's IDataErrorInfo indexer to
						// choose between a plain rename and a notifying rename.
						if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)[propertyName]))
						{
							_modelRef.ForwardElementRenamed(this, propertyName);
						}
						else
						{
							_modelRef.ForwardElementRenamedNotify(this, propertyName);
						}
					}
				}
			}
			foreach (WorkDayException item in WorkDayExceptions)
			{
				// Day exceptions are reprocessed under the same rule as days, but they are not
				// forwarded to the model.
				if (editMode == ReferenceKind.Indirect || (item.Pattern == null && !string.IsNullOrEmpty(item.DayPatternName)))
				{
					item.DayPatternName = item.DayPatternName;
				}
			}
		}
		public void UpdateForParentObjectPropertyChange(PropertyDefinition cpr, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectStateChange(StateVariable2 cs, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectEventChange(EventDefinition cfi, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectMemberElementChange(Element mdm, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectListChange(ListDefinition spl, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectListTupleChange(ListDefinition spl, TableRow tup, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectTableChange(Table2 seq, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectTableColumnChange(Table2 seq, PropertyDefinition ipc, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectTableKeyChange(Table2 seq, TableRow fl, PropertyInstance sln, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectWorkScheduleChange(WorkDays.WorkSchedule tp, ChangeKind changedBy)
		{
		}
		void IParentObjectListener.UpdateForParentObjectWorkScheduleChange(WorkSchedule tp, ChangeKind changedBy) => UpdateForParentObjectWorkScheduleChange(tp, changedBy);
		public void UpdateForParentObjectDayPatternChange(DayPattern2 dp, ChangeKind changedBy)
		{
			// Only a modification of a pattern is handled, and only the days and day exceptions
			// that point to that same pattern instance are reprocessed. Other change kinds are
			// ignored.
			if (changedBy == ChangeKind.Modified)
			{
				for (int i = 0; i < Days; i++)
				{
					DayPatternEntry dayPatternReference = DayPatterns[i];
					if (dayPatternReference.DayPattern == dp)
					{
						dayPatternReference.DayPatternName = dayPatternReference.DayPatternName;
						if (connectDirectChangesToModel)
						{
							string propertyName = _parentWorkSchedulesRef?.GetDayColumnName(i)  ?? string.Empty;
							if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)[propertyName]))
							{
								_modelRef.ForwardElementRenamed(this, propertyName);
							}
							else
							{
								_modelRef.ForwardElementRenamedNotify(this, propertyName);
							}
						}
					}
				}
				foreach (WorkDayException item in WorkDayExceptions)
				{
					if (item.Pattern == dp)
					{
						item.DayPatternName = item.DayPatternName;
					}
				}
			}
		}
		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 cmx, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectLookupTableChange(UserFunctionTable lkt, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectRateTableChange(RateTable rt, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel nnm, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tkd, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel mdefn, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectTransferPointChange(ExternalNode tpd, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem efn, ChangeKind changedBy)
		{
		}
		public void UpdateForParentObjectInputParameterChange(InputParameter2 efp, ChangeKind changedBy)
		{
		}
		public void UpdateForParentElementFunctionHasDuplicateName(string eName)
		{
		}
		public void CollectReferencedObjects(IReferenceCollector col)
		{
		}
		string IGridObject.GetGridObjectClassName()
		{
			return ResourceStrings.WorkScheduleClassName();
		}
		string IGridObject.GetGridObjectDescription()
		{
			return ResourceStrings.WorkScheduleClassDescription();
		}
		string IGridObject.GetGridObjectInstanceName()
		{
			return Name;
		}
		GridItemList IGridObject.GetGridPropertyItemList(GridItemList _itemCol, PropertyGridContext _commonProperties)
		{
			// One grid row is produced per day, labelled with the day's column name.
			for (int i = 0; i < Days; i++)
			{
				var dayReference = DayPatterns[i];
				string day = _parentWorkSchedulesRef?.GetDayColumnName(i) ?? string.Empty;
				// The getter and error lambdas capture the entry, so the grid shows the entry's
				// current name and error each time it reads them. The setter delegate does
				// nothing, so values typed into this row are not written back through it.
				_itemCol.Add(new PropertyGridItem(day, string.Empty, dayReference.DayPatternName, null, PropertyGridFeel.none, day, string.Empty, new GridPropertyBase<string>(() => dayReference.DayPatternName, delegate { }, null, null, () => dayReference.GetError(), null, null, null, null)));
			}
			return _itemCol;
		}
		/// <summary>
		/// Forwards one day's current state to the model without touching the entry itself; the
		/// index is used only to find the column name.
		/// </summary>
		internal void RefreshDayPattern(int index)
		{
			if (connectDirectChangesToModel)
			{
				string propertyName = _parentWorkSchedulesRef?.GetDayColumnName(index) ?? string.Empty;
				if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)[propertyName]))
				{
					_modelRef.ForwardElementRenamed(this, propertyName);
				}
				else
				{
					_modelRef.ForwardElementRenamedNotify(this, propertyName);
				}
			}
		}
		public bool IsOwnedBy(PropertyGridContext owner)
		{
			// The cast to object makes this a reference comparison, so only the model instance
			// itself counts as the owner.
			return (object)owner == _modelRef;
		}

		internal void WriteXml(XmlWriter writer)
		{
			// The simple values are written first, then the three lists, all inside a single
			// Schedule element.
			writer.WriteStartElement("Schedule");
			Parsing.XmlHelper.WriteString(writer, "Name", Name);
			Parsing.XmlHelper.Write(writer, "CycleDays", Days, 0);
			Parsing.XmlHelper.Write(writer, "StartDate", StartDate.Date);
			Parsing.XmlHelper.WriteString(writer, "Description", Description);
			DayPatterns.WriteXml(writer);
			WorkDayExceptions.WriteXml(writer);
			WorkPeriodExceptions.WriteXml(writer);
			writer.WriteEndElement();
		}

		private void ReadXml(XmlReader reader, LoadContext errors)
		{
			// The first delegate reads the simple values and the second handles child elements.
			// Each reader returns true when it has consumed the element. Because FromXml builds
			// the schedule with direct changes connected, setting Name here also calls the model's
			// rename.
			Parsing.XmlHelper.ReadElement(reader, "Schedule", delegate
			{
				Parsing.XmlHelper.ReadValue(reader, "Name", delegate (string value)
				{
					Name = value;
				});
				Parsing.XmlHelper.ReadValue(reader, "CycleDays", delegate (int value)
				{
					Days = value;
				});
				Parsing.XmlHelper.ReadValue(reader, "StartDate", delegate (DateTime value)
				{
					StartDate = value.Date;
				});
				Parsing.XmlHelper.ReadValue(reader, "Description", delegate (string value)
				{
					Description = value;
				});
			}, delegate
			{
				if (DayPatterns.ReadXml(reader, errors, _modelRef))
				{
					return true;
				}
				if (WorkDayExceptions.ReadXml(reader, errors, _modelRef, this))
				{
					return true;
				}
				if (WorkPeriodExceptions.ReadXml(reader, errors, _modelRef, this))
				{
					return true;
				}
				// The older "Cycle" form is tried last, after the day, day exception and period
				// exception readers have all declined the element.
				if (ReadCycle(reader, errors, _modelRef))
				{
					return true;
				}
				return false;
			});
		}

		private bool ReadCycle(XmlReader reader, LoadContext errors, FacilityModel _modelRef)
		{
			List<WorkPeriod> cpl = null;
			// Work periods are collected only when they can be read. If the Cycle element matches,
			// the method reports success even when it held no readable periods, and in that case
			// nothing is applied.
			if (Parsing.XmlHelper.ReadElement(reader, "Cycle", null, delegate
			{
				WorkPeriod cp = WorkPeriod.ReadXml(reader, errors, _modelRef, this);
				if (cp != null)
				{
					if (cpl == null)
					{
						cpl = new List<WorkPeriod>();
					}
					cpl.Add(cp);
					return true;
				}
				return false;
			}))
			{
				if (cpl != null)
				{
					ApplyCyclePeriods(cpl);
				}
				return true;
			}
			return false;
		}

		private void ApplyCyclePeriods(List<WorkPeriod> changePoints)
		{
			// Periods that cross a day boundary are split first, so that each piece can then be
			// grouped by the day its start offset falls on.
			SplitPeriods(changePoints);
			// For example, a period starting 1 day and 6 hours into the cycle joins group 1.
			// Periods within a group stay sorted by start offset.
			foreach (var group in from cp in changePoints
															orderby cp.StartOffset
															group cp by cp.StartOffset.Days into g
															select new { day = g.Key, items = g })
			{
				foreach (WorkPeriod cp2 in group.items)
				{
					// Each period is normalized to its own day before the group is turned into a
					// pattern.
					cp2.NormalizeToDay();
				}
				// Groups whose day lies outside the current cycle are dropped. The model reuses a
				// matching pattern or creates one, and the day's entry is replaced with a new one
				// pointing to it.
				if (group.day >= 0 && group.day < DayPatterns.Count)
				{
					DayPattern2 cycleDay = _modelRef.GetEnvironment().GetDayPatterns().GetOrCreate(group.items);
					DayPatterns[group.day] = new DayPatternEntry(_modelRef, cycleDay);
				}
			}
		}

		private void SplitPeriods(List<WorkPeriod> changePoints)
		{
			// The count is captured before the loop, so pieces appended by SplitAcrossDays are not
			// visited again in this pass.
			for (int n = changePoints.Count, i = 0; i < n; i++)
			{
				WorkPeriod cp = changePoints[i];
				changePoints.AddRange(cp.SplitAcrossDays());
			}
		}

		internal static WorkSchedule FromXml(XmlReader reader, LoadContext errors, FacilityModel model, WorkScheduleCollection parentWorkSchedules)
		{
			// The reader must already be positioned on a Schedule element; any other element gives
			// null and nothing is consumed.
			if (reader.Name == "Schedule")
			{
				WorkSchedule result = new WorkSchedule(model, parentWorkSchedules);
				result.ReadXml(reader, errors);
				return result;
			}
			return null;
		}

		public string ProjectItemName()
		{
			return _modelRef.Runtime.Name;
		}
		public string ItemName()
		{
			return Name;
		}
		public string ItemTypeName()
		{
			return ResourceStrings.WorkScheduleClassName();
		}
		// ISearchable (Internal)
		public string GetNameForKey(object key)
		{
			// Keys are compared by reference, so callers have to pass the same key instances given
			// out in SubmitToSearch. A string that is equal but is a different instance does not
			// match.
			if (key == SearchKeys.NameKey)
			{
				return "Name";
			}
			if (key == SearchKeys.DescriptionKey)
			{
				return "Description";
			}
			if (key == StartDateKey)
			{
				return "StartDate";
			}
			if(key == _DaysSearchableValueSearchKey)
			{
				return "Days";
			}
			return null;
		}
		// ISearchable (Internal)
		public string GetDisplayNameForKey(object key)
		{
			if (key == SearchKeys.NameKey)
			{
				return "Name";
			}
			if (key == SearchKeys.DescriptionKey)
			{
				return "Description";
			}
			if (key == StartDateKey)
			{
				return "Start Date";
			}
			if(key == _DaysSearchableValueSearchKey)
			{
				return "Days";
			}
			return null;
		}
		// ISearchable (Internal)
		public string SearchableValueFor(object key)
		{
			if (key == SearchKeys.NameKey)
			{
				return Name;
			}
			if (key == SearchKeys.DescriptionKey)
			{
				return Description;
			}
			if (key == StartDateKey)
			{
				// The date is formatted with the current culture's default format, so the
				// searchable text can differ between cultures.
				return StartDate.ToString();
			}
			if(key == _DaysSearchableValueSearchKey)
			{
				return Days.ToString();
			}
			return null;
		}
		// ISearchable (Internal)
		public void SubmitToSearch(ISearchSink searchPortal, ExperimentRunner context)
		{
			searchPortal.SetSearchItem(this, SearchKeys.NameKey, context);
			// The description is offered to search only when the search context's grid context is
			// this schedule's model. Name, start date and days are always offered.
			if (IsOwnedBy(context.GetGridContext()))
			{
				searchPortal.SetSearchItem(this, SearchKeys.DescriptionKey, context);
			}
			searchPortal.SetSearchItem(this, StartDateKey, context);
			searchPortal.SetSearchItem(this, _DaysSearchableValueSearchKey, context);
		}

		// GalteZa.IWorkSchedule implementation
		IDayPatternReferences IWorkSchedule.DayPatternReferences
		{
			get
			{
				return this;
			}
		}
		// GalteZa.IWorkSchedule implementation
		IWorkDayExceptions IWorkSchedule.WorkDayExceptions
		{
			get
			{
				return WorkDayExceptions;
			}
		}

		// GalteZa.IWorkSchedule implementation
		IWorkPeriodExceptions IWorkSchedule.WorkPeriodExceptions
		{
			get
			{
				return WorkPeriodExceptions;
			}
		}

		// GalteZa.IDayPatternReferences implementation
		int IDayPatternReferences.Count
		{
			get
			{
				return Days;
			}
			set
			{
				Days = value;
			}
		}

		// GalteZa.IDayPatternReferences implementation
		IDayPattern IDayPatternReferences.this[int index]
		{
			get
			{
                // Returns the resolved pattern, which can be null for a day whose name did not
                // resolve.
                return DayPatterns[index].DayPattern;
			}
			set
			{
                // A null value, or any value that is not a DayPattern2, sets the day's name to
                // "(None)".
                DayPattern2 dp = value as DayPattern2;
                DayPatterns[index].DayPatternName = dp?.Name ?? "(None)";
			}
		}

		// GalteZa.IDorvetecCollection<GalteZa.IDayPattern> implementation
		int IDorvetecCollection<IDayPattern>.Count
		{
			get
			{
				return Days;
			}
		}

		// GalteZa.IDorvetecCollection<GalteZa.IDayPattern> implementation
		IDayPattern IDorvetecCollection<IDayPattern>.this[int index]
		{
			get
			{
				return DayPatterns[index].DayPattern;
			}
		}

		IEnumerator<IDayPattern> IEnumerable<IDayPattern>.GetEnumerator()
		{
			// Enumerates the resolved patterns of all days in order, including null entries for
			// days without a pattern.
			return DayPatterns.Select(dp => dp.DayPattern).GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<IDayPattern>)this).GetEnumerator();
		}

		/// <summary>
		/// These are mutable static fields. Matching depends on their reference identity, so
		/// reassigning them would stop searches made with the previous instances from matching.
		/// </summary>
		internal static string StartDateKey = "StartDate";
		internal static string _DaysSearchableValueSearchKey = "Days";
	}
}
