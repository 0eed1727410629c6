namespace App.Containers
{
    using App.Tokens;

    /// <summary>
    /// A traveler waiting in a node's entry queue, with the token that moves it, until the node
    /// admits it or lets it go. Once it has left the queue it is reset, so nothing it held stays
    /// reachable through it.
    /// </summary>
    internal class EntryTraveler
    {
        private TravelingEntity entity;
        private TokenRunSpace token;

        public EntryTraveler(TravelingEntity entity, TokenRunSpace token)
        {
            this.entity = entity;
            this.token = token;
        }

        /// <summary>The waiting traveler; null once reset.</summary>
        public TravelingEntity GetEntity()
        {
            return entity;
        }

        /// <summary>The token that moves the traveler; null once reset.</summary>
        public TokenRunSpace GetToken()
        {
            return token;
        }

        /// <summary>Drops the traveler and its token, after the traveler has left the queue.</summary>
        public void Clear()
        {
            entity = null;
            token = null;
        }
    }
}
