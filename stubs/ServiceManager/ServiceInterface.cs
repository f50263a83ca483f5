// Stand-in for the IXVEVO support framework's service manager: the framework runs its own device
// scan, which is not to be had here, so a request is only answered as started.
namespace IXVEVO.SupportFramework.ServiceManager.Interfaces
{
    public class ServiceInterface
    {
        public static ServiceInterface Instance { get; } = new ServiceInterface();

        public string StartDeviceDetections(int timeout, string requester)
        {
            return "Device detection started, timeout " + timeout + " s, requester " + requester;
        }
    }
}
