/*
 * Holds a mutable length, width and height, with volume derived as their product. Setting the
 * volume changes only the height and keeps length and width. Equality compares all three
 * components exactly, so a NaN component never compares equal.
 */
using System;

namespace Numeric
{
    //! \~English  @brief このデータ型は、長さ・幅・高さからなるサイズの値です。
    //! \~ \brief このデータ型は、長さ・幅・高さからなるサイズの値です。
    public struct BoxSize : IEquatable<BoxSize>
    {
        private double length;
        private double width;
        private double height;

        //! \~English  @brief 長さ・幅・高さを指定してサイズを作成します。
        //! \~ \brief 長さ・幅・高さを指定してサイズを作成します。
        //! \param y は長さの値です。
        //! \param z は幅の値です。
        //! \param aa は高さの値です。
        public BoxSize(double y, double z, double aa)
        {
            length = y;
            width = z;
            height = aa;
        }

        public double GetLength() => length;
        public double GetWidth() => width;
        public double GetHeight() => height;
        public double GetVolume() => length * width * height;
        public void SetLength(double y) => length = y;
        public void SetWidth(double y) => width = y;
        public void SetHeight(double y) => height = y;
        public void SetVolume(double y)
        {
            double newValue = height;
            // A volume that already matches leaves the height as it is. Otherwise height becomes
            // volume divided by length times width: 2 by 3 with volume 12 gives height 2. A zero
            // base area also leaves the height unchanged.
            if (y != GetVolume())
            {
                double num = length * width;
                if (num != 0.0)
                {
                    newValue = y / num;
                }
            }
            height = newValue;
        }

        public bool Equals(BoxSize other) =>
            length == other.length && width == other.width && height == other.height;

        /// <summary>
        /// The XOR of component hashes ignores order, so (1,2,3) and (3,2,1) share a hash while
        /// Equals still tells them apart.
        /// </summary>
        public override int GetHashCode() =>
            length.GetHashCode() ^ width.GetHashCode() ^ height.GetHashCode();
    }
}
