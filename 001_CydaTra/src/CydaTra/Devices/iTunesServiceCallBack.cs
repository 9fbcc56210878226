using IpodServiceLib;

namespace CydaTra.Devices
{
    /// <summary>
    /// Receives the iPod service's device reports and passes them to the manager.
    /// </summary>
    public class iTunesServiceCallBack : IItunesServiceCallback
    {
        public void DeviceArrived(int deviceHandle) => iTunesServiceManager.GetInstance().RegisterDevice(deviceHandle);

        public void DeviceRemoved(int deviceHandle) => iTunesServiceManager.GetInstance().UnregisterDevice(deviceHandle);

        public void MountRequested(int deviceHandle) => iTunesServiceManager.GetInstance().MountDevice(deviceHandle);

        public void RemountRequested(int deviceHandle) => iTunesServiceManager.GetInstance().RemountDevice(deviceHandle);
    }
}
