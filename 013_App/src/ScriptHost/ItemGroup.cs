/*
 * Groups a list of ItemEntry pairs under a name, an alias, a code and a summary. It is a mutable
 * record whose properties simply read and write their fields with no validation, and every field
 * starts as null until assigned.
 */
namespace ScriptHost
{
    internal class ItemGroup
    {
        private string _name;
        private string _alias;
        private string _code;
        private string _summary;
        private ItemEntry[] _items;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                _alias = value;
            }
        }

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        public string Summary
        {
            get
            {
                return _summary;
            }
            set
            {
                _summary = value;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changes to its elements are seen by every holder; it
        /// stays null until set.
        /// </summary>
        public ItemEntry[] Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
            }
        }
    }
}
