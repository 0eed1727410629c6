using Harvesting;
using ModelValue = App.Model.StateRunSpace;

namespace Numeric
{
    //! \~English  @brief 実行空間の値とプロパティ インデックスの組です。
    //! \~ \brief 実行空間の値とプロパティ インデックスの組です。
    public struct SpaceEntry
    {
        private readonly ModelValue value;
        private readonly int index;

        //! \~English  @brief 実行空間の値とインデックスを指定して作成します。
        //! \~ \brief 実行空間の値とインデックスを指定して作成します。
        public SpaceEntry(ModelValue y, int z)
        {
            value = y;
            index = z;
        }

        //! \~English  @brief 実行空間の値を取得します。
        //! \~ \brief 実行空間の値を取得します。
        public readonly ModelValue GetRunSpace() => value;

        //! \~English  @brief このプロパティのインデックスを取得します。
        //! \~ \brief このプロパティのインデックスを取得します。
        public readonly int GetIndex() => index;
    }
}
