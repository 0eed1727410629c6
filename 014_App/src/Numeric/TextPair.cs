namespace Numeric
{
    //! \~English  @brief 2 つの文字列の組です。
    //! \~ \brief 2 つの文字列の組です。
    public struct TextPair
    {
        public readonly string Primary;
        public readonly string Secondary;

        //! \~English  @brief 2 つの文字列を指定して作成します。
        //! \~ \brief 2 つの文字列を指定して作成します。
        public TextPair(string y, string z)
        {
            Primary = y;
            Secondary = z;
        }
    }
}
