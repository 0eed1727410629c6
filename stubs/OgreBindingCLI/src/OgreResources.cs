// Stand-in for the Ogre renderer plug-in (OgreBindingCLI.dll): the resource managers. Materials, textures
// and meshes are kept by name with what was set on them (colour, textures, alpha; sizes; the bounds and
// sub-mesh materials of a mesh's geometry), overlays keep their elements, and a font has even glyph metrics.
// Nothing is loaded onto a device.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AldaLix;
using OgreBindingInterfaces;

namespace OgreBindingCLI
{
    internal sealed class OgreMaterial
    {
        public ColourValue Colour = ColourValue.White;
        public double Alpha = 1;
        public string Texture, NormalMap, MetalRoughness, CubicTexture, EnvironmentMaterial;
        public double TextureRotation;
        public bool Solid = true, Loaded, BackfacesOnly, CastsShadows = true, DepthWrite = true, Lighting = true, Instancing, SkeletonAnimation;

        public OgreMaterial Clone() => (OgreMaterial)MemberwiseClone();
    }

    internal sealed class OgreMaterialManager : IOgreMaterialManager
    {
        internal const string DefaultScheme = "Default";

        private readonly Dictionary<string, OgreMaterial> materials = new Dictionary<string, OgreMaterial>();
        private readonly Dictionary<string, float[]> passConstants = new Dictionary<string, float[]>();

        private OgreMaterial Get(string name) =>
            materials.TryGetValue(name, out OgreMaterial material) ? material : throw new ArgumentException("No material named '" + name + "' exists.");

        /// <summary>
        /// A material to clone or load: one made here, else one of the engine's material scripts, which the stand-in
        /// does not read (they are not in the tree): that one stands as a plain material of its name.
        /// </summary>
        private OgreMaterial Script(string name)
        {
            if (!materials.TryGetValue(name, out OgreMaterial material))
                materials[name] = material = new OgreMaterial();
            return material;
        }

        public void ForceLoadMaterial(string name) => Script(name).Loaded = true;

        public void UnloadMaterial(string name) => Get(name).Loaded = false;

        public void RemoveMaterial(string name) => materials.Remove(name);

        public bool Exists(string name) => materials.ContainsKey(name);

        public void CreateEmpty(string name) => materials[name] = new OgreMaterial();

        public void CreateClone(string name, string baseMaterialName) => materials[name] = Script(baseMaterialName).Clone();

        public void CreateUniformLitDecal(string material, string textureName) => materials[material] = new OgreMaterial { Texture = textureName };

        public void CreatePointWithVertexProgram(string name, string baseMaterialName, string vertexProgramName, string fragmentProgramName, int pointSize) =>
            CreateClone(name, baseMaterialName);

        public void ModifyShowJustBackfaces(string material) => Get(material).BackfacesOnly = true;

        public void ModifyColor(string material, ColourValue color) => Get(material).Colour = color;

        public void ModifyTexture(string material, string textureName) => Get(material).Texture = textureName;

        public void ModifyNormalMap(string material, string textureName) => Get(material).NormalMap = textureName;

        public void ModifyMetalRoughness(string material, string textureName) => Get(material).MetalRoughness = textureName;

        public void ModifyIBLMapFromMaterial(string material, string materialName) => Get(material).EnvironmentMaterial = materialName;

        public void ModifyCubicTexture(string material, string textureName) => Get(material).CubicTexture = textureName;

        public void ModifyAlpha(string material, double alpha) => Get(material).Alpha = alpha;

        public void ModifyNoShadowAndNoDepthWrite(string material)
        {
            OgreMaterial m = Get(material);
            m.CastsShadows = false;
            m.DepthWrite = false;
        }

        public void ModifyNoShadowNoLightingAlphaBlend(string material)
        {
            OgreMaterial m = Get(material);
            m.CastsShadows = false;
            m.Lighting = false;
        }

