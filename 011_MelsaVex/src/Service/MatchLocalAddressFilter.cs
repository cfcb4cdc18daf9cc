using System;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace MelsaVex.Service
{
    /// <summary>
    /// Filter that omits messages from listening to WCF endpoints at places other
    /// than localhost, i.e. remote IP won't be able to connect
    /// </summary>
    class MatchLocalAddressFilter : MessageFilter
    {
        /// <summary>
        /// Matches a buffer created from the message based on whether the local address is valid.
        /// </summary>
        /// <param name="buffer">A buffer created from the message</param>
        /// <returns>True if local address but not remote address</returns>
        public override bool Match(MessageBuffer buffer)
        {
            // CreateMessage builds a new message from the buffer, so the buffer stays usable for
            // other filters.
            return Match(buffer.CreateMessage());
        }

        /// <summary>
        /// Matches a message based on whether the local address is valid.
        /// </summary>
        /// <param name="message">A Message that is to be matched</param>
        /// <returns>True if local address but not remote address</returns>
        public override bool Match(Message message)
        {
            bool match = false;

            // The transport origin is checked before any header is read, so a non-loopback sender
            // is rejected outright.
            if (!IsFromLoopback(message))
            {
                return false;
            }

            Uri toUri = null;
            // A malformed or unreadable To header leaves toUri null, so such messages are rejected
            // instead of throwing out of the filter.
            try
            {
                toUri = message.Headers.To;
            }
            catch (XmlException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (CommunicationException)
            {
            }

            if (toUri == null)
            {
                return false;
            }

            string strPath = toUri.AbsoluteUri.ToLower();
            // remove anything before http://
            int nIndex = strPath.IndexOf("http://");
            if (nIndex != -1)
            {
                strPath = strPath.Substring(nIndex + 7);
            }

            // truncate after port no.
            nIndex = strPath.IndexOf("/");
            if (nIndex != -1)
            {
                strPath = strPath.Substring(0, nIndex);
            }

            nIndex = strPath.IndexOf(":");
            if (nIndex != -1)
            {
                 strPath = strPath.Substring(0, nIndex);
            }

            // Only these two exact host strings pass; any other name or address for this machine
            // is rejected.
            match = strPath.Equals("localhost") || strPath.Equals("127.0.0.1");
            return match;
        }

        /// <summary>
        /// Checks the transport's remote endpoint, when the channel reports one, for a loopback address.
        /// </summary>
        /// <param name="message">A Message that is to be matched</param>
        /// <returns>False if the message came from a non-loopback address</returns>
        private static bool IsFromLoopback(Message message)
        {
            object property;
            if (message.Properties == null ||
                !message.Properties.TryGetValue(RemoteEndpointMessageProperty.Name, out property))
            {
                // With no remote endpoint property the transport reports no origin, so this check
                // passes and the To header alone decides.
                return true;
            }

            RemoteEndpointMessageProperty remote = property as RemoteEndpointMessageProperty;
            if (remote == null)
            {
                return true;
            }

            IPAddress address;
            if (!IPAddress.TryParse(remote.Address, out address))
            {
                // An address that cannot be parsed counts as remote.
                return false;
            }

            // An IPv4-mapped IPv6 address is converted back to IPv4 before the loopback test.
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }

            return IPAddress.IsLoopback(address);
        }
    }
}    
