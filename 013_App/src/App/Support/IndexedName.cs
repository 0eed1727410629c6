/*
 * Pairs an index with a name in an immutable value; both fields are set once by the constructor,
 * and a default instance holds 0 and null.
 */
namespace App.Support
{
    internal struct IndexedName
    {
        private readonly int index;
        private readonly string name;

        public IndexedName(int index, string name)
        {
            this.index = index;
            this.name = name;
        }

        public readonly int GetIndex()
        {
            return index;
        }

        public readonly string GetName()
        {
            return name;
        }
    }
}
