#nullable disable
using System;
using App.ModelHelper;

namespace AgentPopulations;

internal class ChangeEventArgs(CameraSettings settings) : EventArgs
{
    public CameraSettings Payload => settings;
}
