/*
 * Base for materials that can appear in a library, be shown in a property grid and be saved to
 * XML. Each instance has a Guid that identifies it in XML. WriteXml writes the full definition
 * with that Id, WriteReference writes only a MaterialRef and registers the material with the
 * ModelWriter so it is listed once, and ReadReference resolves the Id through the ModelReader.
 * ReadMaterial picks a concrete type by element name and lets the subclass read its attributes and
 * body through the virtual hooks. GetMaterial lazily creates the renderable IMaterial through a
 * factory and caches it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using AddInContexts;
using AgentModel;
using AgentPopulations;
using App.Drawing;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.Tokens;
using Parsing;
using Presentation;
using PropertyGrid;
using Dorvetec;
using AldaLix;

namespace Displays;

internal abstract class MaterialBase : IDisposable, ILibraryItem, INotifyPropertyChanged, IItemDescriptor, IGridObject
{
	/// <summary>
	/// Adapts the attribute and body hooks to XmlHelper.A; an Id attribute replaces the
	/// constructor's Guid, and new Guid throws FormatException when the Id is malformed.
	/// </summary>
	private sealed class MaterialXmlReader
	{
		public MaterialBase material;

		public ModelReader context;

		internal void ReadAttributes(XmlReader reader)
		{
			string id = reader.GetAttribute("Id");
			if (!string.IsNullOrEmpty(id))
			{
				material.uniqueId = new Guid(id);
			}
			material.ReadAttributesFromXml(reader);
		}

		internal bool ReadBody(XmlReader reader)
		{
			return material.ReadBodyFromXml(reader, context);
		}
	}

	private sealed class MaterialReferenceReader
	{
		public MaterialBase material;

		public ModelReader context;

		/// <summary>
		/// The Id attribute is required, since a missing one makes new Guid throw; an Id the
		/// context cannot resolve leaves material null.
		/// </summary>
		internal void ReadId(XmlReader reader)
		{
			string id = reader.GetAttribute("Id");
			Guid guid = new Guid(id);
			material = context.FindMaterial(guid);
		}
	}

	/// <summary>
	/// Holds one IMaterial per factory, kept only while that factory object is alive; used when
	/// SpecializePerMaterialProvider is true.
	/// </summary>
	private System.Runtime.CompilerServices.ConditionalWeakTable<IMaterialFactory, IMaterial> materialsPerProvider = new System.Runtime.CompilerServices.ConditionalWeakTable<IMaterialFactory, IMaterial>();

	/// <summary>
	/// The single shared IMaterial, held weakly so it can be collected and rebuilt on the next
	/// GetMaterial.
	/// </summary>
	private WeakReference materialReference;

	protected Guid uniqueId = Guid.Empty;

	private const string MaterialRefElement = "MaterialRef";

	public event Action<ILibraryItem> Changed;

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// When overridden to return true, GetMaterial builds a separate IMaterial for each factory
	/// instead of one shared instance.
	/// </summary>
	internal virtual bool SpecializePerMaterialProvider => false;

	public object Item => this;

	public string Group => null;

	public int GroupImportance => 0;

	public string DisplayName => Name;

	public string Category => null;

	public int IconIndex => -1;

	public int StateIconIndex => -1;

	public string Summary => null;

	public virtual int ByteCount => 0;

	internal abstract IMaterial CreateMaterial(IMaterialFactory provider);

	/// <summary>
	/// In per-provider mode a cached entry is returned, or one is created and stored, and provider
	/// must not be null because ConditionalWeakTable rejects null keys. Otherwise the weakly held
	/// material is reused for any provider while it is alive; once it is gone and provider is null,
	/// the result is null.
	/// </summary>
	public IMaterial GetMaterial(IMaterialFactory provider)
	{
		IMaterial material = null;
		if (SpecializePerMaterialProvider)
		{
			if (materialsPerProvider.TryGetValue(provider, out var value))
			{
				return value;
			}
			material = CreateMaterial(provider);
			materialsPerProvider.Add(provider, material);
		}
		else
		{
			if (materialReference != null)
			{
				material = materialReference.Target as IMaterial;
			}
			if (materialReference == null || material == null)
			{
				if (provider != null)
				{
					material = CreateMaterial(provider);
					materialReference = new WeakReference(material);
				}
			}
		}
		return material;
	}

	/// <summary>
	/// Replaces an empty Guid, which the constructor never leaves but a subclass can set through
	/// the protected field.
	/// </summary>
	private void EnsureUniqueId()
	{
		if (uniqueId == Guid.Empty)
		{
			uniqueId = Guid.NewGuid();
		}
	}

	public Guid UniqueID
	{
		get
		{
			EnsureUniqueId();
			return uniqueId;
		}
	}

	public abstract string Name { get; }

	public abstract string Description { get; }

	public abstract Image GetOrCreateThumbnail(IHostProvider host, int width, int height);

	public abstract string ObjectType { get; }

	public abstract Image Icon { get; }

	public abstract void Rename(string newName);

	public abstract bool CanRenameTo(string newName, ref string error);

	public MaterialBase()
	{
		uniqueId = Guid.NewGuid();
	}

	public void Dispose()
	{
		ReleaseResources(disposing: true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Only the disposing path releases anything; the weakly held material is disposed only if it
	/// has not been collected, while per-provider entries go with the old table.
	/// </summary>
	protected virtual void ReleaseResources(bool disposing)
	{
		if (!disposing)
		{
			return;
		}
		materialsPerProvider = new System.Runtime.CompilerServices.ConditionalWeakTable<IMaterialFactory, IMaterial>(); // net48's table has no Clear: a new one drops every entry
		IMaterial material = null;
		if (materialReference != null)
		{
			material = materialReference.Target as IMaterial;
		}
		if (material != null)
		{
			material.Dispose();
			material = null;
		}
		materialReference = null;
	}

	protected void RaiseChanged()
	{
		if (Changed != null)
		{
			Changed(this);
		}
	}

	public IGridObject PropertyGridObject => this;

	protected void RaisePropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public string GetGridObjectClassName()
	{
		return BitmapFactory.Cw();
	}

	public string GetGridObjectDescription()
	{
		return BitmapFactory.Cv();
	}

	public string GetGridObjectInstanceName()
	{
		return Name;
	}

	internal virtual void WriteAttributesToXml(XmlWriter writer)
	{
	}

	internal virtual void WriteBodyToXml(XmlWriter writer, ModelWriter context)
	{
	}

	/// <summary>
	/// Writes the field directly, while WriteReference goes through UniqueID, which first replaces
	/// an empty Guid.
	/// </summary>
	public void WriteXml(XmlWriter writer, ModelWriter context)
	{
		writer.WriteStartElement(XmlElementName);
		XmlHelper.a(writer, "Id", uniqueId.ToString());
		WriteAttributesToXml(writer);
		WriteBodyToXml(writer, context);
		writer.WriteEndElement();
	}

	public void WriteReference(XmlWriter writer, ModelWriter context)
	{
		writer.WriteStartElement("MaterialRef");
		XmlHelper.a(writer, "Id", UniqueID.ToString());
		writer.WriteEndElement();
		// Registers the material once per ModelWriter, matched by Id, so several references to one
		// material produce a single entry in Materials.
		if (context.Materials.Find(HasSameId) == null)
		{
			context.Materials.Add(this);
		}
	}

	internal virtual void ReadAttributesFromXml(XmlReader reader)
	{
	}

	internal virtual bool ReadBodyFromXml(XmlReader reader, ModelReader context)
	{
		return false;
	}

	public void ReadXml(XmlReader reader, ModelReader context)
	{
		MaterialXmlReader materialReader = new MaterialXmlReader();
		materialReader.material = this;
		materialReader.context = context;
		// When the subclass reports this material as already defined, the whole element, children
		// included, is skipped and the instance keeps its state.
		if (IsAlreadyDefined)
		{
			reader.Skip();
		}
		else
		{
			XmlHelper.A(reader, reader.Name, materialReader.ReadAttributes, materialReader.ReadBody);
		}
	}

	/// <summary>
	/// Returns what XmlHelper.A returns whether or not the Id resolved; onMaterial runs only when a
	/// material was found.
	/// </summary>
	public static bool ReadReference(XmlReader reader, ModelReader context, Action<MaterialBase> onMaterial)
	{
		MaterialReferenceReader referenceReader = new MaterialReferenceReader();
		referenceReader.context = context;
		referenceReader.material = null;
		bool result = XmlHelper.A(reader, "MaterialRef", referenceReader.ReadId, (XmlHelper.ElementHandler)null);
		if (referenceReader.material != null)
		{
			onMaterial(referenceReader.material);
		}
		return result;
	}

	/// <summary>
	/// Matches exactly the four element names that ReadMaterial turns into instances.
	/// </summary>
	public static bool IsKnownMaterialType(string elementName)
	{
		return elementName == "ColorMaterial" || elementName == "TextureMaterial" || elementName == "CubicTextureMaterial" || elementName == "PBRTextureMaterial";
	}

	/// <summary>
	/// Each known name gets an empty instance that ReadXml then fills; any other name returns null
	/// without moving the reader. For CubicTextureMaterial the context must be a LoadContext, or
	/// the cast throws.
	/// </summary>
	public static MaterialBase ReadMaterial(XmlReader reader, ModelReader context)
	{
		MaterialBase material = null;
		if (reader.Name == "ColorMaterial")
		{
			material = new ColorMaterial(Color.Empty);
		}
		else if (reader.Name == "TextureMaterial")
		{
			material = new FileTextureMaterial(null, null);
		}
		else if (reader.Name == "CubicTextureMaterial")
		{
			material = new CubicSkybox((Bitmap[])null, (string)null, ((LoadContext)context).GetContext());
		}
		else if (reader.Name == "PBRTextureMaterial")
		{
			material = new PbrTextureMaterial(null);
		}
		if (material != null)
		{
			material.ReadXml(reader, context);
		}
		return material;
	}

	private bool HasSameId(MaterialBase other)
	{
		return other.UniqueID == UniqueID;
	}

	public abstract GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context);

	internal abstract string XmlElementName { get; }

	protected internal abstract bool IsAlreadyDefined { get; }
}
