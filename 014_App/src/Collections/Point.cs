namespace Collections {
    /**
     * A wrapped Point structure.
     */
    struct Point {
        /// <summary>
        /// Readonly, so a key's hash never changes.
        /// </summary>
        private readonly int xValue;
        /**
         * The x part of the data.
         */
        public int GetX() {
            return xValue;
        }
        private readonly int yValue;
        /**
         * The y part of the data.
         */
        public int GetY() {
            return yValue;
        }
        /**
         * The default - 0, 0;
         */
        public static readonly Point Empty = new Point(0, 0);

        /**
         * Creates the point.
         */
        public Point(int x, int y) {
            xValue = x;
            yValue = y;
        }
        /**
         * Displays coordinate values in string format.
         */
        public override string ToString() {
            // No space after the comma: (3, -4) prints "3,-4".
            return (this.GetX() + "," + this.GetY());
        }
        /**
         * Determines if left is equal to right.
         */
        public static bool operator ==(Point left, Point right) {
            return (((left.GetX() == right.GetX()) && (left.GetY() == right.GetY())));
        }
        /**
         * Determines if left is not equal to right.
         */
        public static bool operator !=(Point left, Point right) {
            // Defined through == so the operators never disagree.
            return !((left == right));
        }
        public override bool Equals(object obj) {
            // Only a boxed Point can match; null or other types return false.
            if (obj is Point) {
                return ((((Point)obj).GetX() == this.GetX())
                            && (((Point)obj).GetY() == this.GetY()));
            } else {
                return false;
            }
        }
        public override int GetHashCode() {
            // Uses only the fields Equals compares, so equal points always hash alike.
            return (this.GetX().GetHashCode() | this.GetY().GetHashCode());
        }
    }
}
