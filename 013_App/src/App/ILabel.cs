/*
 * A movable text label whose bounds depend on the view passed in; its visibility can be set but
 * not read.
 */
using System.Drawing;
using AldaLix;

namespace App
{
    internal interface ILabel
    {
        string Text { get; set; }
        Vector3 Position { get; set; }
        RectangleF GetBounds(IViewHost view);
        void ShowAsSelected(bool selected);
        bool Visible { set; }

    }
}
