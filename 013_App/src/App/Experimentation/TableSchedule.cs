/*
 * Builds a work schedule from the rows of a model table. For each row, four expressions give start
 * and end offsets in hours, a schedule value and a cost multiplier, and the offsets are added to
 * the run's start time to form periods. A non-repeating schedule returns these as dated periods,
 * sorted, merged and indexed through StartPeriods. A repeating schedule turns them into offsets
 * from a cycle start chosen by GetStartDate and resolves them through SpanPeriods, with
 * GetCycleLength giving the cycle. An optional second table yields exception periods the same way,
 * and the class also fills a property grid, re-processes its expressions when model items change,
 * and reads and writes XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using AddInContexts;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.ResourceLocations;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using ValueProviders;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using XmlHelper = Parsing.XmlHelper;
using ReferenceResolver = App.Definitions.ReferenceResolver;
using TimeSpanConverter = TransformScopes.TimeSpanConverter;

namespace App.Experimentation
{
    /// <summary>
    /// Each expression lives in a UnitProperty created against the owning facility. Each table is
    /// kept both as typed text and as a resolved Table2. The run-time methods evaluate against a
    /// token run space that the caller passes in or that is borrowed from the run space's proxy
    /// pool and released afterwards.
    /// </summary>
    internal class TableSchedule : App.Experimentation.WorkSchedule, IGridObject, INotifyPropertyChanged, IParentObjectListener, IOwnershipCheck, IListenerSource, Dorvetec.IItemDescriptor
    {
        /// <summary>
        /// Chooses the anchor that GetStartDate returns for a repeating schedule. The grid shows
        /// and edits it as localized text through GetRepeatStartTypeText and
        /// SetRepeatStartTypeText.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum RepeatStartType : int
        {
            /// <summary>
            /// GetStartDate falls through to the run's start time unchanged.
            /// </summary>
            FromStartOfSimulation = 0,
            /// <summary>
            /// Midnight of the Sunday on or before the run start, plus _repeatStartOffsetHours.
            /// </summary>
            OffsetFromSunday = 1,
            /// <summary>
            /// GetStartDate returns _repeatStartDateTime without consulting the run.
            /// </summary>
            SpecificDateTime = 2,
            /// <summary>
            /// The run start plus the Time-valued result of _repeatingStartExpression.
            /// </summary>
            DateTimeExpression = 3
        }

        /// <summary>
        /// Read only by UsesAbsoluteOffsets, and there only when the schedule repeats and starts at
        /// a SpecificDateTime or a DateTimeExpression.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum RepeatingTableScheduleOffsetCalculationType : int
        {
            /// <summary>
            /// Offsets become absolute only when the bound table is resolved and both start and end
            /// compiled expressions are simple references to DateTime columns of that table.
            /// </summary>
            Default = 0,
            /// <summary>
            /// UsesAbsoluteOffsets returns false for this value, so cycle offsets are measured from
            /// the run start.
            /// </summary>
            Relative = 1,
            /// <summary>
            /// Forces cycle offsets to be measured from GetStartDate.
            /// </summary>
            Absolute = 2
        }

        /// <summary>
        /// Owning facility: it supplies unique names, the table list and the unit context, and it
        /// receives change and rename notifications.
        /// </summary>
        private readonly FacilityModel _parent;

        /// <summary>
        /// Set to empty before the constructor assigns Name, so the first rename notification
        /// passes an empty old name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Resolved main table, or null when the name is blank or matches no table. The getter of
        /// TableName prefers this table's current name.
        /// </summary>
        private Table2 _table;

        /// <summary>
        /// Name as entered, kept even when no table matches, so TableNameError can quote it and a
        /// later reassignment can retry the lookup.
        /// </summary>
        private string _tableName;

        /// <summary>
        /// Evaluated once per table row. GetPeriodsFromTable treats the numeric result as hours
        /// added to the run's start time.
        /// </summary>
        private readonly UnitProperty _startDateTime;

        /// <summary>
        /// Same treatment as the start expression. A row whose end evaluates below its start is
        /// reported but still kept.
        /// </summary>
        private readonly UnitProperty _endDateTime;

        /// <summary>
        /// Defaults to the expression 1, so every row gets a value of 1 unless the user changes it.
        /// </summary>
        private readonly UnitProperty _scheduleValue;

        /// <summary>
        /// Defaults to the expression 1. The value is carried unchanged into each period's cost
        /// multiplier.
        /// </summary>
        private readonly UnitProperty _costMultiplier;

        /// <summary>
        /// Optional exception table. When null, GetWorkPeriodExceptions yields nothing.
        /// </summary>
        private Table2 _exceptionTable;

        /// <summary>
        /// Typed exception table name, kept for the same reasons as _tableName.
        /// </summary>
        private string _exceptionTableName;

        /// <summary>
        /// Start offset in hours for each exception row, evaluated exactly like the main start
        /// expression.
        /// </summary>
        private readonly UnitProperty _exceptionStartDateTime;

        private readonly UnitProperty _exceptionEndDateTime;

        /// <summary>
        /// Defaults to 0, unlike the main schedule value.
        /// </summary>
        private readonly UnitProperty _exceptionScheduleValue;

        /// <summary>
        /// Defaults to 0, unlike the main cost multiplier.
        /// </summary>
        private readonly UnitProperty _exceptionCostMultiplier;

        /// <summary>
        /// Chooses the output form. When true, GetNonOverlappingWorkPeriods returns an empty array
        /// and the cycle periods are built. When false, GetNonOverlappingWorkCyclePeriods returns
        /// null.
        /// </summary>
        private bool _repeating;

        /// <summary>
        /// Used as the interval expression's starting text. WriteXml also compares against it and
        /// omits RepeatingIntervalSize when the text still equals it.
        /// </summary>
        private const string DefaultRepeatingIntervalSize = "1";

        /// <summary>
        /// Time-typed expression for the cycle length. Its unit code doubles as the repeating
        /// interval type, so no separate field holds that type.
        /// </summary>
        private readonly UnitProperty _repeatingIntervalSize;

        /// <summary>
        /// Passed to XmlHelper.WriteValue as the default for the interval's unit code.
        /// </summary>
        private const int DefaultRepeatingIntervalType = 0;

        /// <summary>
        /// Read only under DateTimeExpression. EvaluateTimeSpan evaluates it as a Time value and
        /// treats a missing expression as zero.
        /// </summary>
        private readonly UnitProperty _repeatingStartExpression;

        private RepeatStartType _repeatStartType;

        /// <summary>
        /// Hours added to Sunday midnight under OffsetFromSunday. For example, 8.5 gives Sunday
        /// 08:30.
        /// </summary>
        private double _repeatStartOffsetHours;

        /// <summary>
        /// Initialised by the constructor from GetDefaultRepeatStartDateTime.
        /// </summary>
        private DateTime _repeatStartDateTime;

        private const RepeatingTableScheduleOffsetCalculationType DefaultOffsetCalculationType = RepeatingTableScheduleOffsetCalculationType.Default;

        /// <summary>
        /// Holds Default (0) until changed through the grid or read from XML.
        /// </summary>
        private RepeatingTableScheduleOffsetCalculationType _offsetCalculationType;

        /// <summary>
        /// Static, so every TableSchedule shares one resolver for dated periods. The subclass shown
        /// adds no fields.
        /// </summary>
        private static readonly StartPeriodList StartPeriods = new StartPeriodList();

        /// <summary>
        /// Shared resolver for cycle-relative periods, also static and field-free in its shown
        /// subclass.
        /// </summary>
        private static readonly SpanPeriodList SpanPeriods = new SpanPeriodList();

        /// <summary>
        /// Each UnitProperty is given a change callback that raises OnPropertyChanged with its
        /// label, which also marks the facility as modified.
        /// </summary>
        public TableSchedule(FacilityModel facility)
        {
            _name = string.Empty;
            _parent = facility;
            // The Name setter ignores names already used by any table schedule or work schedule,
            // so the facility's unique name is what gets through. The setter raises change and
            // rename notifications before any expression property exists.
            Name = _parent.GetUniqueName("WorkSchedule");
            // Sets a sensible default before the user ever chooses SpecificDateTime.
            SetRepeatStartDateTime(GetDefaultRepeatStartDateTime());
            _startDateTime = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleStartDateTime(), () => OnPropertyChanged(ResourceStrings.TableScheduleStartDateTime(), true));
            _startDateTime.SetBlankAllowed(true);
            _endDateTime = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleEndDateTime(), () => OnPropertyChanged(ResourceStrings.TableScheduleEndDateTime(), true));
            _endDateTime.SetBlankAllowed(true);
            _scheduleValue = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleScheduleValue(), () => OnPropertyChanged(ResourceStrings.TableScheduleScheduleValue(), true));
            // Both the expression and its display label are set, so the grid shows 1 from the
            // start.
            _scheduleValue.ExpressionSource = "1";
            _scheduleValue.SetDisplayLabel("1");
            _scheduleValue.SetBlankAllowed(true);
            _costMultiplier = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleCostMultiplier(), () => OnPropertyChanged(ResourceStrings.TableScheduleCostMultiplier(), true));
            _costMultiplier.ExpressionSource = "1";
            _costMultiplier.SetDisplayLabel("1");
            _costMultiplier.SetBlankAllowed(true);
            // Only this property and the repeating start expression are created with a Time unit
            // provider. The others are Unspecified.
            _repeatingIntervalSize = new UnitProperty(_parent, true, false, this, () => UnitType.Time, null, _parent.UnitContext, ResourceStrings.TableScheduleRepeatingIntervalSize(), () => OnPropertyChanged(ResourceStrings.TableScheduleRepeatingIntervalSize(), true));
            _repeatingIntervalSize.ExpressionSource = DefaultRepeatingIntervalSize;
            _repeatingIntervalSize.SetDisplayLabel(DefaultRepeatingIntervalSize);
            _repeatingIntervalSize.SetBlankAllowed(true);
            _repeatingStartExpression = new UnitProperty(_parent, false, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleRepeatingStartExpression(), () => OnPropertyChanged(ResourceStrings.TableScheduleRepeatingStartExpression(), true));
            _exceptionStartDateTime = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleExceptionStartDateTime(), () => OnPropertyChanged(ResourceStrings.TableScheduleExceptionStartDateTime(), true));
            _exceptionStartDateTime.SetBlankAllowed(true);
            _exceptionEndDateTime = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleExceptionEndDateTime(), () => OnPropertyChanged(ResourceStrings.TableScheduleExceptionEndDateTime(), true));
            _exceptionEndDateTime.SetBlankAllowed(true);
            _exceptionScheduleValue = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleExceptionScheduleValue(), () => OnPropertyChanged(ResourceStrings.TableScheduleExceptionScheduleValue(), true));
            // Exception rows default to a value of 0 and, below, a cost multiplier of 0.
            _exceptionScheduleValue.ExpressionSource = "0";
            _exceptionScheduleValue.SetDisplayLabel("0");
            _exceptionScheduleValue.SetBlankAllowed(true);
            _exceptionCostMultiplier = new UnitProperty(_parent, true, false, this, () => UnitType.Unspecified, null, _parent.UnitContext, ResourceStrings.TableScheduleExceptionCostMultiplier(), () => OnPropertyChanged(ResourceStrings.TableScheduleExceptionCostMultiplier(), true));
            _exceptionCostMultiplier.ExpressionSource = "0";
            _exceptionCostMultiplier.SetDisplayLabel("0");
            _exceptionCostMultiplier.SetBlankAllowed(true);
        }

        public override FacilityModel Parent => _parent;

        /// <summary>
        /// Silently ignores null or empty names and any name already held by a table schedule or
        /// work schedule. That includes this schedule's own name, so re-setting the current name
        /// raises no notification. Matching uses ordinal ==, not the NameComparer used by
        /// CanRenameTo.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (_parent.GetEnvironment().GetTableSchedules().Find(schedule => schedule.Name == value) != null || _parent.GetEnvironment().GetWorkSchedules().Find(schedule => schedule.Name == value) != null)
                {
                    return;
                }
                // The old name is captured before assignment so the facility can update references
                // that still use it.
                var oldName = _name;
                _name = value;
                OnPropertyChanged(ResourceStrings.TableScheduleName(), false);
                _parent.NotifyWorkScheduleRenamed(this, oldName);
            }
        }

        public override string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Setting re-resolves the text against the facility's tables. Assigning the current value
        /// to itself therefore picks up a rename: the getter returns the resolved table's new name,
        /// which is then stored as the text.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string TableName
        {
            get
            {
                return ((_table != null) ? _table.Name : _tableName);
            }
            set
            {
                _tableName = value;
                _table = null;
                if (_tableName != null)
                {
                    _table = _parent.GetTables().FindByName(_tableName);
                }
                // The facility is told about the change either way. ForwardElementRenamed is used
                // while the name is unresolved, ForwardElementRenamedNotify once it resolves.
                if (TableNameError != null)
                {
                    _parent.ForwardElementRenamed(this, ResourceStrings.TableScheduleTableName());
                }
                else
                {
                    _parent.ForwardElementRenamedNotify(this, ResourceStrings.TableScheduleTableName());
                }
                OnPropertyChanged(ResourceStrings.TableScheduleTableName(), true);
            }
        }

        /// <summary>
        /// Non-null only when non-blank text matches no table. A blank name means no table and no
        /// error, and the grid shows this message for the table item.
        /// </summary>
        private string TableNameError
        {
            get
            {
                if (_table == null && !string.IsNullOrWhiteSpace(_tableName))
                {
                    return string.Format(ResourceStrings.TableNotFoundFormat(), _tableName);
                }
                return null;
            }
        }

        /// <summary>
        /// Offers every facility table as a choice. The main and exception table items both use it.
        /// </summary>
        private string[] GetTableNames()
        {
            return (from Table2 table in _parent.GetTables()
                    select table.Name)
                    .ToArray();
        }

        /// <summary>
        /// Text facade over the start expression. XML reading and writing and Summary work through
        /// these string properties, not the UnitProperty objects.
        /// </summary>
        public string StartDateTime
        {
            get
            {
                return _startDateTime.ExpressionSource;
            }
            set
            {
                _startDateTime.ExpressionSource = value;
            }
        }

        public string EndDateTime
        {
            get
            {
                return _endDateTime.ExpressionSource;
            }
            set
            {
                _endDateTime.ExpressionSource = value;
            }
        }

        public string ScheduleValue
        {
            get
            {
                return _scheduleValue.ExpressionSource;
            }
            set
            {
                _scheduleValue.ExpressionSource = value;
            }
        }

        public string CostMultiplier
        {
            get
            {
                return _costMultiplier.ExpressionSource;
            }
            set
            {
                _costMultiplier.ExpressionSource = value;
            }
        }

        /// <summary>
        /// Behaves like TableName, but drives the exception periods and their own error and
        /// notification labels.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string ExceptionTableName
        {
            get
            {
                return ((_exceptionTable != null) ? _exceptionTable.Name : _exceptionTableName);
            }
            set
            {
                _exceptionTableName = value;
                _exceptionTable = null;
                if (_exceptionTableName != null)
                {
                    _exceptionTable = _parent.GetTables().FindByName(_exceptionTableName);
                }
                if (ExceptionTableNameError != null)
                {
                    _parent.ForwardElementRenamed(this, ResourceStrings.TableScheduleExceptionTableName());
                }
                else
                {
                    _parent.ForwardElementRenamedNotify(this, ResourceStrings.TableScheduleExceptionTableName());
                }
                OnPropertyChanged(ResourceStrings.TableScheduleExceptionTableName(), true);
            }
        }

        /// <summary>
        /// Tests the name text, not whether it resolved. An unresolved exception name therefore
        /// still makes the exception expression items applicable in the grid.
        /// </summary>
        private bool HasExceptionTable()
        {
            return !string.IsNullOrWhiteSpace(ExceptionTableName);
        }

        /// <summary>
        /// Same rule as TableNameError, applied to the exception table.
        /// </summary>
        private string ExceptionTableNameError
        {
            get
            {
                if (_exceptionTable == null && !string.IsNullOrWhiteSpace(_exceptionTableName))
                {
                    return string.Format(ResourceStrings.TableNotFoundFormat(), _exceptionTableName);
                }
                return null;
            }
        }

        public string ExceptionStartDateTime
        {
            get
            {
                return _exceptionStartDateTime.ExpressionSource;
            }
            set
            {
                _exceptionStartDateTime.ExpressionSource = value;
            }
        }

        public string ExceptionEndDateTime
        {
            get
            {
                return _exceptionEndDateTime.ExpressionSource;
            }
            set
            {
                _exceptionEndDateTime.ExpressionSource = value;
            }
        }

        public string ExceptionScheduleValue
        {
            get
            {
                return _exceptionScheduleValue.ExpressionSource;
            }
            set
            {
                _exceptionScheduleValue.ExpressionSource = value;
            }
        }

        public string ExceptionCostMultiplier
        {
            get
            {
                return _exceptionCostMultiplier.ExpressionSource;
            }
            set
            {
                _exceptionCostMultiplier.ExpressionSource = value;
            }
        }

        public bool IsRepeating()
        {
            return _repeating;
        }

        /// <summary>
        /// Only stores the flag. It raises no property-changed event, unlike the expression
        /// setters.
        /// </summary>
        public void SetRepeating(bool repeating)
        {
            _repeating = repeating;
        }

        public string RepeatingIntervalSize
        {
            get
            {
                return _repeatingIntervalSize.ExpressionSource;
            }
            set
            {
                _repeatingIntervalSize.ExpressionSource = value;
            }
        }

        /// <summary>
        /// Returns the unit code of the interval expression. GetCycleLength feeds this code to
        /// UnitConverter.ConvertToBase.
        /// </summary>
        public int GetRepeatingIntervalType()
        {
            return _repeatingIntervalSize.GetUnitCode();
        }

        /// <summary>
        /// Skips unchanged codes. Otherwise it converts the code to a Time unit name and lets the
        /// property parse that name.
        /// </summary>
        public void SetRepeatingIntervalType(int unitCode)
        {
            if (_repeatingIntervalSize.GetUnitCode() != unitCode)
            {
                _repeatingIntervalSize.SetUnitFromText(UnitConverter.GetUnitName(UnitType.Time, unitCode), UnitType.Time);
            }
        }

        public string RepeatingStartExpression
        {
            get
            {
                return _repeatingStartExpression.ExpressionSource;
            }
            set
            {
                _repeatingStartExpression.ExpressionSource = value;
            }
        }

        public RepeatStartType GetRepeatStartType()
        {
            return _repeatStartType;
        }

        public void SetRepeatStartType(RepeatStartType startType)
        {
            _repeatStartType = startType;
        }

        /// <summary>
        /// Maps each enum value to its localized text. A value outside the four cases gives an
        /// empty string.
        /// </summary>
        private string GetRepeatStartTypeText()
        {
            switch (GetRepeatStartType())
            {
                case RepeatStartType.FromStartOfSimulation:
                    return ResourceStrings.RepeatStartFromStartOfSimulation();
                case RepeatStartType.OffsetFromSunday:
                    return ResourceStrings.RepeatStartOffsetFromSunday();
                case RepeatStartType.SpecificDateTime:
                    return ResourceStrings.RepeatStartSpecificDateTime();
                case RepeatStartType.DateTimeExpression:
                    return ResourceStrings.RepeatStartDateTimeExpression();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of GetRepeatStartTypeText. Text matching none of the four strings leaves the
        /// current start type unchanged.
        /// </summary>
        private void SetRepeatStartTypeText(string text)
        {
            if (text == ResourceStrings.RepeatStartFromStartOfSimulation())
            {
                SetRepeatStartType(RepeatStartType.FromStartOfSimulation);
                return;
            }
            if (text == ResourceStrings.RepeatStartOffsetFromSunday())
            {
                SetRepeatStartType(RepeatStartType.OffsetFromSunday);
                return;
            }
            if (text == ResourceStrings.RepeatStartSpecificDateTime())
            {
                SetRepeatStartType(RepeatStartType.SpecificDateTime);
                return;
            }
            if (text == ResourceStrings.RepeatStartDateTimeExpression())
            {
                SetRepeatStartType(RepeatStartType.DateTimeExpression);
            }
        }

        /// <summary>
        /// Listed in enum order. These are the only texts SetRepeatStartTypeText recognises.
        /// </summary>
        private string[] GetRepeatStartTypeChoices()
        {
            return new string[4]
            {
                ResourceStrings.RepeatStartFromStartOfSimulation(),
                ResourceStrings.RepeatStartOffsetFromSunday(),
                ResourceStrings.RepeatStartSpecificDateTime(),
                ResourceStrings.RepeatStartDateTimeExpression()
            };
        }

        private static string GetDefaultRepeatStartTypeText()
        {
            return ResourceStrings.RepeatStartFromStartOfSimulation();
        }

        public double GetRepeatStartOffsetHours()
        {
            return _repeatStartOffsetHours;
        }

        public void SetRepeatStartOffsetHours(double hours)
        {
            _repeatStartOffsetHours = hours;
        }

        public DateTime GetRepeatStartDateTime()
        {
            return _repeatStartDateTime;
        }

        public void SetRepeatStartDateTime(DateTime dateTime)
        {
            _repeatStartDateTime = dateTime;
        }

        /// <summary>
        /// Uses the runtime's configured start time when the facility has a runtime, and the
        /// current local time otherwise.
        /// </summary>
        private DateTime GetDefaultRepeatStartDateTime()
        {
            return _parent.Runtime?.GetSettings().StartTime ?? DateTime.Now;
        }

        public RepeatingTableScheduleOffsetCalculationType GetOffsetCalculationType()
        {
            return _offsetCalculationType;
        }

        public void SetOffsetCalculationType(RepeatingTableScheduleOffsetCalculationType calculationType)
        {
            _offsetCalculationType = calculationType;
        }

        /// <summary>
        /// Gives no day-level exceptions and returns null. This schedule's exceptions come only
        /// from GetWorkPeriodExceptions.
        /// </summary>
        public override IEnumerable<WorkDayException> GetWorkDayExceptions(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
        {
            return null;
        }

        /// <summary>
        /// An iterator, so the exception table is evaluated only when the caller first enumerates.
        /// Periods are yielded in row order with no sorting or merging, unlike the main periods.
        /// </summary>
        public override IEnumerable<ICostWindow> GetWorkPeriodExceptions(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
        {
            var array = GetPeriodsFromTable(_exceptionTable, tokenRunSpace, runSpace, Name, _exceptionStartDateTime, _exceptionEndDateTime, _exceptionScheduleValue, _exceptionCostMultiplier);
            for (var i = 0; i < array.Length; i++)
            {
                var period = array[i];
                yield return new SchedulePeriod(period.Start2(), period.End2(), period.Value(), period.CostMultiplier());
            }
        }

        public override IEnumerable<DayPatternEntry> GetDayPatternReferences()
        {
            return Enumerable.Empty<DayPatternEntry>();
        }

        /// <summary>
        /// Borrows a proxy when none is given and releases only one it borrowed itself. A
        /// non-repeating schedule, or an interval that is zero, negative or NaN (a missing
        /// expression), gives one day. Otherwise the size is converted to base time units and read
        /// as hours: a size whose conversion yields 48 gives a 48-hour cycle.
        /// </summary>
        public override TimeSpan GetCycleLength(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
        {
            var acquired = false;
            if (tokenRunSpace == null)
            {
                tokenRunSpace = ((ElementRunSpace)runSpace).GetRunSpaceContext().GetProxyPool().Acquire(null, null, runSpace, null);
                acquired = true;
            }
            // Evaluated even when not repeating, so a missing interval expression still reports
            // its error here.
            var intervalSize = EvaluateNumber(_repeatingIntervalSize, tokenRunSpace, runSpace, Name);
            var proxy = tokenRunSpace as ElementRunSpaceProxy;
            if (proxy != null & acquired)
            {
                ((ElementRunSpace)runSpace).GetRunSpaceContext().GetProxyPool().Release(proxy);
            }
            if (IsRepeating() && intervalSize > 0.0)
            {
                return TimeSpanConverter.FromHours(UnitConverter.ConvertToBase(UnitType.Time, GetRepeatingIntervalType(), null, intervalSize));
            }
            return TimeSpan.FromDays(1.0);
        }

        /// <summary>
        /// GetNonOverlappingWorkCyclePeriods calls this only when offsets are absolute. Example
        /// under OffsetFromSunday with an offset of 8: a Wednesday 14:30 run start steps back three
        /// days to Sunday, drops the time to midnight and returns Sunday 08:00. A Sunday start
        /// stays on that Sunday.
        /// </summary>
        public override DateTime GetStartDate(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
        {
            if (GetRepeatStartType() == RepeatStartType.SpecificDateTime)
            {
                return GetRepeatStartDateTime();
            }
            // The run start comes from the given run space, or else from the token's parent object
            // run space. With neither, value stays null.
            var owner = runSpace ?? (tokenRunSpace?.ParentObjectRunSpace);
            var value = ((ElementRunSpace)owner)?.GetRunSpaceContext().GetRunSettings().GetStartTime();
            if (GetRepeatStartType() == RepeatStartType.OffsetFromSunday && value.HasValue)
            {
                var dateTime = value.Value;
                while (dateTime.DayOfWeek != DayOfWeek.Sunday)
                {
                    dateTime = dateTime.AddDays(-1.0);
                }
                // Rebuilding from year, month and day drops the time of day, so the offset is
                // measured from midnight.
                dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
                return dateTime + TimeSpanConverter.FromHours(GetRepeatStartOffsetHours());
            }
            if (GetRepeatStartType() == RepeatStartType.DateTimeExpression)
            {
                // Uses the same borrow-and-release pattern as GetCycleLength, around the
                // Time-valued start expression.
                var acquired = false;
                if (tokenRunSpace == null)
                {
                    tokenRunSpace = ((ElementRunSpace)runSpace).GetRunSpaceContext().GetProxyPool().Acquire(null, null, runSpace, null);
                    acquired = true;
                }
                var timeSpan = EvaluateTimeSpan(_repeatingStartExpression, tokenRunSpace, runSpace, Name);
                var proxy = tokenRunSpace as ElementRunSpaceProxy;
                if (proxy != null & acquired)
                {
                    ((ElementRunSpace)runSpace).GetRunSpaceContext().GetProxyPool().Release(proxy);
                }

                // Adding to a null run start leaves it null, so the fallback below still applies.
                value = value + timeSpan;
            }

            // Without a run start, including OffsetFromSunday, FromStartOfSimulation and
            // DateTimeExpression with no run space, a fixed fallback date is returned.
            if (!value.HasValue)
            {
                return new DateTime(1900, 1, 1);
            }
            return value.GetValueOrDefault();
        }

        /// <summary>
        /// Periods depend on expressions evaluated at run time, so the schedule is never treated as
        /// static.
        /// </summary>
        public override bool IsStatic => false;

        /// <summary>
        /// Reports a missing expression and returns NaN. NaN passes through AddHoursSafe as a zero
        /// offset and fails the interval check in GetCycleLength. A non-numeric result is reported
        /// but still cast to double and returned.
        /// </summary>
        private static double EvaluateNumber(UnitProperty property, IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace, string scheduleName)
        {
            if (property.CompiledExpression == null)
            {
                property.ReportError(string.Format(ResourceStrings.ExpressionMissingFormat(), property.GetLabel()), tokenRunSpace, runSpace, null);
                return double.NaN;
            }
            var result = property.CompiledExpression.GetExpressionValue(tokenRunSpace, runSpace, null, UnitType.Unspecified, 0, ((ElementRunSpace)runSpace).GetRunSpaceContext().GetExpressionSettings(), ((ElementRunSpace)runSpace).GetRunSpaceContext().GetExpressionServices(), property);
            if (result.ResultType != default)
            {
                property.ReportError(string.Format(ResourceStrings.ExpressionNotNumericFormat(), property.GetLabel(), property.ExpressionSource, scheduleName), tokenRunSpace, runSpace, null);
            }
            return (double)result;
        }

        /// <summary>
        /// Unlike EvaluateNumber, a missing expression yields zero with no error. The value is
        /// evaluated as Time and its double result is read as hours, so 6 becomes six hours.
        /// </summary>
        private static TimeSpan EvaluateTimeSpan(UnitProperty property, IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace, string scheduleName)
        {
            if (property.CompiledExpression == null)
            {
                return TimeSpan.Zero;
            }
            var result = property.CompiledExpression.GetExpressionValue(tokenRunSpace, runSpace, null, UnitType.Time, 0, ((ElementRunSpace)runSpace).GetRunSpaceContext().GetExpressionSettings(), ((ElementRunSpace)runSpace).GetRunSpaceContext().GetExpressionServices(), property);
            if (result.ResultType != default)
            {
                property.ReportError(string.Format(ResourceStrings.ExpressionNotNumericFormat(), property.GetLabel(), property.ExpressionSource, scheduleName), tokenRunSpace, runSpace, null);
            }
            return TimeSpan.FromHours((double)result);
        }

        /// <summary>
        /// Returns an empty array for a null table. Otherwise it produces one PeriodSpan per
        /// counted row, in row order. It borrows a token run space when none is given and returns
        /// it to the pool before returning.
        /// </summary>
        private static PeriodSpan[] GetPeriodsFromTable(Table2 table, IRunSpaceContext tokenRunSpace, ObjectRunSpace owner, string scheduleName, UnitProperty startProperty, UnitProperty endProperty, UnitProperty valueProperty, UnitProperty costMultiplierProperty)
        {
            if (table == null)
            {
                return Array.Empty<PeriodSpan>();
            }
            var acquired = false;
            if (tokenRunSpace == null)
            {
                tokenRunSpace = ((ElementRunSpace)owner).GetRunSpaceContext().GetProxyPool().Acquire(null, null, owner, null);
                acquired = true;
            }
            // Runs only for a token tied to an object and a table with foreign keys. It lists the
            // keys whose parent column is an object reference and whose parent table can't be
            // resolved from the owner or isn't contained in what it resolves to.
            if (tokenRunSpace.AssociatedObjectRunSpace != null && table.GetScopeContext().HasForeignKeys())
            {
                var unresolvedReferences = table.GetScopeContext().GetForeignKeys()
                    .Where(foreignKey => foreignKey.ParentColumn is ObjectReferenceProperty)
                    .Select(foreignKey => new
                    {
                        FKName = foreignKey.Name ?? "",
                        Table = foreignKey.ParentTable,
                        Ref = ReferenceResolver.Resolve(foreignKey.ParentTable, owner, tokenRunSpace, null, ((ElementRunSpace)owner)?.GetRunSpaceContext(), DefinitionFlags.None, "GetPeriodsFromTable")
                    })
                    .Where(reference => reference.Ref == null || !reference.Ref.ContainsTable(reference.Table, owner, DefinitionFlags.None));
                // The query is deferred, so Any and the string join each enumerate it and resolve
                // the references again.
                if (unresolvedReferences.Any())
                {
                    // The warning id includes the schedule name. The message lists each unresolved
                    // key name on its own line, with an empty string for a key that has no name.
                    var diagnosticMessage = string.Format(ResourceStrings.TableScheduleForeignKeyNoRefBody(), table.Name, scheduleName, ((ElementRunSpace)tokenRunSpace.AssociatedObjectRunSpace).GetHierarchicalDisplayName(), string.Join(Environment.NewLine, from reference in unresolvedReferences
                        select reference.FKName));
                    ((ElementRunSpace)tokenRunSpace.AssociatedObjectRunSpace).GetRunSpaceContext().runtimeWarningHandler(tokenRunSpace.AssociatedObjectRunSpace, new RuntimeWarning("WARN_TABLE_SCHEDULE_FOREIGN_KEY_" + scheduleName), tokenRunSpace as TokenRunSpace, ResourceStrings.TableScheduleForeignKeyNoRefTitle(), diagnosticMessage, string.Empty);
                }
            }
            // The row count comes from ReferenceResolver.CountLines, so the array length follows
            // what the resolver counts for this owner.
            var count = ReferenceResolver.CountLines(table, tokenRunSpace, null, ((ElementRunSpace)owner)?.GetRunSpaceContext(), owner);
            var array = new PeriodSpan[count];
            for (var i = 0; i < count; i++)
            {
                // A fence built for this table and index i is held while the row's four
                // expressions are evaluated. It is disposed before the next row.
                using (var fence = ((ElementRunSpace)owner).GetRunSpaceContext().GetFenceFactory().Create(tokenRunSpace, table, owner, null, (FenceSpec)i))
                {
                    var start = EvaluateNumber(startProperty, tokenRunSpace, owner, scheduleName);
                    var end = EvaluateNumber(endProperty, tokenRunSpace, owner, scheduleName);
                    var value = EvaluateNumber(valueProperty, tokenRunSpace, owner, scheduleName);
                    var costMultiplier = EvaluateNumber(costMultiplierProperty, tokenRunSpace, owner, scheduleName);
                    // An end before its start is reported against the end property, and the period
                    // is still stored as evaluated. A NaN on either side skips this check because
                    // the comparison is false.
                    if (end < start)
                    {
                        endProperty.ReportError(string.Format(ResourceStrings.EndBeforeStartFormat(), endProperty.ExpressionSource, endProperty.GetLabel(), startProperty.ExpressionSource, startProperty.GetLabel(), scheduleName), tokenRunSpace, owner, null);
                    }
                    var modelStart = ((ElementRunSpace)owner).GetRunSpaceContext().GetRunSettings().GetStartTime();
                    // Offsets are hours from the run start. With a run starting at midnight, a row
                    // with start 8 and end 17 becomes 08:00 to 17:00 that day. AddHoursSafe maps
                    // overflow or infinity to DateTime.MaxValue.
                    array[i] = new PeriodSpan(AddHoursSafe(modelStart, start), AddHoursSafe(modelStart, end), value, costMultiplier);
                }
            }
            var proxy = tokenRunSpace as ElementRunSpaceProxy;
            if (proxy != null & acquired)
            {
                ((ElementRunSpace)owner).GetRunSpaceContext().GetProxyPool().Release(proxy);
            }
            return array;
        }

        /// <summary>
        /// Dated periods exist only for non-repeating schedules. Each period is first created with
        /// index 0, then sorted by start, merged where they overlap and numbered. The order
        /// matters: merging expects sorted input, and indices must follow the merged layout.
        /// </summary>
        public override NonOverlappingPeriod[] GetNonOverlappingWorkPeriods(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
        {
            if (IsRepeating())
            {
                return Array.Empty<NonOverlappingPeriod>();
            }
            var array = GetPeriodsFromTable(_table, tokenRunSpace, runSpace, Name, _startDateTime, _endDateTime, _scheduleValue, _costMultiplier);
            if (array == null)
            {
                return Array.Empty<NonOverlappingPeriod>();
            }
            var array2 = new NonOverlappingPeriod[array.Length];
            for (var i = 0; i < array2.Length; i++)
            {
                var period = array[i];
                array2[i] = new NonOverlappingPeriod(period.Start2(), period.End2(), period.Value(), period.CostMultiplier(), 0);
            }
            StartPeriods.SortPeriods(array2);
            // MergeOverlaps returns a new array whose length can differ, so the result is
            // reassigned before indices are set.
            array2 = StartPeriods.MergeOverlaps(array2);
            StartPeriods.AssignIndices(array2);
            return array2;
        }

        /// <summary>
        /// True only when the schedule repeats, starts at a SpecificDateTime or DateTimeExpression,
        /// and either the offset type is Absolute, or it is Default with a resolved table and both
        /// start and end expressions referencing DateTime columns of that table. Every other
        /// combination is false.
        /// </summary>
        private bool UsesAbsoluteOffsets()
        {
            var flag = IsRepeating();
            if (!flag)
            {
                return false;
            }
            var flag2 = GetRepeatStartType() == RepeatStartType.SpecificDateTime || GetRepeatStartType() == RepeatStartType.DateTimeExpression;
            if (!flag2)
            {
                return false;
            }
            var flag3 = GetOffsetCalculationType() == RepeatingTableScheduleOffsetCalculationType.Absolute;
            if (flag3)
            {
                return true;
            }

            if (GetOffsetCalculationType() == RepeatingTableScheduleOffsetCalculationType.Default && _table != null)
            {
                return (_startDateTime.CompiledExpression?.IsSimpleTablePropertyReference<DateTimePropertyDefinition>(_table) ?? false) && (_endDateTime.CompiledExpression?.IsSimpleTablePropertyReference<DateTimePropertyDefinition>(_table) ?? false);
            }

            return false;
        }

        /// <summary>
        /// Cycle periods exist only for repeating schedules. Each row period becomes an offset from
        /// startDate, then the list is sorted, merged and indexed like the dated periods. In
        /// relative mode startDate is the run start, so a row with start 8 and end 17 becomes 8h to
        /// 17h.
        /// </summary>
        public override CyclePeriod[] GetNonOverlappingWorkCyclePeriods(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
        {
            var flag = !IsRepeating();
            if (flag)
            {
                return null;
            }
            var value = ((ElementRunSpace)runSpace).GetRunSpaceContext().GetRunSettings().GetStartTime();
            // In absolute mode the offsets are measured from GetStartDate instead. If that anchor
            // lies 24 hours before the run start, a row starting at 8 becomes an offset of 32
            // hours.
            var startDate = UsesAbsoluteOffsets() ? GetStartDate(tokenRunSpace, runSpace) : value;
            var array = GetPeriodsFromTable(_table, tokenRunSpace, runSpace, Name, _startDateTime, _endDateTime, _scheduleValue, _costMultiplier);
            if (array == null)
            {
                return null;
            }
            var array2 = new CyclePeriod[array.Length];
            for (var i = 0; i < array2.Length; i++)
            {
                var period = array[i];
                // DateTime.MaxValue is AddHoursSafe's overflow marker. It maps to
                // TimeSpan.MaxValue instead of being subtracted.
                var timeSpan = period.Start2() == DateTime.MaxValue ? TimeSpan.MaxValue : period.Start2() - startDate;
                var timeSpan2 = period.End2() == DateTime.MaxValue ? TimeSpan.MaxValue : period.End2() - startDate;
                array2[i] = new CyclePeriod(timeSpan, timeSpan2, period.Value(), period.CostMultiplier(), 0);
            }
            SpanPeriods.SortPeriods(array2);
            array2 = SpanPeriods.MergeOverlaps(array2);
            SpanPeriods.AssignIndices(array2);
            return array2;
        }

        public string GetGridObjectClassName()
        {
            return ResourceStrings.TableScheduleClassName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.TableScheduleDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Builds a tree under the General category. The table item holds the four expressions and
        /// the Repeating flag. Repeating holds the interval size and start type, and start type
        /// holds the offset, date, expression and offset calculation items. The exception table
        /// holds its four expressions. Predicates tie each dependent item to the repeating flag,
        /// the start type or the presence of an exception name.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            var general = items.AddCategory(ResourceStrings.GeneralCategory());
            // Grid renames go through CanRenameTo before the Name setter runs.
            items.Add(new PropertyGridItem(ResourceStrings.TableScheduleName(), general, Name, Name, Dorvetec.PropertyGridFeel.edit, ResourceStrings.TableScheduleNameDescription(), new GridPropertyBase<string>(() => Name, value => Name = value, CanRenameTo, null, null, null, null, null, null)));
            var tableItem = new PropertyGridItem(ResourceStrings.TableScheduleTableName(), general, TableName, string.Empty, Dorvetec.PropertyGridFeel.list, ResourceStrings.TableScheduleTableNameDescription(), new GridPropertyBase<string>(() => TableName, value => TableName = value, null, () => GetTableNames(), () => TableNameError, null, null, null, null));
            items.Add(tableItem);
            _startDateTime.AddPropertyItems(items, tableItem, ResourceStrings.TableScheduleStartDateTime(), ResourceStrings.TableScheduleStartDateTimeDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), null);
            _endDateTime.AddPropertyItems(items, tableItem, ResourceStrings.TableScheduleEndDateTime(), ResourceStrings.TableScheduleEndDateTimeDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), null);
            _scheduleValue.AddPropertyItems(items, tableItem, ResourceStrings.TableScheduleScheduleValue(), ResourceStrings.TableScheduleScheduleValueDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), null);
            _costMultiplier.AddPropertyItems(items, tableItem, ResourceStrings.TableScheduleCostMultiplier(), ResourceStrings.TableScheduleCostMultiplierDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), null);
            var repeatingItem = new PropertyGridItem(ResourceStrings.TableScheduleRepeating(), tableItem, IsRepeating(), false, Dorvetec.PropertyGridFeel.list, ResourceStrings.TableScheduleRepeatingDescription(), new GridPropertyBase<bool>(() => IsRepeating(), value => SetRepeating(value), null, null, null, null, null, null, null));
            items.Add(repeatingItem);
            _repeatingIntervalSize.AddPropertyItems(items, repeatingItem, ResourceStrings.TableScheduleRepeatingIntervalSize(), ResourceStrings.TableScheduleRepeatingIntervalSizeDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), () => IsRepeating());
            var startTypeItem = new PropertyGridItem(ResourceStrings.TableScheduleRepeatStartType(), repeatingItem, GetRepeatStartTypeText(), GetDefaultRepeatStartTypeText(), Dorvetec.PropertyGridFeel.list, ResourceStrings.TableScheduleRepeatStartTypeDescription(), new GridPropertyBase<string>(() => GetRepeatStartTypeText(), value => SetRepeatStartTypeText(value), null, () => GetRepeatStartTypeChoices(), null, () => IsRepeating(), null, null, null));
            items.Add(startTypeItem);
            items.Add(new PropertyGridItem(ResourceStrings.TableScheduleRepeatStartOffset(), startTypeItem, GetRepeatStartOffsetHours(), 0.0, Dorvetec.PropertyGridFeel.edit, ResourceStrings.TableScheduleRepeatStartOffsetDescription(), new GridPropertyBase<double>(() => GetRepeatStartOffsetHours(), value => SetRepeatStartOffsetHours(value), null, null, null, () => IsRepeating() && GetRepeatStartType() == RepeatStartType.OffsetFromSunday, null, null, null)));
            items.Add(new PropertyGridItem(ResourceStrings.TableScheduleRepeatStartDateTime(), startTypeItem, GetRepeatStartDateTime(), GetDefaultRepeatStartDateTime(), Dorvetec.PropertyGridFeel.dateTime, ResourceStrings.TableScheduleRepeatStartDateTimeDescription(), new GridPropertyBase<DateTime>(() => GetRepeatStartDateTime(), value => SetRepeatStartDateTime(value), null, null, null, () => IsRepeating() && GetRepeatStartType() == RepeatStartType.SpecificDateTime, null, null, null)));
            _repeatingStartExpression.AddPropertyItems(items, startTypeItem, ResourceStrings.TableScheduleRepeatingStartExpression(), ResourceStrings.TableScheduleRepeatingStartExpressionDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), () => IsRepeating() && GetRepeatStartType() == RepeatStartType.DateTimeExpression);
            // The offset calculation item is tied to SpecificDateTime only. UsesAbsoluteOffsets
            // still reads the stored value under DateTimeExpression.
            items.Add(new PropertyGridItem(ResourceStrings.TableScheduleOffsetCalculationType(), startTypeItem, GetOffsetCalculationType(), DefaultOffsetCalculationType, Dorvetec.PropertyGridFeel.list, ResourceStrings.TableScheduleOffsetCalculationTypeDescription(), new GridPropertyBase<RepeatingTableScheduleOffsetCalculationType>(() => GetOffsetCalculationType(), value => SetOffsetCalculationType(value), null, null, null, () => IsRepeating() && GetRepeatStartType() == RepeatStartType.SpecificDateTime, null, null, null)));
            var exceptionItem = new PropertyGridItem(ResourceStrings.TableScheduleExceptionTableName(), general, ExceptionTableName, string.Empty, Dorvetec.PropertyGridFeel.list, ResourceStrings.TableScheduleExceptionTableNameDescription(), new GridPropertyBase<string>(() => ExceptionTableName, value => ExceptionTableName = value, null, () => GetTableNames(), () => ExceptionTableNameError, null, null, null, null));
            items.Add(exceptionItem);
            _exceptionStartDateTime.AddPropertyItems(items, exceptionItem, ResourceStrings.TableScheduleExceptionStartDateTime(), ResourceStrings.TableScheduleExceptionStartDateTimeDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), () => HasExceptionTable());
            _exceptionEndDateTime.AddPropertyItems(items, exceptionItem, ResourceStrings.TableScheduleExceptionEndDateTime(), ResourceStrings.TableScheduleExceptionEndDateTimeDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), () => HasExceptionTable());
            _exceptionScheduleValue.AddPropertyItems(items, exceptionItem, ResourceStrings.TableScheduleExceptionScheduleValue(), ResourceStrings.TableScheduleExceptionScheduleValueDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), () => HasExceptionTable());
            _exceptionCostMultiplier.AddPropertyItems(items, exceptionItem, ResourceStrings.TableScheduleExceptionCostMultiplier(), ResourceStrings.TableScheduleExceptionCostMultiplierDescription(), ResourceStrings.UnitsLabel(), ResourceStrings.UnitsDescription(), () => HasExceptionTable());
            return items;
        }

        /// <summary>
        /// Raises PropertyChanged when there are subscribers, then marks the owning facility as
        /// modified.
        /// </summary>
        private void OnPropertyChanged(string propertyName, bool refresh = false)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            if (_parent != null)
            {
                _parent.Update(FacilityModel.ChangeKind.Modified);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The casts to object make this a reference comparison: the schedule is owned only by the
        /// grid context that is its own facility.
        /// </summary>
        public bool IsOwnedBy(PropertyGridContext context)
        {
            return (object)context == _parent;
        }

        /// <summary>
        /// Produced lazily, so each CompiledExpression is read when enumerated. Each of the ten
        /// listeners reassigns its expression text to itself, making the property process the text
        /// again against the current model. Table names aren't covered here; Refresh and
        /// UpdateForParentObjectTableChange handle them.
        /// </summary>
        public IEnumerable<IParentObjectListener> Listeners
        {
            get
            {
                yield return ReferenceListenerFactory.Create(_startDateTime.CompiledExpression, kind => _startDateTime.ExpressionSource = _startDateTime.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_endDateTime.CompiledExpression, kind => _endDateTime.ExpressionSource = _endDateTime.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_scheduleValue.CompiledExpression, kind => _scheduleValue.ExpressionSource = _scheduleValue.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_costMultiplier.CompiledExpression, kind => _costMultiplier.ExpressionSource = _costMultiplier.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_repeatingIntervalSize.CompiledExpression, kind => _repeatingIntervalSize.ExpressionSource = _repeatingIntervalSize.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_repeatingStartExpression.CompiledExpression, kind => _repeatingStartExpression.ExpressionSource = _repeatingStartExpression.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_exceptionStartDateTime.CompiledExpression, kind => _exceptionStartDateTime.ExpressionSource = _exceptionStartDateTime.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_exceptionEndDateTime.CompiledExpression, kind => _exceptionEndDateTime.ExpressionSource = _exceptionEndDateTime.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_exceptionScheduleValue.CompiledExpression, kind => _exceptionScheduleValue.ExpressionSource = _exceptionScheduleValue.ExpressionSource, null);
                yield return ReferenceListenerFactory.Create(_exceptionCostMultiplier.CompiledExpression, kind => _exceptionCostMultiplier.ExpressionSource = _exceptionCostMultiplier.ExpressionSource, null);
            }
        }

        /// <summary>
        /// An Indirect change re-applies every table name and expression. Any other kind re-applies
        /// only those currently in error, so a reference that has since become valid is picked up.
        /// Each re-application is a self-assignment through the setters.
        /// </summary>
        public void Refresh(ReferenceKind kind)
        {
            if (kind == ReferenceKind.Indirect || TableNameError != null)
            {
                TableName = TableName;
            }
            if (kind == ReferenceKind.Indirect || _startDateTime.ExpressionErrorMessage != null)
            {
                _startDateTime.ExpressionSource = _startDateTime.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _endDateTime.ExpressionErrorMessage != null)
            {
                _endDateTime.ExpressionSource = _endDateTime.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _scheduleValue.ExpressionErrorMessage != null)
            {
                _scheduleValue.ExpressionSource = _scheduleValue.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _costMultiplier.ExpressionErrorMessage != null)
            {
                _costMultiplier.ExpressionSource = _costMultiplier.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _repeatingIntervalSize.ExpressionErrorMessage != null)
            {
                _repeatingIntervalSize.ExpressionSource = _repeatingIntervalSize.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _repeatingStartExpression.ExpressionErrorMessage != null)
            {
                _repeatingStartExpression.ExpressionSource = _repeatingStartExpression.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || ExceptionTableNameError != null)
            {
                ExceptionTableName = ExceptionTableName;
            }
            if (kind == ReferenceKind.Indirect || _exceptionStartDateTime.ExpressionErrorMessage != null)
            {
                _exceptionStartDateTime.ExpressionSource = _exceptionStartDateTime.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _exceptionEndDateTime.ExpressionErrorMessage != null)
            {
                _exceptionEndDateTime.ExpressionSource = _exceptionEndDateTime.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _exceptionScheduleValue.ExpressionErrorMessage != null)
            {
                _exceptionScheduleValue.ExpressionSource = _exceptionScheduleValue.ExpressionSource;
            }
            if (kind == ReferenceKind.Indirect || _exceptionCostMultiplier.ExpressionErrorMessage != null)
            {
                _exceptionCostMultiplier.ExpressionSource = _exceptionCostMultiplier.ExpressionSource;
            }
        }

        /// <summary>
        /// Only table changes are acted on. This and the other parent-object handlers except
        /// UpdateForParentObjectTableChange are empty.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectMemberElementChange(Element element, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectListChange(ListDefinition list, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, ChangeKind changeKind)
        {
        }

        /// <summary>
        /// A rename of either bound table is picked up by reassigning the name to itself. The
        /// getter returns the table's new name, which the setter then stores and reports.
        /// </summary>
        public void UpdateForParentObjectTableChange(Table2 table, ChangeKind changeKind)
        {
            if ((object)table == _table && changeKind == ChangeKind.Renamed)
            {
                TableName = TableName;
            }
            if ((object)table == _exceptionTable && changeKind == ChangeKind.Renamed)
            {
                ExceptionTableName = ExceptionTableName;
            }
        }

        public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectWorkScheduleChange(App.Experimentation.WorkSchedule workSchedule, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNode node, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind changeKind)
        {
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, ChangeKind changeKind)
        {
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
        }

        /// <summary>
        /// Adds nothing to the collector.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector collector)
        {
        }

        public object Item => this;

        /// <summary>
        /// These item-descriptor members describe the schedule in item lists. Only the group,
        /// display name, object type and summary vary with the instance.
        /// </summary>
        public string Group => ResourceStrings.TableScheduleGroup();

        public int GroupImportance => 0;

        public string DisplayName => Name;

        public string Description => string.Empty;

        public string ObjectType => ResourceStrings.TableScheduleObjectType();

        public string Category => string.Empty;

        public int IconIndex => 21;

        public int StateIconIndex => 0;

        public Image Icon => null;

        /// <summary>
        /// Uses the longer format whenever an exception table name is set. Blank fields show the
        /// localized not-specified text, and cost multipliers appear in neither format.
        /// </summary>
        public string Summary
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ExceptionTableName))
                {
                    return string.Format(ResourceStrings.TableScheduleSummaryWithExceptionsFormat(),
                        string.IsNullOrWhiteSpace(TableName) ? ResourceStrings.NotSpecified() : TableName,
                        string.IsNullOrWhiteSpace(StartDateTime) ? ResourceStrings.NotSpecified() : StartDateTime,
                        string.IsNullOrWhiteSpace(EndDateTime) ? ResourceStrings.NotSpecified() : EndDateTime,
                        string.IsNullOrWhiteSpace(ScheduleValue) ? ResourceStrings.NotSpecified() : ScheduleValue,
                        string.IsNullOrWhiteSpace(ExceptionTableName) ? ResourceStrings.NotSpecified() : ExceptionTableName,
                        string.IsNullOrWhiteSpace(ExceptionStartDateTime) ? ResourceStrings.NotSpecified() : ExceptionStartDateTime,
                        string.IsNullOrWhiteSpace(ExceptionEndDateTime) ? ResourceStrings.NotSpecified() : ExceptionEndDateTime,
                        string.IsNullOrWhiteSpace(ExceptionScheduleValue) ? ResourceStrings.NotSpecified() : ExceptionScheduleValue);
                }
                return string.Format(ResourceStrings.TableScheduleSummaryFormat(),
                    string.IsNullOrWhiteSpace(TableName) ? ResourceStrings.NotSpecified() : TableName,
                    string.IsNullOrWhiteSpace(StartDateTime) ? ResourceStrings.NotSpecified() : StartDateTime,
                    string.IsNullOrWhiteSpace(EndDateTime) ? ResourceStrings.NotSpecified() : EndDateTime,
                    string.IsNullOrWhiteSpace(ScheduleValue) ? ResourceStrings.NotSpecified() : ScheduleValue);
            }
        }

        /// <summary>
        /// Goes through the Name setter, so a duplicate or empty name is dropped without error.
        /// </summary>
        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// First checks the name's syntax. If the name differs from the current one under
        /// NameComparer, it then asks the facility whether the identifier is valid. Keeping the
        /// same name always passes once the syntax check succeeds.
        /// </summary>
        public bool CanRenameTo(string newName, ref string error)
        {
            string validationError = null;
            if (!NameValidator.TryValidateName(newName, ref validationError))
            {
                error = validationError;
                return false;
            }
            if (!NameComparer.AreSame(Name, newName) && !_parent.IsValidIdentifier(newName, ref error))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes child values in a fixed order. The interval size is written only when it differs
        /// from its default, and the offset calculation type only when it is not Default. Table
        /// names are written through their getters, so a resolved table is saved under its current
        /// name.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("TableSchedule");
            XmlHelper.WriteString(writer, "Name", Name);
            XmlHelper.WriteString(writer, "TableName", TableName);
            XmlHelper.WriteString(writer, "StartDateTime", StartDateTime);
            XmlHelper.WriteString(writer, "EndDateTime", EndDateTime);
            XmlHelper.WriteString(writer, "ScheduleValue", ScheduleValue);
            XmlHelper.WriteString(writer, "CostMultiplier", CostMultiplier);
            XmlHelper.WriteString(writer, "ExceptionTableName", ExceptionTableName);
            XmlHelper.WriteString(writer, "ExceptionStartDateTime", ExceptionStartDateTime);
            XmlHelper.WriteString(writer, "ExceptionEndDateTime", ExceptionEndDateTime);
            XmlHelper.WriteString(writer, "ExceptionScheduleValue", ExceptionScheduleValue);
            XmlHelper.WriteString(writer, "ExceptionCostMultiplier", ExceptionCostMultiplier);
            XmlHelper.WriteValue(writer, "Repeating", IsRepeating());
            if (RepeatingIntervalSize != DefaultRepeatingIntervalSize)
            {
                XmlHelper.WriteString(writer, "RepeatingIntervalSize", RepeatingIntervalSize);
            }
            // The default unit code is passed to WriteValue alongside the actual code.
            XmlHelper.WriteValue(writer, "RepeatingIntervalType", _repeatingIntervalSize.GetUnitCode(), DefaultRepeatingIntervalType);
            XmlHelper.WriteValue<RepeatStartType>(writer, "RepeatingStartType", GetRepeatStartType());
            XmlHelper.WriteValue(writer, "RepeatingStartOffsetHours", GetRepeatStartOffsetHours(), 0.0);
            XmlHelper.WriteValue(writer, "RepeatingStartDateTime", GetRepeatStartDateTime());
            XmlHelper.WriteString(writer, "RepeatingStartExpression", RepeatingStartExpression);
            if (GetOffsetCalculationType() != DefaultOffsetCalculationType)
            {
                XmlHelper.WriteValue<RepeatingTableScheduleOffsetCalculationType>(writer, "RepeatingOffsetCalculationType", GetOffsetCalculationType());
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads values through the same setters the grid uses. A saved name that clashes with an
        /// existing schedule is ignored, and the generated name stays. A table not found during
        /// reading is kept as text for Refresh to resolve later.
        /// </summary>
        private void ReadXml(XmlReader reader, LoadContext context)
        {
            XmlHelper.ReadElement(reader, "TableSchedule", elementReader =>
            {
                XmlHelper.ReadValue(reader, "Name", (string value) => Name = value);
                XmlHelper.ReadValue(reader, "TableName", (string value) => TableName = value);
                XmlHelper.ReadValue(reader, "StartDateTime", (string value) => StartDateTime = value);
                XmlHelper.ReadValue(reader, "EndDateTime", (string value) => EndDateTime = value);
                XmlHelper.ReadValue(reader, "ScheduleValue", (string value) => ScheduleValue = value);
                XmlHelper.ReadValue(reader, "CostMultiplier", (string value) => CostMultiplier = value);
                XmlHelper.ReadValue(reader, "ExceptionTableName", (string value) => ExceptionTableName = value);
                XmlHelper.ReadValue(reader, "ExceptionStartDateTime", (string value) => ExceptionStartDateTime = value);
                XmlHelper.ReadValue(reader, "ExceptionEndDateTime", (string value) => ExceptionEndDateTime = value);
                XmlHelper.ReadValue(reader, "ExceptionScheduleValue", (string value) => ExceptionScheduleValue = value);
                XmlHelper.ReadValue(reader, "ExceptionCostMultiplier", (string value) => ExceptionCostMultiplier = value);
                XmlHelper.ReadValue(reader, "Repeating", (bool value) => SetRepeating(value));
                XmlHelper.ReadValue(reader, "RepeatingIntervalSize", (string value) => RepeatingIntervalSize = value);
                XmlHelper.ReadValue(reader, "RepeatingIntervalType", (int value) => _repeatingIntervalSize.SetUnitFromText(UnitConverter.GetUnitName(UnitType.Time, value), UnitType.Time));
                XmlHelper.ReadValue<RepeatStartType>(reader, "RepeatingStartType", value => SetRepeatStartType(value));
                XmlHelper.ReadValue(reader, "RepeatingStartOffsetHours", (double value) => SetRepeatStartOffsetHours(value));
                XmlHelper.ReadValue(reader, "RepeatingStartDateTime", (DateTime value) => SetRepeatStartDateTime(value));
                XmlHelper.ReadValue(reader, "RepeatingStartExpression", (string value) => RepeatingStartExpression = value);
                XmlHelper.ReadValue<RepeatingTableScheduleOffsetCalculationType>(reader, "RepeatingOffsetCalculationType", value => SetOffsetCalculationType(value));
                // Read after RepeatingOffsetCalculationType, so a true value overrides it with
                // Absolute. A false value leaves the setting as read.
                XmlHelper.ReadValue(reader, "RebasePeriodDurationToStartTime", (bool value) =>
                {
                    if (value)
                    {
                        SetOffsetCalculationType(RepeatingTableScheduleOffsetCalculationType.Absolute);
                    }
                });
            }, null);
        }

        /// <summary>
        /// Returns null without reading when the reader is not positioned on a TableSchedule
        /// element. Otherwise a fresh schedule with default settings is overwritten by whatever the
        /// element contains.
        /// </summary>
        internal static TableSchedule Load(XmlReader reader, LoadContext context, FacilityModel facility, TableScheduleList list)
        {
            if (reader.Name == "TableSchedule")
            {
                var schedule = new TableSchedule(facility);
                schedule.ReadXml(reader, context);
                return schedule;
            }
            return null;
        }

        /// <summary>
        /// NaN returns the input unchanged. Either infinity returns DateTime.MaxValue. A sum that
        /// leaves the DateTime range, in either direction, is caught and also becomes
        /// DateTime.MaxValue, which GetNonOverlappingWorkCyclePeriods recognises and maps to
        /// TimeSpan.MaxValue.
        /// </summary>
        internal static DateTime AddHoursSafe(DateTime dateTime, double hours)
        {
            if (double.IsNaN(hours))
            {
                return dateTime;
            }
            if (double.IsInfinity(hours))
            {
                return DateTime.MaxValue;
            }
            try
            {
                return dateTime + TimeSpanConverter.FromHours(hours);
            }
            catch (OverflowException)
            {
                return DateTime.MaxValue;
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Fixed exception window. Its run-space-based getters ignore their arguments and return
        /// the values captured at construction.
        /// </summary>
        private class SchedulePeriod : ICostWindow
        {
            private readonly DateTime _start;
            private readonly DateTime _end;
            private readonly double _value;
            private readonly double _costMultiplier;
            public SchedulePeriod(DateTime start, DateTime end, double value, double costMultiplier)
            {
                _start = start;
                _end = end;
                _value = value;
                _costMultiplier = costMultiplier;
            }

            public DateTime Start => _start;

            public DateTime End => _end;

            public double Value()
            {
                return _value;
            }

            public double CostMultiplier()
            {
                return _costMultiplier;
            }

            public double GetCostMultiplier(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
            {
                return CostMultiplier();
            }

            public double GetValue(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace)
            {
                return Value();
            }
        }

        /// <summary>
        /// Intermediate result of GetPeriodsFromTable: one row's absolute start and end with its
        /// value and cost multiplier, before conversion to dated or cycle periods.
        /// </summary>
        private struct PeriodSpan
        {
            private readonly DateTime _start;
            private readonly DateTime _end;

            private readonly double _value;
            private readonly double _costMultiplier;

            public PeriodSpan(DateTime start, DateTime end, double value, double costMultiplier)
            {
                _start = start;
                _end = end;
                _value = value;
                _costMultiplier = costMultiplier;
            }

            public readonly DateTime Start2()
            {
                return _start;
            }

            public readonly DateTime End2()
            {
                return _end;
            }

            public readonly double Value()
            {
                return _value;
            }

            public readonly double CostMultiplier()
            {
                return _costMultiplier;
            }
        }

        /// <summary>
        /// Tells the shared overlap resolver how to read and build NonOverlappingPeriod values
        /// keyed by DateTime. New and re-indexed items are always built fresh rather than changed
        /// in place.
        /// </summary>
        private class StartPeriodList : PeriodOverlapResolver<NonOverlappingPeriod, DateTime>
        {

            /// <summary>
            /// A piece created during merging takes the given bounds plus the value and cost
            /// multiplier of spanY, with index 0 until AssignIndices runs.
            /// </summary>
            protected override NonOverlappingPeriod CreateNewItem(DateTime dateTimeX, DateTime dateTimeY, NonOverlappingPeriod spanY)
            {
                return new NonOverlappingPeriod(dateTimeX, dateTimeY, spanY.Value(), spanY.CostMultiplier(), 0);
            }

            protected override DateTime GetEnd(NonOverlappingPeriod periodY)
            {
                return periodY.EndTime();
            }

            protected override int GetIndex(NonOverlappingPeriod periodY)
            {
                return periodY.Index();
            }

            protected override DateTime GetStart(NonOverlappingPeriod periodY)
            {
                return periodY.StartTime();
            }

            protected override NonOverlappingPeriod SetIndex(NonOverlappingPeriod periodY, int indexY)
            {
                return new NonOverlappingPeriod(periodY.StartTime(), periodY.EndTime(), periodY.Value(), periodY.CostMultiplier(), indexY);
            }
        }

        /// <summary>
        /// Same adapter for CyclePeriod, keyed by TimeSpan offsets from the cycle start instead of
        /// dates.
        /// </summary>
        private class SpanPeriodList : PeriodOverlapResolver<CyclePeriod, TimeSpan>
        {

            /// <summary>
            /// Mirrors StartPeriodList.CreateNewItem: the bounds are given, value and cost
            /// multiplier come from spanY, and the index starts at 0.
            /// </summary>
            protected override CyclePeriod CreateNewItem(TimeSpan timeSpanX, TimeSpan timeSpanY, CyclePeriod spanY)
            {
                return new CyclePeriod(timeSpanX, timeSpanY, spanY.Value(), spanY.CostMultiplier(), 0);
            }

            protected override TimeSpan GetEnd(CyclePeriod periodY)
            {
                return periodY.EndTime();
            }

            protected override int GetIndex(CyclePeriod periodY)
            {
                return periodY.Index();
            }

            protected override TimeSpan GetStart(CyclePeriod periodY)
            {
                return periodY.StartTime();
            }

            protected override CyclePeriod SetIndex(CyclePeriod periodY, int indexY)
            {
                return new CyclePeriod(periodY.StartTime(), periodY.EndTime(), periodY.Value(), periodY.CostMultiplier(), indexY);
            }
        }
    }
}
