/*
 * Pairs a fail token waiting in TokenWaitBehavior's queue with the wait action to use when its
 * failure finally starts.
 */
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace App.Support
{
    internal class PendingToken
    {
        public readonly TokenRunSpace Token;
        public readonly FailTokenWaitAction WaitAction;

        public PendingToken(TokenRunSpace token, FailTokenWaitAction waitAction)
        {
            Token = token;
            WaitAction = waitAction;
        }
    }
}
