using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using BrideLin;

using AddInContexts;
using App.Model;
using Displays;
using Parsing;
using Presentation;
using PropertyGrid;
using ValueProviders;

namespace App.Drawing
{
	abstract class TextureMaterialBase : MaterialBase
	{
		private string name;
		private bool iconCreated;
		private Image icon;

		protected abstract ImageAsset DefaultImage
		{
			get;
		}

		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
		/// <param name="name">The name to use.</param>
		public TextureMaterialBase(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Returns the original bitmap if it can be saved in its own raw format; otherwise returns
		/// a new bitmap decoded from a JPEG copy.
		/// </summary>
		protected Bitmap ReencodeBitmap(Bitmap bitmap)
		{
			if (bitmap != null)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					bool isImageLoaded = true;
					try
					{
						bitmap.Save(ms, bitmap.RawFormat);
					}
					catch (Exception)
					{
						isImageLoaded = false;
					}

					if (isImageLoaded == false)
					{
						using (Bitmap overrideBmp = new Bitmap(bitmap))
						{
							using (MemoryStream memstream = new MemoryStream())
							{
								overrideBmp.Save(memstream, ImageFormat.Jpeg);
								// The decoded bitmap keeps its stream, so the MemoryStream passed
								// in is not disposed here.
								bitmap = new Bitmap(new System.IO.MemoryStream(memstream.ToArray()));
							}
						}
					}
				}
			}
			return bitmap;
		}

		#region MaterialEntry Overrides

		/// <summary>
		/// Gets the node name.
		/// </summary>
		public override string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Renames the entry.
		/// </summary>
		/// <param name="newName">The new name.</param>
		private void ApplyName(string newName)
		{

			name = newName;
			RaisePropertyChanged("Name");
			RaiseChanged();
		}

		/// <summary>
		/// Gets the node description.
		/// </summary>
		public override string Description
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Sets the ID of the entry. Used to link symbol materials to
		/// symbol model entities.
		/// </summary>
		/// <param name="id">The ID to set.</param>
		public void SetIdentifier(Guid id)
		{
			uniqueId = id;
		}

		/// <summary>
		/// Gets an object type property.
		/// </summary>
		public override string ObjectType
		{
			get
			{
				// Shows the texture file size in bytes, or an empty string when there is no image
				// or no existing file.
				if (DefaultImage == null)
				{
					return string.Empty;
				}
				if (DefaultImage.FileName != null && File.Exists(DefaultImage.FileName))
				{
					try
					{
						FileInfo fi = new FileInfo(DefaultImage.FileName);
						return $"{fi.Length} bytes";
					}
					catch (Exception ex)
					{
						Trace.TraceError("Exception getting file info for texture. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
					}

				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the small scaled preview for the image.
		/// </summary>
		public override Image Icon
		{
			get
			{
				// The flag means a null thumbnail is also remembered, so a failed thumbnail is not
				// retried.
				if (iconCreated == false)
				{
					icon = GetOrCreateThumbnail(null, 32, 32);
					iconCreated = true;
				}
				return icon;
			}
		}

		/// <summary>
		/// Renames an entry, if allowed.
		/// </summary>
		/// <param name="value">The new name.</param>
		public override void Rename(string value)
		{
			ApplyName(value);
		}

		/// <summary>
		/// Indicates whether the specified entry can be renamed to the specified name.
		/// </summary>
		/// <param name="value">The new entry name.</param>
		/// <param name="errorMessage">Rejected rename reason.</param>
		/// <returns>true if the rename is accepted, otherwise false.</returns>
		public override bool CanRenameTo(string value, ref string errorMessage)
		{
			// Every name is accepted, including empty and duplicate names.
			return true;
		}

		/// <summary>
		/// Gets the property item list to display in a property grid.
		/// </summary>
		/// <param name="list">The list to append to.</param>
		/// <param name="context">The property grid context.</param>
		/// <returns>The list.</returns>
		public override GridItemList GetGridPropertyItemList(GridItemList list, PropertyGridContext context)
		{
			PropertyGridItem category = list.AddCategory(ResourceStrings.DE());

			// The name row reads and writes through ApplyName, so edits in the grid raise the same
			// change events as Rename.
			list.Add(new PropertyGridItem(BitmapFactory.BK(), category, Name, Name,
				Dorvetec.PropertyGridFeel.none,
				BitmapFactory.Bl(),
				new GridPropertyBase<string>(GetNameValue, SetNameValue))
			);
			return list;
		}

		/// <summary>
		/// Gets whether this material entry is already defined.
		/// </summary>
		protected internal override bool IsAlreadyDefined
		{
			get
			{
				if (DefaultImage == null)
				{
					return false;
				}
				return string.IsNullOrWhiteSpace(DefaultImage.FileName) == false;
			}
		}

		internal override void WriteAttributesToXml(XmlWriter writer)
		{
			base.WriteAttributesToXml(writer);
			XmlHelper.a(writer, "Name", Name);
		}
		internal override void ReadAttributesFromXml(XmlReader reader)
		{
			base.ReadAttributesFromXml(reader);
			string text = reader.GetAttribute("Name");
			// A missing or empty attribute keeps the name given to the constructor.
			if (string.IsNullOrEmpty(text) == false)
			{
				name = text;
			}
		}

		#endregion
		private string GetNameValue()
		{
			return Name;
		}
		private void SetNameValue(string value)
		{
			ApplyName(value);
		}
	}
}
