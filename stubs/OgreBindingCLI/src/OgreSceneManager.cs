// Stand-in for the Ogre renderer plug-in (OgreBindingCLI.dll): the scene manager, which makes and keeps the
// nodes, objects, cameras and lights of one scene and answers ray, box and volume queries against the world
// bounds of the objects attached under its root; its sky system and offscreen images draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AldaLix;
using OgreBindingInterfaces;

namespace OgreBindingCLI
{
    internal sealed class OgreSceneManager : IOgreSceneManager
    {
        private readonly OgreRoot root;
        private readonly OgreSceneNode rootNode;
        private readonly Dictionary<string, OgreSceneNode> nodes = new Dictionary<string, OgreSceneNode>();
        private readonly Dictionary<string, OgreMoveableObject> objects = new Dictionary<string, OgreMoveableObject>();
        private readonly Dictionary<string, OgreInstanceManager> instanceManagers = new Dictionary<string, OgreInstanceManager>();
        private readonly Dictionary<string, OgreCamera> cameras = new Dictionary<string, OgreCamera>();
        private readonly List<OgreLight> lights = new List<OgreLight>();
        private int nameCounter;

        public OgreSceneManager(OgreRoot root, string name, OgreSceneManagerType type)
        {
            this.root = root;
            Name = name;
            rootNode = new OgreSceneNode(this, "Ogre/SceneRoot");
            ImageCreator = new OgreImageCreator(this);
        }

        public string Name { get; }

        internal string NextNodeName() => "Unnamed_" + ++nameCounter;

        internal OgreSceneNode AddNode(string name)
        {
            if (nodes.ContainsKey(name))
                throw new ArgumentException("A scene node named '" + name + "' already exists.");
            var node = new OgreSceneNode(this, name);
            nodes.Add(name, node);
            return node;
        }

        internal IEnumerable<OgreEntity> Entities => objects.Values.OfType<OgreEntity>();

        private T Add<T>(T item) where T : OgreMoveableObject
        {
            if (objects.ContainsKey(item.Name))
                throw new ArgumentException("An object named '" + item.Name + "' already exists.");
            objects.Add(item.Name, item);
            return item;
        }

        private void Destroy(OgreMoveableObject item)
        {
            if (item == null)
                return;
            item.Node?.Detach(item);
            objects.Remove(item.Name);
        }

        /// <summary>The objects attached under the root whose query flags share a bit with the mask, with their world bounds.</summary>
        private IEnumerable<KeyValuePair<OgreMoveableObject, AxisAlignedBox>> Queryable(uint queryMask)
        {
            foreach (OgreMoveableObject item in objects.Values)
            {
                if ((item.QueryFlags & queryMask) == 0 || item.Node == null || !item.Node.InScene)
                    continue;
                AxisAlignedBox box = item.GetWorldBoundingBox(true);
                if (!box.IsNull)
                    yield return new KeyValuePair<OgreMoveableObject, AxisAlignedBox>(item, box);
            }
        }

        private static OgreSceneQueryResult Result(OgreMoveableObject item) =>
            new OgreSceneQueryResult(item.Name, item.VisibilityFlags, item.QueryFlags, item.Node);

        private static bool Overlaps(AxisAlignedBox a, AxisAlignedBox b) =>
            a.Minimum.x <= b.Maximum.x && b.Minimum.x <= a.Maximum.x &&
            a.Minimum.y <= b.Maximum.y && b.Minimum.y <= a.Maximum.y &&
            a.Minimum.z <= b.Maximum.z && b.Minimum.z <= a.Maximum.z;

        /// <summary>A box is outside the volume when all its corners lie on the outside of one of its planes.</summary>
        private static bool Inside(PlaneBoundedVolume volume, AxisAlignedBox box)
        {
            Vector3[] corners = box.GetAllCorners();
            return volume.Planes.All(plane => corners.Any(corner => plane.GetSide(corner) != volume.Outside));
        }

        public IOgreRegionSceneQuery CreateAABBQuery(AxisAlignedBox bbox, uint queryMask) =>
            new OgreSceneQuery(() => Queryable(queryMask).Where(p => Overlaps(p.Value, bbox)).Select(p => Result(p.Key)).ToList());

        public IOgreRegionSceneQuery CreatePlaneBoundedVolumeQuery(PlaneBoundedVolume volume, uint queryMask) =>
            new OgreSceneQuery(() => Queryable(queryMask).Where(p => Inside(volume, p.Value)).Select(p => Result(p.Key)).ToList());

        public IOgreRaySceneQuery CreateRayQuery(Ray ray, uint queryMask, bool sortByDistance) =>
            new OgreSceneQuery(() =>
            {
                var hits = Queryable(queryMask)
                    .Select(p => new { Item = p.Key, Hit = ray.Intersects(p.Value) })
                    .Where(h => h.Hit.first && h.Hit.second >= 0).ToList();
                if (sortByDistance)
                    hits = hits.OrderBy(h => h.Hit.second).ToList();
                return hits.Select(h => Result(h.Item)).ToList();
            });

