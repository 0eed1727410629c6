/*
 * Wraps a supplied exception description and returns it as Message in place of the base exception
 * text.
 */
using System;

namespace DalroBex
{
	public class RemoteCallException : Exception
	{
		public RemoteCallException(string remoteExceptionInformation)
		{
			RemoteExceptionInformation = remoteExceptionInformation;
		}

		public string RemoteExceptionInformation { get; }

		public override string Message => RemoteExceptionInformation;
	}
}
