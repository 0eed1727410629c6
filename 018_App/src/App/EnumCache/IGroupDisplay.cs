/*
 * Settable name, description and initial expand flag for a displayed group.
 */
namespace App.EnumCache
{
    internal interface IGroupDisplay
    {
        string Name { get; set; }
        string Description { get; set; }
        bool InitiallyExpanded { get; set; }
    }
}
