/*
 * Attach registers an application-wide message filter for one control. Message 522 is resent
 * straight to that control's handle and swallowed when the cursor is over it and the control is
 * visible and focusable but unfocused. The filter removes itself when the control is disposed, so
 * callers need no detach step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Resources;

namespace App.Dashboards;
internal class MouseWheelFilter : IMessageFilter
{
  private Control control;
  public static IMessageFilter Attach(Control control) {
    MouseWheelFilter filter = new MouseWheelFilter(control);
    Application.AddMessageFilter(filter);
    return filter;
  }
  private MouseWheelFilter(Control control) {
    this.control = control;
    this.control.Disposed += new EventHandler(this.OnControlDisposed);
  }
  public bool PreFilterMessage(ref Message message) {
    if (message.Msg == 522 && control.CanFocus && !control.Focused && control.Visible) {
      // Converts the client area to screen coordinates so it matches the GetCursorPos result.
      Rectangle bounds = control.RectangleToScreen(control.ClientRectangle);
      Point cursor = new Point();
      global::LibraryServices.NativeMethods.GetCursorPos(ref cursor);
      if (bounds.Contains(cursor)) {
        global::LibraryServices.NativeMethods.SendMessage(control.Handle, (uint)message.Msg, message.WParam, message.LParam);
        return true;
      }
    }
    // Returning false lets every other message continue normal dispatch.
    return false;
  }
  private void OnControlDisposed(object sender, EventArgs e) {
    Application.RemoveMessageFilter(this);
  }
}
