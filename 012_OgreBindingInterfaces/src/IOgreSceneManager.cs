/*
 * A named scene that creates and destroys entities, manual objects, billboard sets, instance
 * managers, instanced entities, cameras and lights. It builds box, volume and ray queries with a
 * uint query mask. It also sets shadows, sky box, environment map, ambient light and world size,
 * and exposes the root node, an image creator and its render system.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreSceneManager
{
    string Name { get; }
    /// <summary>
    /// Query masks are uint like IOgreMoveableObject.QueryFlags. Each returned query is disposable
    /// and yields its results through Execute.
    /// </summary>
    IOgreRegionSceneQuery CreateAABBQuery(AxisAlignedBox bbox, uint queryMask);
    IOgreRegionSceneQuery CreatePlaneBoundedVolumeQuery(PlaneBoundedVolume volume, uint queryMask);
    IOgreRaySceneQuery CreateRayQuery(Ray ray, uint queryMask, bool sortByDistance);
    IOgreEntity CreateEntity(string entityName, string meshName);
    void DestroyEntity(IOgreEntity entity);
    IOgreManualObject CreateManualObject(string name);
    void DestroyManualObject(IOgreManualObject obj);
    IOgreBillboardSet CreateBillboardSet(string name);
    void DestroyBillboardSet(IOgreBillboardSet billboardSet);
    IOgreInstanceManager CreateInstanceManager(string name, string meshName, int subMeshIndex);
    void DestroyInstanceManager(IOgreInstanceManager instanceManager);
    /// <summary>
    /// Takes the manager as a string name, the value IOgreInstanceManager.Name exposes, rather than
    /// the handle itself.
    /// </summary>
    IOgreInstancedEntity CreateInstancedEntity(string materialName, string managerName);
    void DestroyInstancedEntity(IOgreInstancedEntity instancedEntity);
    IOgreSceneNode RootSceneNode { get; }
    /// <summary>
    /// Scene nodes are destroyed by name, while the other Destroy calls take the object they were
    /// created as.
    /// </summary>
    void DestroySceneNode(string nodeName);
    bool GetEntityWorldBoundingBox(string moveableName, out AxisAlignedBox bbox);
    IOgreCamera CreateCamera(string name);
    IOgreLight CreateDirectionalLight(string name);
    void DestroyLight(IOgreLight light);
    ColourValue AmbientLight { set; }
    IOgreImageCreator ImageCreator { get; }
    IOgreCaelumSystem CreateCaelumSystem();
    IOgreRenderSystem DestinationRenderSystem { get; }
    double ShadowFarDistance { get; set; }
    void SetupNoShadows();
    void SetupLiSPSMShadows(string shadowCasterMaterial);
    void SetSkyBox(bool bEnable, string materialName, double distance);
    void SetEnvironmentMap(string materialName, string updateMaterialPostfix);
    void _notifyLightsDirty(); // https://ogre3d.org/docs/manual/manual_17.html#toc391
    void SetMaximumWorldBoxSize(int lengthOfSideOfBox);
    void SetCameraRelativeRendering(bool bEnabled);
}
