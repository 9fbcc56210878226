/*
 * Manages iPods through the IpodServiceLib service. A lazily created singleton logs in with a
 * callback object and enumerates devices. For each handle it adds an iPod entry, asks the user
 * before mounting when the drive format is not a FAT32 kind, and mounts the device. After mounting
 * it waits for a drive letter, reads the serial number and volume label, saves the icon into a
 * temp folder and registers the device with DeviceManager. _iPods maps handles to iPod objects and
 * is shared under _lock by the tasks that work on each device. If the COM class cannot be created,
 * a MountedIpodService is used instead.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

using IpodServiceLib;
using NORSANEX;
using CydaTra;
using CydaTra.DataModel;
using CydaTra.Helpers;
using CydaTra.UICustom;
using DialogBox = CydaTra.UICustom.DialogBox;

namespace CydaTra.Devices
{
	/// <summary>
	/// This class use the COM object ipodservice.dll to link with the iTunes library
	/// </summary>
	public class iTunesServiceManager
	{
		/// <summary>
		/// _AppID and _AppName are passed to Login. The _iTunesCookie it returns identifies the
		/// session for GetItunesDevices and Logout.
		/// </summary>
		static int _AppID = 1;
		static string _AppName = "iTunes";
		object _lock = new object();

		ItunesDevices _iTunesDevices;
		ItunesService _iTunesService;
		IItunesServiceCallback _iTunesServiceCB;
		UInt32 _iTunesCookie;

		/// <summary>
		/// Filled by _RegisterDevice and emptied by _UnRegisterDevice; every access in those two
		/// methods and in _MountDevice holds _lock.
		/// </summary>
		Dictionary<int, iPod> _iPods = new Dictionary<int, iPod>();

		private static iTunesServiceManager _Instance = null;



		[STAThread]
		private void _MountDeviceASync(int pDeviceHandle)
		{
			Task task = new Task(() => _MountDevice(pDeviceHandle));
			task.Start();
		}


		/// <summary>
		/// Holds _lock for the whole mount, sleeps included, so mounts run one at a time and an
		/// unregister waits for them. The handle must already be in _iPods, or the method does
		/// nothing.
		/// </summary>
		[STAThread]
		private void _MountDevice(int pDeviceHandle)
		{
			string serialNumber = "";
			string driveLetter = "";

			lock(_lock)
			{
				iPod ipod;
				if(!_iPods.TryGetValue(pDeviceHandle, out ipod))
				{
					return;
				}

				try
				{
					_iTunesDevices.UnlockAPI(pDeviceHandle);
					_iTunesDevices.MountAsync(pDeviceHandle);

					int r = 0;
					while (driveLetter == null || driveLetter == "")
					{
						System.Threading.Thread.Sleep(500);
						r++;

						_iTunesDevices.GetDriveLetter(pDeviceHandle, out driveLetter);
						// A letter such as E becomes the root path E:\, from which the DriveInfo
						// below reads the volume label.
						ipod.MountPoint = driveLetter + ":\\";

						// r reaches 11 after eleven 500 ms sleeps, so the method gives up about
						// 5.5 s after starting, without registering with DeviceManager.
						if(r > 10)
						{
							// Stop trying to mount after 5 seconds
							_iTunesDevices.LockAPI(pDeviceHandle);
							return;
						}
					}

					_iTunesDevices.GetSerialNumber(pDeviceHandle, out serialNumber);
					ipod.SerialNumber = serialNumber;
					_iTunesDevices.LockAPI(pDeviceHandle);

					// iPhone/iPad should be mounted but without files to read so we need to wait few seconds
					System.Threading.Thread.Sleep(1000);

					// Creates one temp folder per serial number. An icon file that already exists
					// is not written again.
					string iPhonetempFolder = System.IO.Path.Combine(Config.Instance.tempFolder(), serialNumber);
					if(!System.IO.Directory.Exists(iPhonetempFolder))
					{
						System.IO.Directory.CreateDirectory(iPhonetempFolder);
					}

					// Get iPhone name
					System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(ipod.MountPoint);
					if(driveInfo == null)
					{
						return;
					}
					ipod.Name = driveInfo.VolumeLabel;

					// Save iPhone Icon
					string iconPath = System.IO.Path.Combine(iPhonetempFolder, ".VolumeIcon.png");
					if(!System.IO.File.Exists(iconPath)&& ipod.Icon != null)
					{
						using (System.Drawing.Icon icon = ipod.Icon)
						using (System.Drawing.Image img = icon.ToBitmap())
						using (FileStream fs = new FileStream(iconPath, FileMode.Create))
						{
							img.Save(fs, System.Drawing.Imaging.ImageFormat.Png);
						}
					}

					// Reached only when a drive letter, serial number and label were all obtained.
					DeviceManager.getInstance().registeriPodDevice(ipod.SerialNumber, ipod.Name, ipod.MountPoint);
				}
				catch (Exception e)
				{
					// A failed mount is logged and the device's API locked again, as after a
					// mount that times out.
					NORSANEX.Debug.Log("iTunesServiceManager: mounting device " + pDeviceHandle + " failed: " + e.ToString());
					try
					{
						_iTunesDevices.LockAPI(pDeviceHandle);
					}
					catch
					{
					}
				}
			}
		}


		[STAThread]
		private void _RemountDevice(int pDeviceHandle)
		{
			_MountDevice(pDeviceHandle);
		}



		[STAThread]
		private void _RegisterDeviceASync(int pDeviceHandle)
		{
			Task task = new Task(() => _RegisterDevice(pDeviceHandle));
			task.Start();
		}


		[STAThread]
		private void _RegisterDevice(int pDeviceHandle)
		{
			if(_iTunesDevices == null)
			{
				return;
			}

			// A handle already known is ignored, so a repeated plug notification does not mount
			// twice. Devices register on their own tasks, so _iPods is only touched under _lock.
			lock(_lock)
			{
				if(_iPods.ContainsKey(pDeviceHandle))
				{
					return;
				}

				iPod new_ipod = new iPod(pDeviceHandle);
				_iPods.Add(pDeviceHandle, new_ipod);
			}

			//-------------------
			// Get the iPhone's Drive format
			EFormatState driveFormatType = EFormatState.kFormatFat32;
			// If reading the format throws, the FAT32 default lets mounting go ahead.
			try
			{
				driveFormatType = _iTunesDevices.GetDriveFormat(pDeviceHandle);
			}
			catch
			{

			}

			switch (driveFormatType)
			{
				case EFormatState.kFormatFat32:
				case EFormatState.kFormatFat32NoFirmware:
					break;

				default:

					var btns = new List<DialogBox.DialogButton>
					 {
						 new DialogBox.DialogButton(L10N.Localize("Download_UserAction"), DialogBox.DialogButton.Behavior.Normal, 0) ,
						 new DialogBox.DialogButton(L10N.Localize("Continue_UserReply"), DialogBox.DialogButton.Behavior.Default, 1)
					 };

					// The dialog runs on the UI thread through Invoke, which blocks this task
					// until the user answers. Button 0 opens a web page and stops without
					// mounting; button 1 falls through to mount.
					var res = System.Windows.Application.Current.Dispatcher.Invoke(() => DialogBox.DialogBoxWindow.ShowDialogBoxWithCustomButtons(
					        L10N.Localize("iPodIsMacFormatted_Title"),
					        L10N.Localize("iPodIsMacFormatted_Info"),
					        "", DialogBox.DialogKind.Warning, btns));

					if (res==0)
					{
						NORSANEX.Helpers.URL.OpenInBrowser("http://www.mediafour.com/products/macdrive");
						return;
					}
					break;
			}

			// Mounts synchronously on this registration task.
			_MountDevice(pDeviceHandle);
		}



		[STAThread]
		private void _UnRegisterDeviceASync(int pDeviceHandle)
		{
			Task task = new Task(() => _UnRegisterDevice(pDeviceHandle));
			task.Start();
		}


		/// <summary>
		/// Looks the device up under the lock, calls the service outside it, then removes the entry
		/// under the lock. A device whose SerialNumber is null is not passed to DeviceManager.
		/// </summary>
		[STAThread]
		private void _UnRegisterDevice(int pDeviceHandle)
		{
			if (_iTunesDevices == null)
			{
				return;
			}

			iPod ipod;
			lock (_lock)
			{
				if (!_iPods.TryGetValue(pDeviceHandle, out ipod))
				{
					return;
				}
			}

			// Deregister this iDevice from DeviceManager
			if (ipod != null)
			{
				if (ipod.SerialNumber != null)
				{
					DeviceManager.getInstance().unregisteriPodDevice(ipod.SerialNumber);
				}
			}

			if (!ipod.IsAlreadyMounted)
			{
				_iTunesDevices.IsMounted(ipod.Handle);
			}

			_iTunesDevices.UnlockAPI(pDeviceHandle);
			lock (_lock)
			{
				_iPods.Remove(pDeviceHandle);
			}
		}


		/// <summary>
		/// Creates the instance on the first call. The constructor only decides whether a callback
		/// object exists; login waits for StartiTunesService.
		/// </summary>
		public static iTunesServiceManager GetInstance()
		{
			if (_Instance == null)
			{
				_Instance = new iTunesServiceManager();
			}

			return _Instance;
		}



		/// <summary>
		/// If the service is not installed or the check throws, the callback stays null and
		/// _StartiTunesService returns early, so no devices are found.
		/// </summary>
		private iTunesServiceManager()
		{
			// Check iTunes is installed
			try
			{
				if (Helpers.iTunes.IsIPodServiceInstalled())
				{
					_iTunesServiceCB = new iTunesServiceCallBack();
				}
				else
				{
					_iTunesServiceCB = null;
				}
			}
			catch
			{
				_iTunesServiceCB = null;
			}
		}





		public void StopiTunesService()
		{
			if (Helpers.iTunes.IsIPodServiceInstalled())
			{
				_StopiTunesService();
			}
		}

		/// <summary>
		/// Returns if the service never started. Otherwise it unlocks every known handle and then
		/// logs out with the session cookie.
		/// </summary>
		private void _StopiTunesService()
		{
			if (_iTunesService==null)
			{
				return;
			}

			foreach(KeyValuePair<int, iPod> kv in _iPods)
			{
				_iTunesDevices.UnlockAPI(kv.Key);
			}

			_iTunesService.Logout(_iTunesCookie);
		}



		public void StartiTunesService()
		{
			// Check iTunes is installed
			if (Helpers.iTunes.IsIPodServiceInstalled())
			{
				_StartiTunesService();
			}
		}

		private void _StartiTunesService()
		{
			try
			{
				if (_iTunesServiceCB == null)
				{
					return;
				}

				// Activation by CLSID throws when the class is not registered, which selects the
				// fallback below.
				try
				{
					_iTunesService = (ItunesService)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("063D34A4-BF84-4B8D-B699-E8CA06504DDE")));
				}
				catch
				{
					// Without Apple's service, the iPods mounted on this machine are found by the
					// managed service.
					_iTunesService = new MountedIpodService();
				}

				if (_iTunesService == null)
				{
					return;
				}

				_iTunesService.Login(_AppID, _AppName, _iTunesServiceCB, out _iTunesCookie);
				_iTunesService.GetItunesDevices(_iTunesCookie, out _iTunesDevices);

				int deviceHandle;
				// A handle greater than 0 means a device. Each one is registered on its own task,
				// so enumeration does not wait for mounts.
				_iTunesDevices.FindFirstDevice(out deviceHandle);

				while (deviceHandle > 0)
				{
					RegisterDevice(deviceHandle);
					_iTunesDevices.FindNextDevice(out deviceHandle);
				}
			}
				catch 
			{
				
			}
		}



		public void RegisterDevice(int pDeviceHandle)
		{
			// Entry point when iDevice is plugged on PC
			_RegisterDeviceASync(pDeviceHandle);
		}

		/// <summary>
		/// Unlike RegisterDevice, this runs on the calling thread.
		/// </summary>
		public void UnregisterDevice(int pDeviceHandle)
		{
			// Entry point when iDevice is unplugged from PC
			_UnRegisterDevice(pDeviceHandle);
		}

		/// <summary>
		/// Runs on the calling thread and can block it for about 5.5 s of polling, plus the 1 s
		/// wait after a success.
		/// </summary>
		public void MountDevice(int pDeviceHandle)
		{
			// Entry point when the system should mount the drive
			_MountDevice(pDeviceHandle);
		}

		/// <summary>
		/// Mounts again through the same path; the handle must still be in _iPods.
		/// </summary>
		public void RemountDevice(int pDeviceHandle)
		{
			_RemountDevice(pDeviceHandle);
		}
	}
}
