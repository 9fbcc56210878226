/*
 * Builds a list of a device's backup locations. It asks the backup manager for the locations under
 * the device's backup root path and keeps those whose item reports them valid. It shows each item
 * through BackupLocationItemView, sorts by DefaultSortOrder descending, and preselects the item
 * whose Path equals the root path.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NORSANEX;
using ViewKit;

namespace CydaTra
{
    /// <summary>
    /// Lists the backup locations offered for a device, the current backup root selected.
    /// </summary>
    public class BackupLocationViewController : ViewController
    {
        public ListView ListView { get; } = new ListView();

        public BackupLocationItem SelectedItem => ListView.SelectedItem as BackupLocationItem;

        public BackupLocationViewController(iOSDevice device)
        {
            var rootPath = device.backupRootPath();
            var items = new List<BackupLocationItem>();
            // With no backup manager or no locations, the list stays empty and nothing is
            // selected.
            var locations = BackupManager.getInstance()?.getBackupLocationsForDevice(rootPath);
            if (locations != null)
            {
                foreach (KeyValuePair<string, string> location in locations)
                {
                    var item = new BackupLocationItem(location, out bool isValid);
                    if (isValid) { items.Add(item); }
                }
            }

            ListView.ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(BackupLocationItemView)) };
            ListView.ItemsSource = items;
            // Sorting applies to the items view, so the highest DefaultSortOrder shows first
            // whatever order the locations came in.
            ListView.Items.SortDescriptions.Add(new SortDescription(nameof(BackupLocationItem.DefaultSortOrder), ListSortDirection.Descending));
            ListView.SelectedItem = items.Find(o => o.Path == rootPath);
            Content = ListView;
        }
    }
}
