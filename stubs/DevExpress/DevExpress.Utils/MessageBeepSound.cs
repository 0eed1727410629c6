// Stand-in for DevExpress Utils: the sound a message box or dialog plays when it opens.
namespace DevExpress.Utils
{
    public enum MessageBeepSound { None = -2, Default = -1, Information = 64, Warning = 48, Error = 16, Question = 32 }
}
