/*
 * Shuts down a WCF communication object and ignores any other value, including null: a faulted
 * object is aborted because Close would throw on it, a zero timeout means Close with its default
 * timeout, and if closing throws the object is aborted so it is not left open.
 */
using System;

using System.ServiceModel;

namespace Parsing
{
    internal static class CommunicationObjectCloser
    {
        public static void CloseCommunicationObject(object target)
        {
            CommunicationObjectCloser.CloseCommunicationObject(target, TimeSpan.Zero);
        }

        public static void CloseCommunicationObject(object target, TimeSpan timeout)
        {
            ICommunicationObject channel;
            if ((channel = (target as ICommunicationObject)) != null)
            {
                try
                {
                    if (channel.State == CommunicationState.Faulted)
                    {
                        channel.Abort();
                    }
                    else if (timeout != TimeSpan.Zero)
                    {
                        channel.Close(timeout);
                    }
                    else
                    {
                        channel.Close();
                    }
                }
                catch (Exception)
                {
                    channel.Abort();
                }
            }
        }
    }
}
