/*
 * A window that exposes its native handle and raises events for key presses, given as column
 * flags, and for disposal.
 */
using App.ListViews;
using System;
using System.Windows.Forms;

namespace App
{
    internal interface IKeyboardWindow
    {
        nint Handle { get; }
        event Action<ColumnFlags> KeyDown;
        event Action<object> Disposed;
    }
}
