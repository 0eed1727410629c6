/*
 * Read-only render queue identifiers typed as int, while RenderQueueGroup setters take a byte.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreRenderQueueIDs
{
    int RENDER_QUEUE_OVERLAY { get; }
    int RENDER_QUEUE_WORLD_GEOMETRY_1 { get; }
    int RENDER_QUEUE_MAIN { get; }
}
