using System.Collections.Generic;
using System.Collections.ObjectModel;

using App.Facility;

using GalteZa;

namespace AutoCompleteProviders
{
    /// <summary>
    /// A day pattern of a model's work schedules: a named day (the periods of work in it) that
    /// schedules repeat. Expressions and schedules name it.
    /// </summary>
    internal class DayPattern2 : IDayPattern, PropertyGrid.IGridObject
    {
        public DayPattern2(string name)
        {
            Name = name ?? string.Empty;
        }

        public DayPattern2(FacilityModel module, string name)
            : this(name)
        {
            mModule = module;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The periods of work in the day, in order.
        /// </summary>
        public WorkPeriodList WorkPeriods { get; } = new WorkPeriodList();

        IWorkPeriods IDayPattern.WorkPeriods => WorkPeriods;

        /// <summary>
        /// Whether the pattern's work periods are well formed: each ends after it starts, and none
        /// starts before the one before it (in order) has ended.
        /// </summary>
        public bool IsValid
        {
            get
            {
                for (int i = 0; i < WorkPeriods.Count; i++)
                {
                    if (WorkPeriods[i].End <= WorkPeriods[i].Start)
                        return false;
                    if (i > 0 && WorkPeriods[i].Start < WorkPeriods[i - 1].End)
                        return false;
                }
                return true;
            }
        }

        public bool IsOwnedBy(FacilityModel module)
        {
            // Checks instance identity, so an equal but different model is not the owner.
            return object.ReferenceEquals(module, mModule);
        }

        public override string ToString() => Name;

        // The property grid shows a pattern under its name and description, with the items it is given.
        string PropertyGrid.IGridObject.GetGridObjectClassName() => "[DayPattern]";

        string PropertyGrid.IGridObject.GetGridObjectDescription() => Description;

        string PropertyGrid.IGridObject.GetGridObjectInstanceName() => Name;

        PropertyGrid.GridItemList PropertyGrid.IGridObject.GetGridPropertyItemList(PropertyGrid.GridItemList initialList, App.Model.PropertyGridContext propertyBagDefinition) => initialList;

        private readonly FacilityModel mModule;

        /// <summary>
        /// The work periods of a day pattern, as the pattern's own type and as the add-in interface sees them.
        /// </summary>
        internal class WorkPeriodList : Collection<WorkPeriod>, IWorkPeriods
        {
            IWorkPeriod IDorvetecCollection<IWorkPeriod>.this[int index] => this[index];

            IEnumerator<IWorkPeriod> IEnumerable<IWorkPeriod>.GetEnumerator()
            {
                foreach (WorkPeriod period in this)
                    yield return period;
            }
        }
    }
}
