using System;
using AddInLoader;

namespace App.Tokens
{
    /// <summary>
    /// A token this token waits on (bsi) and the handler called when it completes (bsJ). bsj is
    /// the empty subscription handed back when no subscription matches.
    /// </summary>
    internal struct Subscription
    {
        public static readonly Subscription bsj = default(Subscription);

        public readonly TokenRunSpace bsi;

        public readonly EventHandler<ElementEventArgs> bsJ;

        public TokenRunSpace Token => bsi;

        public Subscription(TokenRunSpace token, EventHandler<ElementEventArgs> handler)
        {
            bsi = token;
            bsJ = handler;
        }
    }
}
