// Stand-in for the application server: serves IKSoGraveWCF on net.tcp://localhost:PORT/IKSoGraveWCF.
using System;
using System.ServiceModel;
using System.Threading;
using KSoGraveBD.ServiceReference;

namespace KSoGraveWCF
{
	public static class Program
	{
		public static ServiceHost Open(int port)
		{
			var host = new ServiceHost(typeof(KSoGraveService));
			host.AddServiceEndpoint(typeof(IKSoGraveWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/" + nameof(IKSoGraveWCF));
			host.Open();
			return host;
		}

		public static void Main(string[] args)
		{
			Open(int.Parse(args[0]));
			Console.WriteLine("KSoGraveWCF listening on port " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
