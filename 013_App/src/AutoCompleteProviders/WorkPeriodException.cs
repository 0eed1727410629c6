/*
 * Holds one schedule exception: a start/end time span plus a value expression and a
 * cost-multiplier expression, both kept as text and compiled against the owning facility. Each
 * setter stores its input, recompiles where needed and raises PropertyChanged. When the instance
 * is active, the setter also tells the facility to update its work schedules and sends a notify
 * whose kind depends on whether the property has a validation error. GetValue and
 * GetCostMultiplier return a compiled constant when there is one and otherwise evaluate in the
 * supplied run spaces. The IDataErrorInfo indexer supplies the per-property errors used both for
 * change routing and for the property-grid rows, and WriteXml/ReadXml round-trip the five
 * properties in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;
using AddInContexts;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using GalteZa;
using ValueProviders;

namespace AutoCompleteProviders
{
    /// <summary>
    /// WorkPeriodException is a date/time range for which a schedule exception applies.
    /// </summary>
    internal class WorkPeriodException : ICostWindow, IWorkPeriodException, INotifyPropertyChanged, IGridObject, IOwnershipCheck, IDataErrorInfo
    {
        /// <summary>
        /// Substituted by the Value setter when the text is null or whitespace, so an expression is
        /// always compiled from non-blank text.
        /// </summary>
        private const double DefaultValue = 0d;
        /// <summary>
        /// Substituted by the CostMultiplier setter for blank text, giving a neutral multiplier of
        /// 1.
        /// </summary>
        private const double DefaultCostMultiplier = 1d;

        private DateTime start;
        private DateTime end;
        private string valueText;
        private IExpressionEvaluator valueEvaluator;
        private string valueError;
        private string costMultiplierText;
        private IExpressionEvaluator costMultiplierEvaluator;
        private string costMultiplierError;
        /// <summary>
        /// While true, setting Start also sets End and setting End also sets Start. It is cleared
        /// by the first assignment to any of Start, End, Value, CostMultiplier or Description made
        /// after construction.
        /// </summary>
        private bool linkStartAndEnd;
        private string description;


        private readonly FacilityModel facility;
        private readonly IGridObject gridObject;

        /// <summary>
        /// The constructor always overwrites this default. When false, changes raise
        /// PropertyChanged but never reach the facility.
        /// </summary>
        private readonly bool isActive = true;

        /// <summary>
        /// Start and End begin as today's midnight with unspecified kind. Value and CostMultiplier
        /// go through their setters, so they are compiled and, when active, reported to the
        /// facility. The link flag is assigned last because those setters clear it. For example,
        /// isStartDefinition false leaves the span linked until the first edit.
        /// </summary>
        public WorkPeriodException(FacilityModel parent, IGridObject gridObject, bool isStartDefinition, bool isActive = true)
        {
            facility = parent;
            this.gridObject = gridObject;

            this.isActive = isActive;

            start = end = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
            Value = DefaultValue.ToString(CultureInfo.InvariantCulture);
            CostMultiplier = DefaultCostMultiplier.ToString(CultureInfo.InvariantCulture);

            linkStartAndEnd = !isStartDefinition;
        }

        #region Private

        /// <summary>
        /// Yields one listener per compiled expression, each wired to callbacks that refresh that
        /// expression when something it references changes.
        /// </summary>
        internal IEnumerable<IParentObjectListener> EnumerateBindings()
        {
            yield return ReferenceListenerFactory.Create(valueEvaluator, OnValueReferenceChanged, OnValueReferenceKindChanged);
            yield return ReferenceListenerFactory.Create(costMultiplierEvaluator, OnCostMultiplierReferenceChanged, OnCostMultiplierReferenceKindChanged);
        }
        #endregion

        #region IWorkPeriodException Implementation

        [Obfuscation(Exclude = true)]
        public DateTime Start
        {
            get => start;
            // Example with the link on: assigning Start moves End to the same instant and then
            // unlinks them, so a later End assignment no longer touches Start. Both names are
            // raised because validation of each depends on the other.
            set
            {
                start = value;
                if (linkStartAndEnd)
                {
                    end = value;
                }

                OnPropertyChanged("Start", isDynamic: true);
                OnPropertyChanged("End", isDynamic: true);

                linkStartAndEnd = false;
            }
        }

        [Obfuscation(Exclude = true)]
        public DateTime End
        {
            get => end;
            // Mirrors the Start setter. With the link on, End drags Start along, and both
            // properties are re-announced so their Start > End errors refresh together.
            set
            {
                end = value;
                if (linkStartAndEnd)
                {
                    start = value;
                }

                OnPropertyChanged("End", isDynamic: true);
                OnPropertyChanged("Start", isDynamic: true);

                linkStartAndEnd = false;
            }
        }

        [Obfuscation(Exclude = true)]
        public string Value
        {
            // Shows the compiled expression's text when compilation produced an evaluator;
            // otherwise it falls back to the raw stored text.
            get => valueEvaluator != null ? valueEvaluator.ToString() : valueText;
            set
            {
                // The comparison uses the raw input before blank text is replaced. Assigning "  "
                // over "0" therefore still counts as a change and raises PropertyChanged.
                var changedValue = valueText != value;

                valueText = value;
                if (string.IsNullOrWhiteSpace(valueText))
                {
                    valueText = DefaultValue.ToString(CultureInfo.InvariantCulture);
                }

                valueError = null;
                // Recompiles on every assignment, even if the text is the same, so the error
                // string always reflects the current facility contents.
                valueEvaluator = ExpressionCompiler.Compile(valueText, facility, false, false, true, out valueError);
                if (changedValue)
                {
                    OnPropertyChanged("Value", isDynamic: true);
                }

                linkStartAndEnd = false;

                // The notify kind depends on whether compilation reported an error: an empty or
                // whitespace error uses the Notify variant, any other uses the plain one.
                if (isActive)
                {
                    if (string.IsNullOrWhiteSpace(valueError))
                    {
                        facility.ForwardElementRenamedNotify(this, nameof(Value));
                    }
                    else
                    {
                        facility.ForwardElementRenamed(this, nameof(Value));
                    }
                }
            }
        }

        /// <summary>
        /// NaN signals "not a constant": either no evaluator exists or the expression's static
        /// value is NaN.
        /// </summary>
        internal double GetStaticStartValue()
        {
            if (valueEvaluator != null)
            {
                return valueEvaluator.StaticValue;
            }

            return double.NaN;
        }

        /// <summary>
        /// A non-NaN static value is returned directly. Otherwise the expression is evaluated with
        /// entities and the isolation flag from objectRunSpace's context, which must be an
        /// ElementRunSpace or null. A null objectRunSpace evaluates with no entity list and the
        /// flag false. A missing evaluator throws instead of returning NaN.
        /// </summary>
        public double GetValue(IRunSpaceContext runSpace, ObjectRunSpace objectRunSpace)
        {
            if (valueEvaluator != null)
            {
                var tempIsolated = valueEvaluator.StaticValue;
                if (double.IsNaN(tempIsolated))
                {
                    var localContextRecord = objectRunSpace == null
                        ? null
                        : ((ElementRunSpace)objectRunSpace).GetRunSpaceContext();
                    var tempEntityList = localContextRecord == null ? null : localContextRecord.GetEntities();
                    var tempIsExternalIsolatedExpression = localContextRecord == null
                        ? false
                        : localContextRecord.IsExternalIsolatedExpression();
                    tempIsolated = (double)valueEvaluator.GetExpressionValue(runSpace, objectRunSpace, null,
                       default(Dorvetec.DorvetecEnums.UnitType), 0,
                       tempEntityList,
                       tempIsExternalIsolatedExpression,
                       new ThrowingErrorSink());
                }

                return tempIsolated;
            }

            throw new DorvetecRuntimeException("Missing Value evaluator.");
        }

        [Obfuscation(Exclude = true)]
        public string CostMultiplier
        {
            // Same text fallback as Value: the evaluator's text when compiled, the stored raw text
            // otherwise.
            get => costMultiplierEvaluator != null ? costMultiplierEvaluator.ToString() : costMultiplierText;
            // Same steps as the Value setter, but with the cost-multiplier fields and a blank-text
            // default of 1.
            set
            {
                var changedValue = costMultiplierText != value;

                costMultiplierText = value;
                if (string.IsNullOrWhiteSpace(costMultiplierText))
                {
                    costMultiplierText = DefaultCostMultiplier.ToString(CultureInfo.InvariantCulture);
                }

                costMultiplierError = null;
                costMultiplierEvaluator = ExpressionCompiler.Compile(costMultiplierText, facility, false, false, true, out costMultiplierError);
                if (changedValue)
                {
                    OnPropertyChanged("CostMultiplier", isDynamic: true);
                }

                linkStartAndEnd = false;

                if (isActive)
                {
                    if (string.IsNullOrWhiteSpace(costMultiplierError))
                    {
                        facility.ForwardElementRenamedNotify(this, nameof(CostMultiplier));
                    }
                    else
                    {
                        facility.ForwardElementRenamed(this, nameof(CostMultiplier));
                    }
                }
            }
        }

        internal double GetStaticCostMultiplier()
        {
            if (costMultiplierEvaluator != null)
            {
                return costMultiplierEvaluator.StaticValue;
            }

            return double.NaN;
        }

        /// <summary>
        /// Same resolution as GetValue, applied to the cost-multiplier expression. A static value
        /// is used as is, a NaN static value triggers evaluation, and a missing evaluator throws.
        /// </summary>
        public double GetCostMultiplier(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace)
        {
            if (costMultiplierEvaluator != null)
            {
                var tempIsolated = costMultiplierEvaluator.StaticValue;
                if (double.IsNaN(tempIsolated))
                {
                    var localContextRecord = objectRunSpace == null
                        ? null
                        : ((ElementRunSpace)objectRunSpace).GetRunSpaceContext();
                    var tempEntityList = localContextRecord == null ? null : localContextRecord.GetEntities();
                    var tempIsExternalIsolatedExpression = localContextRecord == null
                        ? false
                        : localContextRecord.IsExternalIsolatedExpression();
                    tempIsolated = (double)costMultiplierEvaluator.GetExpressionValue(tokenRunSpace, objectRunSpace, null,
                       default(Dorvetec.DorvetecEnums.UnitType), 0,
                       tempEntityList,
                       tempIsExternalIsolatedExpression,
                       new ThrowingErrorSink());
                }

                return tempIsolated;
            }

            throw new DorvetecRuntimeException("Missing CostMultiplier evaluator.");
        }

        /// <summary>
        /// Description is plain text with no compilation. Its change is raised with isDynamic
        /// false, so only the schedule update reaches the facility, not the error-based notify.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string Description
        {
            get => description;
            set
            {
                description = value;
                OnPropertyChanged("Description", isDynamic: false);
                linkStartAndEnd = false;
            }
        }

        [Browsable(false)]
        internal bool HasStaticValues
        {
            get
            {
                if (double.IsNaN(GetStaticStartValue()) || double.IsNaN(GetStaticCostMultiplier()))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Dates and description are copied into the fields directly, so the target's link flag and
        /// its change events are not involved. Value and CostMultiplier go through the target's
        /// setters, so the target recompiles them against its own facility and reports them if
        /// active.
        /// </summary>
        internal void CopyTo(WorkPeriodException other)
        {
            other.start = start;
            other.end = end;
            other.description = description;
            other.Value = Value;
            other.CostMultiplier = CostMultiplier;
        }

        /// <summary>
        /// Steps run in order: raise the event, update work schedules when active, then, for
        /// dynamic properties when active, route by the indexer's error for that same property
        /// name.
        /// </summary>
        private void OnPropertyChanged(string propertyname, bool isDynamic = false)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyname));
            }

            if (isActive)
            {
                facility.Update(FacilityModel.ChangeKind.WorkSchedules);
            }

            if (isDynamic && isActive)
            {
                if (string.IsNullOrWhiteSpace(((IDataErrorInfo)this)[propertyname]))
                {
                    facility.ForwardElementRenamedNotify(this, propertyname);
                }
                else
                {
                    facility.ForwardElementRenamed(this, propertyname);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region IGridObject Implementation

        #region IGridObject Implementation

        /// <summary>
        /// Delegates to the wrapped grid object when there is one, else uses a fixed label.
        /// </summary>
        string IGridObject.GetGridObjectClassName()
        {
            if (gridObject != null)
            {
                return gridObject.GetGridObjectClassName();
            }

            return "[WorkPeriodException]";
        }

        string IGridObject.GetGridObjectDescription()
        {
            return null;
        }

        string IGridObject.GetGridObjectInstanceName()
        {
            if (gridObject != null)
            {
                return gridObject.GetGridObjectInstanceName();
            }

            return null;
        }

        /// <summary>
        /// Adds four rows (Start, End, Value, CostMultiplier) to the supplied list and returns it;
        /// Description is not listed. Each row carries text and error callbacks, so the grid reads
        /// the current values and validation through this object.
        /// </summary>
        GridItemList IGridObject.GetGridPropertyItemList(GridItemList itemList, PropertyGridContext gridProject)
        {
            itemList.Add(new PropertyGridItem("Start", string.Empty, Start, null, PropertyGridFeel.none,
                 nameof(Start), null, new GridPropertyBase<string>(GetStartText, null, null, null, GetStartError, null, null, null, null)));
            itemList.Add(new PropertyGridItem("End", string.Empty, End, null, PropertyGridFeel.none,
                 nameof(End), null, new GridPropertyBase<string>(GetEndText, null, null, null, GetEndError, null, null, null, null)));
            itemList.Add(new PropertyGridItem("Value", string.Empty, Value, null, PropertyGridFeel.none,
                 nameof(Value), null, new GridPropertyBase<string>(GetValueText, null, null, null, GetValueError, null, null, null, null)));
            itemList.Add(new PropertyGridItem("CostMultiplier", string.Empty, CostMultiplier, null, PropertyGridFeel.none,
                 nameof(CostMultiplier), null, new GridPropertyBase<string>(GetCostMultiplierText, null, null, null, GetCostMultiplierError, null, null, null, null)));
            return itemList;
        }

        /// <summary>
        /// Ownership means reference identity with the facility passed to the constructor.
        /// </summary>
        public bool IsOwnedBy(PropertyGridContext project)
        {
            return ReferenceEquals(project, facility);
        }
        #endregion

        #region IDataErrorInfo Implementation

        #pragma warning disable CS8767
        [Browsable(false)]
        public string Error
        #pragma warning restore CS8767
        {
            get { return null; }
        }
        #pragma warning disable CS8767
        /// <summary>
        /// Start and End are both flagged only when Start is strictly later; equal instants pass.
        /// For example, Start 10:00 and End 09:00 return an error for each name. Value and
        /// CostMultiplier return their compile errors; any other name returns null.
        /// </summary>
        public string this[string propertyName]
        #pragma warning restore CS8767
        {
            get
            {
                if (NameComparer.AreEqual(propertyName, nameof(Start)))
                {
                    if (Start > End)
                    {
                        return "Starting date/time must be earlier than ending date/time.";
                    }
                }
                else if (NameComparer.AreEqual(propertyName, nameof(End)))
                {
                    if (Start > End)
                    {
                        return "Ending date/time must be later than starting date/time.";
                    }
                }
                else if (NameComparer.AreEqual(propertyName, nameof(Value)))
                {
                    return valueError;
                }
                else if (NameComparer.AreEqual(propertyName, nameof(CostMultiplier)))
                {
                    return costMultiplierError;
                }

                return null;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Writes one Exception element whose children follow a fixed order: Start, End, Value,
        /// CostMultiplier, Description. Value and CostMultiplier are written as the text their
        /// getters return.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Exception");

            XmlHelper.WriteValue(writer, nameof(Start), Start);
            XmlHelper.WriteValue(writer, nameof(End), End);

            XmlHelper.WriteString(writer, nameof(Value), Value);
            XmlHelper.WriteString(writer, nameof(CostMultiplier), CostMultiplier);
            XmlHelper.WriteString(writer, nameof(Description), Description);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the children in the same order WriteXml writes them and assigns them through the
        /// public setters. The expressions are therefore recompiled, and any link flag is cleared
        /// by the first assignment.
        /// </summary>
        internal void ReadXml(XmlReader reader, LoadContext version)
        {
            XmlHelper.ReadElement(reader, "Exception", _ =>
            {
                XmlHelper.ReadValue(reader, nameof(Start), (DateTime p) => Start = p);
                XmlHelper.ReadValue(reader, nameof(End), (DateTime p) => End = p);
                XmlHelper.ReadValue(reader, nameof(Value), (string p) => Value = p);
                XmlHelper.ReadValue(reader, nameof(CostMultiplier), (string p) => CostMultiplier = p);
                XmlHelper.ReadValue(reader, nameof(Description), (string p) => Description = p);
            }, null);
        }

        /// <summary>
        /// Returns null unless the reader is on an Exception element. Instances are created active
        /// and unlinked, so the stored Start and End are applied independently.
        /// </summary>
        internal static WorkPeriodException ParseFromXml(XmlReader reader, LoadContext version, FacilityModel parent, IGridObject gridObject)
        {
            if (reader.Name == "Exception")
            {
                var exception = new WorkPeriodException(parent, gridObject, true, true);
                exception.ReadXml(reader, version);
                return exception;
            }

            return null;
        }

        #region IWorkPeriodException Implementation.
        /// <summary>
        /// The numeric view returns the static value, or NaN when the value is not a constant.
        /// Setting formats the number with the invariant culture, so 2.5 becomes "2.5" regardless
        /// of the current culture, and then compiles it.
        /// </summary>
        double IWorkPeriodException.Value
        {
            get => GetStaticStartValue();
            set => Value = value.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
        /// <summary>
        /// For the default kind or Removed, self-assignment recompiles the current text and
        /// refreshes the error and notifications. For Renamed, only the stored text is synced to
        /// the evaluator's text and the change is raised without the error-based notify.
        /// </summary>
        private void OnValueReferenceChanged(ChangeKind update)
        {
            if (update == default(ChangeKind) || update == ChangeKind.Removed)
            {
                Value = Value;
            }
            else if (update == ChangeKind.Renamed)
            {
                valueText = Value;
                OnPropertyChanged("Value", isDynamic: false);
            }
        }

        /// <summary>
        /// Any change in reference kind triggers a full recompile through the setter.
        /// </summary>
        private void OnValueReferenceKindChanged(ReferenceKind update)
        {
            Value = Value;
        }

        /// <summary>
        /// Same handling as the Value reference callback, applied to the cost-multiplier
        /// expression.
        /// </summary>
        private void OnCostMultiplierReferenceChanged(ChangeKind update)
        {
            if (update == default(ChangeKind) || update == ChangeKind.Removed)
            {
                CostMultiplier = CostMultiplier;
            }
            else if (update == ChangeKind.Renamed)
            {
                costMultiplierText = CostMultiplier;
                OnPropertyChanged("CostMultiplier", isDynamic: false);
            }
        }

        private void OnCostMultiplierReferenceKindChanged(ReferenceKind update)
        {
            CostMultiplier = CostMultiplier;
        }

        /// <summary>
        /// Text and error accessors used by the grid rows; each error is looked up through the
        /// indexer by property name.
        /// </summary>
        private string GetStartText() => Start.ToString();
        private string GetStartError() => ((IDataErrorInfo)this)["Start"];
        private string GetEndText() => End.ToString();
        private string GetEndError() => ((IDataErrorInfo)this)["End"];
        private string GetValueText() => Value;
        private string GetValueError() => ((IDataErrorInfo)this)["Value"];
        private string GetCostMultiplierText() => CostMultiplier;
        private string GetCostMultiplierError() => ((IDataErrorInfo)this)["CostMultiplier"];
    }
}
