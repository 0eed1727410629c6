// Stand-in for DevExpress XtraEditors: the arguments with which a track bar asks for the tooltip of its value.
using System;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class TrackBarValueToolTipEventArgs : EventArgs
    {
        public TrackBarValueToolTipEventArgs(ToolTipControllerShowEventArgs showArgs)
        {
            ShowArgs = showArgs;
        }

        public ToolTipControllerShowEventArgs ShowArgs { get; }
    }

    public delegate void TrackBarValueToolTipEventHandler(object sender, TrackBarValueToolTipEventArgs e);
}
