/*
 * Holds two optional settings, a log callback taking a name and a stream and a verbose flag, which
 * CommandClient passes to the payload writer; both stay null until set.
 */
using System;
using System.IO;

namespace RecordExport
{
    internal class ClientOptions
    {
        private Action<string, Stream>? _logCallback;
        private bool? _verbose;

        public Action<string, Stream>? GetLogCallback()
        {
            return _logCallback;
        }

        public void SetLogCallback(Action<string, Stream>? logCallback)
        {
            _logCallback = logCallback;
        }

        public bool? GetVerbose()
        {
            return _verbose;
        }

        public void SetVerbose(bool? verbose)
        {
            _verbose = verbose;
        }
    }
}
