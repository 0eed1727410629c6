/*
 * Twelve contiguous modes numbered zero to eleven, so default(DrawMode) is Mode0.
 */
namespace App.Editors
{
    internal enum DrawMode
    {
        Mode0 = 0, Mode1 = 1, Mode2 = 2, Mode3 = 3, Mode4 = 4, Mode5 = 5, Mode6 = 6, Mode7 = 7, Mode8 = 8, Mode9 = 9, Mode10 = 10, Mode11 = 11
    }
}
