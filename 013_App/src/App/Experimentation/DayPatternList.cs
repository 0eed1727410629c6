using System.ComponentModel;
using App.Facility;
using Parsing;

namespace App.Experimentation
{
	//====================================================================================================
	/// <summary>
	/// The days of a work schedule's cycle, one entry per day, each naming the day pattern it follows.
	/// </summary>
	//====================================================================================================
	internal class DayPatternList : BindingList<DayPatternEntry>
	{
		//================================================================================================
		internal DayPatternList(FacilityModel model)
		{
			mModel = model;
		}

		//================================================================================================
		/// <summary>
		/// A day added to the cycle starts without a pattern.
		/// </summary>
		protected override object AddNewCore()
		{
			DayPatternEntry entry = new DayPatternEntry(mModel, null);
			Add(entry);
			return entry;
		}

		//================================================================================================
		private readonly FacilityModel mModel;
	}
}
