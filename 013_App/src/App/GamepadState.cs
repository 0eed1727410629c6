/*
 * A read-only gamepad snapshot with a packet number, signed short values for both thumbsticks and
 * triggers, and pressed states for the shoulders and two buttons.
 */
namespace App
{
    public interface GamepadState
    {
        int PacketNumber { get; }
        short LeftThumbX { get; }
        short LeftThumbY { get; }
        short RightThumbX { get; }
        short RightThumbY { get; }
        short LeftTrigger { get; }
        short RightTrigger { get; }
        bool LeftShoulder { get; }
        bool RightShoulder { get; }
        bool AButton { get; }
        bool BButton { get; }
    }
}
