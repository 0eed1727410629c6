/*
 * Copies a material by writing it into a Fragment XML element held in a string, then reading that
 * string back into a new instance. ReadFragment scans the string twice. First the whole document
 * goes to the ModelReader's ReadItems. Then a fresh reader walks the Fragment element's children
 * and passes each material it builds to a callback.
 */
using System;
using System.IO;
using System.Xml;
using AgentStatistics;
using Displays;
using Parsing;

namespace App.Model2;

internal static class FragmentSerializer
{
	/// <summary>
	/// Captures the material delivered by the ReadFragment callback; if the fragment yields
	/// several, the last one wins, and if it yields none, the field stays null.
	/// </summary>
	private sealed class MaterialHolder
	{
		public MaterialBase material;

		internal void SetMaterial(MaterialBase value)
		{
			material = value;
		}
	}

	private sealed class FragmentReader
	{
		public ModelReader context;

		public Action<MaterialBase> onMaterial;

		/// <summary>
		/// Tries to build a material from the current child first; otherwise the result of
		/// context.c decides, and false comes back only when neither claims the element.
		/// </summary>
		internal bool TryReadMaterial(XmlReader reader)
		{
			MaterialBase material = MaterialBase.ReadMaterial(reader, context);
			if (material != null)
			{
				onMaterial(material);
				return true;
			}
			if (context.c(reader))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Clone a fragment
	/// </summary>
	/// <param name="material">fragment to clone</param>
	/// <param name="context">Host that must be able to create fragments</param>
	public static MaterialBase CloneMaterial(MaterialBase material, ModelContext context)
	{
		using StringWriter stringWriter = new StringWriter();
		MaterialHolder holder = new MaterialHolder();
		using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
		{
			WriteFragment(material, xmlWriter);
		}
		holder.material = null;
		ModelReader modelReader = new ModelReader(context);
		// The copy is read through a new ModelReader over the given context, so CloneMaterial
		// returns null when the fragment contained no material element.
		ReadFragment(stringWriter.ToString(), modelReader, holder.SetMaterial);
		return holder.material;
	}

	public static void WriteFragment(MaterialBase material, XmlWriter writer)
	{
		writer.WriteStartElement("Fragment");
		ModelWriter modelWriter = new ModelWriter();
		material.WriteXml(writer, modelWriter);
		// The same ModelWriter the material used is then given the writer before Fragment closes.
		modelWriter.A(writer);
		writer.WriteEndElement();
	}

	public static void ReadFragment(string xml, ModelReader context, Action<MaterialBase> onMaterial)
	{
		FragmentReader fragmentReader = new FragmentReader();
		fragmentReader.context = context;
		fragmentReader.onMaterial = onMaterial;
		using (StringReader input = new StringReader(xml))
		{
			using XmlReader xmlReader = XmlReader.Create(input, XmlSettings.ReaderSettings);
			// Each pass gets its own StringReader and XmlReader because both must start at the
			// beginning of the string.
			fragmentReader.context.ReadItems(xmlReader);
		}
		using StringReader input2 = new StringReader(xml);
		using XmlReader xmlReader2 = XmlReader.Create(input2, XmlSettings.ReaderSettings);
		xmlReader2.MoveToContent();
		XmlHelper.A(xmlReader2, "Fragment", (XmlHelper.ElementReadAction)null, fragmentReader.TryReadMaterial);
	}
}
