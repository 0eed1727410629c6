/*
 * Links a property to a day pattern by name. CompileValue checks the text and then looks for a
 * pattern in the environment whose name matches it, and keeps the match in _dayPattern.
 * StringValue and GetObjectValue then return that match. When the matched pattern is deleted, the
 * text is cleared through I(null). When it is renamed, a change notification is raised. In the
 * property grid the column shows as an edit list, and it reads and writes HXJ directly.
 */
using AddInContexts;
using App.Facility;
using App.Model;
using AutoCompleteProviders;
using Csv;
using PropertyGrid;
using Dorvetec;
using ValueProviders;

namespace App.Elements {
	internal class ResourceValueColumn : PropertyInstance {
		/// <summary>
		/// Holds the pattern found by the last CompileValue. It is null when nothing matched or the
		/// compile stopped early.
		/// </summary>
		private DayPattern2 _dayPattern;

		public override string StringValue
		{
			get
			{
				// The matched pattern's current Name is returned, so a rename shows without a
				// recompile. With no match, HXJ is returned instead.
				if (_dayPattern != null)
				{
					return _dayPattern.Name;
				}
				return HXJ;
			}
		}

		public ResourceValueColumn(DayPatternPropertyDefinition proxiedVariable, TableRow nonQueueingSelf)
			: base(proxiedVariable, nonQueueingSelf)
		{
		}

		public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet currentSelection)
		{
			return new PropertyGridItem(Bv().Name, Bv().GetCategory(currentSelection), HXJ, b(currentSelection), PropertyGridFeel.editlist, Bv().GetDisplayName(currentSelection), Bv().GetDescription(currentSelection, false), new ReferencePropertyItem<string>(this, GetEditText, SetEditText, null, GetCandidatePropertyReferences));
		}

		public override string CompileValue()
		{
			bc();
			// Cleared first so that an early return never leaves a match from an earlier compile.
			_dayPattern = null;
			string at = o(HXF);
			// When n(null) is true, a required property gives the MC message and an optional one
			// gives no error.
			if (n(null))
			{
				if (Bv().RequiredValue)
				{
					return ResourceStrings.MC();
				}
				return null;
			}
			if (A<DayPatternPropertyDefinition>(at, PropertyFlags.fbF))
			{
				return null;
			}
			// A name that contains a dot is rejected with the nK message.
			if (at.Contains("."))
			{
				return ResourceStrings.nK();
			}
			// A linear scan in which the first pattern that NameComparer.a matches wins. Returning
			// null means success, and no match gives the nx message.
			using (var enumerator = SequenceHelper.A<DayPattern2>(HXm.GetEnvironment().GetDayPatterns()).A())
			{
				while (enumerator.MoveNext())
				{
					DayPattern2 dayPattern = enumerator.Current;
					if (NameComparer.a(at, dayPattern.Name))
					{
						_dayPattern = dayPattern;
						return null;
					}
				}
			}
			return ResourceStrings.nx();
		}

		public override object GetObjectValue => _dayPattern;

		public DayPattern2 EvaluateItem(IRunSpaceContext instance, ObjectRunSpace executionContext, int usageTypes)
		{
			return base.A(instance, executionContext, usageTypes) as DayPattern2;
		}

		public DayPattern2 GetDayPattern(IRunSpaceContext instance, ObjectRunSpace executionContext, int usageTypes) => EvaluateItem(instance, executionContext, usageTypes);

		public override void UpdateForParentObjectDayPatternChange(DayPattern2 parentObjectType, ChangeKind changeType)
		{
			// The handler acts only when the change concerns the pattern this column holds. Other
			// changes go to the base class.
			if (_dayPattern == parentObjectType)
			{
				if (changeType == ChangeKind.DayPatternDeleted)
				{
					this.I((string)null);
				}
				else if (changeType == ChangeKind.DayPatternRename)
				{
					NotifyChanged(null, null);
				}
			}
			else
			{
				base.UpdateForParentObjectDayPatternChange(parentObjectType, changeType);
			}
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
