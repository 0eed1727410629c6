// Stand-in for FactMES.Client.Common.UIPlatformType of the FactMES client: the UI toolkit the client runs under.
namespace FactMES.Client.Common
{
    public enum UIPlatformType
    {
        Winform
    }
}
