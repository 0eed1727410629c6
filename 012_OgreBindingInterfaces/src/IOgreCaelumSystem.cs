/*
 * A disposable controller that attaches to viewports and takes an observer's latitude and
 * longitude, a calendar date and time as integers, and cloud cover per layer. Write-only switches
 * choose whether it handles scene fog, ambient light, a single light source and a single shadow
 * source.
 */
using System;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreCaelumSystem : IDisposable
{
    bool ManageSceneFog { set; }
    bool ManageAmbientLight { set; }
    bool EnsureSingleLightSource { set; }
    bool EnsureSingleShadowSource { set; }
    bool AutoViewportBackground { set; }
    void SetObserverPosition(Degree latitude, Degree longitude);
    void RotateCameraNode(Vector3 vector, Radian angle);
    /// <summary>
    /// Takes the same IOgreViewport values that a render window's AddViewport or a head-mounted
    /// display's SetSceneManager hand out.
    /// </summary>
    void AttachViewport(IOgreViewport viewport);
    void DetachViewport(IOgreViewport viewport);
    void UpdateSubcomponents(double offset);
    void SetCloudLayerCover(int cloudLayer, double cover);
    void SetGregorianDateTime(int y, int m, int d, int h, int mm, int s);
    void ConfigureForEternalDaylight();
    void ConfigureForDayAndNight();
    void SetVisibilityFlags(uint flags);
}
