/*
 * Named values start at 3, so default(RenderApi) is 0, which names no member.
 */
namespace App
{
    public enum RenderApi
    {
        Direct3D9 = 3,
        Direct3D11 = 4,
    }
}
