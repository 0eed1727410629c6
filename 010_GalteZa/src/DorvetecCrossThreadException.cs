/*
 * Exception with a fixed message reporting a call made off the main run thread.
 */
namespace GalteZa
{
    public class DorvetecCrossThreadException : DorvetecException
    {
        public DorvetecCrossThreadException() : base("This call was not made on the main run thread.")
        {}
    }
}
