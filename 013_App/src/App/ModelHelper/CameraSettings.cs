/*
 * Camera view state (orientation, location, direction, zoom) saved as one Camera element, with
 * vectors in GeometryConverter's invariant "x y z" text. ReadXml parses into locals and copies
 * them into the struct only when the element was found.
 */
using System.Xml;

using EvlaRex;

using AldaLix;

using Parsing;

namespace App.ModelHelper
{
    internal struct CameraSettings
	{
		public DisplayOrientation Orientation;
		public Vector3 Location;
		public Vector3 Direction;
		public double Zoom;

		private const string CameraElement = "Camera";

		public void WriteXml(XmlWriter xml)
		{
			xml.WriteStartElement(CameraElement);
			XmlHelper.a(xml, "Orientation", Orientation.ToString());
			XmlHelper.a(xml, "Location", GeometryConverter.FormatVector(Location));
			XmlHelper.a(xml, "Direction", GeometryConverter.FormatVector(Direction));
			XmlHelper.A(xml, "Zoom", Zoom, 0d);
			xml.WriteEndElement();
		}

		public bool ReadXml(XmlReader xml)
		{
			// Defaults for attributes that are absent or empty: Top, zero vectors, zoom 0.
			var orientation = DisplayOrientation.Top;
			var location = Vector3.ZERO;
			var direction = Vector3.ZERO;
			var zoom = 0d;

			var result = XmlHelper.A(xml, CameraElement, reader =>
			{
				XmlHelper.A<DisplayOrientation>(reader, "Orientation", v => orientation = v);

				string value = reader.GetAttribute("Location");
				if (!string.IsNullOrEmpty(value))
					location = GeometryConverter.ParseVector(value);

				value = reader.GetAttribute("Direction");
				if (!string.IsNullOrEmpty(value))
					direction = GeometryConverter.ParseVector(value);

				XmlHelper.A(reader, "Zoom", (double v) => zoom = v);
			}, null);
			// On failure the fields keep their old values; because ReadXml changes this struct,
			// calling it on a copy, such as one returned by a property, loses the result.
			if (result)
			{
				Orientation = orientation;
				Location = location;
				Direction = direction;
				Zoom = zoom;
			}
			return result;
		}
	}
}
