/*
 * Adapts one experiment control for editing in a bound grid. ExperimentControlModel reads the
 * control's type and creates at most one detail object (a real range, integer range, value list or
 * boolean value set) and leaves the others null. Its Summary, Levels and ExampleValue then take
 * the first non-null detail through ?? chains. The real and integer ranges copy minimum, maximum
 * and level count from the control when built, write each edit straight back through the control's
 * setters, raise PropertyChanged only on a real change, and report invalid input through
 * IDataErrorInfo. The list and boolean details only read values, the list from the control's
 * possible values.
 */
using AddInRegistry;
using App.Support2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace App.ViewStates
{
    /// <summary>
    /// This class provides a wrapper around the various control objects that translates from our
    /// data binding to our controls.
    /// </summary>
    internal class ExperimentControlModel
    {
        public ExperimentControlModel(GalteZa.IExperimentControl source)
        {
            // The source must be an ExperimentControl, since the result of the as cast is used
            // directly.
            _contSource = source as ExperimentControl;  // actual item that is bound to
            _isExperimentControl = _contSource.GetIncludeInScenario();
            // Real and integer details are each wrapped in a one-item BindingList. A type outside
            // these four leaves every detail null, so an included control gets an empty Summary,
            // Levels of 1 and a null ExampleValue.
            switch (source.Type)
            {
                case GalteZa.ExperimentControlType.Real:
                    RealDetails = new BindingList<RealRange>() { new RealRange(_contSource) };
                    break;
                case GalteZa.ExperimentControlType.Integer:
                    IntegerDetails = new BindingList<IntegerRange>() { new IntegerRange(_contSource) };
                    break;
                case GalteZa.ExperimentControlType.Boolean:
                    BooleanDetails = new BooleanValues();
                    break;
                case GalteZa.ExperimentControlType.List:
                    ListDetails = new ListValues(_contSource);
                    break;
            }
        }

        [Obfuscation(Exclude = true)]
        public string Name
        {
            get { return _contSource.Name; }
        }

        [Obfuscation(Exclude = true)]
        [Dorvetec.Utils.ColumnOptions(FixedWidth = true, Width = 40)]
        public bool Include
        {
            get { return _isExperimentControl; }
            set
            {
                _isExperimentControl = value;
                _contSource.SetIncludeInScenario(_isExperimentControl);
            }
        }

        [Obfuscation(Exclude = true)]
        public string Summary
        {
            get
            {
                // An excluded control shows only its default value in the summary, whatever its
                // details hold.
                if (!_isExperimentControl)
                {
                    return string.Format(LocalizedStrings.ScenarioGeneratorControlNotIncludedMessage, _contSource.DefaultValueString);
                }
                return RealDetails?.FirstOrDefault()?.ToString()
                    ?? IntegerDetails?.FirstOrDefault()?.ToString()
                    ?? ListDetails?.ToString()
                    ?? BooleanDetails?.ToString()
                    ?? string.Empty;
            }
        }

        [Obfuscation(Exclude = true)]
        [System.ComponentModel.Browsable(false)]
        public int Levels
        {
            // Real and integer levels come from the cached editor values, list levels from the
            // number of possible values, and boolean levels are fixed at 2; with no details the
            // result is 1.
            get { return RealDetails?.FirstOrDefault()?.Levels ?? IntegerDetails?.FirstOrDefault()?.Levels ?? ListDetails?.Levels ?? BooleanDetails?.Levels ?? 1; }
        }

        [Obfuscation(Exclude = true)]
        [System.ComponentModel.Browsable(false)]
        public string ExampleValue
        {
            get { return RealDetails?.FirstOrDefault()?.ExampleText() ?? IntegerDetails?.FirstOrDefault()?.ExampleText() ?? ListDetails?.ExampleText() ?? BooleanDetails?.ExampleText(); }
        }

        [Obfuscation(Exclude = true)]
        public BindingList<RealRange> RealDetails
        {
            get { return _realControl; }
            private set { _realControl = value; }
        }

        [Obfuscation(Exclude = true)]
        public BindingList<IntegerRange> IntegerDetails
        {
            get { return _integerControl; }
            private set { _integerControl = value; }
        }

        [Obfuscation(Exclude = true)]
        public ListValues ListDetails
        {
            get { return _listControl; }
            private set { _listControl = value; }
        }

        [Obfuscation(Exclude = true)]
        public BooleanValues BooleanDetails
        {
            get { return _booleanControl; }
            private set { _booleanControl = value; }
        }

        private readonly ExperimentControl _contSource;
        private BindingList<RealRange> _realControl;
        private BindingList<IntegerRange> _integerControl;
        private ListValues _listControl;
        private BooleanValues _booleanControl;
        private bool _isExperimentControl;   // maps to Include
    }

    /// <summary>
    /// This class represents real-valued control set for editing.
    /// </summary>
    internal class RealRange : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private readonly ExperimentControl _contSource;

        private double _min;
        internal RealRange(ExperimentControl cont)
        {
            _contSource = cont;
            // The values are read once here and kept in fields afterwards; only edits made through
            // this object's setters update them.
            _min = _contSource.GetMinimumValue();
            _max = _contSource.GetMaximumValue();
            _levels = _contSource.GetLevels();
        }

        [Obfuscation(Exclude = true)]
        public double Min
        {
            get { return _min; }
            set
            {
                // An assignment of the current value is ignored, so the control is not written and
                // no PropertyChanged event is raised.
                if (_min != value)
                {
                    _min = value;
                    _contSource.SetMinimumValue(_min);
                    OnPropertyChanged();
                }
            }
        }

        private double _max = 1;
        [Obfuscation(Exclude = true)]
        public double Max
        {
            get { return _max; }
            set
            {
                if (_max != value)
                {
                    _max = value;
                    _contSource.SetMaximumValue(_max);
                    OnPropertyChanged();
                }
            }
        }

        private int _levels = 2;
        [Obfuscation(Exclude = true)]
        public int Levels
        {
            get { return _levels; }
            set
            {
                if (_levels != value)
                {
                    _levels = value;
                    _contSource.SetLevels(_levels);
                    OnPropertyChanged();
                }
            }
        }

        public string ExampleText()
        {
            // Shows the minimum with one to four decimals, e.g. 0.25 as 0.25 and 1 as 1.0.
            return _min.ToString("0.0###");
        }
        public override string ToString()
        {
            return string.Format(LocalizedStrings.ScenarioGeneratorRealControlSummaryMessage, _min, _max, _levels);
        }

        /// <summary>
        /// Validation is per column: Min and Max both fail when Min is not below Max, so equal
        /// bounds mark both cells, and Levels fails below 2. Any other column name gives null,
        /// meaning no error.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                if (columnName == "Min" && Min >= Max) { return LocalizedStrings.ScenarioGeneratorMinMustBeLessThanMaxErrorMessage; }
                if (columnName == "Max" && Max <= Min) { return LocalizedStrings.ScenarioGeneratorMaxMustBeGreaterThanMinErrorMessage; }
                if (columnName == "Levels" && Levels < 2) { return LocalizedStrings.ScenarioGeneratorLevelsMustBeAtLeastTwoErrorMessage; }
                return null;
            }
        }

        /// <summary>
        /// Sums up the same checks for the whole row with one fixed message.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get
            {
                if (Min >= Max || Levels < 2)
                {
                    return "Errors exist";
                }
                return null;
            }
        }
    }

    /// <summary>
    /// This class represents list-valued control set for editing.
    /// </summary>
    internal class ListValues
    {
        private readonly ExperimentControl _contSource;
        internal ListValues(ExperimentControl cont)
        {
            _contSource = cont;
        }

        /// <summary>
        /// Counts the control's possible values each time it is read rather than keeping a copy.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public int Levels { get { return _contSource.PossibleValues.Length; } }

        public string ExampleText()
        {
            // Gives the first possible value, or an empty string when there are none.
            return _contSource.PossibleValues.FirstOrDefault()?.ToString() ?? string.Empty;
        }
        public override string ToString()
        {
            return string.Format(LocalizedStrings.ScenarioGeneratorListControlSummaryMessage, string.Join(','.ToString(), _contSource.PossibleValues));
        }
    }

    /// <summary>
    /// This class represents integer-valued control set for editing.
    /// </summary>
    internal class IntegerRange : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private readonly ExperimentControl _contSource;

        private int _min;

        private int _max = 1;

        private int _levels = 2;

        internal IntegerRange(ExperimentControl cont)
        {
            _contSource = cont;
            // The (int) cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2.
            _min = (int)_contSource.GetMinimumValue();
            _max = (int)_contSource.GetMaximumValue();
            _levels = _contSource.GetLevels();
        }

        [Obfuscation(Exclude = true)]
        public int Min
        {
            get { return _min; }
            set
            {
                if (_min != value)
                {
                    _min = value;
                    _contSource.SetMinimumValue(_min);
                    OnPropertyChanged();
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public int Max
        {
            get { return _max; }
            set
            {
                if (_max != value)
                {
                    _max = value;
                    _contSource.SetMaximumValue(_max);
                    OnPropertyChanged();
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public int Levels
        {
            get { return _levels; }
            set
            {
                // The value is first capped at the number of integers in the range and then raised
                // to at least 2, so the lower bound wins: with min 0 and max 3, 10 becomes 4 and 1
                // becomes 2; with min 5 and max 5, any value becomes 2. The comparison uses the
                // clamped value, so an input that clamps to the current count neither writes the
                // control nor raises PropertyChanged.
                var temp = Math.Min(value, (_max - _min + 1));
                temp = Math.Max(temp, 2); // land on the acceptable side
                if (temp != _levels)
                {
                    _levels = temp;
                    _contSource.SetLevels(_levels);
                    OnPropertyChanged();
                }
            }
        }

        public string ExampleText()
        {
            return _min.ToString();
        }
        public override string ToString()
        {
            return string.Format(LocalizedStrings.ScenarioGeneratorIntegerControlSummaryMessage, _min, _max, _levels);
        }
        /// <summary>
        /// Same per-column rules as RealRange; since the setter never stores fewer than 2 levels,
        /// only a count loaded from the control can fail the Levels check.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                if (columnName == "Min" && Min >= Max) { return LocalizedStrings.ScenarioGeneratorMinMustBeLessThanMaxErrorMessage; }
                if (columnName == "Max" && Max <= Min) { return LocalizedStrings.ScenarioGeneratorMaxMustBeGreaterThanMinErrorMessage; }
                if (columnName == "Levels" && Levels < 2) { return LocalizedStrings.ScenarioGeneratorLevelsMustBeAtLeastTwoErrorMessage; }
                return null;
            }
        }

        string IDataErrorInfo.Error
        {
            get
            {
                if (Min >= Max || Levels < 2)
                {
                    return "Errors exist";
                }
                return null;
            }
        }
    }

    /// <summary>
    /// This class represents boolean-valued control set for editing.
    /// </summary>
    internal class BooleanValues
    {
        /// <summary>
        /// A boolean control always has two levels, and its example value is false, which prints as
        /// "False".
        /// </summary>
        [Obfuscation(Exclude = true)]
        public int Levels { get { return 2; } }

        public string ExampleText()
        {
            return false.ToString();
        }

        public override string ToString()
        {
            return LocalizedStrings.ScenarioGeneratorBooleanControlSummaryMessage;
        }
    }
}
