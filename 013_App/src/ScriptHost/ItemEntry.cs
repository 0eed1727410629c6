/*
 * Holds one key/value pair of strings as a mutable record with plain get/set properties. Neither
 * value is checked, and both start as null.
 */
namespace ScriptHost
{
    internal class ItemEntry
    {
        private string _key;
        private string _value;

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }
}
