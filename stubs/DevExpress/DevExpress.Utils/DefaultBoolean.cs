// Stand-in for DevExpress Utils: DefaultBoolean, a three-state switch (true, false, or the control's default).
namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True = 0,
        False = 1,
        Default = 2
    }
}