        /// <summary>An entity of a mesh the mesh creator made.</summary>
        public IOgreEntity CreateEntity(string entityName, string meshName)
        {
            OgreMesh mesh = ((OgreMeshCreator)root.MeshCreator).Find(meshName)
                ?? throw new ArgumentException("No mesh named '" + meshName + "' exists.");
            return Add(new OgreEntity(entityName, mesh, root.DefaultVisibilityFlags));
        }

        public void DestroyEntity(IOgreEntity entity) => Destroy((OgreMoveableObject)entity);

        public IOgreManualObject CreateManualObject(string name) => Add(new OgreManualObject(name, root.DefaultVisibilityFlags));

        public void DestroyManualObject(IOgreManualObject obj) => Destroy((OgreMoveableObject)obj);

        public IOgreBillboardSet CreateBillboardSet(string name) => Add(new OgreBillboardSet(name, root.DefaultVisibilityFlags));

        public void DestroyBillboardSet(IOgreBillboardSet billboardSet) => Destroy((OgreMoveableObject)billboardSet);

        public IOgreInstanceManager CreateInstanceManager(string name, string meshName, int subMeshIndex)
        {
            OgreMesh mesh = ((OgreMeshCreator)root.MeshCreator).Find(meshName)
                ?? throw new ArgumentException("No mesh named '" + meshName + "' exists.");
            var manager = new OgreInstanceManager(name, mesh, subMeshIndex);
            instanceManagers.Add(name, manager);
            return manager;
        }

        public void DestroyInstanceManager(IOgreInstanceManager instanceManager)
        {
            instanceManagers.Remove(instanceManager.Name);
        }

        public IOgreInstancedEntity CreateInstancedEntity(string materialName, string managerName)
        {
            if (!instanceManagers.TryGetValue(managerName, out OgreInstanceManager manager))
                throw new ArgumentException("No instance manager named '" + managerName + "' exists.");
            return Add(new OgreInstancedEntity(managerName + "/Instance" + ++nameCounter, materialName, manager, root.DefaultVisibilityFlags));
        }

        public void DestroyInstancedEntity(IOgreInstancedEntity instancedEntity) => Destroy((OgreMoveableObject)instancedEntity);

        public IOgreSceneNode RootSceneNode => rootNode;

        /// <summary>Takes the node out of the graph: its children go with it, its objects are detached.</summary>
        public void DestroySceneNode(string nodeName)
        {
            if (!nodes.TryGetValue(nodeName, out OgreSceneNode node))
                throw new ArgumentException("No scene node named '" + nodeName + "' exists.");
            node.Detach();
            node.DetachAllObjects();
            foreach (OgreSceneNode child in node.Children.ToList())
                node.RemoveChild(child);
            nodes.Remove(nodeName);
        }

        public bool GetEntityWorldBoundingBox(string moveableName, out AxisAlignedBox bbox)
        {
            bbox = null;
            if (!objects.TryGetValue(moveableName, out OgreMoveableObject item) || !(item is OgreEntity))
                return false;
            bbox = item.GetWorldBoundingBox(true);
            return true;
        }

        public IOgreCamera CreateCamera(string name)
        {
            if (cameras.ContainsKey(name))
                throw new ArgumentException("A camera named '" + name + "' already exists.");
            var camera = new OgreCamera(this, name);
            cameras.Add(name, camera);
            return camera;
        }

        internal void Remove(OgreCamera camera) => cameras.Remove(camera.Name);

        public IOgreLight CreateDirectionalLight(string name)
        {
            var light = new OgreLight(name);
            lights.Add(light);
            return light;
        }

        public void DestroyLight(IOgreLight light)
        {
            lights.Remove((OgreLight)light);
        }

        public ColourValue AmbientLight { set; get; }

        public IOgreImageCreator ImageCreator { get; }

        public IOgreCaelumSystem CreateCaelumSystem() => new OgreCaelumSystem();

        public IOgreRenderSystem DestinationRenderSystem => root.ActiveRenderSystem;

        public double ShadowFarDistance { get; set; }

        internal string ShadowTechnique { get; private set; }

        public void SetupNoShadows()
        {
            ShadowTechnique = null;
        }

        public void SetupLiSPSMShadows(string shadowCasterMaterial)
        {
            ShadowTechnique = "LiSPSM " + shadowCasterMaterial;
        }

        internal string SkyBoxMaterial { get; private set; }

        public void SetSkyBox(bool bEnable, string materialName, double distance)
        {
            SkyBoxMaterial = bEnable ? materialName : null;
        }

