/*
 * Holds a saved table-view layout (the selected table and its category, an optional zipped layout
 * blob, and one TableLayout per table with its column and band layouts) and writes it to XML and
 * reads it back. LayoutDocument owns the list of TableLayout objects, and each TableLayout owns
 * its ColumnLayout and BandLayout lists. Writing goes top-down through each object's WriteXml.
 * Reading goes through TryReadXml and the static Read factories, which return null for an element
 * they do not recognise so that the caller can skip it.
 */
using System.Collections.Generic;
using AddInContexts;
using Parsing;

namespace App.ViewStates
{
	internal class LayoutDocument
	{
		public string SelectedTable;
		public string SelectedTableCategory;
		public string DevExpressLayoutXml;

		public List<TableLayout> Tables = new List<TableLayout>();

		#region Xml Control
		/// <summary>
		/// Writes out an xml element.
		/// </summary>
		internal void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext stateSaveOptions)
		{
			// A null or whitespace blob writes no element, so after reading back
			// DevExpressLayoutXml stays null.
			if (!string.IsNullOrWhiteSpace(DevExpressLayoutXml))
			{
				writer.WriteStartElement("DevExpressLayout");
				XmlHelper.WriteBase64Zip(writer, stateSaveOptions, "DevExpressLayout.xml", DevExpressLayoutXml);
				writer.WriteEndElement();
			}

			// With no tables, the whole Tables element is left out, including SelectedTable, so a
			// selection with zero tables is not saved.
			if (Tables.Count > 0)
			{
				writer.WriteStartElement("Tables");
				XmlHelper.WriteString(writer, "SelectedTable", SelectedTable);
				// Written before the tables are added, because XmlWriter accepts attributes only
				// before element content. Leaving it out when null lets GetAttribute return null
				// on reading, so null survives a round trip.
				if (SelectedTableCategory != null)
				{
					XmlHelper.WriteAttribute(writer, "SelectedTableCategory", SelectedTableCategory);
				}
				Tables.ForEach(tbl => tbl.WriteXml(writer));
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads an xml element.
		/// </summary>
		internal bool TryReadXml(System.Xml.XmlReader reader, LoadContext loadContext)
		{
			// Only one of the two helper calls runs when the first reports success; the method
			// returns true for whichever element was handled.
			if (XmlHelper.ReadChildElements(reader, "DevExpressLayout", null, rdr => XmlHelper.TryLoadBase64Zip(reader, loadContext, a => DevExpressLayoutXml = a)))
			{
				return true;
			}

			if (XmlHelper.ReadChildElements(reader, "Tables", rdr =>
			{
				XmlHelper.TryLoadString(reader, "SelectedTable", b => SelectedTable = b);
				SelectedTableCategory = rdr.GetAttribute("SelectedTableCategory");
			}, rdr =>
			{
				// A null result (a child that is not a Table, or a failed read) is not added, and
				// false is returned for that child.
				TableLayout tbl = TableLayout.ReadTable(rdr);
				if (tbl != null)
				{
					Tables.Add(tbl);
					return true;
				}
				return false;
			}))
			{
				return true;
			}
			return false;
		}
		#endregion
	}

	internal class TableLayout
	{
		private string m_name;
		private string m_filter;
		private bool m_filterEnabled;

		public List<ColumnLayout> Columns = new List<ColumnLayout>();
		public List<BandLayout> Bands = new List<BandLayout>();

		public string GetName()
		{
			return m_name;
		}

		public void SetName(string name)
		{
			m_name = name;
		}

		public string GetFilter()
		{
			return m_filter;
		}

		public void SetFilter(string filter)
		{
			m_filter = filter;
		}

		public bool GetFilterEnabled()
		{
			return m_filterEnabled;
		}

		public void SetFilterEnabled(bool filterEnabled)
		{
			m_filterEnabled = filterEnabled;
		}

		#region Xml Control
		/// <summary>
		/// Writes out an xml element.
		/// </summary>
		internal void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("Table");
			XmlHelper.WriteString(writer, "Name", GetName());
			XmlHelper.WriteString(writer, "Filter", GetFilter());
			XmlHelper.WriteBool(writer, "FilterEnabled", GetFilterEnabled());
			if (Columns.Count > 0)
			{
				writer.WriteStartElement("Columns");
				// Columns and bands are written without forTablesView, so VisibleIndex is not
				// saved here and reads back as its -2 default.
				Columns.ForEach(col => col.WriteXml(writer));
				writer.WriteEndElement();
			}
			if (Bands.Count > 0)
			{
				writer.WriteStartElement("Bands");
				Bands.ForEach(bnd => bnd.WriteXml(writer));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads an xml element.
		/// </summary>
		internal bool TryReadXml(System.Xml.XmlReader reader)
		{
			return XmlHelper.ReadChildElements(reader, "Table", rdr =>
			{
				XmlHelper.TryLoadString(reader, "Name", b => SetName(b));
				XmlHelper.TryLoadString(reader, "Filter", b => SetFilter(b));
				XmlHelper.TryLoadBool(reader, "FilterEnabled", b => SetFilterEnabled(b));
			}, rdr =>
			{
				// Columns is tried first, then Bands; any other child element returns false.
				if (XmlHelper.ReadChildElements(reader, "Columns", null, rdr =>
						{
							ColumnLayout col = ColumnLayout.ReadColumn(rdr);
							if (col != null)
							{
								Columns.Add(col);
								return true;
							}
							return false;
						}))
				{
					return true;
				}
				if (XmlHelper.ReadChildElements(reader, "Bands", null, rdr =>
												  {
													  BandLayout bnd = BandLayout.ReadBand(rdr);
													  if (bnd != null)
													  {
														  Bands.Add(bnd);
														  return true;
													  }
													  return false;
												  }))
				{
					return true;
				}
				return false;
			});
		}
		/// <summary>
		/// Factory constructor that creates an instance from an xml element.
		/// </summary>
		internal static TableLayout ReadTable(System.Xml.XmlReader reader)
		{
			TableLayout table = new TableLayout();
			// Returns null unless the reader is on a Table element and reading succeeds.
			return reader.Name == "Table" && table.TryReadXml(reader) ? table : null;
		}
		#endregion
	}
}
