/*
 * Wraps a string label so strings and doubles convert to it implicitly; a double becomes its
 * ToString() text, and a default instance converts back to null.
 */
namespace AgentStatistics {
    internal struct LabelValue {
        private string text;

        public LabelValue(string value) {
            text = value;
        }

        public static implicit operator string(LabelValue label) {
            return label.text;
        }

        public static implicit operator LabelValue(string value) {
            return new LabelValue(value);
        }

        public static implicit operator LabelValue(double value) {
            return new LabelValue(value.ToString());
        }
    }
}
