// Stand-in for DevExpress UserSkins: BonusSkins, which registers the extra skins (none are painted here, so
// registering only records that it was asked for).
namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        public static bool IsRegistered { get; private set; }

        public static void Register() => IsRegistered = true;
    }
}