        internal string EnvironmentMap { get; private set; }

        public void SetEnvironmentMap(string materialName, string updateMaterialPostfix)
        {
            EnvironmentMap = materialName;
        }

        public void _notifyLightsDirty()
        {
        }

        internal int MaximumWorldBoxSize { get; private set; }

        public void SetMaximumWorldBoxSize(int lengthOfSideOfBox)
        {
            MaximumWorldBoxSize = lengthOfSideOfBox;
        }

        internal bool CameraRelativeRendering { get; private set; }

        public void SetCameraRelativeRendering(bool bEnabled)
        {
            CameraRelativeRendering = bEnabled;
        }
    }

    /// <summary>A query that runs its search when executed.</summary>
    internal sealed class OgreSceneQuery : IOgreRaySceneQuery, IOgreRegionSceneQuery
    {
        private readonly Func<List<OgreSceneQueryResult>> search;

        public OgreSceneQuery(Func<List<OgreSceneQueryResult>> search)
        {
            this.search = search;
        }

        public IEnumerable<OgreSceneQueryResult> Execute() => search();

        public void Dispose()
        {
        }
    }

    internal sealed class OgreLight : IOgreLight
    {
        public OgreLight(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public ColourValue DiffuseColor { set; get; }

        public Vector3 Direction { set; get; }
    }

    /// <summary>
    /// Makes an image of the scene as the engine's offscreen render does: a camera, a light and a viewport set
    /// up and torn down through the caller's actions; the image, drawn by nothing, is blank.
    /// </summary>
    internal sealed class OgreImageCreator : IOgreImageCreator
    {
        private readonly OgreSceneManager manager;
        private int counter;

        public OgreImageCreator(OgreSceneManager manager)
        {
            this.manager = manager;
        }

        public Image CreateImage(int sizeX, int sizeY, Func<IOgreSceneManager, IOgreCamera> createCamAction, bool bDestroyCamera,
            Func<IOgreSceneManager, IOgreLight> createLightAction, Func<IOgreViewport, object> setupViewportAction, Action<object> destroyViewportObject)
        {
            var target = new OgreRenderWindow(null, "ImageTarget" + ++counter, sizeX, sizeY, null);
            var camera = (OgreCamera)createCamAction(manager);
            IOgreLight light = createLightAction?.Invoke(manager);
            var viewport = (OgreViewport)target.AddViewport(camera);
            object viewportObject = setupViewportAction?.Invoke(viewport);
            viewport.Render();
            destroyViewportObject?.Invoke(viewportObject);
            viewport.Dispose();
            if (light != null)
                manager.DestroyLight(light);
            if (bDestroyCamera)
                manager.Remove(camera);
            return new Bitmap(Math.Max(1, sizeX), Math.Max(1, sizeY));
        }
    }

    /// <summary>The sky and weather system: it keeps its settings and the viewports it serves, and draws no sky.</summary>
    internal sealed class OgreCaelumSystem : IOgreCaelumSystem
    {
        private readonly List<IOgreViewport> viewports = new List<IOgreViewport>();
        private readonly Dictionary<int, double> cloudCover = new Dictionary<int, double>();
        private double time;

        public bool ManageSceneFog { set; get; }

        public bool ManageAmbientLight { set; get; }

        public bool EnsureSingleLightSource { set; get; }

        public bool EnsureSingleShadowSource { set; get; }

        public bool AutoViewportBackground { set; get; }

        internal Degree Latitude { get; private set; }

        internal Degree Longitude { get; private set; }

        internal DateTime Date { get; private set; }

        internal bool EternalDaylight { get; private set; }

        internal uint VisibilityFlags { get; private set; }

        public void SetObserverPosition(Degree latitude, Degree longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public void RotateCameraNode(Vector3 vector, Radian angle)
        {
        }

        public void AttachViewport(IOgreViewport viewport)
        {
            viewports.Add(viewport);
        }

        public void DetachViewport(IOgreViewport viewport)
        {
            viewports.Remove(viewport);
        }

        public void UpdateSubcomponents(double offset)
        {
            time += offset;
        }

        public void SetCloudLayerCover(int cloudLayer, double cover)
        {
            cloudCover[cloudLayer] = cover;
        }

        public void SetGregorianDateTime(int y, int m, int d, int h, int mm, int s)
        {
            Date = new DateTime(y, m, d, h, mm, s);
            time = 0;
        }

        public void ConfigureForEternalDaylight()
        {
            EternalDaylight = true;
        }

        public void ConfigureForDayAndNight()
        {
            EternalDaylight = false;
        }

        public void SetVisibilityFlags(uint flags)
        {
            VisibilityFlags = flags;
        }

        public void Dispose()
        {
            viewports.Clear();
        }
    }
}
