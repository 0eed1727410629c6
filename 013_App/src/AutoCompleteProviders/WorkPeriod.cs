using System;
using System.Collections.Generic;
using System.Xml;

using Parsing;
using AddInContexts;

using PropertyGrid;

using GalteZa;

using App.Experimentation;
using App.Model;
using App.Facility;

namespace AutoCompleteProviders
{
	//====================================================================================================
	/// <summary>
	/// A period of work within a day pattern: from Start to End it works at Value. Start and End are
	/// offsets from the start of the pattern's day.
	/// </summary>
	//====================================================================================================
	internal class WorkPeriod : IWorkPeriod, IGridObject
	{
		//================================================================================================
		public WorkPeriod(FacilityModel	module)
		{
			mModule = module;
		}

		//================================================================================================
		public TimeSpan Start
		{
			get { return mStart; }
			set { mStart = value; }
		}

		//================================================================================================
		public TimeSpan End
		{
			get { return mEnd; }
			set { mEnd = value; }
		}

		//================================================================================================
		public double Value
		{
			get { return mValue; }
			set { mValue = value; }
		}

		//================================================================================================
		public string Description
		{
			get { return mDescription; }
			set { mDescription = value; }
		}

		//================================================================================================
		/// <summary>
		/// The start as an offset from the first day of a cycle; its Days tell which day it falls on.
		/// </summary>
		public TimeSpan StartOffset => mStart;

		//================================================================================================
		public bool IsOwnedBy(FacilityModel	module)
		{
			// Checks instance identity, so an equal but different model is not the owner.
			return object.ReferenceEquals(module, mModule);
		}

		//================================================================================================
		/// <summary>
		/// Moves the period back by the whole days of its start, so that its start lies within the
		/// first day.
		/// </summary>
		internal void NormalizeToDay()
		{
			TimeSpan days = TimeSpan.FromDays(mStart.Days);
			mStart -= days;
			mEnd -= days;
		}

		//================================================================================================
		/// <summary>
		/// Ends this period at the midnight that follows its start, and returns the rest of it as one
		/// period for each later day it runs into. A period within one day returns none.
		/// </summary>
		internal IEnumerable<WorkPeriod> SplitAcrossDays()
		{
			List<WorkPeriod> pieces = new List<WorkPeriod>();
			TimeSpan end = mEnd;
			TimeSpan midnight = TimeSpan.FromDays(mStart.Days + 1);
			if (end <= midnight)
				return pieces;

			mEnd = midnight;
			while (midnight < end)
			{
				TimeSpan nextMidnight = midnight + TimeSpan.FromDays(1);
				WorkPeriod piece = new WorkPeriod(mModule);
				piece.mStart = midnight;
				piece.mEnd = (end < nextMidnight) ? end : nextMidnight;
				piece.mValue = mValue;
				piece.mDescription = mDescription;
				pieces.Add(piece);
				midnight = nextMidnight;
			}
			return pieces;
		}

		//================================================================================================
		/// <summary>
		/// The listeners this period tells of a change to its parent object; a period holds none of
		/// its own.
		/// </summary>
		internal IEnumerable<IParentObjectListener> GetParentObjectListeners()
		{
			return Array.Empty<IParentObjectListener>();
		}

		#region IGridObject

		//============================================================================================
		string IGridObject.GetGridObjectClassName()
		{
			return (mGridHost != null)
					? mGridHost.GetGridObjectClassName()
					: "[WorkPeriod]";
		}

		//============================================================================================
		string IGridObject.GetGridObjectDescription()
		{
			return mDescription;
		}

		//============================================================================================
		string IGridObject.GetGridObjectInstanceName()
		{
			return (mGridHost != null)
					? mGridHost.GetGridObjectInstanceName()
					: null;
		}

		//============================================================================================
		GridItemList IGridObject.GetGridPropertyItemList(
			GridItemList				propertyItems,
			PropertyGridContext	    customPropertyUI
			)
		{
			return propertyItems;
		}

		#endregion

		#region Serialization

		//============================================================================================
		/// <summary>
		/// Reads a period of a legacy cycle: Start, End, Value and Description, in that order.
		/// </summary>
		/// <returns>Null if the reader was not on a Period start element.</returns>
		internal static WorkPeriod ReadXml(
			XmlReader		reader,
			LoadContext		filesDict,
			FacilityModel	module,
			WorkSchedule	gridHost
			)
		{
			if (reader.Name != "Period")
				return null;

			WorkPeriod result = new WorkPeriod(module);
			result.mGridHost = gridHost;
			XmlHelper.ReadElement(reader, "Period",
					elementReader =>
					{
						XmlHelper.ReadAttribute(reader, "Start", (TimeSpan start) => { result.mStart = start; });
						XmlHelper.ReadAttribute(reader, "End", (TimeSpan end) => { result.mEnd = end; });
						XmlHelper.ReadElement(reader, "Value", (double value) => { result.mValue = value; });
						XmlHelper.ReadElement(reader, "Description", (string description) => { result.mDescription = description; });
					},
					null
			);
			return result;
		}

		#endregion

		#region Fields

		private readonly FacilityModel	mModule;
		private IGridObject				mGridHost;
		private TimeSpan				mStart;
		private TimeSpan				mEnd;
		private double					mValue;
		private string					mDescription;

		#endregion
	}
}
