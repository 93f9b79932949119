using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Garretor.Comm.SYSMACGateway.EmMemoryProxyLib
{
    /// <summary>
    /// The object the agent serves to its parent at ipc://&lt;name&gt;/SYSMACGatewayProxy.
    /// </summary>
    public class SYSMACGatewayProxy : MarshalByRefObject
    {
        public static SYSMACGatewayProxy Instance { get; } = new SYSMACGatewayProxy();

        private static IpcServerChannel channel;

        /// <summary>
        /// Serves Instance on an IPC channel whose port name is name; failures go to the caller.
        /// </summary>
        public static void InitInServer(string name)
        {
            IpcServerChannel server = new IpcServerChannel(name);
            ChannelServices.RegisterChannel(server, false);
            channel = server;
            RemotingServices.Marshal(Instance, "SYSMACGatewayProxy");
        }

        /// <summary>
        /// Withdraws Instance and its channel; safe when InitInServer failed or never ran.
        /// </summary>
        public static void DeInitInServer()
        {
            RemotingServices.Disconnect(Instance);
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        /// <summary>
        /// No lease: the served object lives as long as the agent.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
