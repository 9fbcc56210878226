/*
 * Lets the user pick where a device's backups go. LoadBackupLocationItems turns BackupManager's
 * locations for DefaultPath into items in a view sorted by Priority, highest first. It preselects
 * the item matching DefaultPath, or else the first item, and reports that choice through Delegate
 * with the item's mount state. Later user selections, added folders and a three-second drive poll
 * update SelectedPath or call the delegate again. DefaultPath must be set before loading, and
 * StopUpdating ends the poll.
 */
using BetterDP;
using NORSANEX;
using NORSANEX.Helpers;
using CydaTra.Helpers;
using CydaTra.UICustom.DialogBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CydaTra.Shared
{
    public partial class ChooseBackupLocationViewController : System.Windows.Controls.UserControl
    {
        [DP] public ObservableCollection<LegacyBackupLocationItem> _LocationItems { get { return this.Get<ObservableCollection<LegacyBackupLocationItem>>("_LocationItems"); } set { this.Set(value, "_LocationItems"); } }
        [DP] public ICollectionView _CollectionView { get { return this.Get<ICollectionView>("_CollectionView"); } set { this.Set(value, "_CollectionView"); } }

        /// <summary>
        /// Polling timer created by LoadBackupLocationItems and cleared by StopUpdating.
        /// </summary>
        private System.Timers.Timer _timer;

        public string DefaultPath { get; set; }
        public string SelectedPath { get; private set; }
        public string DeviceName { get; set; }
        
        /// <summary>
        /// Expected backup size in bytes, compared against a drive's free space when an item is
        /// selected.
        /// </summary>
        public UInt64 RequiredSpace { get; set; }
        public ChooseBackupLocationDelegate Delegate { get; set; }

        public ChooseBackupLocationViewController()
        {
            this.InitializeProperties();
            this.DataContext = this; // <- this allows binding to DPs inside this controller

            _LocationItems = new ObservableCollection<LegacyBackupLocationItem>();
            _CollectionView = CollectionViewSource.GetDefaultView(_LocationItems);
            _CollectionView.SortDescriptions.Add(new SortDescription("Priority", ListSortDirection.Descending));

            InitializeComponent();
        }
        public void LoadBackupLocationItems()
        {
            // Without DefaultPath nothing is loaded and no polling timer starts.
            if (DefaultPath == null) {
                return;
            }

            // A missing manager or a null result is treated as an empty location map.
            String_String_Map map = BackupManager.getInstance()?.getBackupLocationsForDevice(DefaultPath);
            if (map == null) {
                map = new String_String_Map();
            }
            LegacyBackupLocationItem itemToSelect = null;
            // Items whose construction throws are logged and skipped; if several items share
            // DefaultPath, the last one added is the one preselected.
            void addItemWithKVP(KeyValuePair<string, string> kvp)
            {
                try {
                    LegacyBackupLocationItem locationItem = new LegacyBackupLocationItem(kvp);
                    if (locationItem.Path == DefaultPath) {
                        itemToSelect = locationItem;
                    }
                    _LocationItems.Add(locationItem);
                }
                catch (Exception e) {
                    NORSANEX.Debug.Log("Error with backup location " + kvp.Key + "(" + kvp.Value + "): " + e.ToString());
                }
            }
            foreach (KeyValuePair<string, string> kvp in map) {
                addItemWithKVP(kvp);
            }

            if (itemToSelect == null && _ListView.Items.Count > 0) { // otherwise we pick the first location
                itemToSelect = (LegacyBackupLocationItem)_ListView.Items[0];
            }
            // Selecting in code can raise SelectionChanged, but that handler ignores events before
            // the control is loaded, so the path and the delegate call are set here directly.
            if (itemToSelect != null) {
                SelectedPath = Paths.ValidBackupPathForPath(itemToSelect.Path);
                _ListView.SelectedItem = itemToSelect;
                _ListView.ScrollToSelection(ListViewScrollPolicy.Top);
                Delegate?.ControllerDidChooseLocation(this, itemToSelect.Mounted);
            }

            _timer = new System.Timers.Timer(3000); // looking for network drives and ejecting drives
            // Elapsed fires on a thread-pool thread, which is why _TimerEvent hands the work to
            // the dispatcher.
            _timer.Elapsed += _TimerEvent;
            _timer.Start();
        }

        /// <summary>
        /// Stops and drops the timer; with no timer it does nothing, so repeated calls are
        /// harmless.
        /// </summary>
        public void StopUpdating()
        {
            _timer?.Stop();
            _timer = null;
        }

        /// <summary>
        /// Once the control is loaded, shows the low-space warning at most once per item, then
        /// normalizes the path and tells the delegate. The warning does not block the choice.
        /// </summary>
        private void _ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (!IsLoaded || _ListView.SelectedItem == null) {
                return;
            }
            if (!(_ListView.SelectedItem is LegacyBackupLocationItem item)) {
                return;
            }

            // Check size, if not enough (and we haven't warned yet!) display a warning to the user.
            if (item.Mounted && !item.DidShowSpaceWarning && item.Info.TotalSize > 0 && (long)RequiredSpace > item.Info.AvailableFreeSpace) {
                // For example, a RequiredSpace of 50 GB with 20 GB free on a mounted drive of
                // known size warns once, while a TotalSize of 0 skips the check.
                String title = L10N.Localize("BackupLocationNotEnoughSpace_Title", "volumename", item.Title);
                String msg = L10N.Localize("BackupLocationNotEnoughSpace_Info", new Dictionary<String, String>{{"volumename", item.Title}, {"devicename", DeviceName ?? ""},
                                                                               {"backupsize", NORSANEXToolKit.bytesToHumanReadable(RequiredSpace)},
                                                                               {"freespace", NORSANEXToolKit.bytesToHumanReadable((ulong)item.Info.AvailableFreeSpace)}});
                DialogBoxWindow.ShowDialogBoxWarning(title, msg);
                item.DidShowSpaceWarning = true;
            }
            SelectedPath = Paths.ValidBackupPathForPath(item.Path);
            Delegate?.ControllerDidChooseLocation(this, item.Mounted);
        }
        /// <summary>
        /// Opens the selected location in the shell only when its drive is ready; launch failures
        /// are logged, not shown.
        /// </summary>
        void _ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_ListView.SelectedItem == null) {
                return;
            }
            if (!(_ListView.SelectedItem is LegacyBackupLocationItem item)) {
                return;
            }

            if (item.Info.IsReady) {
                try {
                    System.Diagnostics.Process.Start(item.Path);
                }
                catch (Exception error) {
                    NORSANEX.Debug.Log("Error while opening folder " + item.Path + ": " + error.ToString());
                }
            }
        }
        private void _AddLocation_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _ChooseCustomLocation();
        }
        /// <summary>
        /// A result that is not a string, or is empty, is ignored.
        /// </summary>
        private void _ChooseCustomLocation()
        {
            // Normalizes the path and reuses an existing item with the same normalized path, so
            // adding a folder already listed just selects it. A new path must pass the
            // write-permission check and item construction, or nothing is added; construction
            // errors show an error dialog. Selecting the item lets SelectionChanged update
            // SelectedPath and the delegate.
            void AddPath(string path)
            {
                string validPath = Paths.ValidBackupPathForPath(path);
                LegacyBackupLocationItem item = null;
                foreach (LegacyBackupLocationItem existingItem in _LocationItems) {
                    if (existingItem.Path == validPath) {
                        item = existingItem;
                        break;
                    }
                }
                if (item == null) {
                    if (!BackupManager.checkWritePermissionsAtPath(validPath, true)) {
                        return;
                    }
                    try {
                        item = new LegacyBackupLocationItem(validPath);
                        _LocationItems.Add(item);
                    }
                    catch (Exception e) {
                        DialogBoxWindow.ShowDialogBoxError(L10N.Localize("MessageInvalidBackupLocationTitle"), L10N.Localize("MessageInvalidBackupLocationMessage") + e.Message);
                        return;
                    }
                }
                if (item != null) {
                    _ListView.SelectedItem = item;
                    _ListView.ScrollToSelection(ListViewScrollPolicy.Top);
                }
            }
            if (DialogBoxWindow.ShowFolderBrowserDialog() is string path) {
                if (path != null && path.Length > 0) {
                    AddPath(path);
                }
            }
        }
        private void _TimerEvent(object sender, EventArgs e)
        {
            // Invoke blocks the timer thread until the refresh finishes on the UI thread; once
            // there is no current application, nothing runs.
            if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(() => {
                    _RefreshDrivesStatus();
                });
            }
        }
        /// <summary>
        /// An item is updated when its drive readiness differs from its Mounted flag. The delegate
        /// gets the selected item's Mounted state whenever at least one item changed, even if the
        /// selected one did not.
        /// </summary>
        private void _RefreshDrivesStatus()
        {
            bool didChange = false;
            foreach (LegacyBackupLocationItem item in _LocationItems) {
                if (item.Info.IsReady != item.Mounted) {
                    didChange = true;
                    item.UpdateInfo();
                }
            }
            if (didChange && _ListView.SelectedItem != null) {
                Delegate?.ControllerDidChooseLocation(this, ((LegacyBackupLocationItem)_ListView.SelectedItem).Mounted);
            }
        }
    }
}
