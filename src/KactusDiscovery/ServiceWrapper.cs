using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens a channel of the contract T to the server valueA (host name) on TCP port valueB, at
	/// the path named after the contract.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string valueA, string valueB)
		{
			var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
			Channel = factory.CreateChannel();
		}
	}
}
