using System.ComponentModel;

using App.Facility;

using AddInContexts;

using AutoCompleteProviders;

namespace Parsing
{
	//====================================================================================================
	/// <summary>
	/// One day's reference to a day pattern of a model, held by a work schedule for each day of its
	/// cycle and by a work day exception: the pattern's name as typed, and the pattern of the model
	/// that the name resolves to.
	/// </summary>
	//====================================================================================================
	internal class DayPatternEntry : INotifyPropertyChanged
	{
		//================================================================================================
		internal DayPatternEntry(FacilityModel module, DayPattern2 pattern)
		{
			mModel = module;
			mDayPattern = pattern;
			mDayPatternName = pattern?.Name;
		}

		//================================================================================================
		public event PropertyChangedEventHandler PropertyChanged;

		//================================================================================================
		/// <summary>
		/// Setting the name, even to the name it already holds, resolves the pattern again from the
		/// model's day patterns; a name that no pattern has leaves the entry without a pattern.
		/// </summary>
		public string DayPatternName
		{
			get { return mDayPatternName; }
			set { SetDayPatternName(value); }
		}

		//================================================================================================
		/// <summary>
		/// Sets the name and resolves the pattern; true, and DayPatternName raised as changed, when
		/// the name is not the one held before.
		/// </summary>
		internal bool SetDayPatternName(string name)
		{
			bool changed = mDayPatternName != name;
			mDayPatternName = name;
			mDayPattern = (mModel != null && !string.IsNullOrWhiteSpace(name))
							? mModel.GetEnvironment().GetDayPatterns()[name]
							: null;
			if (changed)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DayPatternName"));
			}
			return changed;
		}

		//================================================================================================
		/// <summary>
		/// The pattern the name resolved to; setting it takes the pattern's name as the entry's name.
		/// </summary>
		public DayPattern2 DayPattern
		{
			get { return mDayPattern; }
			set
			{
				mDayPattern = value;
				mDayPatternName = value?.Name;
			}
		}

		//================================================================================================
		internal FacilityModel GetModel()
		{
			return mModel;
		}

		//================================================================================================
		/// <summary>
		/// The error of a name that no day pattern of the model has; null for an empty name or a
		/// resolved one.
		/// </summary>
		internal string GetDayPatternError()
		{
			if (mDayPattern == null && !string.IsNullOrWhiteSpace(mDayPatternName))
			{
				return string.Format(ResourceStrings.UnknownName(), mDayPatternName);
			}

			return null;
		}

		//================================================================================================
		internal string GetError() => GetDayPatternError();

		//================================================================================================
		/// <summary>
		/// Copies the name and pattern straight across, so the copy raises no change.
		/// </summary>
		internal void CopyTo(DayPatternEntry clone)
		{
			clone.mDayPatternName = mDayPatternName;
			clone.mDayPattern = mDayPattern;
		}

		//================================================================================================
		private readonly FacilityModel mModel;
		private string mDayPatternName;
		private DayPattern2 mDayPattern;
	}
}
