/*
 * Holds one grid layout string and reads or writes it as a DevExpressIncantation element with a
 * Layout value. A blank layout counts as no layout.
 */
using System;
using System.Xml;
using Parsing;

namespace App.ViewStates
{
	internal class ViewState
	{
		private string layout;

		public string GetLayout()
		{
			return layout;
		}

		public void SetLayout(string value)
		{
			layout = value;
		}

		public bool HasLayout()
		{
			return !string.IsNullOrWhiteSpace(GetLayout());
		}

		internal void WriteXml(System.Xml.XmlWriter writer)
		{
			// A null, empty or whitespace layout writes nothing, so a later ReadXml finds no
			// element.
			if (this.HasLayout())
			{
				writer.WriteStartElement("DevExpressIncantation");
				XmlHelper.B(writer, "Layout", this.GetLayout());
				writer.WriteEndElement();
			}
		}

		internal bool ReadXml(System.Xml.XmlReader reader)
		{
			// Returns whether XmlHelper.A read the element. The layout is set only from its Layout
			// value.
			if (XmlHelper.A(reader, "DevExpressIncantation", new XmlHelper.ElementReadAction(delegate(XmlReader element)
			{
				XmlHelper.A(reader, "Layout", new Action<string>(SetLayout));
			}), (XmlHelper.ElementHandler)null))
			{
				return true;
			}
			return false;
		}
	}
}
