namespace Displays;
using Display;
/// <summary>
/// Restore data is an opaque snapshot from GetRestoreData, passed back to RestoreTo.
/// </summary>
public interface IDisplayRestorable : IPositionable
{
    object GetRestoreData();
    void RestoreTo(object data);
}
