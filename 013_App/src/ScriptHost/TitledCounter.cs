/*
 * Holds a title and an integer count as a mutable record. Count starts at zero and accepts any
 * int, including negatives.
 */
namespace ScriptHost
{
    internal class TitledCounter
    {
        private string _title;
        private int _count;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
            }
        }
    }
}
