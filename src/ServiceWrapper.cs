using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the application server in code, with no configuration file:
    /// host is the server's host name and port its TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            this.Channel = factory.CreateChannel();
        }
    }
}
