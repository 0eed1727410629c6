/*
 * A two-way mapping between integer keys and strings.
 */
namespace App.ResourceLocations
{
    interface IIndexLookup
    {
        string GetStringFor(int key);
        int GetIndexFor(string str);
    }
}
