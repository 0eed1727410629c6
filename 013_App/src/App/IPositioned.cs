using AldaLix;

namespace App
{
    internal interface IPositioned
    {
        /// <summary>
        /// Vector3 comes from AldaLix, not System.Numerics.
        /// </summary>
        Vector3 Position { get; set; }
    }
}
