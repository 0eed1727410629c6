/*
 * Three modes with implicit values 0, 1 and 2, so Default is the zero value.
 */
namespace App.ResourceLocations
{
    enum ReadMode
    {
        Default, Sequential, Random
    }
}
