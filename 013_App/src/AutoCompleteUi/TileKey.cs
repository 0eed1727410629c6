/*
 * Immutable tile identifier that serves as the key for layers and cached images in MapTileManager,
 * with equality requiring tile X, tile Y and zoom to all match.
 */
namespace AutoCompleteUi;

internal readonly struct TileKey(int tileX, int tileY, int zoom)
{
    private readonly int tileX = tileX;
    private readonly int tileY = tileY;
    private readonly int zoom = zoom;

    public override bool Equals(object obj)
    {
        if (!(obj is TileKey other))
        {
            return false;
        }
        return this.Matches(other);
    }

    public bool Matches(TileKey other)
    {
        return this.TileX == other.TileX
               && this.TileY == other.TileY
               && this.Zoom == other.Zoom;
    }

    public override int GetHashCode()
    {
        // XOR collides often: (1,2,3) and (3,2,1) both hash to 0 yet are unequal, so Equals
        // settles it.
        return this.TileX ^ this.TileY ^ this.Zoom;
    }

    public int TileX
    {
        get { return tileX; }
    }

    public int TileY
    {
        get { return tileY; }
    }

    public int Zoom
    {
        get { return zoom; }
    }
}
