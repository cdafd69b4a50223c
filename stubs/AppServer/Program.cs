// Stand-in for the application server, which can't be had here: it serves the library's own
// contract on net.tcp from one SQLite database in memory. Start it as: AppServer.exe PORT
using System;
using System.ServiceModel;
using System.Threading;
using KNmChegiBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// Opens the service at net.tcp://localhost:{port}/KNmChegiWCF with the binding that
        /// ServiceWrapper uses; the caller closes the host to stop it.
        /// </summary>
        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmChegiWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("AppServer escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
