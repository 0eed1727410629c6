// Stand-in for DevExpress Utils.KeyboardHandler: CommandBasedKeyboardHandler, which maps keys to command ids and runs
// the command a key names.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils.Commands;

namespace DevExpress.Utils.KeyboardHandler
{
    public class CommandBasedKeyboardHandler<T>
    {
        private readonly Dictionary<Keys, T> keys = new Dictionary<Keys, T>();
        private readonly Func<T, Command> commandFor;

        public CommandBasedKeyboardHandler(Func<T, Command> commandFor)
        {
            this.commandFor = commandFor;
        }

        public void RegisterKeyHandler(Keys key, Keys modifiers, T commandId) => keys[key | modifiers] = commandId;

        public void UnregisterKeyHandler(Keys key, Keys modifiers) => keys.Remove(key | modifiers);

        /// <summary>Runs the command of a key; false when the key names none or the command cannot run.</summary>
        public bool HandleKey(Keys keyData)
        {
            if (!keys.TryGetValue(keyData, out var id))
                return false;
            var command = commandFor?.Invoke(id);
            if (command == null || !command.CanExecute())
                return false;
            command.Execute();
            return true;
        }
    }
}
