/*
 * Holds one dated exception to a workday schedule: the calendar day, a free-text description and a
 * day pattern entry that carries the pattern name, the pattern object and the link to the facility
 * model. Public setters raise PropertyChanged and mark the model as modified. A change to the
 * pattern name also forwards a rename notice to the model, and which notice it sends depends on
 * the validation text from the IDataErrorInfo indexer. The property grid shows only the pattern
 * name row. WriteXml and ReadXml store the three values under a DayException element, and ReadXml
 * applies each value through the same setters that user edits go through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;

using Parsing;
using AddInContexts;

using PropertyGrid;

using App.Expressions2;

using GalteZa;

using Dorvetec;
using Dorvetec.Containers;

using Csv;

using ValueProviders;

using App.Model;

using App.Facility;

namespace AutoCompleteProviders
{
	//====================================================================================================
	/// <summary>
	/// Represents a day-of-week exception in a workday schedule.
	/// </summary>
	//====================================================================================================
	internal class WorkDayException : IWorkDayException, INotifyPropertyChanged, IGridObject, IOwnershipCheck, IDataErrorInfo
	{
		//================================================================================================
		public WorkDayException(FacilityModel	module, IGridObject parent)
		{
			// The entry takes the model and a null second argument. Every later model lookup in
			// this class goes through mValues.GetModel() and not through the module parameter.
			mValues = new DayPatternEntry(module, null);
			// The parent becomes the grid host that supplies the class name and instance name
			// shown by the grid.
			mGridHost = parent;

			// Strip any Time from Date.
			Date = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
		}

		//================================================================================================
		[Obfuscation(Exclude = true)]
		[SpecialEditor(VisitStage.DateEditor)]
		public DateTime Date
		{
			get { return mDate; }
			set
			{
				// Strip any Time from Date.
				mDate = value.Date;
				// value.Date drops the time of day but keeps the incoming Kind, so a value at
				// 14:30 is stored as 00:00 of the same day. There is no equality check, so every
				// assignment raises the event and marks the model as modified, including the one
				// made by the constructor.
				OnPropertyChanged("Date");
			}
		}

		//================================================================================================
		[Obfuscation(Exclude = true)]
		[SpecialEditor(VisitStage.Member0)]
		public string DayPatternName
		{
			get { return mValues.DayPatternName; }
			set
			{
				// OnPropertyChanged runs only when SetDayPatternName returns true. The true flag
				// tells it to forward a rename notice chosen by the validation result.
				if(mValues.SetDayPatternName(value))
				{
					OnPropertyChanged("DayPatternName", true);
				}
			}
		}

		//================================================================================================
		[Browsable(false)]
		public DayPattern2 Pattern
		{
			get { return mValues.DayPattern; }
			// This setter writes straight to the entry and skips OnPropertyChanged, so no event is
			// raised and no model update is made.
			internal set { mValues.DayPattern = value; }
		}

		//================================================================================================
		[Obfuscation(Exclude = true)]
		public string Description
		{
			get { return mDescription; }
			set
			{
				// As with Date, any assignment raises the event and marks the model as modified,
				// even when the text is unchanged.
				mDescription = value;
				this.OnPropertyChanged("Description");
			}
		}

		//================================================================================================
		internal void CopyTo(WorkDayException	clone)
		{
			// Assigning the fields directly skips the clone's setters, so the clone raises no
			// events and does not touch its model while it is filled. The entry copies its own
			// pattern data.
			clone.mDate			= mDate;
			clone.mDescription	= mDescription;
			mValues.CopyTo(clone.mValues);
		}

		#region Interface Implementations

		//============================================================================================
		// Required for our internal IWorkDayException interface.
#pragma warning disable SIMIORULES_LAYOUT
		GalteZa.IDayPattern GalteZa.IWorkDayException.DayPattern { get => Pattern; set => Pattern = value as DayPattern2; }

		//============================================================================================
		// IGridObject
		string IGridObject.GetGridObjectClassName()
		{
			// With no host, the grid shows the fixed label.
			return (mGridHost != null)
					? mGridHost.GetGridObjectClassName()
					: "[WorkDayException]";
		}

		//============================================================================================
		// IGridObject
		string IGridObject.GetGridObjectDescription()
		{
			return null;
		}

		//============================================================================================
		// IGridObject
		string IGridObject.GetGridObjectInstanceName()
		{
			// The instance name comes from the host only, so with no host it is null.
			return (mGridHost != null)
					? mGridHost.GetGridObjectInstanceName()
					: null;
		}

		//============================================================================================
		// IGridObject
		GridItemList IGridObject.GetGridPropertyItemList(
			GridItemList				propertyItems,
			PropertyGridContext	    customPropertyUI
			)
		{
			// The current name is passed as the initial value. The two delegates let the grid read
			// the name and its error text again later, so the row can follow changes made after
			// the list was built.
			propertyItems.Add(
				new PropertyGridItem(
						"DayPatternName",
						string.Empty,
						DayPatternName,
						null,
#pragma warning disable SIMIORULES_NAMING
						PropertyGridFeel.none,
#pragma warning restore SIMIORULES_NAMING
						"DayPatternName",
						null,
						new GridPropertyBase<string>(
								GetDayPatternNameValue,
								null,
								null,
								null,
								GetDayPatternErrorText
						)
				)
			);

			return propertyItems;
		}

		//============================================================================================
		public bool IsOwnedBy(PropertyGridContext	module)
		{
			// Ownership holds only when the given context is the same instance as the model held
			// by the entry.
			return object.ReferenceEquals(module, mValues.GetModel());
		}

		//============================================================================================
		private void OnPropertyChanged(
			string	propertyName,
			bool	checkDayPatternData = false
			)
		{
			// Subscribers are told first, then the model is marked as modified, and only then is a
			// rename forwarded. Any handler therefore sees the new value before the model reacts.
			if (mPropertyChanged != null)
			{
				mPropertyChanged(
						this,
						new PropertyChangedEventArgs(propertyName)
				);
			}

			if (mValues.GetModel() != null)
			{
				mValues.GetModel().Update(FacilityModel.ChangeKind.Modified);
			}

			if(checkDayPatternData)
			{
				// A null or whitespace error text means the name passed validation, and the model
				// gets the Notify variant. Any other text sends ForwardElementRenamed.
				if(String.IsNullOrWhiteSpace(this[propertyName]))
				{
					mValues.GetModel().ForwardElementRenamedNotify(this, propertyName);
				}
				else
				{
					mValues.GetModel().ForwardElementRenamed(this, propertyName);
				}
			}
		}

		#region INotifyPropertyChanged Interface

		//============================================================================================
		// INotifyPropertyChanged
		public event PropertyChangedEventHandler	PropertyChanged
		{
			add
			{
				// The handler is combined without a lock: read the delegate, build the combined
				// one, then swap it in only if the field still holds what was read. If another
				// thread changed it in between, the loop retries with the newer value.
				PropertyChangedEventHandler orig;
				PropertyChangedEventHandler temp = mPropertyChanged;
				do
				{
					orig = temp;
					PropertyChangedEventHandler combined =
						(PropertyChangedEventHandler)
						System.Delegate.Combine(orig, value);
					
					temp = System.Threading.Interlocked.CompareExchange(
																ref mPropertyChanged,
																combined,
																orig
					);
				}
				while (temp != orig);
			}
			remove
			{
				// The same compare-and-swap retry as in add, using Delegate.Remove in place of
				// Combine.
				PropertyChangedEventHandler orig;
				PropertyChangedEventHandler temp = mPropertyChanged;
				do
				{
					orig = temp;
					PropertyChangedEventHandler removed =
						(PropertyChangedEventHandler)
						System.Delegate.Remove(orig, value);
					
					temp = System.Threading.Interlocked.CompareExchange(
																ref mPropertyChanged,
																removed,
																orig
					);
				}
				while (temp != orig);
			}
		}

		#endregion

		#region IDataErrorInfo Interface

		//============================================================================================
		// IDataErrorInfo
		[Browsable(false)]
		public string Error => null;

		//============================================================================================
		// IDataErrorInfo
		public string this[string propertyName]
		{
			get
			{
				// Only the pattern name has a validation message. Every other property name gives
				// null, which callers read as no error.
				if (NameComparer.AreEqual(propertyName, "DayPatternName"))
				{
					return mValues.GetDayPatternError();
				}

				return null;
			}
		}

		#endregion

		#endregion

		#region Serialization

		//============================================================================================
		/// <summary>
		/// Writes this definition to the supplied XmlWriter.
		/// </summary>
		internal void WriteXml(XmlWriter	writer)
		{
			// The element names written here are the same names ReadXml and Read look for.
			writer.WriteStartElement("DayException");

			XmlHelper.WriteElement(writer, "Date",			Date.Date);
			XmlHelper.WriteString(writer, "DayPattern",	DayPatternName);
			XmlHelper.WriteString(writer, "Description",	Description);

			writer.WriteEndElement();
		}

		//============================================================================================
		/// <summary>
		/// Reads this day exception from the supplied XmlReader.
		/// </summary>
		internal void ReadXml(XmlReader reader, LoadContext filesDict)
		{
			// filesDict is not used while reading. Each child goes through its public setter, so a
			// loaded pattern name is checked and forwarded as a rename just as a grid edit would
			// be.
			XmlHelper.ReadElement(reader, "DayException",
					elementReader =>
					{
						XmlHelper.ReadElement(reader, "Date",
								(DateTime date) =>
								{
									Date = date.Date;
								}
						);

						XmlHelper.ReadElement(reader, "DayPattern",
								(string patternName) =>
								{
									this.DayPatternName = patternName;
								}
						);

						XmlHelper.ReadElement(reader, "Description",
								(string description) =>
								{
									Description = description;
								}
						);
					},
					null
			);
		}

		//============================================================================================
		/// <returns>Null if the reader was not on a DayException start element.</returns>
		internal static WorkDayException Read(
			XmlReader	reader,
			LoadContext		filesDict,
			FacilityModel	module,
			IGridObject		gridHost
			)
		{
			// The reader must already sit on the DayException element, because only its Name is
			// checked. For any other element, nothing is consumed and null is returned.
			if (reader.Name == "DayException")
			{
				WorkDayException result = new WorkDayException(module, gridHost);
				result.ReadXml(reader, filesDict);

				return result;
			}

			return null;
		}

		#endregion

		//================================================================================================
		private string GetDayPatternNameValue()			=> DayPatternName;
		//================================================================================================
		private string GetDayPatternErrorText()			=> mValues.GetDayPatternError();

		#region Fields

		//============================================================================================
		private DateTime						mDate;
		//============================================================================================
		private DayPatternEntry					mValues;
		//============================================================================================
		private string							mDescription;
		//============================================================================================
		private IGridObject							mGridHost;
		//============================================================================================
		private PropertyChangedEventHandler		mPropertyChanged;

		#endregion
	}
}
