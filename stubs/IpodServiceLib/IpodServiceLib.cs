// Stand-in for the interop types of Apple's iPod Service: the interfaces the program calls on the
// COM server. The server itself is created at run time from its CLSID; where that fails the program
// uses MountedIpodService instead.
namespace IpodServiceLib
{
    public enum EFormatState
    {
        kFormatUnknown,
        kFormatFat32,
        kFormatFat32NoFirmware,
        kFormatHFS
    }

    /// <summary>What the service reports to its client about devices.</summary>
    public interface IItunesServiceCallback
    {
        void DeviceArrived(int deviceHandle);
        void DeviceRemoved(int deviceHandle);
        void MountRequested(int deviceHandle);
        void RemountRequested(int deviceHandle);
    }

    public interface ItunesService
    {
        void Login(int appId, string appName, IItunesServiceCallback callback, out uint cookie);
        void GetItunesDevices(uint cookie, out ItunesDevices devices);
        void Logout(uint cookie);
    }

    public interface ItunesDevices
    {
        void FindFirstDevice(out int deviceHandle);
        void FindNextDevice(out int deviceHandle);
        void LockAPI(int deviceHandle);
        void UnlockAPI(int deviceHandle);
        void MountAsync(int deviceHandle);
        bool IsMounted(int deviceHandle);
        void GetDriveLetter(int deviceHandle, out string driveLetter);
        void GetSerialNumber(int deviceHandle, out string serialNumber);
        EFormatState GetDriveFormat(int deviceHandle);
    }
}
