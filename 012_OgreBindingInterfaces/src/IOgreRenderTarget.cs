/*
 * A render target exposed only by its name.
 */
namespace OgreBindingInterfaces;

public interface IOgreRenderTarget
{
    string Name { get; }
}
