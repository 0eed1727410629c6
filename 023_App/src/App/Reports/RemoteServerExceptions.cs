/*
 * Exception types for failed remote responses: StatusCodeException keeps an integer given at
 * construction and returns it from GetStatusCode, and UnauthorizedException carries only a
 * message.
 */
using System;

namespace App.Reports
{
    internal class StatusCodeException : InvalidOperationException
    {
        private readonly int _statusCode;

        public StatusCodeException(
            string message,
            int statusCode) : base(message) => _statusCode = statusCode;

        public int GetStatusCode() => _statusCode;
    }
}

namespace RecordExport
{
    internal class UnauthorizedException : InvalidOperationException
    {
        public UnauthorizedException(string message) : base(message)
        {
        }
    }
}
