/*
 * Dashboard bit values. Each member is a power of two, so members can be combined, and Flag1 |
 * Flag256 gives 257 with each bit testable alone.
 */
namespace App.Dashboards
{
    internal enum DashboardFlags
    {
        None = 0, Flag1 = 1, Flag2 = 2, Flag4 = 4, Flag8 = 8, Flag16 = 16, Flag256 = 256, Flag512 = 512, Flag1024 = 1024, Flag2048 = 2048, Flag4096 = 4096, Flag8192 = 8192, Flag16384 = 16384, Flag32768 = 32768, Flag65536 = 65536
    }
}
