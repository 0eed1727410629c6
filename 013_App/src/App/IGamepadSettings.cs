/*
 * A controller plus deadzones typed short, like the stick and trigger values in GamepadState.
 */
namespace App
{
    internal interface IGamepadSettings
    {
        IGamepadConnection Controller { get; }
        short LeftThumbDeadzone { get; }
        short RightThumbDeadzone { get; }
        short TriggerDeadzone { get; }
    }
}
