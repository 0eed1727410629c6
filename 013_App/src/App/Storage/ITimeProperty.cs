/*
 * Holds a date/time property as a nullable DateTime that is compiled from text. CompileValue
 * parses HXF in three tries: round-trip "O", then the current culture, then the invariant culture.
 * It clears the Kind, checks a lower bound, drops the time when times are not shown, and stores
 * the source text in _compiledValue. While that cache is set, later compiles skip parsing.
 * SetStringValue and SetImportValue reset the cache when the text changes. At run time the value
 * is a number measured from the time source's f(), and EvaluateDate turns that number back into a
 * DateTime.
 */
using AddInContexts;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using AutoCompleteProviders;
using Csv;
using Engine;
using PropertyGrid;
using Dorvetec;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using ValueProviders;
using TransformScopes;

namespace App.Storage {
	internal class ITimeProperty : NumericProperty, IGridItemProvider {
		/// <summary>
		/// Null means no value. For a required property, DateTime.MinValue also counts as no value.
		/// </summary>
		private DateTime? _timeValue;

		/// <summary>
		/// The text compiled last. While it is non-null, CompileValue returns early and keeps the
		/// current _timeValue.
		/// </summary>
		private string _compiledValue;

		[Obfuscation(Exclude=true)]
		public DateTime? TimeValue {
			get {
				// A required property with no compiled value parses HXF here, in the same order as
				// TryParseDate, so a value exists before compile. If all three tries fail,
				// _timeValue is returned.
				if (Bv().RequiredValue && (!_timeValue.HasValue || _timeValue.Value == DateTime.MinValue))
				{
					if (DateTime.TryParseExact(HXF, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime result))
					{
						return result;
					}
					if (DateTime.TryParse(HXF, out result))
					{
						return result;
					}
					if (DateTime.TryParse(HXF, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out result))
					{
						return result;
					}
				}
				return _timeValue;
			}
		}

		public ITimeProperty(DateTimePropertyDefinition proxiedVariable, TableRow nonQueueingSelf)
			: base(proxiedVariable, nonQueueingSelf)
		{
		}

		public override object GetNativeObject()
		{
			return TimeValue;
		}

		public DateTime? EvaluateDate(IRunSpaceContext instance, ObjectRunSpace executionContext, ElementRunSpace localVariableContext, int usageTypes)
		{
			ExpressionValue value = (ExpressionValue)A(instance, executionContext, (ElementRunSpace)null, localVariableContext, usageTypes);
			// The reverse of GetValueCore, mapping the number back through the time source's
			// ToDateTime.
			return executionContext.GetTimeSource().ToDateTime(value.GetNumber());
		}

		public DateTime? DateTimeAdd(IRunSpaceContext instance, ObjectRunSpace executionContext, ElementRunSpace localVariableContext, int usageTypes) => EvaluateDate(instance, executionContext, localVariableContext, usageTypes);

		protected override ExpressionValue GetValueCore(IRunSpaceContext instance, ObjectRunSpace executionContext, ElementRunSpace localVariableContext1, ElementRunSpace localVariableContext2, bool isDefaultValueInstance)
		{
			if (!_timeValue.HasValue)
			{
				// A missing value becomes NaN, which matches the "NaN" text that CompileValue
				// accepts for optional properties.
				return (ExpressionValue)double.NaN;
			}
			return (ExpressionValue)TimeSpanConverter.A(_timeValue.Value - executionContext.GetTimeSource().f());
		}

		private bool HasTimeValue
		{
			[MemberNotNullWhen(true, "_timeValue")]
			get
			{
				if (Bv().RequiredValue)
				{
					return _timeValue.HasValue && _timeValue.Value != DateTime.MinValue;
				}
				return _timeValue.HasValue;
			}
		}

		private string GetImportFormat()
		{
			// Null when the definition is not a DateTimePropertyDefinition or has no import
			// format. Surrounding whitespace is trimmed.
			return (Bv() as DateTimePropertyDefinition)?.ImportDateTimeFormat?.Trim();
		}

		public override string StringValue
		{
			get
			{
				// When bk() holds, the definition's FormatDateTime is used, and otherwise the
				// display format. With no value, both paths fall through to HXJ.
				if (Bv() != null && Bv().bk())
				{
					if (HasTimeValue)
					{
						return ((DateTimePropertyDefinition)Bv()).FormatDateTime(_timeValue.Value);
					}
				}
				else if (HasTimeValue)
				{
					return FormatForDisplay(_timeValue.Value);
				}
				return HXJ;
			}
			set
			{
				HXJ = value;
			}
		}

		private string FormatForDisplay(DateTime dtVal)
		{
			return ((DateTimePropertyDefinition)Bv()).FormatDateTimeDisplay(dtVal);
		}

		public override object SetStringValue(string value, object instance, ChangeArgs changeSource)
		{
			// The cache is dropped only when the text really changes. Setting the same string
			// keeps the next compile on the cached branch.
			if (_compiledValue != null && value != _compiledValue)
			{
				_compiledValue = null;
			}
			return base.SetStringValue(value, instance, changeSource);
		}

