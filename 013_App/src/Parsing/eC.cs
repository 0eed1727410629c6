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
	internal class eC
	{
		//================================================================================================
		internal eC(FacilityModel module)
		{
			mDayPatterns = new eg(module);
			mWorkSchedules = new WorkScheduleCollection(module);
			mTableSchedules = new TableScheduleList(module);
		}

		//================================================================================================
		internal eg GetDayPatterns()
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
		// The short names and GetSchedules are the same three lists under the names other callers use.
		internal eg a() => GetDayPatterns();

		internal WorkScheduleCollection A() => GetWorkSchedules();

		internal TableScheduleList B() => GetTableSchedules();

		internal TableScheduleList GetSchedules() => GetTableSchedules();

		//================================================================================================
		// The lists as the add-in interfaces (IModel.DayPatterns and IModel.WorkSchedules) see them.
		internal IDayPatterns DayPatterns() => mDayPatterns;

		internal IWorkSchedules WorkSchedules() => mWorkSchedules;

		//================================================================================================
		private readonly eg mDayPatterns;
		private readonly WorkScheduleCollection mWorkSchedules;
		private readonly TableScheduleList mTableSchedules;
	}
}
