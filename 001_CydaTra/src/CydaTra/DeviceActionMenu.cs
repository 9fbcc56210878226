/*
 * Builds a context menu for one device item that opens with a search field, a submenu of the
 * device's datasets and a separator; DeviceAction.Menu then appends the device's actions. Typing
 * writes SearchText through a two-way binding, and OnPropertyChanged reacts by filtering items by
 * header text. FixSeparators then hides separators that the filter left adjacent or trailing.
 * Picking a dataset sends a message over IPC instead of showing the data here.
 */
using BetterDP;
using Functional;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ViewKit;

namespace CydaTra {
   public class DeviceActionMenu : ViewKit.ContextMenu {
      /// <summary>
      /// Device whose datasets fill the submenu and whose UID goes into dataset messages.
      /// </summary>
      private readonly DeviceItem Item;
      /// <summary>
      /// Kept so opening the menu can focus the field and filtering never hides it.
      /// </summary>
      private System.Windows.Controls.MenuItem SearchItem;
      static DeviceActionMenu() {
         DP.InitializeProperties(typeof(DeviceActionMenu));
      }

      public DeviceActionMenu(DeviceItem item) {
         Item = item;
         Setup();
      }

      protected override void OnOpened(RoutedEventArgs e)
      {
         base.OnOpened(e);
         // Focuses the search field each time the menu opens, so typing filters straight away.
         var searchTextField = SearchItem?.Header as TextField;
         if(searchTextField != null) {
            searchTextField.Focus();
         }
      }

      private void Setup()
      {
         var searchField = new TextField {
            MinWidth = 200,
            BrightBackground = true,
            Small = true,
            Placeholder = L10N.Localize("Search_UserAction")
         };

         // The PropertyChanged trigger updates SearchText on every keystroke rather than on focus
         // loss.
         searchField.SetBinding(TextBox.TextProperty, new Binding { Source = this, Path = new PropertyPath("SearchText"), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
         SearchItem = new ViewKit.MenuItem {
            Header = searchField,
            AsSearchField = true
         };
         Items.Add(SearchItem);

         var datasetsMenu = new ViewKit.MenuItem {
            Header = L10N.Localize("Data_Title"),
            IconIsTemplate = true,
            Icon = UISymbols.Datasets_Stroke_Template.Image.Value
         };

         var datasets = Item.Datasets;

         foreach(var dataset in datasets) {
            datasetsMenu.Items.Add(new ViewKit.MenuItem {
               Header = dataset.Name,
               Icon = dataset.ColorIcon,
               IconIsTemplate = false,
               IconSize = 24,
               Command = new RelayCommand(_ => ShowDataset(dataset), _ => true)
            });
         }

         Items.Add(datasetsMenu);

         Items.Add(new ViewKit.Separator());
      }

      /// <summary>
      /// Empty text shows every control. Otherwise, MenuItems with a string header, the datasets
      /// submenu included, stay visible only if the header contains the text ignoring case, and
      /// controls with other headers keep their visibility. Separators are made visible on every
      /// pass, so FixSeparators decides afresh each time.
      /// </summary>
      private void Filter(string text)
      {
         foreach(var i in Items){
            var item = i as Control;
            if (item != null) {
               if (text == "" || item == SearchItem || item is System.Windows.Controls.Separator) {
                  item.Visibility = Visibility.Visible;
               } else {
                  if(item is System.Windows.Controls.MenuItem menuItem && menuItem.Header is String headerText) {
                     item.Visibility = headerText.CaseInsensitiveContains(text) ? Visibility.Visible : Visibility.Collapsed;
                  }
               }
            }
         }
         FixSeparators();
      }

      private void FixSeparators()
      {
         // Only visible controls count, so two separators with everything between them hidden are
         // adjacent and the second is collapsed; previousItem moves on past collapsed separators
         // too, so a run of separators keeps only its first.
         var visibleControls = Items.ToList<Control>().Filter(o => o.Visibility == Visibility.Visible);
         Control previousItem = null;
         visibleControls.ForEach(o => {
            if(o is System.Windows.Controls.Separator && previousItem is System.Windows.Controls.Separator) {
               o.Visibility = Visibility.Collapsed;
            }
            previousItem = o;
         });

         // After that pass, a separator left as the last visible control is hidden as well; a
         // leading one stays.
         var lastItem = visibleControls.LastOrDefault(o => o.Visibility == Visibility.Visible) as System.Windows.Controls.Separator;
         if (lastItem != null) {
            lastItem.Visibility = Visibility.Collapsed;
         }
      }

      /// <summary>
      /// The data itself is shown by the full application, opened at this device and dataset.
      /// </summary>
      private void ShowDataset(Dataset dataset)
      {
         // Only an iOS device supplies the UID the message needs; for other devices nothing is
         // sent.
         if(Item.Device is NORSANEX.iOSDevice device) {
            CydaTra.Helpers.IPC.SendMessageTocydaTra(new CydaTra.Helpers.IPC.Messenger.MessageDictionary { { "DeviceUID", device.uid() }, { "Dataset", dataset.Identifier } }, true);
         }
      }

      protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
      {
         base.OnPropertyChanged(e);
         // Runs the filter on every SearchText change, including changes pushed by the bound
         // search field.
         if(e.Property.Name == "SearchText") {
            Filter(SearchText);
         }
      }

      [DP] public string SearchText { get => this.Get<string>("SearchText"); set => this.Set(value, "SearchText"); }
   }
}
