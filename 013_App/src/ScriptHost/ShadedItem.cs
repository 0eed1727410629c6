/*
 * Pairs a System.Drawing.Color with an object payload of any type. Shade defaults to Color.Empty
 * and Payload to null until assigned.
 */
using System.Drawing;

namespace ScriptHost
{
    internal class ShadedItem
    {
        private Color _shade;
        private object _payload;

        public Color Shade
        {
            get
            {
                return _shade;
            }
            set
            {
                _shade = value;
            }
        }

        public object Payload
        {
            get
            {
                return _payload;
            }
            set
            {
                _payload = value;
            }
        }
    }
}
