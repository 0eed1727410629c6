/*
 * Concrete Dorvetec exception that passes a caller-supplied message to the base.
 */
namespace GalteZa
{
    public class DorvetecRuntimeException : DorvetecException
    {
        public DorvetecRuntimeException(string message)
            : base(message)
        { }
    }
}
