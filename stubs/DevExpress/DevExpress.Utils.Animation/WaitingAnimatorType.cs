// Stand-in for DevExpress Utils.Animation: the kinds of waiting animation a progress panel draws.
namespace DevExpress.Utils.Animation
{
    public enum WaitingAnimatorType { Default, Bar, Line, Ring }
}
