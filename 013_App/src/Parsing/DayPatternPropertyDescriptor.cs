/*
 * Exposes one slot of a WorkSchedule's DayPatterns list as an editable string property that holds
 * the day pattern name at a fixed index. The property grid can then show each day of the week as
 * its own row. GetValue and SetValue check for a missing schedule, an index past the end of the
 * list and a null entry, returning null or doing nothing in those cases. A successful set writes
 * the name into the entry and then asks the schedule to refresh that day.
 */
using System;
using System.ComponentModel;

using App.Experimentation;

using Dorvetec.Containers;

using App.Expressions2;

namespace Parsing
{
	//====================================================================================================
	/// <summary>
	/// Simulates a CustomProperty for the default table's schedule property.
	/// </summary>
	//====================================================================================================
	internal class DayPatternPropertyDescriptor : PropertyDescriptor
	{
		//================================================================================================
		internal DayPatternPropertyDescriptor(
			string	name,
			int		dayOfWeekIndex
			)
			:
			base(
					name,
					new Attribute[]
					{
						new EditableDisplayNameAttribute(name),
						new SpecialEditorAttribute(VisitStage.Member0)
					}
			)
		{
			// The attribute array gives the row an editable display name that can be changed
			// later, and the same Member0 editor that WorkDayException uses for its pattern name.
			mDayOfWeekIndex = dayOfWeekIndex;
		}

		//================================================================================================
		internal int GetDayIndex()
		{
			return mDayOfWeekIndex;
		}

		#region Overrides

		//============================================================================================
		public override System.Type	ComponentType	=> typeof(WorkSchedule);
		//============================================================================================
		public override System.Type	PropertyType	=> typeof(string);
		//============================================================================================
		public override bool		IsReadOnly		=> false;

		//============================================================================================
		public override object GetValue(object target)
		{
			WorkSchedule sched = target as WorkSchedule;

			if (sched == null)
			{
				return null;
			}

			// An index equal to or beyond Count reads as null instead of throwing. With 7 entries,
			// index 7 returns null.
			if (mDayOfWeekIndex >= sched.DayPatterns.Count)
			{
				return null;
			}

			DayPatternEntry entry = sched.DayPatterns[mDayOfWeekIndex];
			if (entry == null)
			{
				return null;
			}

			return entry.DayPatternName;
		}

		//============================================================================================
		public override void SetValue(
			object	target,
			object	value
			)
		{
			WorkSchedule sched = target as WorkSchedule;

			if (sched == null)
			{
				return;
			}

			if (mDayOfWeekIndex >= sched.DayPatterns.Count)
			{
				return;
			}

			// Any value is turned into text with ToString, and null stays null, so clearing the
			// cell stores a null name.
			string patternName =
				(value != null) ? value.ToString() : null;

			DayPatternEntry entry = sched.DayPatterns[mDayOfWeekIndex];
			if (entry == null)
			{
				return;
			}

			entry.DayPatternName = patternName;
			// The refresh comes after the name is written, so the schedule rebuilds this day from
			// the new name.
			sched.RefreshDayPattern(mDayOfWeekIndex);
		}

		//============================================================================================
		public override bool CanResetValue(object target) => false;
		//============================================================================================
		public override void ResetValue(object target)	{}
		//============================================================================================
		public override bool ShouldSerializeValue(object target) => false;

		#endregion

		//================================================================================================
		private readonly int mDayOfWeekIndex;
	}
}