		public override void SetImportValue(string importValue, bool forceImport = false)
		{
			// As in SetStringValue, the imported text is parsed again by the compile that follows.
			_compiledValue = null;
			if (string.IsNullOrWhiteSpace(GetImportFormat()) || forceImport)
			{
				base.SetImportValue(importValue, forceImport);
				return;
			}
			string previous = HXJ;
			// A match is stored in round-trip "O" form, which TryParseDate tries first. A miss
			// keeps the raw input inside the CantImport text.
			if (DateTime.TryParseExact(importValue, GetImportFormat(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
			{
				HXJ = result.ToString("O");
			}
			else
			{
				HXJ = "CantImport(" + importValue + ")";
			}
			Recompile(previous);
		}

		public override bool HasEquivalentStringValueToDefaultString(string defaultValueString)
		{
			if (TryParseDate(defaultValueString, out DateTime result))
			{
				// A default in any parseable form counts as equal when its display form matches
				// HXJ.
				return HXJ == FormatForDisplay(result);
			}
			return base.HasEquivalentStringValueToDefaultString(defaultValueString);
		}

		internal static bool TryParseDate(string value, out DateTime result)
		{
			// The first parse that succeeds wins. Only the "O" try keeps the parsed Kind.
			if (!DateTime.TryParseExact(value, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) && !DateTime.TryParse(value, out result))
			{
				return DateTime.TryParse(value, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out result);
			}
			return true;
		}

		public override string CompileValue()
		{
			bc();
			if (_compiledValue != null)
			{
				object result;
				// A required property fails only when the cached text is empty. Every other case
				// returns no error.
				if (Bv().RequiredValue)
				{
					string compiledValue = _compiledValue;
					result = ((compiledValue == null || compiledValue.Length != 0) ? true : false);
				}
				else
				{
					result = true;
				}
				if (!(bool)result)
				{
					return ResourceStrings.MC();
				}
				return null;
			}
			_timeValue = null;
			string text = o(HXF);
			if (text == "" && Bv().RequiredValue)
			{
				return ResourceStrings.MC();
			}
			if (A<DateTimePropertyDefinition>(text, PropertyFlags.fbF))
			{
				return null;
			}
			// For an optional property, empty or "NaN" text means no value. Any other non-null
			// text must parse, or the nK message is returned.
			if ((string.IsNullOrEmpty(HXF) || NameComparer.A(HXF, "NaN")) && !Bv().RequiredValue)
			{
				_timeValue = null;
			}
			else if (HXF != null)
			{
				if (!TryParseDate(HXF, out DateTime result2))
				{
					return ResourceStrings.nK();
				}
				_timeValue = result2;
			}
			if (_timeValue.HasValue)
			{
				// The Kind is set to Unspecified so that a Utc or Local value from the "O" parse
				// does not carry into comparisons or output.
				_timeValue = DateTime.SpecifyKind(_timeValue.Value, DateTimeKind.Unspecified);
			}
			DateTimePropertyDefinition other = (DateTimePropertyDefinition)Bv();
			// A value earlier than IsInfinityInList() is rejected, and the Eu message is formatted
			// with that bound.
			if (_timeValue.HasValue && _timeValue < other.IsInfinityInList())
			{
				return string.Format(ResourceStrings.Eu(), other.IsInfinityInList());
			}
			if (_timeValue.HasValue && !other.GetShowTime())
			{
				// For date-only definitions the time is dropped, so 14:30 becomes midnight of the
				// same day.
				_timeValue = _timeValue.Value.Date;
			}
			// The cache is set only on success. Error returns leave it null, so the next compile
			// parses again.
			_compiledValue = HXF;
			return null;
		}

		public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet currentSelection)
		{
			PropertyGridFeel feel = ((DateTimePropertyDefinition)Bv()).GetShowTime() ? PropertyGridFeel.dateTime : PropertyGridFeel.date;
			PropertyGridItem result = new PropertyGridItem(Bv().Name, Bv().GetCategory(currentSelection), HXJ, b(currentSelection), feel, Bv().GetDisplayName(currentSelection), Bv().GetDescription(currentSelection, false), new ReferencePropertyItem<string>(this, GetEditText, SetEditText, null, GetCandidatePropertyReferences));
			return result;
		}

		public override string GetCultureInvariantStringValue()
		{
			if (HasTimeValue)
			{
				// Written as round-trip "O". Because compile clears the Kind, the output has no
				// offset suffix.
				return _timeValue.Value.ToString("O", CultureInfo.InvariantCulture);
			}
			return base.GetCultureInvariantStringValue();
		}

		public override void SetCultureInvariantStringValue(string value, ChangeArgs changeSource)
		{
			string value2 = value;
			// On success, the base class gets result.ToString() in the current culture, not "O".
			// That same string also becomes _compiledValue, so a following CompileValue keeps this
			// parsed _timeValue.
			if (DateTime.TryParseExact(value, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime result) || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			{
				value2 = result.ToString();
				_timeValue = result;
				_compiledValue = value2;
			}
			base.SetCultureInvariantStringValue(value2, changeSource);
		}

		private string GetEditText()
		{
			return HXJ;
		}

		private void SetEditText(string newVal)
		{
			HXJ = newVal;
		}
	}
}
