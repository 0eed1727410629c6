/*
 * Stores item text as Name. IsEnabled is never assigned, so it is always false.
 */
namespace ScriptHost
{
    internal class TagName
    {
        public TagName(string itemText)
        {
            this.Name = itemText;
        }

        public string Name { get; }

        public bool IsEnabled { get; }
    }
}
