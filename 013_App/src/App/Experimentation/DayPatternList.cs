using System.ComponentModel;
using System.Xml;
using AddInContexts;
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
		/// <summary>
		/// The days are written in order inside one DayPatterns element, each as a Day element
		/// naming its pattern.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("DayPatterns");
			foreach (DayPatternEntry entry in this)
			{
				writer.WriteStartElement("Day");
				XmlHelper.WriteString(writer, "DayPattern", entry.DayPatternName);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		//================================================================================================
		/// <summary>
		/// True when the reader was on the DayPatterns element: each Day read names the pattern of
		/// the next day of the cycle, whose length the schedule has set before; days beyond it are
		/// dropped.
		/// </summary>
		internal bool ReadXml(XmlReader reader, LoadContext errors, FacilityModel model)
		{
			int day = 0;
			return XmlHelper.ReadElement(reader, "DayPatterns", null, delegate
			{
				return XmlHelper.ReadElement(reader, "Day", delegate
				{
					string patternName = null;
					XmlHelper.ReadElement(reader, "DayPattern", (string value) => patternName = value);
					if (day < Count)
					{
						DayPatternEntry entry = new DayPatternEntry(model, null);
						entry.SetDayPatternName(patternName);
						this[day] = entry;
					}
					day++;
				}, null);
			});
		}

		//================================================================================================
		private readonly FacilityModel mModel;
	}
}
