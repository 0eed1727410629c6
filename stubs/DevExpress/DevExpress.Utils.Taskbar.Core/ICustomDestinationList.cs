// Stand-in for DevExpress Utils.Taskbar.Core: the jump list of the program's taskbar button.
namespace DevExpress.Utils.Taskbar.Core
{
    public interface ICustomDestinationList
    {
        void CommitList();
    }
}
