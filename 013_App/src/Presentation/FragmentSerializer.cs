using Dorvetec;
using GalteZa.Graphics;
using AldaLix;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;

using AgentStatistics;
using App.Adapters;
using Displays;
using Parsing;

namespace Presentation
{
	/// <summary>
	/// Copies symbol definitions by writing them to an XML fragment and parsing that fragment back.
	/// </summary>
	static class FragmentSerializer
	{
		/// <summary>
		/// Creates a symbol fragment from the specified symbol object.
		/// </summary>
		/// <param name="symbol">The symbol object to populate from.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>The fragment created.</returns>
		public static SymbolDefinition RoundTrip(SymbolDefinition symbol, ModelContext context)
		{
			using (StringWriter sr = new StringWriter())
			{
				SymbolDefinition result;
				// The writer must be disposed before the string is read so that all buffered
				// output reaches the StringWriter.
				using (XmlWriter xw = XmlWriter.Create(sr, XmlSettings.FragmentWriterSettings))
				{
					WriteFragment(symbol, xw);
				}

				// Stays null if the fragment yields no symbol, so callers must handle a null
				// result.
				result = null;

				ModelReader reader = new ModelReader(context);
				reader.b(true);
				// The callback runs during parsing, which is why the result is captured in a local
				// rather than returned directly.
				ReadFragment(sr.ToString(), reader, p => result = p);
				return result;
			}
		}

		/// <summary>
		/// Serializes the specified fragment to XML.
		/// </summary>
		/// <param name="fragment">The fragment to serialize.</param>
		/// <param name="w">The XML writer.</param>
		public static void WriteFragment(SymbolDefinition fragment, XmlWriter w)
		{
			w.WriteStartElement("Fragment");
			ModelWriter modelWriter = new ModelWriter();
			fragment.WriteXml(w, modelWriter);
			modelWriter.A(w);
			w.WriteEndElement();
		}

		/// <summary>
		/// Parses the XML in the specified string to create a symbol object.
		/// </summary>
		/// <param name="s">The string to parse.</param>
		/// <param name="context">The context to use.</param>
		/// <param name="returnSymbol">
		/// An delegate to receive the parsed symbol fragment.
		/// </param>
		public static void ReadFragment(string s, ModelReader context, Action<SymbolDefinition> returnSymbol)
		{
			// The string is parsed twice: this first pass hands the whole document to the reader
			// context before any symbol is built.
			using (StringReader sr = new StringReader(s))
			{
				using (XmlReader xr = XmlReader.Create(sr, XmlSettings.ReaderSettings))
				{
					context.ReadItems(xr);
				}
			}

			// A fresh reader is needed for the second pass because an XmlReader cannot be rewound.
			using (StringReader sr = new StringReader(s))
			{
				using (XmlReader xr = XmlReader.Create(sr, XmlSettings.ReaderSettings))
				{
					xr.MoveToContent();
					// An element is consumed if it yields a symbol or the context accepts it;
					// returning false for anything else leaves it unhandled.
					XmlHelper.A(xr, "Fragment", null, xr_ => { var symbol = SymbolDefinition.ReadSymbol(xr_, context); if (symbol != null) { returnSymbol(symbol); return true; } if (context.c(xr_)) return true; return false; });
				}
			}
		}
	}
}
