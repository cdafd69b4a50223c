using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server at net.tcp://{host}:{port}/KNmChegiWCF,
    /// with the NetTcpBinding and no security, which gives the sessions the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel proxy; it also implements IClientChannel.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// host is the server's name or address and port its TCP port.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmChegiWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