        public void ModifyDepthWriteAndDepthCheck(string material, bool depthWriteAndCheck) => Get(material).DepthWrite = depthWriteAndCheck;

        public void ModifyTextureRotation(string material, double radianAngle) => Get(material).TextureRotation = radianAngle;

        public void ModifySolid(string material, bool bIsSolid) => Get(material).Solid = bIsSolid;

        public void ModifyAllMaterialsFragmentProgramParameter(string passName, string constantName, float[] values) =>
            passConstants[passName + "/" + constantName] = values;

        public void ModifyUseInstancing(string material) => Get(material).Instancing = true;

        public void ModifyUseSkeletonAnimation(string material) => Get(material).SkeletonAnimation = true;

        public int LoadedCount => materials.Values.Count(m => m.Loaded);

        public int TotalCount => materials.Count;

        public string MemorySize => "0 KB";

        public IEnumerable<string> Names => materials.Keys.ToList();

        public string DefaultSchemeName => DefaultScheme;

        public bool UseHWSkeletalAnimation { get; set; }
    }

    internal sealed class OgreTextureManager : IOgreTextureManager
    {
        private sealed class Texture
        {
            public string Name;
            public Size Size;
            public Action<Bitmap> Update;
        }

        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        private object Add(string name, Size size, Action<Bitmap> update = null)
        {
            var texture = new Texture { Name = name, Size = size, Update = update };
            textures[name] = texture;
            return texture;
        }

        /// <summary>A texture of an image file takes the image's size; a solid colour or missing file is one texel.</summary>
        public object CreateTexture(string name, int mipLevels, ITextureSource source)
        {
            Size size = new Size(1, 1);
            if (!source.IsSolid && System.IO.File.Exists(source.FileName))
            {
                try
                {
                    using (Image image = Image.FromFile(source.FileName))
                        size = image.Size;
                }
                catch (OutOfMemoryException)
                {
                    // GDI+'s answer to a file that is no image it reads.
                }
            }
            return Add(name, size);
        }

        public object CreateCubicTexture(string name, ITextureSource[] sources) => Add(name, new Size(1, 1));

        public object CreateDynamicEnvironmentMapCubicTexture(string name, IOgreSceneManager sceneManager) => Add(name, new Size(1, 1));

        public object CreateDynamicTexture(string name, int width, int height, Action<Bitmap> updateAction) => Add(name, new Size(width, height), updateAction);

        public void RemoveTexture(object handle)
        {
            textures.Remove(((Texture)handle).Name);
        }

        /// <summary>Hands a bitmap of the texture's size to the texture's drawing action.</summary>
        public void UpdateDynamicTexture(object handle)
        {
            var texture = (Texture)handle;
            if (texture.Update == null)
                return;
            using (var bitmap = new Bitmap(texture.Size.Width, texture.Size.Height))
                texture.Update(bitmap);
        }

        public Size SizeOfTexture(string name) => textures.TryGetValue(name, out Texture texture) ? texture.Size : Size.Empty;

        public bool Exists(string name) => textures.ContainsKey(name);

        public int LoadedCount => textures.Count;

        public int TotalCount => textures.Count;

        public string MemorySize => "0 KB";

        public IEnumerable<string> Names => textures.Keys.ToList();
    }

    /// <summary>
    /// A mesh made of a geometry source: its bounds and the material of each sub-mesh. As a manually loaded mesh
    /// it reads the source when it is loaded (Load, Reload, UpdateInPlace) or first needed, not when it is set up.
    /// </summary>
    internal sealed class OgreMesh : IOgreMeshInfo
    {
        private readonly OgreMeshCreator creator;
        private readonly IGeometrySource source;
        private AxisAlignedBox bounds = new AxisAlignedBox();
        private List<string> subMeshMaterials = new List<string>();

        public OgreMesh(OgreMeshCreator creator, string name, IGeometrySource source)
        {
            this.creator = creator;
            this.source = source;
            MeshName = name;
        }

        public string Name => MeshName;

