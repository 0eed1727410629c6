/*
 * Creates publishing connections, calling ApiPayloads.DisableSsl3 whenever a factory is
 * constructed, before any connection exists.
 */
using System;
using App.OwnerGantt;
using RecordExport;

namespace LannoRa
{
    public class ConnectionFactory
    {
        public ConnectionFactory()
        {
            ApiPayloads.DisableSsl3();
        }

        public IServerConnection CreateConnection(Uri uri, string personalAccessToken)
        {
            return new PublishingConnection(uri, personalAccessToken);
        }
    }
}
