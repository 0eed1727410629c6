using Dorvetec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using BrideLin;
using AldaLix;
using Dorvetec.DorvetecEnums;

using AgentPopulations;
using App.Adapters;
using Displays;
using Parsing;

namespace Presentation
{
	/// <summary>
	/// Contains the material and rendering settings for one symbol look.
	/// </summary>
	class SymbolLook
	{
		private readonly SymbolDefinition symbol;
		private readonly List<SurfaceAddress> materials = new List<SurfaceAddress>();
		private string name;
		/// <summary>
		/// Starts at 1 and is only ever incremented, so a caller holding an older value always sees
		/// a difference after a material change.
		/// </summary>
		private int revision = 1;
		/// <summary>
		/// Keyed by requested pixel size; created lazily and cleared on every material change so
		/// stale renders are never returned.
		/// </summary>
		private Dictionary<System.Drawing.Size, Image> thumbnails;
		const string SymbolLookElement = "SymbolLook";
		const string MaterialsElement = "Materials";

		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
		/// <param name="symbol">The owning symbol object.</param>
		/// <param name="name">The name of the look.</param>
		public SymbolLook(SymbolDefinition symbol, string name)
		{
			this.symbol = symbol;
			this.name = name;
		}

		/// <summary>
		/// Gets the name of the symbol look.
		/// </summary>
		public string GetName()
		{
			return name;
		}

		/// <summary>
		/// Gets a version stamp which always changes when anything about
		/// the symbol look changes. This incorporates a count of the
		/// number of updates, so it may not be optimal, but it
		/// is better than the display just not updating.
		/// </summary>
		public int GetRevision()
		{
			return revision;
		}

		/// <summary>
		/// Updates the specified material entry to use the new state.
		/// If no entry for the same surface exists, the material will be added.
		/// </summary>
		/// <param name="state">The new material state.</param>
		/// <returns>The material previously associated with the surface, if any.</returns>
		public MaterialBase SetMaterial(SurfaceAddress state)
		{
			MaterialBase previous = null;

			// Entries match on the same subpart path and surface id; at most one entry per surface
			// is kept by this method.
			int index = materials.FindIndex(entry => entry.Subparts.SequenceEqual(state.Subparts) && entry.SurfaceId == state.SurfaceId);
			if (index == -1)
			{
				materials.Add(state);
			}
			else
			{
				// The element is copied out, changed and stored back, which keeps this correct if
				// SurfaceAddress is a value type.
				SurfaceAddress existing = materials[index];
				previous = existing.Decorator;
				existing.Decorator = state.Decorator;
				materials[index] = existing;
			}

			if (thumbnails != null)
			{
				thumbnails.Clear();
			}

			if (symbol != null)
			{
				symbol.RaiseChanged();
			}

			++revision;
			return previous;
		}

		/// <summary>
		/// Gets the material and rendering settings for each entity
		/// with a material assigned to this symbol look.
		/// </summary>
		public List<SurfaceAddress> GetMaterials()
		{
			return materials;
		}

		/// <summary>
		/// Gets a thumbnail image for this symbol look or null if no image is available.
		/// </summary>
		/// <param name="host">The host used for rendering.</param>
		/// <param name="width">The preferred width.</param>
		/// <param name="height">The preferred height.</param>
		/// <returns>The thumbnail, or null.</returns>
		public Image GetImage(IHostProvider host, int width, int height)
		{
			if (thumbnails == null)
			{
				thumbnails = new Dictionary<System.Drawing.Size, Image>();
			}

			Image image = null;
			Size key = new Size(width, height);

			if (!thumbnails.TryGetValue(key, out image))
			{
				// Reuse the largest cached thumbnail if it is wide enough; there is no upsampling.
				Image largest = GetLargestThumbnail();
				// Reuse only needs the width to be large enough, so a cached 200x50 image may
				// serve a 100x100 request with distorted proportions.
				if (largest != null && largest.Width >= width)
				{
					image = largest.GetThumbnailImage(width, height, null, IntPtr.Zero);
					thumbnails[key] = image;
				}
				// Otherwise render the thumbnail as needed.
				else
				{
					SymbolEditorHost editorHost = new SymbolEditorHost(symbol.GetHost());
					editorHost.Initialize(symbol);
					editorHost.SetSymbolLook(this);
					// A null render is not cached, so the next call tries rendering again.
					image = editorHost.GetEditor().A(host, width, height);
					if (image is not null)
					{
						thumbnails[key] = image;
					}
				}
			}
			return image;
		}