        public string MeshName { get; }

        public bool HasSkeleton => source.BoneHierarchy != null && source.BoneHierarchy.Length > 0;

        internal bool Loaded { get; private set; }

        internal AxisAlignedBox Bounds
        {
            get
            {
                Load();
                return bounds;
            }
        }

        internal List<string> SubMeshMaterials
        {
            get
            {
                Load();
                return subMeshMaterials;
            }
        }

        public void Invalidate()
        {
            Loaded = false;
        }

        public void Reload()
        {
            Loaded = false;
            Load();
        }

        /// <summary>Reads the geometry's pieces, unless loaded: their vertices make the bounds, their materials the sub-meshes.</summary>
        public void Load()
        {
            if (Loaded)
                return;
            var box = new AxisAlignedBox();
            var materials = new List<string>();
            foreach (IGeometryPieceSource piece in source.Pieces ?? Enumerable.Empty<IGeometryPieceSource>())
            {
                using (IGeometryPieceSourceData data = piece.OpenData())
                {
                    materials.Add(data.MaterialName);
                    foreach (PNTCVert vertex in data.Vertices ?? Enumerable.Empty<PNTCVert>())
                        box.Merge(vertex.Position);
                }
            }
            bounds = box;
            subMeshMaterials = materials;
            Loaded = true;
        }

        public void UpdateInPlace() => Reload();

        public void Dispose()
        {
            creator.Remove(this);
        }
    }

    internal sealed class OgreMeshCreator : IOgreMeshCreator
    {
        private readonly Dictionary<string, OgreMesh> meshes = new Dictionary<string, OgreMesh>();

        public IOgreMeshInfo SetupStandardMesh(string meshName, IGeometrySource source)
        {
            var mesh = new OgreMesh(this, meshName, source);
            meshes[meshName] = mesh;
            return mesh;
        }

        internal OgreMesh Find(string name) => meshes.TryGetValue(name, out OgreMesh mesh) ? mesh : null;

        internal void Remove(OgreMesh mesh)
        {
            if (Find(mesh.Name) == mesh)
                meshes.Remove(mesh.Name);
        }

        public int LoadedCount => meshes.Values.Count(m => m.Loaded);

        public int TotalCount => meshes.Count;

        public string MemorySize => "0 KB";

        public IEnumerable<string> Names => meshes.Keys.ToList();

        public string GetMaterialForSubMeshOfMesh(string meshName, int subMeshIndex)
        {
            OgreMesh mesh = Find(meshName);
            return mesh != null && subMeshIndex >= 0 && subMeshIndex < mesh.SubMeshMaterials.Count ? mesh.SubMeshMaterials[subMeshIndex] : null;
        }

        /// <summary>The meshes are read again when next needed.</summary>
        public void NotifyDeviceRestored()
        {
            foreach (OgreMesh mesh in meshes.Values)
                mesh.Invalidate();
        }
    }

    internal sealed class OgreFontManager : IOgreFontManager
    {
        private readonly Dictionary<string, OgreFont> fonts = new Dictionary<string, OgreFont>();

        public IOgreFont GetFont(string fontName)
        {
            if (!fonts.TryGetValue(fontName, out OgreFont font))
                fonts[fontName] = font = new OgreFont(fontName);
            return font;
        }
    }

    /// <summary>A font whose glyphs are laid out on a 16 by 16 grid of its texture, each half as wide as high.</summary>
    internal sealed class OgreFont : IOgreFont
    {
        private const int Cells = 16;

        public OgreFont(string name)
        {
            TextureName = name + "Texture";
        }

        public string TextureName { get; }

        public double PtSize => 32;

        public double GetGlyphAspectRatio(uint character) => 0.5;

        public double GetGlyphAdvance(uint character) => 0.5;

        public double GetGlyphBearing(uint character) => 0;

