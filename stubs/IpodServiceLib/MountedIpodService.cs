// Stand-in for Apple's iPod Service itself, used when its COM server cannot be created: its
// devices are this machine's drives that hold an iPod_Control folder (an iPod in disk mode), as
// they are when the program logs in; they are mounted already.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IpodServiceLib
{
    public class MountedIpodService : ItunesService, ItunesDevices
    {
        List<DriveInfo> _Drives = new List<DriveInfo>();
        int _Next;

        public void Login(int appId, string appName, IItunesServiceCallback callback, out uint cookie) => cookie = 1;

        public void GetItunesDevices(uint cookie, out ItunesDevices devices)
        {
            _Drives = DriveInfo.GetDrives().Where(o => o.IsReady && Directory.Exists(Path.Combine(o.RootDirectory.FullName, "iPod_Control"))).ToList();
            devices = this;
        }

        public void Logout(uint cookie) { }

        /// <summary>A device's handle is its drive's place in the list, from 1; 0 ends the list.</summary>
        public void FindFirstDevice(out int deviceHandle)
        {
            _Next = 0;
            FindNextDevice(out deviceHandle);
        }

        public void FindNextDevice(out int deviceHandle) => deviceHandle = _Next < _Drives.Count ? ++_Next : 0;

        public void LockAPI(int deviceHandle) { }

        public void UnlockAPI(int deviceHandle) { }

        public void MountAsync(int deviceHandle) { }

        public bool IsMounted(int deviceHandle) => Drive(deviceHandle)?.IsReady == true;

        public void GetDriveLetter(int deviceHandle, out string driveLetter) => driveLetter = Drive(deviceHandle)?.Name.Substring(0, 1) ?? "";

        /// <summary>The volume serial number, in hexadecimal.</summary>
        public void GetSerialNumber(int deviceHandle, out string serialNumber)
        {
            serialNumber = null;
            if (Drive(deviceHandle) is DriveInfo drive && GetVolumeInformation(drive.RootDirectory.FullName, null, 0, out uint serial, out _, out _, null, 0))
                serialNumber = serial.ToString("X8");
        }

        public EFormatState GetDriveFormat(int deviceHandle)
        {
            var format = Drive(deviceHandle)?.DriveFormat ?? "";
            return format == "FAT32" ? EFormatState.kFormatFat32 : format.StartsWith("HFS") ? EFormatState.kFormatHFS : EFormatState.kFormatUnknown;
        }

        DriveInfo Drive(int deviceHandle) => deviceHandle > 0 && deviceHandle <= _Drives.Count ? _Drives[deviceHandle - 1] : null;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool GetVolumeInformation(string rootPathName, char[] volumeNameBuffer, int volumeNameSize, out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, char[] fileSystemNameBuffer, int fileSystemNameSize);
    }
}
