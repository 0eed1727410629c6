/*
 * Holds a list entry's display text, its value and an optional image. The two-argument constructor
 * leaves the image null.
 */
using System.Drawing;

namespace App.Model2
{
    internal struct ListItem
    {
        public string Text;
        public object Value;
        public Image Image;

        public ListItem(string text, object value) : this(text, value, null)
        {
        }

        public ListItem(string text, object value, Image image)
        {
            Text = text;
            Value = value;
            Image = image;
        }
    }
}
