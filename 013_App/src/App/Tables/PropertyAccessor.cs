/*
 * Holds a table row's schedule-valued property as text and resolves that text to a schedule from
 * the facility's environment when compiled. CompileValue clears the previous result, checks the
 * text, then stores any match in resolvedSchedule and returns null when there is no error, or a
 * resource string describing the problem. GetObjectValue and StringValue read that stored result,
 * and StringValue falls back to the raw text. The grid item edits the same text through
 * GetValueText and SetValueText.
 */
using Dorvetec;
using AddInContexts;
using AutoCompleteProviders;
using App.Facility;
using App.Elements;
using PropertyGrid;
using Csv;
using ValueProviders;
using App.Model;
using System.Linq;
using WorkSchedule = App.Experimentation.WorkSchedule;
namespace App.Tables
{
	internal class PropertyAccessor : PropertyInstance, IGridItemProvider
	{
		public override object GetObjectValue
		{
			get
			{
				return resolvedSchedule;
			}
		}

		private WorkSchedule resolvedSchedule;

		public PropertyAccessor(ScheduleProperty definition, TableRow row) : base(definition, row)
		{
		}

		public WorkSchedule FindSchedule(IRunSpaceContext context, ObjectRunSpace runSpace)
		{
			return base.E(context, runSpace) as WorkSchedule;
		}

		public WorkSchedule FindScheduleInScope(IRunSpaceContext context, ObjectRunSpace runSpace, ElementRunSpace elementRunSpace, int index)
		{
			return base.A(context, runSpace, elementRunSpace, index) as WorkSchedule;
		}

		public override void UpdateForNewPropertyDefinition()
		{
			HXJ = Bv().NullString;
		}

		public override bool ShouldRecompileWhenGivenNewDefinition
		{
			get
			{
				return true;
			}
		}

		public override string CompileValue()
		{
			bc();
			// Cleared first so a failed or empty compile leaves no stale schedule behind.
			resolvedSchedule = null;
			string scheduleName = o(HXF);
			if (n(null))
			{
				if (Bv().RequiredValue)
				{
					// An empty value is an error only when the definition marks it required;
					// otherwise it compiles to nothing.
					return ResourceStrings.MC();
				}
				return null;
			}
			else
			{
				if (A<ScheduleProperty>(scheduleName, PropertyInstance.PropertyFlags.fbF))
				{
					return null;
				}
				var scheduleType = ((ScheduleProperty)Bv()).TypeOfSchedule;
				FacilityModel facility = HXm;
				if (facility != null)
				{
					Experimentation.WorkSchedule workSchedule = SequenceHelper.A<Experimentation.WorkSchedule>(facility.GetEnvironment().GetWorkSchedules()).FirstOrDefault(candidate => NameComparer.a(scheduleName, candidate.Name));

					// A table schedule with exactly this name wins, and the work schedule matched
					// through NameComparer is used only when no table schedule matches.
					WorkSchedule schedule = ((WorkSchedule)SequenceHelper.A<Experimentation.TableSchedule>(facility.GetEnvironment().GetTableSchedules()).FirstOrDefault(candidate => candidate.Name == scheduleName)) ?? workSchedule;
					// Resolution succeeds only when the definition's schedule type is the default
					// value, so any other type returns the error below even if a schedule was
					// found.
					if ((scheduleType == default(ScheduleType)) && schedule != null)
					{
						resolvedSchedule = schedule;
						return null;
					}
					return ResourceStrings.ES();
				}
				else
				{
					// Reached when the row has no facility to search.
					return ResourceStrings.Er();
				}
			}
		}

		public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions)
		{
			return new PropertyGridItem(Bv().Name, Bv().GetCategory(definitions), HXJ, b(definitions), global::Dorvetec.PropertyGridFeel.editlist, Bv().GetDisplayName(definitions), Bv().GetDescription(definitions, false), new ReferencePropertyItem<string>(this, GetValueText, SetValueText, null, GetCandidatePropertyReferences));
		}

		public override string StringValue
		{
			get
			{
				if (resolvedSchedule != null)
				{
					return resolvedSchedule.GetName();
				}
				return HXJ;
			}
			set
			{
				HXJ = value;
			}
		}

		public override void UpdateForParentObjectWorkScheduleChange(WorkSchedule workSchedule, ChangeKind kind)
		{
			// A change of kind vkl to the schedule this value resolved to calls I(null) and skips
			// the base handling.
			if ((workSchedule == resolvedSchedule) && (kind == ChangeKind.vkl))
			{
				I(null);
				return;
			}
			base.UpdateForParentObjectWorkScheduleChange(workSchedule, kind);
		}

		private string GetValueText()
		{
			return HXJ;
		}

		private void SetValueText(string value)
		{
			HXJ = value;
		}
	}
}
