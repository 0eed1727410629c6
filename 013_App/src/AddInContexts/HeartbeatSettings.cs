/*
 * Shared heartbeat timing: a one-minute send interval, a twenty-minute session timeout and the
 * heartbeat message text.
 */
using System;

namespace AddInContexts;

internal static class HeartbeatSettings
{
    public static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan SessionTimeout = TimeSpan.FromMinutes(20);
    public const string HeartbeatMessage = "HEARTBEAT";
}
