/*
 * Models one backup location for a list. Each constructor probes the path's drive, fills the name
 * and flags, then calls UpdateInfo, which works out availability, sizes as numbers and text, and
 * an icon. When the drive cannot be read, a constructor returns early: it reports failure through
 * its out parameter and leaves IsValid false and the name, sizes and icon unset. The keyed
 * constructor also works out default, removable and sort-rank state from the path. UpdateInfo can
 * be called again later to refresh a location whose drive was attached or detached, or whose
 * folder was deleted.
 */
using BetterDP;
using NORSANEX;
using NORSANEX.Helpers;
using CydaTra.Helpers;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace CydaTra
{
	/// <summary>
	/// Shows one BackupLocationItem (its DataContext) in the backup location list.
	/// </summary>
	public partial class BackupLocationItemView : System.Windows.Controls.UserControl
	{
		public BackupLocationItemView()
		{
			InitializeComponent();
		}
	}

	public class BackupLocationItem : DependencyObject
	{
		static BackupLocationItem()
		{
			DP.InitializeProperties(typeof(BackupLocationItem));
		}

		/// <summary>
		/// isValid mirrors IsValid, which has no setter and can only be set in a constructor.
		/// Callers should check it before using the item, because a failed drive lookup leaves Info
		/// null and UpdateInfo reads Info.
		/// </summary>
		public BackupLocationItem(string path, out bool isValid)
		{
			this.InitializeProperties();

			Path = path;

			try
			{
				Info = new DriveInfo(Path);
			}
			catch (Exception e)
			{
				Debug.Log($"Error with backup location {path}): {e.ToString()}");
				isValid = false;
				return;
			}

			// The backup manager's volume name wins. When there is no manager instance or it
			// returns null, the name is built from the path and the drive.
			Name = BackupManager.getInstance()?.getBackupLocationVolumeName(Path) ?? Paths.DisplayNameForBackupPath(Path, Info);
			IsValid = true;
			isValid = true;
			UpdateInfo();
		}

		/// <summary>
		/// Key is the folder path and Value is the display name, used only when the backup manager
		/// gives no volume name.
		/// </summary>
		public BackupLocationItem(System.Collections.Generic.KeyValuePair<string, string> location, out bool isValid)
		{
			this.InitializeProperties();

			Path = location.Key;

			try
			{
				Info = new DriveInfo(Path);
			}
			catch (Exception e)
			{
				Debug.Log($"Error with backup location {location.Key}): {e.ToString()}");
				isValid = false;
				return;
			}

			IsDefault = Paths.IsDefaultBackupFolder(Path);
			// The iTunes and default backup roots cannot be removed; any other path can.
			CanRemove = location.Key != NORSANEX.BackupManager.iTunesBackupRootPath() && location.Key != NORSANEX.BackupManager.defaultBackupRootPath();
			Name = BackupManager.getInstance()?.getBackupLocationVolumeName(Path) ?? location.Value;
			// Sort rank: the iTunes root gets 2, the configured default root 1, and every other
			// path 0.
			DefaultSortOrder = Path == BackupManager.iTunesBackupRootPath() ? 2 : (Path == Config.Instance.defaultBackupRootPath() ? 1 : 0);
			IsValid = true;
			isValid = true;
			UpdateInfo();
		}

		public bool DidShowSpaceWarning { get; set; }

		public bool IsValid { get; }

		#region Properties

		[DP] public string Path { get => this.Get<string>(); set => this.Set(value); }

		[DP] public string Name { get => this.Get<string>(); set => this.Set(value); }

		[DP] public DriveInfo Info { get => this.Get<DriveInfo>(); set => this.Set(value); }

		[DP] public string UnavailableDescription { get => this.Get<string>(); set => this.Set(value); }

		[DP(DefaultValue = 0)] public int DefaultSortOrder { get => this.Get<int>(); set => this.Set(value); }

		[DP] public bool IsAvailable { get => this.Get<bool>(); set => this.Set(value); }

		[DP(DefaultValue = true)] public bool CanRemove { get => this.Get<bool>(); set => this.Set(value); }

		[DP] public ImageSource Icon { get => this.Get<ImageSource>(); set => this.Set(value); }

		[DP] public long? AvailableBytes { get => this.Get<long?>(); set => this.Set(value); }

		[DP] public long? TotalBytes { get => this.Get<long?>(); set => this.Set(value); }

		[DP] public string TotalBytesText { get => this.Get<string>(); set => this.Set(value); }

		[DP] public string AvailableBytesText { get => this.Get<string>(); set => this.Set(value); }

		[DP(DefaultValue = false)] public bool IsDefault { get => this.Get<bool>(); set => this.Set(value); }

		[DP(DefaultValue = "")] public string AccessibilityLabel { get => this.Get<string>(); set => this.Set(value); }

		#endregion

		#region Methods

		/// <summary>
		/// Checks run in order: a drive that is not ready counts as disconnected before the
		/// folder's existence is checked, so a missing drive never shows as a deleted folder.
		/// </summary>
		public void UpdateInfo()
		{
			if (!Info.IsReady)
			{
				IsAvailable = false;
				UnavailableDescription = L10N.Localize("DisconnectedBackupLocation_label");
			}
			else if (!Directory.Exists(Path))
			{
				IsAvailable = false;
				UnavailableDescription = L10N.Localize("DeletedBackupLocation_label");
			}
			else
			{
				IsAvailable = true;
			}

			// Raw byte counts and their text forms are set or cleared together, so an unavailable
			// location shows null rather than stale sizes.
			if (IsAvailable)
			{
				TotalBytes = Info.TotalSize;
				TotalBytesText = NORSANEXToolKit.bytesToHumanReadable((ulong)Info.TotalSize);
				AvailableBytes = Info.AvailableFreeSpace;
				AvailableBytesText = NORSANEXToolKit.bytesToHumanReadable((ulong)Info.AvailableFreeSpace);
			}
			else
			{
				TotalBytes = null;
				TotalBytesText = null;
				AvailableBytes = null;
				AvailableBytesText = null;
			}

			// The icon is refreshed whether or not the location is available, keyed on the drive's
			// root directory name.
			Icon = FS.ImageSourceForDirectory(Info.RootDirectory.Name, FS.ShellIconSize.Jumbo);
		}

		#endregion
	}
}
