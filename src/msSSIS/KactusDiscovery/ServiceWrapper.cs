/*
 * Opens a WCF client channel of contract T over net.tcp with transport security, addressed to
 * KPnHissmWCF at the given server and port.
 */
namespace KactusDiscovery
{
    using System.ServiceModel;

    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string server, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + server + ":" + port + "/KPnHissmWCF"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
