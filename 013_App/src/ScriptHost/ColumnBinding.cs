/*
 * Pairs a text label with a NativeOption source through plain get/set properties with no
 * validation. Both fields keep their default values until assigned.
 */
namespace ScriptHost
{
    internal class ColumnBinding
    {
        private string _label;
        private NativeOption _source;

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public NativeOption Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }
    }
}
