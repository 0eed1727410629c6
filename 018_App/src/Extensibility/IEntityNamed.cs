/*
 * Marks a type that exposes a read-only entity name string.
 */
namespace Extensibility
{
    internal interface IEntityNamed
    {
        string EntityName { get; }
    }
}
