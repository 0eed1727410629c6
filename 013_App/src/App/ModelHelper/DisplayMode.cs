/*
 * Four-valued int enumeration, Option0 to Option3; zero-initialized fields read as Option0.
 */
namespace App.ModelHelper
{
    internal enum DisplayMode : int
    {
        Option0 = 0,
        Option1 = 1,
        Option2 = 2,
        Option3 = 3,
    }
}
