/*
 * Holds an extrusion's color and its list of surfaces, each an ordered list of 2D points, and
 * converts them to and from XML nested as Extrusion, Surfaces, Surface, Points and Point, with
 * each point in a Location attribute. Changes travel upward: editing the points of a Surface2, or
 * inserting or removing a surface in the SurfaceCollection, raises the owning Extrusion's
 * PropertyChanged with "Surfaces", and SetColor raises it with "Color". Reading uses small reader
 * objects whose handler methods are passed to XmlHelper.A for each element level. ReadExtrusion
 * builds an extrusion and appends it to a PathDecorator's extrusion list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using App.ModelHelper;
using Displays;
using Parsing;

namespace App.Model2;

internal class Extrusion : INotifyPropertyChanged
{
	/// <summary>
	/// The owner link turns this list's changes into the extrusion's "Surfaces" notification; it
	/// stays null until the surface is inserted into a SurfaceCollection.
	/// </summary>
	public class Surface2 : BindingList<PointF>
	{
		private sealed class SurfaceXmlReader
		{
			public XmlReader reader;

			public Surface2 surface;

			/// <summary>
			/// Both delegates are built on first use and kept in these fields, so repeated Points
			/// and Point elements reuse one instance instead of allocating a new delegate each
			/// time.
			/// </summary>
			public XmlHelper.ElementReadAction pointHandler;

			public XmlHelper.ElementHandler pointsHandler;

			internal bool ReadPoints(XmlReader xmlReader)
			{
				return XmlHelper.A(xmlReader, "Points", (XmlHelper.ElementReadAction)null, pointsHandler ?? (pointsHandler = ReadPoint));
			}

			internal bool ReadPoint(XmlReader xmlReader)
			{
				return XmlHelper.A(xmlReader, "Point", pointHandler ?? (pointHandler = ReadPointLocation), (XmlHelper.ElementHandler)null);
			}

			/// <summary>
			/// A Point whose Location attribute is missing or empty is skipped, so the surface only
			/// gains points that were parsed.
			/// </summary>
			internal void ReadPointLocation(XmlReader xmlReader)
			{
				string location = reader.GetAttribute("Location");
				if (!string.IsNullOrEmpty(location))
				{
					PointF point = GeometryConverter.ParsePoint(location);
					surface.Add(point);
				}
			}
		}

		private Extrusion owner;

		private const string SurfaceElementName = "Surface";

		public Surface2()
		{
		}

		public Surface2(IEnumerable<PointF> points)
		{
			foreach (PointF point in points)
			{
				Add(point);
			}
		}

		public void SetOwner(Extrusion extrusion)
		{
			owner = extrusion;
		}

		/// <summary>
		/// The base runs first, so list listeners hear of the change before the extrusion's
		/// property listeners; with no owner, only list listeners are told.
		/// </summary>
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			base.OnListChanged(e);
			if (owner != null)
			{
				owner.OnPropertyChanged("Surfaces");
			}
		}

		/// <summary>
		/// Points are written in list order; an empty surface still produces a Surface element
		/// containing an empty Points element.
		/// </summary>
		internal void WriteXml(XmlWriter writer, ModelWriter context)
		{
			writer.WriteStartElement(SurfaceElementName);
			writer.WriteStartElement("Points");
			foreach (PointF point in this)
			{
				writer.WriteStartElement("Point");
				XmlHelper.a(writer, "Location", GeometryConverter.FormatPoint(point));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		internal void ReadXml(XmlReader reader, ModelReader context)
		{
			SurfaceXmlReader surfaceReader = new SurfaceXmlReader();
			surfaceReader.reader = reader;
			surfaceReader.surface = this;
			XmlHelper.A(surfaceReader.reader, "Surface", (XmlHelper.ElementReadAction)null, surfaceReader.ReadPoints);
		}

		/// <summary>
		/// Returns null and adds nothing when the reader is not on a Surface element, which lets
		/// callers tell whether the element was handled. The surface is filled before it is added,
		/// so while reading it has no owner and raises no per-point "Surfaces" event; adding it to
		/// a SurfaceCollection raises one.
		/// </summary>
		internal static Surface2 ReadSurface(XmlReader reader, ModelReader context, IList<Surface2> surfaces)
		{
			if (reader.Name == "Surface")
			{
				Surface2 surface = new Surface2();
				surface.ReadXml(reader, context);
				surfaces.Add(surface);
				return surface;
			}
			return null;
		}
	}

	public class SurfaceCollection : NotifyingBindingList<Surface2>
	{
		private Extrusion owner;

		public SurfaceCollection(Extrusion extrusion)
		{
			owner = extrusion;
		}

		public Extrusion GetOwner()
		{
			return owner;
		}

		/// <summary>
		/// The owner is set before the base insert so that later point edits on this surface reach
		/// the extrusion; "Surfaces" is raised once the item is in place.
		/// </summary>
		protected override void InsertItem(int index, Surface2 item)
		{
			item.SetOwner(owner);
			base.InsertItem(index, item);
			owner.OnPropertyChanged("Surfaces");
		}

		/// <summary>
		/// The base removal (NotifyingBindingList) first announces the item at its index and then
		/// removes it; "Surfaces" follows once the list is shorter.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			owner.OnPropertyChanged("Surfaces");
		}
	}

	private sealed class ExtrusionXmlReader
	{
		public XmlReader reader;

		public Extrusion extrusion;

		public ModelReader context;

		public Action<Color> colorHandler;

		public XmlHelper.ElementHandler surfacesHandler;

		/// <summary>
		/// The cached ApplyColor handler routes a parsed color through SetColor, so reading a color
		/// raises "Color".
		/// </summary>
		internal void ReadColor(XmlReader xmlReader)
		{
			XmlHelper.A(reader, "Color", colorHandler ?? (colorHandler = ApplyColor));
		}

		internal void ApplyColor(Color color)
		{
			extrusion.SetColor(color);
		}

		internal bool ReadSurfaces(XmlReader xmlReader)
		{
			return XmlHelper.A(xmlReader, "Surfaces", (XmlHelper.ElementReadAction)null, surfacesHandler ?? (surfacesHandler = ReadSurfaceItem));
		}

		/// <summary>
		/// Returns true only when the element was a Surface; surfaces go straight into the
		/// extrusion's SurfaceCollection, which sets their owner.
		/// </summary>
		internal bool ReadSurfaceItem(XmlReader xmlReader)
		{
			return Surface2.ReadSurface(xmlReader, context, extrusion.GetSurfaces()) != null;
		}
	}

	public static readonly Color DefaultColor = Color.Gray;

	private SurfaceCollection surfaces;

	private Color color;

	private const string ExtrusionElementName = "Extrusion";

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// The color is set before anyone can have subscribed, so this first "Color" event reaches no
	/// listener.
	/// </summary>
	public Extrusion()
	{
		SetColor(DefaultColor);
		surfaces = new SurfaceCollection(this);
	}

	public SurfaceCollection GetSurfaces()
	{
		return surfaces;
	}

	public Color GetColor()
	{
		return color;
	}

	public void SetColor(Color value)
	{
		color = value;
		OnPropertyChanged("Color");
	}

	internal void OnPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	internal void WriteXml(XmlWriter writer, ModelWriter context)
	{
		writer.WriteStartElement("Extrusion");
		XmlHelper.A(writer, "Color", GetColor());
		// An extrusion without surfaces omits the Surfaces element entirely; reading such XML
		// leaves the collection empty.
		if (GetSurfaces() != null && GetSurfaces().Count > 0)
		{
			writer.WriteStartElement("Surfaces");
			foreach (Surface2 item in GetSurfaces())
			{
				item.WriteXml(writer, context);
			}
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	internal void ReadXml(XmlReader reader, ModelReader context)
	{
		ExtrusionXmlReader extrusionReader = new ExtrusionXmlReader();
		extrusionReader.reader = reader;
		extrusionReader.extrusion = this;
		extrusionReader.context = context;
		XmlHelper.A(extrusionReader.reader, "Extrusion", extrusionReader.ReadColor, extrusionReader.ReadSurfaces);
	}

	/// <summary>
	/// Returns null without reading when the reader is not on an Extrusion element; otherwise the
	/// fully read extrusion is appended to the decorator's extrusion list.
	/// </summary>
	internal static Extrusion ReadExtrusion(XmlReader reader, ModelReader context, PathDecorator decorator)
	{
		if (reader.Name == "Extrusion")
		{
			Extrusion extrusion = new Extrusion();
			extrusion.ReadXml(reader, context);
			decorator.GetExtrusions().Add(extrusion);
			return extrusion;
		}
		return null;
	}
}
