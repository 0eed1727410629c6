/*
 * Immutable dimension bounds: minimum and maximum length, minimum and maximum width, minimum
 * height, and a lock flag. The With methods return modified copies, and Unset fills every bound
 * with NaN and leaves the object unlocked.
 */
namespace Numeric
{
    //! \~English  @brief このデータ型は、長さ・幅・高さの範囲と固定状態を保持します。
    //! \~ \brief このデータ型は、長さ・幅・高さの範囲と固定状態を保持します。
    public struct UndefinedDimensions
    {
        public readonly double MinLength;
        public readonly double MaxLength;
        public readonly double MinWidth;
        public readonly double MaxWidth;
        public readonly double MinHeight;
        public readonly bool IsLocked;
        //! \~English  @brief 各値を指定して作成するコンストラクタです。
        //! \~ \brief 各値を指定して作成するコンストラクタです。
        public UndefinedDimensions(double y, double z, double aa, double ab, double ac, bool ad)
        {
            MinLength = y;
            MaxLength = z;
            MinWidth = aa;
            MaxWidth = ab;
            MinHeight = ac;
            IsLocked = ad;
        }

        public UndefinedDimensions WithMaxLength(double y)
        {
            return new UndefinedDimensions(this.MinLength, y, this.MinWidth, this.MaxWidth, this.MinHeight, this.IsLocked);
        }

        internal UndefinedDimensions WithLengthAndMinWidth(double y, double z)
        {
            // Replaces MaxLength with y and MinWidth with z, keeping every other field.
            return new UndefinedDimensions(this.MinLength, y, z, this.MaxWidth, this.MinHeight, this.IsLocked);
        }

        /// <summary>
        /// NaN never equals itself, so use double.IsNaN, not ==, to detect Unset bounds.
        /// </summary>
        public static readonly UndefinedDimensions Unset = new UndefinedDimensions(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, false);
    }
}
