using System;

namespace Presentation
{
    /// <summary>
    /// Carries exception text from the other process; Message returns that text in place of the
    /// base message.
    /// </summary>
    internal class RemoteException : Exception
    {
        public RemoteException(string remoteExceptionInformation)
        {
            RemoteExceptionInformation = remoteExceptionInformation;
        }

        public string RemoteExceptionInformation { get; }

        public override string Message => RemoteExceptionInformation;
    }
}
