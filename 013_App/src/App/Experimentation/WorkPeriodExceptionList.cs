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
	/// The periods of a work schedule whose value and cost multiplier replace those the day patterns
	/// give. Every change is reported to the schedule, which tells its model.
	/// </summary>
	//====================================================================================================
	internal class WorkPeriodExceptionList : BindingList<WorkPeriodException>, IWorkPeriodExceptions
	{
		//================================================================================================
		internal WorkPeriodExceptionList(FacilityModel model, WorkSchedule schedule)
		{
			mModel = model;
			mSchedule = schedule;
		}

		//================================================================================================
		/// <summary>
		/// A new exception is shown in the grid under its schedule; its start and end are set apart,
		/// as a read exception's are.
		/// </summary>
		protected override object AddNewCore()
		{
			WorkPeriodException exception = new WorkPeriodException(mModel, mSchedule, true);
			Add(exception);
			return exception;
		}

		//================================================================================================
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			base.OnListChanged(e);
			mSchedule?.MarkPeriodExceptionsChanged(this);
		}

		//================================================================================================
		/// <summary>
		/// Each exception writes its own element inside the schedule's.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			foreach (WorkPeriodException exception in this)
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
			WorkPeriodException exception = WorkPeriodException.ParseFromXml(reader, errors, model, schedule);
			if (exception == null)
			{
				return false;
			}
			Add(exception);
			return true;
		}

		//================================================================================================
		// GalteZa.IWorkPeriodExceptions implementation
		IWorkPeriodException IDorvetecCollection<IWorkPeriodException>.this[int index] => this[index];

		IEnumerator<IWorkPeriodException> IEnumerable<IWorkPeriodException>.GetEnumerator()
		{
			foreach (WorkPeriodException exception in this)
			{
				yield return exception;
			}
		}

		//================================================================================================
		private readonly FacilityModel mModel;

		private readonly WorkSchedule mSchedule;
	}
}
