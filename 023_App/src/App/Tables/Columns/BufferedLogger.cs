/*
 * Records every message and error in memory while also passing each one on to an optional
 * persistent logger, so callers can read everything logged afterwards as newline-joined text.
 */
using System.Collections.Generic;
using App.Services;

namespace App.Tables.Columns
{
    internal class BufferedLogger : Logger
    {
        private readonly ILogger persistentLogger;
        private readonly List<string> messages;
        private readonly List<string> errors;

        public BufferedLogger(ILogger persistentLogger = null)
        {
            this.persistentLogger = persistentLogger;
            this.messages = new List<string>();
            this.errors = new List<string>();
        }

        public override void LogMessage(string message)
        {
            // The message goes to the persistent logger before it is buffered; with no persistent
            // logger it is only buffered.
            this.persistentLogger?.LogMessage(message);
            this.messages.Add(message);
        }

        public override void LogErrorMessage(string message)
        {
            this.persistentLogger?.LogErrorMessage(message);
            this.errors.Add(message);
        }

        public string JoinedMessages
        {
            // Messages "a" and "b" give "a\nb"; with nothing logged the result is an empty string.
            get { return string.Join("\n", this.messages); }
        }

        public string JoinedErrors
        {
            get { return string.Join("\n", this.errors); }
        }
    }
}
