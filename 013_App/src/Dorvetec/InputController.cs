/*
 * Ties a gamepad connection to one XInput controller slot, wrapping each polled raw state in an
 * InputControllerState.
 */
using App;

namespace Dorvetec
{
	public class InputController : IGamepadConnection
	{
		private readonly int _controllerIndex;

		public InputController(int controllerIndex)
		{
			_controllerIndex = controllerIndex;
		}

		public bool IsConnected => XInput.IsConnected(_controllerIndex);

		public GamepadState GetState()
		{
			return new InputControllerState(XInput.GetState(_controllerIndex));
		}
	}
}
