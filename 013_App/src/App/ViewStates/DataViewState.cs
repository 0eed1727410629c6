using System.ComponentModel;
using System.Xml;
using Parsing;

namespace App.ViewStates
{
	/// <summary>
	/// Represents a Band being shown in the TablesDiagrammer:
	/// Includes its Name, Width and VisibleIndex.
	/// </summary>
	class BandLayout
	{
		private string m_name;
		private int m_width;
		/// <summary>
		/// -2 is also the default passed to WriteInt for VisibleIndex, so writer and reader must
		/// agree on it; changing one without the other changes what is written or restored.
		/// </summary>
		private int m_visibleIndex = -2;   // This is the default so nobody needs to know about it

		/// <summary>
		/// Includes the encapsulated band's Name
		/// </summary>
		public string GetBandName()
		{
			return m_name;
		}

		public void SetBandName(string name)
		{
			m_name = name;
		}

		/// <summary>
		/// Includes the encapsulated band's Width
		/// </summary>
		public int GetWidth()
		{
			return m_width;
		}

		public void SetWidth(int width)
		{
			m_width = width;
		}

		/// <summary>
		/// Includes the encapsulated band's VisibleIndex
		/// </summary>
		public int GetVisibleIndex()
		{
			return m_visibleIndex;
		}

		public void SetVisibleIndex(int visibleIndex)
		{
			m_visibleIndex = visibleIndex;
		}

		#region Xml Control ...

		/// <summary>
		/// Writes out an xml element.
		/// </summary>
		internal void WriteXml(XmlWriter writer, bool forTablesView = false)
		{
			writer.WriteStartElement("Band");
			XmlHelper.WriteString(writer, "Name", GetBandName());
			// Width uses 0 as its default value when written, matching the field's initial value
			// of 0.
			XmlHelper.WriteInt(writer, "Width", GetWidth(), 0);
			// VisibleIndex is written only for the tables view; TryReadXml must be called with the
			// same flag or the stored index is ignored and -2 remains.
			if (forTablesView)
			{
				XmlHelper.WriteInt(writer, "VisibleIndex", GetVisibleIndex(), -2);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads an xml element.
		/// </summary>
		internal bool TryReadXml(XmlReader reader, bool forTablesView = false)
		{
			return XmlHelper.ReadChildElements(reader, "Band", ReadSubElement, null);

			void ReadSubElement(XmlReader rdr)
			{
				// These loads read from the outer reader, not the rdr argument passed in.
				XmlHelper.TryLoadString(reader, "Name", s => SetBandName(s));
				XmlHelper.TryLoadInt(reader, "Width", i => SetWidth(i));
				if (forTablesView)
				{
					XmlHelper.TryLoadInt(reader, "VisibleIndex", i => SetVisibleIndex(i));
				}
			}
		}

		/// <summary>
		/// Factory constructor that creates an instance from an xml element.
		/// </summary>
		internal static BandLayout ReadBand(XmlReader reader, bool forTableView = false)
		{
			BandLayout band = new BandLayout();
			// Returns null when the reader is not on a Band element or reading fails, so callers
			// must check for null.
			return reader.Name == "Band" && band.TryReadXml(reader, forTableView) ? band : null;
		}
		#endregion
	}

	/// <summary>
	/// Represents ColumnViews being shown in the TablesDiagrammer:
	/// Includes the Band (if different), Column Name, Width and VisibleIndex.
	/// </summary>
	class ColumnLayout
	{
		private string m_name;
		private int m_width;
		/// <summary>
		/// Null means unsorted; the Sort element is then omitted, so on reading the direction stays
		/// null.
		/// </summary>
		private ListSortDirection? m_sort;
		private string m_band;
		private int m_visibleIndex = -2;   // This is the default so nobody needs to know about it

		/// <summary>
		/// Includes the encapsulated column's Name
		/// </summary>
		public string GetColumnName()
		{
			return m_name;
		}

		public void SetColumnName(string name)
		{
			m_name = name;
		}

		/// <summary>
		/// Includes the encapsulated column's Width
		/// </summary>
		public int GetWidth()
		{
			return m_width;
		}

		public void SetWidth(int width)
		{
			m_width = width;
		}

		/// <summary>
		/// Indicates if this column is sorted and its Sort, null means not sorted
		/// </summary>
		public ListSortDirection? GetSortDirection()
		{
			return m_sort;
		}

		public void SetSortDirection(ListSortDirection? sort)
		{
			m_sort = sort;
		}

		/// <summary>
		/// Includes the band if the source of this column is a GridControl
		/// </summary>
		public string GetBand()
		{
			return m_band;
		}

		public void SetBand(string band)
		{
			m_band = band;
		}

		/// <summary>
		/// Includes the encapsulated column's VisibleIndex
		/// </summary>
		public int GetVisibleIndex()
		{
			return m_visibleIndex;
		}

		public void SetVisibleIndex(int visibleIndex)
		{
			m_visibleIndex = visibleIndex;
		}

		#region Xml Control
		/// <summary>
		/// Writes out an xml element.
		/// </summary>
		internal void WriteXml(XmlWriter writer, bool forTablesView = false)
		{
			writer.WriteStartElement("Column");
			XmlHelper.WriteString(writer, "Name", GetColumnName());
			XmlHelper.WriteInt(writer, "Width", GetWidth(), 0);
			if (forTablesView)
			{
				XmlHelper.WriteInt(writer, "VisibleIndex", GetVisibleIndex(), -2);
			}

			if (GetSortDirection() != null)
			{
				XmlHelper.WriteEnum(writer, "Sort", (ListSortDirection)GetSortDirection());
			}

			// Band is written only when non-blank, so an empty or whitespace band reads back as
			// null.
			if (!string.IsNullOrWhiteSpace(GetBand()))
			{
				XmlHelper.WriteString(writer, "Band", GetBand());
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads an xml element.
		/// </summary>
		internal bool TryReadXml(XmlReader reader, bool forTablesView = false)
		{
			return XmlHelper.ReadChildElements(reader, "Column", ReadSubElement, null);

			void ReadSubElement(XmlReader rdr)
			{
				XmlHelper.TryLoadString(reader, "Name", s => SetColumnName(s));
				XmlHelper.TryLoadInt(reader, "Width", i => SetWidth(i));
				if (forTablesView)
				{
					XmlHelper.TryLoadInt(reader, "VisibleIndex", i => SetVisibleIndex(i));
				}

				XmlHelper.TryLoadEnum<ListSortDirection>(reader, "Sort", b => SetSortDirection(b));

				XmlHelper.TryLoadString(reader, "Band", s => SetBand(s));
			}
		}

		/// <summary>
		/// Factory constructor that creates an instance from an xml element.
		/// </summary>
		internal static ColumnLayout ReadColumn(XmlReader reader, bool forTableView = false)
		{
			ColumnLayout column = new ColumnLayout();
			// Returns null unless positioned on a Column element and the read succeeds;
			// TableLayout skips null results.
			return reader.Name == "Column" && column.TryReadXml(reader, forTableView) ? column : null;
		}
		#endregion

	}
}
