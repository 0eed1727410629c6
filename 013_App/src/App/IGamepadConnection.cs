/*
 * A gamepad link that reports whether it is connected and returns state snapshots.
 */
namespace App
{
    public interface IGamepadConnection
    {
        bool IsConnected { get; }
        GamepadState GetState();
    }
}
