using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the net.tcp channel to the application server at pServidor:pPuerto; the path is
    /// the contract's type name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pServidor, string pPuerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + pServidor + ":" + pPuerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
