/*
 * Holds the saved layout of one gantt row (its full name, height and expanded flag) and moves it
 * to and from a "Row" XML element. GanttViewState writes each captured row with WriteRow and reads
 * the list back through TryReadRow.
 */
using System.Xml;
using Parsing;

namespace App.ListViews;

internal class GanttRowState
{
	private string fullName;
	public string FullName()
	{
		return fullName;
	}

	public void SetFullName(string value)
	{
		fullName = value;
	}

	private int height;
	public int Height()
	{
		return height;
	}

	public void SetHeight(int value)
	{
		height = value;
	}

	private bool expanded;
	public bool IsExpanded()
	{
		return expanded;
	}

	public void SetExpanded(bool value)
	{
		expanded = value;
	}

	internal void WriteRow(XmlWriter writer)
	{
		writer.WriteStartElement("Row");
		XmlHelper.WriteString(writer, "FullName", FullName());
		XmlHelper.WriteValue(writer, "Height", Height(), 0);
		XmlHelper.WriteValue(writer, "Expanded", IsExpanded());

		writer.WriteEndElement();
	}

	/// <summary>
	/// Checks the reader's current node name before parsing. It returns null when the node is not
	/// "Row" or when ReadXml reports failure, so callers need only a null check to skip foreign or
	/// broken elements.
	/// </summary>
	internal static GanttRowState TryReadRow(XmlReader content)
	{
		if (content.Name == "Row")
		{
			var node = new GanttRowState();

			if (node.ReadXml(content))
			{
				return node;
			}
		}

		return null;
	}

	private bool ReadXml(XmlReader content)
	{
		return XmlHelper.ReadElement(content, "Row", rowElement =>
		{
			XmlHelper.ReadValue(content, "FullName", SetFullName);
			XmlHelper.ReadValue(content, "Height", SetHeight);
			XmlHelper.ReadValue(content, "Expanded", SetExpanded);
		}, null);
	}
}
