/*
 * Presents one polled XInput snapshot as a GamepadState: stick and packet values are passed
 * through, trigger bytes are widened to short, and each button property tests its flag in the
 * button mask. Because the state is a struct held in a readonly field, these values never change
 * after construction.
 */
using App;

namespace Dorvetec
{
	public class InputControllerState : GamepadState
	{
		private readonly XInput.XInputState _state;

		public InputControllerState(XInput.XInputState state)
		{
			_state = state;
		}

		public int PacketNumber => _state.PacketNumber;

		public short LeftThumbX => _state.Gamepad.LeftThumbX;

		public short LeftThumbY => _state.Gamepad.LeftThumbY;

		public short RightThumbX => _state.Gamepad.RightThumbX;

		public short RightThumbY => _state.Gamepad.RightThumbY;

		/// <summary>
		/// Trigger bytes range from 0 to 255 and widen to short without change.
		/// </summary>
		public short LeftTrigger => _state.Gamepad.LeftTrigger;

		public short RightTrigger => _state.Gamepad.RightTrigger;

		public bool LeftShoulder
		{
			get
			{
				var gamepad = _state.Gamepad;
				return gamepad.IsButtonPressed(XInput.GamepadButtonFlags.LeftShoulder);
			}
		}

		public bool RightShoulder
		{
			get
			{
				var gamepad = _state.Gamepad;
				return gamepad.IsButtonPressed(XInput.GamepadButtonFlags.RightShoulder);
			}
		}

		public bool AButton
		{
			get
			{
				var gamepad = _state.Gamepad;
				return gamepad.IsButtonPressed(XInput.GamepadButtonFlags.ButtonA);
			}
		}

		public bool BButton
		{
			get
			{
				var gamepad = _state.Gamepad;
				return gamepad.IsButtonPressed(XInput.GamepadButtonFlags.ButtonB);
			}
		}
	}
}
