/*
 * Captures one gantt view's layout (time window, filtered-item flag, column layouts and row
 * states) and saves it to its own archive entry. The main project XML gets only a FileRef pointing
 * at that entry. WriteViewStateEntry writes the entry and the FileRef, and ReadViewStateFile
 * follows a FileRef back to the entry to fill this instance. Reading needs the same state name
 * used when writing, because that name is the entry's root element. Subclasses extend the format
 * through WriteToXmlCore and ReadFromXmlCore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Interop;
using App.ViewStates;
using Parsing;

namespace App.ListViews;

internal class GanttViewState
{
	public List<ColumnLayout> columns = new();
	private string modelName;
	private bool expanded;
	private DateTime startTime;
	private DateTime stopTime;
	private bool showFilteredOutItems;

	private string stateName;

	public List<GanttRowState> rows = new();
	/// <summary>
	/// The tag becomes both part of the archive entry path and the root element name of the entry,
	/// so a reading instance must be built with the same tag.
	/// </summary>
	public GanttViewState(string tag, ScheduleGridBase gantt, ExperimentRunner obj)
	{
		SetStateName(tag);
		SetModelName(obj.Name);
		SetShowFilteredOutItems(gantt.IsEnabled);
	}

	public string ModelName() { return modelName; }

	public string StateName()
	{
		return stateName;
	}

	private void SetStateName(string value) { stateName = value; }

	public bool IsExpanded()
	{
		return expanded;
	}

	public void SetExpanded(bool value) { expanded = value; }

	public DateTime StartTime()
	{
		return startTime;
	}

	public void SetStartTime(DateTime value) { startTime = value; }

	public DateTime StopTime()
	{
		return stopTime;
	}

	public void SetStopTime(DateTime value) { stopTime = value; }

	public bool ShowFilteredOutItems()
	{
		return showFilteredOutItems;
	}

	public void SetShowFilteredOutItems(bool value) { showFilteredOutItems = value; }

	private void SetModelName(string value) { modelName = value; }

	/// <summary>
	/// A state with only start and stop times counts as empty. For example, zero columns, zero rows
	/// and a false filtered flag give false, and GanttControllerBase then writes nothing.
	/// </summary>
	public virtual bool HasData => columns.Count > 0 || rows.Count > 0 || this.ShowFilteredOutItems();

	internal void WriteViewStateEntry(XmlWriter writer, XmlWriteContext context)
	{
		// Model "M" and state "S" give the entry path Data\ViewState\M_S.xml. The same names
		// therefore overwrite or collide.
		var entry = context
			.GetArchive()
			.CreateEntry(string.Format("Data\\ViewState\\{0}_{1}.xml", ModelName(), StateName()));

		//store each in a separate view state file
		using (Stream stream = entry.OpenWriteStream())
		{
			using (StreamWriter textWriter = new StreamWriter(stream))
			{
				using (XmlWriter internalWriter = XmlWriter.Create((TextWriter)textWriter, XmlSettings.DocumentWriterSettings))
				{
					// A new context is used for this entry's header, separate from the outer
					// context passed in.
					var fileContext = new XmlWriteContext();

					internalWriter.WriteStartDocument();
					internalWriter.WriteStartElement(StateName(), "http://www.dorvetec.com/projects/v1");
					internalWriter.WriteAttributeString("Model", ModelName());
					fileContext.WriteHeader(internalWriter);
					internalWriter.WriteStartElement("Gantt");
					WriteToXmlCore(internalWriter);
					internalWriter.WriteEndElement();
					internalWriter.WriteEndElement();
					internalWriter.Flush();
				}
			}
		}

		//store a FileRef to find and read this in when restoring the views
		writer.WriteStartElement("FileRef");
		// The read side opens the archive stream by exactly this name.
		XmlHelper.WriteAttribute(writer, "Name", entry.Name);
		writer.WriteEndElement();
	}

	protected virtual void WriteToXmlCore(XmlWriter writer)
	{
		//This is just the generic values for all Gantt charts
		XmlHelper.WriteValue(writer, "StartTime", this.StartTime());
		XmlHelper.WriteValue(writer, "StopTime", this.StopTime());
		XmlHelper.WriteValue(writer, "ShowFilteredOutItems", this.ShowFilteredOutItems());

		// The expanded flag is stored only inside Columns, so it is not saved when there are no
		// columns.
		if (columns.Count > 0)
		{
			writer.WriteStartElement("Columns");
			XmlHelper.WriteValue(writer, "Expanded", this.IsExpanded());
			columns.ForEach(column => column.WriteXml(writer, false));
			writer.WriteEndElement();
		}

		if (rows.Count > 0)
		{
			writer.WriteStartElement("Rows");
			rows.ForEach(row => row.WriteRow(writer));
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Follows a FileRef to its archive entry. A missing stream reads nothing, and a parse
	/// exception becomes a load warning instead of propagating, so partly filled columns or rows
	/// may remain after a failure.
	/// </summary>
	internal bool ReadViewStateFile(XmlReader content, LoadContext vars)
	{
		return XmlHelper.ReadElement(content, "FileRef", fileRef =>
		{
			var name = fileRef.GetAttribute("Name");

			using (Stream stream = vars.GetArchive().OpenReadStream(name))
			{
				if ((stream != null))
				{
					try
					{
						using (StreamReader sR = new StreamReader(stream))
						{
							using (XmlReader rd = XmlReader.Create((TextReader)sR, XmlSettings.ReaderSettings))
							{
								rd.MoveToContent();
								// The root element must be named StateName(), and the Gantt
								// element sits inside it.
								XmlHelper.ReadElement(rd, StateName(), null, ReadGanttElement);
							}
						}
						return;
					}
					catch (Exception ex)
					{
						vars.AddWarning(string.Format("Exception while loading: {0}, Message: {1}", name, ex.Message), null);
					}
				}
			}
		}, null);
	}

	private bool ReadGanttElement(XmlReader content)
	{
		return XmlHelper.ReadElement(content, "Gantt", ReadGanttProperties, ReadFromXmlCore);
	}

	private void ReadGanttProperties(XmlReader content)
	{
		//store the generic stuff
		XmlHelper.ReadValue(content, "StartTime", SetStartTime);
		XmlHelper.ReadValue(content, "StopTime", SetStopTime);
		XmlHelper.ReadValue(content, "ShowFilteredOutItems", SetShowFilteredOutItems);
	}

	/// <summary>
	/// Handles one child of Gantt per call. A Columns element fills the column list, a Rows element
	/// fills the row list, and anything else returns false.
	/// </summary>
	protected virtual bool ReadFromXmlCore(XmlReader content)
	{
		//read in the header
		if (XmlHelper.ReadElement(content, "Columns", ReadColumnsHeader, ReadColumn))
		{
			return true;
		}

		if (XmlHelper.ReadElement(content, "Rows", null, ReadRow))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Writes nothing for visible items. On the first hidden item it opens RowVisibility and sets
	/// the flag. Each hidden item then adds an attribute named by its tag. The method never closes
	/// the element, so the caller must end it when the flag comes back true. For example, values
	/// true, false, false for A, B, C give one element with attributes B and C.
	/// </summary>
	protected void WriteRowVisibility(XmlWriter writer, bool b, string tag, ref bool isRowVisibilityStarted)
	{
		//if not visible
		if (!b)
		{
			//only run this once
			if (!isRowVisibilityStarted)
			{
				writer.WriteStartElement("RowVisibility");

				isRowVisibilityStarted = true;
			}

			XmlHelper.WriteAttribute(writer, tag, b);
		}
	}

	private void ReadColumnsHeader(XmlReader content)
	{
		XmlHelper.ReadValue(content, "Expanded", SetColumnsExpanded);
	}

	private void SetColumnsExpanded(bool value)
	{
		this.SetExpanded(value);
	}

	private bool ReadColumn(XmlReader content)
	{
		// A null result means the element was not a column, so false is returned and nothing is
		// added.
		var column = ColumnLayout.ReadColumn(content, false);
		if ((column != null))
		{
			columns.Add(column);

			return true;
		}

		return false;
	}

	private bool ReadRow(XmlReader content)
	{
		var row = GanttRowState.TryReadRow(content);
		if ((row != null))
		{
			rows.Add(row);

			return true;
		}

		return false;
	}
}
