using App.Facility;

using AutoCompleteProviders;

using GalteZa;

namespace Parsing
{
	//====================================================================================================
	/// <summary>
	/// The schedules of a model: its day patterns, its work schedules and its table schedules, each
	/// list bound to the model.
	/// </summary>
	//====================================================================================================
	internal class ModelSchedules
	{
		//================================================================================================
		internal ModelSchedules(FacilityModel module)
		{
			mDayPatterns = new DayPatternCollection(module);
			mWorkSchedules = new WorkScheduleCollection(module);
			mTableSchedules = new TableScheduleList(module);
		}

		//================================================================================================
		internal DayPatternCollection GetDayPatterns()
		{
			return mDayPatterns;
		}

		//================================================================================================
		internal WorkScheduleCollection GetWorkSchedules()
		{
			return mWorkSchedules;
		}

		//================================================================================================
		internal TableScheduleList GetTableSchedules()
		{
			return mTableSchedules;
		}

		//================================================================================================
		// GetSchedules is the table schedules under the name other callers use.

		internal TableScheduleList GetSchedules() => GetTableSchedules();

		//================================================================================================
		// The lists as the add-in interfaces (IModel.DayPatterns and IModel.WorkSchedules) see them.
		internal IDayPatterns DayPatterns() => mDayPatterns;

		internal IWorkSchedules WorkSchedules() => mWorkSchedules;

		//================================================================================================
		private readonly DayPatternCollection mDayPatterns;
		private readonly WorkScheduleCollection mWorkSchedules;
		private readonly TableScheduleList mTableSchedules;
	}
}