		/// <summary>
		/// Gets the widest cached thumbnail for this symbol look, or null if there is none.
		/// </summary>
		public Image GetLargestThumbnail()
		{
			Image largest = null;
			if (thumbnails is not null)
			{
				// Starting below zero lets even a zero-width entry be chosen when it is the only
				// one.
				int largestWidth = -1;
				foreach (KeyValuePair<System.Drawing.Size, Image> kvp in thumbnails)
				{
					Size size = kvp.Key;
					if (size.Width > largestWidth)
					{
						largest = kvp.Value;
						largestWidth = size.Width;
					}
				}
			}
			return largest;
		}

		public void WriteXml(XmlWriter writer, ModelWriter context)
		{
			// Don't write out the symbol look at all if there are no material definitions.
			if (materials.Count > 0)
			{
				writer.WriteStartElement(SymbolLookElement);
				XmlHelper.B(writer, "Name", GetName());
				writer.WriteStartElement(MaterialsElement);
				foreach (SurfaceAddress entry in materials)
				{
					entry.WriteXml(writer, context, symbol.GetGraph());
				}
				writer.WriteEndElement();
				// Write out thumbnails when they exist
				if (thumbnails is not null && thumbnails.Count > 0)
				{
					writer.WriteStartElement("Thumbnail");
					// Only the widest cached thumbnail is saved; on reading it becomes the single
					// cache entry.
					Image im = GetLargestThumbnail();
					XmlHelper.A(writer, context, (string)null, im, string.Format("Thumbnails\\{0}_{1}", symbol.Name, GetName()), ".png");
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Materials are appended, so reading into a look that already has entries keeps them.
		/// </summary>
		private bool ReadXml(XmlReader reader, ModelReader context)
		{
			Image thumbnail = null;
			bool result = XmlHelper.A(reader, SymbolLookElement,
				attributeReader =>
				{
					XmlHelper.A(reader, "Name", value => name = value);
				},
				elementReader =>
				{
					if (XmlHelper.A(reader, MaterialsElement,
						null,
						materialReader =>
						{
							SurfaceAddress entry = SurfaceAddress.Empty;
							if (SurfaceAddress.ReadXml(reader, context, () => symbol.GetGraph(), read => entry = read))
							{
								materials.Add(entry);
								return true;
							}
							return false;
						}))
					{
						return true;
					}
					if (XmlHelper.A(elementReader, "Thumbnail", null,
						thumbnailReader =>
						{
							byte[] bytes;
							return XmlHelper.A(thumbnailReader, context, out bytes, image => thumbnail = image);
						}
					))
					{
						return true;
					}
					return false;
				}
			);
			// A thumbnail read from the file replaces the whole cache, keyed by its own size.
			if (thumbnail is not null)
			{
				thumbnails = new Dictionary<Size, Image>();
				thumbnails[thumbnail.Size] = thumbnail;
			}

			return result;
		}

		/// <summary>
		/// Deserializes the symbol look from XML.
		/// </summary>
		/// <param name="reader">The XML reader.</param>
		/// <param name="context">The read context.</param>
		/// <param name="symbol">The owning symbol.</param>
		/// <returns>The symbol look, or null if the current element is not a symbol look.</returns>
		public static SymbolLook TryReadSymbolLook(XmlReader reader, ModelReader context, SymbolDefinition symbol)
		{
			if (reader.Name == SymbolLookElement)
			{
				// The name is left null here and comes from the Name attribute, if any.
				SymbolLook look = new SymbolLook(symbol, null);
				look.ReadXml(reader, context);
				return look;
			}
			return null;
		}
	}
}
