/*
 * Mutable description of one tile: its key plus the geographic corners that MapTileManager
 * projects into world space to place the layer, with an unset Key left as (0,0,0).
 */
namespace AutoCompleteUi;

internal class TileRequest
{
    private TileKey key;

    private AldaLix.GeographicPoint maxPoint;

    private AldaLix.GeographicPoint minPoint;

    public TileKey Key
    {
        get { return this.key; }
        set { this.key = value; }
    }

    public AldaLix.GeographicPoint MinPoint
    {
        get { return this.minPoint; }
        set { this.minPoint = value; }
    }

    public AldaLix.GeographicPoint MaxPoint
    {
        get { return this.maxPoint; }
        set { this.maxPoint = value; }
    }
}
