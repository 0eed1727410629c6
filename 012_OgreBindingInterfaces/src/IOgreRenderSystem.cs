/*
 * A named render backend with string config options, capability flags, shader profile checks, a
 * device name, the available devices and a call that updates render targets.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreRenderSystem
{
    string Name { get; }
    void SetConfigOption(string option, string value);
    void _updateAllRenderTargets(bool bSwapBuffers);
    bool CanDoPointSprints { get; }
    bool CanDoVertexProgram { get; }
    bool CanDoFloatingPointTextures { get; }
    bool CanDoInstancing { get; }
    bool CanDoFixedFunction { get; }
    bool IsShaderProfileSupported(string profile);
    void DisableHardwareDXTSupport();
    string DeviceName { get; }
    string[] AvailableRenderingDevices { get; }
}
