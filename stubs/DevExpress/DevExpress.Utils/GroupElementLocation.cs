// Stand-in for DevExpress Utils: GroupElementLocation, where a group's header buttons sit.
namespace DevExpress.Utils
{
    public enum GroupElementLocation { Default, BeforeText, AfterText }
}
