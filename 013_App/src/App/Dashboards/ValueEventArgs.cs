/*
 * Event arguments bundling a title, a read-only flag, a value and its text.
 */
using System;

namespace App.Dashboards
{
    internal class ValueEventArgs : EventArgs
    {
        public string Title;
        public bool IsReadOnly;
        public object Value;
        public string Text;
    }
}
