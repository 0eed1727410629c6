/*
 * Integer codes for how a run ends; Infinite is 0, so an unset int reads as Infinite.
 */
namespace BrideLin.DTO
{
    public static class RunEndType
    {
        public const int Infinite = 0;
        public const int EndingTime = 1;
        public const int RunLength = 2;
    }
}
