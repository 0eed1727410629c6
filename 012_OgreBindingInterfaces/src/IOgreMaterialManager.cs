/*
 * Manages materials by name: forcing a load, unloading, removing and checking existence. It
 * creates empty, cloned or templated materials and changes existing ones through Modify calls. It
 * also reports counts, names, memory use, the default scheme and a hardware skinning switch.
 */
using System.Collections.Generic;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreMaterialManager
{
    void ForceLoadMaterial(string name);
    void UnloadMaterial(string name);

    void RemoveMaterial(string name);
    
    bool Exists(string name);

    /// <summary>
    /// Each Create call takes the new material's name first. CreateClone and
    /// CreatePointWithVertexProgram also name an existing base material to build from.
    /// </summary>
    void CreateEmpty(string name);

    void CreateClone(string name, string baseMaterialName);

    void CreateUniformLitDecal(string material, string textureName);

    void CreatePointWithVertexProgram(string name, string baseMaterialName, string vertexProgramName, string fragmentProgramName, int pointSize);

    /// <summary>
    /// Apart from ModifyAllMaterialsFragmentProgramParameter, the Modify calls take the target
    /// material's name first and the new setting after it.
    /// </summary>
    void ModifyShowJustBackfaces(string material);
    void ModifyColor(string material, ColourValue color);
    void ModifyTexture(string material, string textureName);
    void ModifyNormalMap(string material, string textureName);
    void ModifyMetalRoughness(string material, string textureName);
    void ModifyIBLMapFromMaterial(string material, string materialName);
    void ModifyCubicTexture(string material, string textureName);
    void ModifyAlpha(string material, double alpha);
    void ModifyNoShadowAndNoDepthWrite(string material);
    void ModifyNoShadowNoLightingAlphaBlend(string material);
    void ModifyDepthWriteAndDepthCheck(string material, bool depthWriteAndCheck);
    void ModifyTextureRotation(string material, double radianAngle);
    void ModifySolid(string material, bool bIsSolid);
    /// <summary>
    /// Names no material: a pass name, a constant name and float values are given for all materials
    /// at once.
    /// </summary>
    void ModifyAllMaterialsFragmentProgramParameter(string passName, string constantName, float[] values);
    void ModifyUseInstancing(string material);
    void ModifyUseSkeletonAnimation(string material);

    int LoadedCount { get; }
    int TotalCount { get; }
    /// <summary>
    /// Memory use is a string here, as in the mesh creator and texture manager, so it suits display
    /// rather than arithmetic.
    /// </summary>
    string MemorySize { get; }
    IEnumerable<string> Names { get; }

    string DefaultSchemeName { get; }

    bool UseHWSkeletalAnimation { get; set; }
}
