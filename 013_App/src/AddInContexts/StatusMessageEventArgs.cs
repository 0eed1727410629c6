namespace AddInContexts {
    using System;

    /// <summary>
    /// Carries a status message of a run and the kind of message it is.
    /// </summary>
    internal class StatusMessageEventArgs : System.EventArgs {

        public readonly string Output;

        public readonly ScriptLanguage MessageType;

        public StatusMessageEventArgs(string output, ScriptLanguage messageType) {
			Output = output;
			MessageType = messageType;
		}
    }
}
