/*
 * Chooses parent or world space for a transform; ISkiaCanvas uses World when the space is omitted.
 */
namespace App.Editors
{
    internal enum TransformSpace
    {
        Parent = 0, World = 1
    }
}
