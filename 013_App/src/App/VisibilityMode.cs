/*
 * Hidden is 0, so a default VisibilityMode is Hidden; Visible is 1 and Fading is 2.
 */
namespace App
{
    internal enum VisibilityMode
    {
        Hidden, Visible, Fading
    }
}
