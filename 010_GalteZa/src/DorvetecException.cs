/*
 * Abstract base of the Dorvetec exceptions, passing a message on to Exception.
 */
namespace GalteZa
{
    using System;

    public abstract class DorvetecException : Exception
    {
        public DorvetecException(string message)
        : base(message)
        {
        }
    }
}