        public Vector4 GetGlyphTextureCoordinates(uint character)
        {
            uint cell = character % (Cells * Cells);
            double size = 1.0 / Cells, left = cell % Cells * size, top = cell / Cells * size;
            return new Vector4(left, top, left + size / 2, top + size);
        }
    }

    internal sealed class OgreOverlayManager : IOgreOverlayManager
    {
        private readonly Dictionary<string, OgreOverlay> overlays = new Dictionary<string, OgreOverlay>();
        private readonly Dictionary<string, OgreOverlayElement> elements = new Dictionary<string, OgreOverlayElement>();

        public IOgreOverlay GetByName(string name) => overlays.TryGetValue(name, out OgreOverlay overlay) ? overlay : null;

        public IOgreOverlay CreateOverlay(string name)
        {
            if (overlays.ContainsKey(name))
                throw new ArgumentException("An overlay named '" + name + "' already exists.");
            var overlay = new OgreOverlay(this, name);
            overlays.Add(name, overlay);
            return overlay;
        }

        public void DestroyOverlay(IOgreOverlay overlay)
        {
            overlays.Remove(overlay.Name);
        }

        public IOgreOverlayElement CreateOverlayElement(string type, string name)
        {
            if (elements.ContainsKey(name))
                throw new ArgumentException("An overlay element named '" + name + "' already exists.");
            var element = new OgreOverlayElement(this, type, name);
            elements.Add(name, element);
            return element;
        }

        public void DestroyOverlayElement(IOgreOverlayElement element)
        {
            elements.Remove(element.Name);
        }
    }

    internal sealed class OgreOverlay : IOgreOverlay
    {
        private readonly OgreOverlayManager manager;
        private readonly List<IOgreOverlayElement> elements = new List<IOgreOverlayElement>();

        public OgreOverlay(OgreOverlayManager manager, string name)
        {
            this.manager = manager;
            Name = name;
        }

        public string Name { get; }

        internal bool IsShown { get; private set; }

        internal double ScrollX { get; private set; }

        internal double ScrollY { get; private set; }

        internal Radian Rotation { get; private set; }

        public void Add2D(IOgreOverlayElement element) => elements.Add(element);

        public void Remove2D(IOgreOverlayElement element) => elements.Remove(element);

        public void Show() => IsShown = true;

        public void Hide() => IsShown = false;

        public void SetScroll(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public void SetRotate(Radian r) => Rotation = r;

        public void Dispose() => manager.DestroyOverlay(this);
    }

    internal sealed class OgreOverlayElement : IOgreOverlayElement
    {
        private readonly OgreOverlayManager manager;
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
        private readonly Dictionary<string, IOgreOverlayElement> children = new Dictionary<string, IOgreOverlayElement>();

        public OgreOverlayElement(OgreOverlayManager manager, string type, string name)
        {
            this.manager = manager;
            Type = type;
            Name = name;
        }

        public string Name { get; }

        internal string Type { get; }

        internal bool IsShown { get; private set; } = true;

        public void SetParameter(string param, string value) => parameters[param] = value;

        public string MaterialName { set; get; }

        public ColourValue Color { set; get; }

        public OverlayMetricsMode MetricsMode { set; get; }

        public void SetEnabled(bool bEnabled) => IsEnabled = bEnabled;

        public void Show() => IsShown = true;

        public void Hide() => IsShown = false;

        public string Caption { set; get; }

        public bool IsEnabled { get; private set; } = true;

        public void AddChild(IOgreOverlayElement element) => children[element.Name] = element;

        public void RemoveChild(string name) => children.Remove(name);

        public IOgreOverlayElement GetChild(string name) => children.TryGetValue(name, out IOgreOverlayElement child) ? child : null;

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Width { set; get; }

        public double Height { set; get; }

        public void SetPosition(double x, double y)
        {
            Left = x;
            Top = y;
        }

        public void SetDimensions(double w, double h)
        {
            Width = w;
            Height = h;
        }

        public void Dispose() => manager.DestroyOverlayElement(this);
    }
}
