/*
 * Event data that carries one ResourceSeizure record, readable by handlers through Seizure().
 */
using System;

namespace Containers
{
    class ResourceSeizureEventArgs: EventArgs
    {

        public ResourceSeizureEventArgs(ResourceSeizure seizure)
            {
            this.seizure = seizure;
            }

        public ResourceSeizure Seizure()
            {
            return this.seizure;
            }

        readonly ResourceSeizure seizure;
    }
}
