/*
 * Holds delegates rather than values, so each URI, token, publish URL and host name is produced on
 * every call. Properties left unset stay null.
 */
namespace BrideLin
{
    using System;
    using Enum;

    public class EndpointConfig
    {
        public Func<Uri> HttpCommandEndpoint { get; set; }
        public Func<Uri> HttpQueryEndpoint { get; set; }

        public Func<UserAuthPurpose, UserType, string, string> AuthTokenGenerator { get; set; }

        public Func<Guid, string> PublishUrlGenerator { get; set; }

        public Func<string> CurrentRequestHostName { get; set; }
    }
}
