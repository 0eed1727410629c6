/*
 * Supplies gamepad settings: a new controller for slot 0 on each access, plus fixed stick and
 * trigger deadzones.
 */
using App;

namespace Dorvetec
{
	public class InputControllerFactory : IGamepadSettings
	{

		public IGamepadConnection Controller => new InputController(0);

		public short LeftThumbDeadzone => 7849;

		public short RightThumbDeadzone => 8689;

		public short TriggerDeadzone => 30;


	}
}
