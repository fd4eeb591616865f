// Stand-in for the real application server: opens the service of AppServerService.cs on
// net.tcp://{server}/{service} and serves it until Enter is pressed.
using System;
using System.ServiceModel;
using KNmDiasnBD.ServiceReference;

namespace AppServer
{
    public static class Host
    {
        public static ServiceHost Start(string server, string service)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmDiasnWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + server + "/" + service);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start(args[0], args[1]);
            Console.WriteLine("Listening on net.tcp://" + args[0] + "/" + args[1] + "; Enter stops it.");
            Console.ReadLine();
            host.Close();
        }
    }
}
