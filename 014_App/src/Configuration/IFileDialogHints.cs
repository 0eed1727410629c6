/*
 * Declares, for each property and context, a preferred browse directory and a file filter string.
 */
namespace Configuration;
internal interface IFileDialogHints
{
    string GetPreferredDirectoryToBrowseFor(string propertyName, object context);
    string GetFileFilterFor(string propertyName, object context);
}
