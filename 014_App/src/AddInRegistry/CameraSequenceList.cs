/*
 * Keeps a chart model's camera sequences in an editable binding list and moves them, and single
 * camera poses, to and from XML. Every sequence gets the list's model, whether it is added through
 * the binding UI or read from XML, so it can resolve named views against that model. Writing calls
 * each CameraSequence.WriteXml inside a CameraSequences wrapper, and reading passes each child to
 * CameraSequence.FromXml. CameraView holds an orientation, location, direction and zoom as
 * attributes of a Camera element.
 */
namespace AddInRegistry
{
	using System.ComponentModel;
	using System.Linq;
	using System.Xml;
	using Interop;
	using Packaging;
	using XmlHelper = Parsing.XmlHelper;

	internal class CameraSequenceList : BindingList<Bindings.CameraSequence>
	{
		private const string ElementName = "CameraSequences";
		private readonly Curves.DataBoundChart model;

		public CameraSequenceList(Curves.DataBoundChart model)
		{
			this.model = model;
			base.AllowNew = true;
			base.AllowRemove = true;
			base.AllowEdit = true;
		}

		/// <summary>
		/// Names the new sequence CameraSequenceN, starting N at Count + 1 and stepping up until no
		/// existing name matches; e.g. with CameraSequence1 and CameraSequence3 present, N starts
		/// at 3, clashes, and becomes 4.
		/// </summary>
		protected override object AddNewCore()
		{
			int suffixNumber;
			Bindings.CameraSequence rn = new Bindings.CameraSequence(model);
			suffixNumber = base.Count + 1;
			while (Enumerable.Any(this, existing => ExtensionMatcher.NameEquals(existing.Name, "CameraSequence" + suffixNumber)))
			{
				suffixNumber++;
			}
			rn.Name = "CameraSequence" + suffixNumber;
			Add(rn);
			return rn;
		}

		public void WriteXml(XmlWriter writer, Bindings.ItemWriter context)
		{
			// An empty list writes nothing, not even the wrapper element.
			if (base.Count > 0)
			{
				writer.WriteStartElement("CameraSequences");
				foreach (Bindings.CameraSequence item in this)
				{
					item.WriteXml(writer, context);
				}
				writer.WriteEndElement();
			}
		}

		public bool ReadXml(XmlReader reader, Bindings.ItemReader context)
		{
			return XmlHelper.ReadElement(reader, "CameraSequences", null, delegate (XmlReader xmlReader)
			{
				// FromXml gives null for a child not named CameraSequence, and this callback then
				// returns false instead of adding it.
				Bindings.CameraSequence sequence = Bindings.CameraSequence.FromXml(reader, context, model);
				if (sequence != null)
				{
					Add(sequence);
					return true;
				}
				return false;
			});
		}
	}

	public struct CameraView
	{
		internal EvlaRex.DisplayOrientation Orientation;
		public AldaLix.Vector3 Location;
		public AldaLix.Vector3 Direction;
		public double Zoom;

		private const string ElementName = "Camera";

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(ElementName);
			XmlHelper.WriteStringAttribute(writer, "Orientation", Orientation.ToString());
			XmlHelper.WriteStringAttribute(writer, "Location", VectorConverter.Vector3ToString(Location));
			XmlHelper.WriteStringAttribute(writer, "Direction", VectorConverter.Vector3ToString(Direction));
			XmlHelper.WriteAttribute(writer, "Zoom", Zoom, 0.0);
			writer.WriteEndElement();
		}

		public bool ReadXml(XmlReader reader)
		{
			// Locals start at Top, zero vectors and zero zoom, so an attribute that is absent or
			// empty keeps that value.
			EvlaRex.DisplayOrientation orientation = EvlaRex.DisplayOrientation.Top;
			AldaLix.Vector3 location = AldaLix.Vector3.ZERO;
			AldaLix.Vector3 direction = AldaLix.Vector3.ZERO;
			double zoom = 0.0;
			bool flag = XmlHelper.ReadElement(reader, ElementName, delegate (XmlReader xmlReader)
			{
				XmlHelper.ReadAttribute<EvlaRex.DisplayOrientation>(xmlReader, "Orientation", delegate (EvlaRex.DisplayOrientation v)
				{
					orientation = v;
				});
				string attribute = xmlReader.GetAttribute("Location");
				if (!string.IsNullOrEmpty(attribute))
				{
					location = VectorConverter.ParseVector3(attribute);
				}
				string attribute2 = xmlReader.GetAttribute("Direction");
				if (!string.IsNullOrEmpty(attribute2))
				{
					direction = VectorConverter.ParseVector3(attribute2);
				}
				XmlHelper.ReadAttribute(xmlReader, "Zoom", delegate (double v)
				{
					zoom = v;
				});
			}, null);
			// Fields change only when ReadElement reports success; otherwise the struct keeps its
			// previous values.
			if (flag)
			{
				Orientation = orientation;
				Location = location;
				Direction = direction;
				Zoom = zoom;
			}
			return flag;
		}
	}
}
