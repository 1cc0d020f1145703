using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens a channel of the contract T to the server <paramref name="host"/> on TCP port
	/// <paramref name="port"/>, at the path named after the contract.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string host, string port)
		{
			var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
			Channel = factory.CreateChannel();
		}
	}
}
