// Stand-in for DevExpress Utils: Locations, where a caption or element sits beside its owner.
namespace DevExpress.Utils
{
    public enum Locations { Default, Left, Top, Right, Bottom }
}
