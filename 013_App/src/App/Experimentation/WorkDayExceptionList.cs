using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using AddInContexts;
using App.Facility;
using AutoCompleteProviders;
using GalteZa;

namespace App.Experimentation
{
	//====================================================================================================
	/// <summary>
	/// The single days of a work schedule that follow another day pattern than the cycle gives them.
	/// Every change is reported to the schedule, which tells its model.
	/// </summary>
	//====================================================================================================
	internal class WorkDayExceptionList : BindingList<WorkDayException>, IWorkDayExceptions
	{
		//================================================================================================
		internal WorkDayExceptionList(FacilityModel model, WorkSchedule schedule)
		{
			mModel = model;
			mSchedule = schedule;
		}

		//================================================================================================
		/// <summary>
		/// A new exception is shown in the grid under its schedule.
		/// </summary>
		protected override object AddNewCore()
		{
			WorkDayException exception = new WorkDayException(mModel, mSchedule);
			Add(exception);
			return exception;
		}

		//================================================================================================
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			base.OnListChanged(e);
			mSchedule?.MarkDayExceptionsChanged(this);
		}

		//================================================================================================
		/// <summary>
		/// Each exception writes its own element inside the schedule's.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			foreach (WorkDayException exception in this)
			{
				exception.WriteXml(writer);
			}
		}

		//================================================================================================
		/// <summary>
		/// True when the reader was on an exception's element: the exception read is added.
		/// </summary>
		internal bool ReadXml(XmlReader reader, LoadContext errors, FacilityModel model, WorkSchedule schedule)
		{
			WorkDayException exception = WorkDayException.Read(reader, errors, model, schedule);
			if (exception == null)
			{
				return false;
			}
			Add(exception);
			return true;
		}

		//================================================================================================
		// GalteZa.IWorkDayExceptions implementation
		IWorkDayException IDorvetecCollection<IWorkDayException>.this[int index] => this[index];

		IEnumerator<IWorkDayException> IEnumerable<IWorkDayException>.GetEnumerator()
		{
			foreach (WorkDayException exception in this)
			{
				yield return exception;
			}
		}

		//================================================================================================
		private readonly FacilityModel mModel;

		private readonly WorkSchedule mSchedule;
	}
}
