/*
 * Exception types the command client throws for 401 and 413 replies; PayloadTooLargeException also
 * carries an integer Limit.
 */
using System;

namespace Querying
{
	internal class UnauthorizedException : InvalidOperationException
	{
		public UnauthorizedException(string message) 
			: base(message)
		{
		}
	}

	internal class PayloadTooLargeException : InvalidOperationException
	{
		private readonly int _limit;

		public int Limit { get { return _limit; } }

		public PayloadTooLargeException(string message, int limit) 
			: base(message)
		{
			_limit = limit;
		}
	}
}
