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
        /// valueA is the server's host name and valueB its port.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmChegiWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
