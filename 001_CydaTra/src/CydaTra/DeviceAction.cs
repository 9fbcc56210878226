/*
 * Wraps a device item's native actions in bindable WPF objects and builds a context menu from
 * them. Actions and QuickActions read the native lists only for iOS devices. Menu appends the
 * wrapped actions to a DeviceActionMenu and thins out the separators, while CommonActions
 * intersects several devices' action lists for a multi-selection. Each wrapper copies its display
 * values from the native action once, in the constructor, and later runs that action on chosen
 * devices through ExecuteASync.
 */
using BetterDP;
using NORSANEX;
using Functional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ViewKit;

namespace CydaTra
{
   public class DeviceAction : DependencyObject, ISeparableItem {

      /// <summary>
      /// Registers the [DP] properties below with BetterDP before any instance calls Get or Set.
      /// </summary>
      static DeviceAction() {
         DP.InitializeProperties(typeof(DeviceAction));
      }

      public static List<DeviceAction> Actions(DeviceItem item)
      {
         // A device that is not an iOSDevice has no actions, so callers get an empty list rather
         // than null.
         if(item.Device is not iOSDevice device) {
            return new List<DeviceAction>();
         }

         var actions = NORSANEX.DeviceAction.actions(device);
         return actions.ToList().Map(o => new DeviceAction(o));
      }

      public static List<DeviceAction> QuickActions(DeviceItem item)
      {
         if(item.Device is not iOSDevice device) {
            return new List<DeviceAction>();
         }

         var actions = NORSANEX.DeviceAction.quickActions(device);
         return actions.ToList().Map(o => new DeviceAction(o));
      }

      public static System.Windows.Controls.ContextMenu Menu(DeviceItem item)
      {
         var menu = new DeviceActionMenu(item);
         // Holds the previous action, separator or not, so that no separator follows another;
         // while it is still null a separator is skipped as well, so the list never starts with
         // one.
         DeviceAction previousItem = null;
         var actions = new List<Control>();
         Actions(item).ForEach(o => {
            if(o.Action.isSeparator()) {
               if(previousItem?.Action.isSeparator() == false) {
                  actions.Add(new ViewKit.Separator());
               }
            } else {
               // Each command runs the action on this menu's own device only.
               var menuItem = new ViewKit.MenuItem {
                  Header = o.Title,
                  Icon = o.Icon,
                  Command = new RelayCommand(_ => o.ExecuteASync(new List<DeviceItem> { item }), _ => true)
               };

               // Destructive actions get red text, in the colour variant that matches the menu's
               // appearance.
               if(o.IsDestructive) {
                  menuItem.Foreground = ViewKit.Colors.Color(ViewKit.Colors.PredefinedColor.Red, menu.Appearance);
               }

               actions.Add(menuItem);
            }

            previousItem = o;
         });

         // A separator left at the end is dropped; the cast only matches controls that derive from
         // the WPF Separator.
         var lastItem = actions.LastOrDefault() as System.Windows.Controls.Separator;
         if(lastItem != null) {
            actions.Remove(lastItem);
         }

         // The actions go after the search field, datasets submenu and separator that the menu
         // adds in its own constructor.
         actions.ForEach(o => {
            menu.Items.Add(o);
         });
         return menu;
      }

      private DeviceAction(NORSANEX.DeviceAction action)
      {
         Action = action;
         Title = action.title();
         Subtitle = action.subtitle();
         IsQuickAction = action.isQuickAction();
         IsAllowedOnMultipleDevices = action.isAllowedOnMultipleDevices();
         IsSeparator = action.isSeparator();
         IsDestructive = action.isDestructive();
         NotInTools = action.notInTools();
         IconName = action.iconName();
         ColorIconName = action.colorIconName();
         HasBadge = action.hasBadge();
         Icon = ViewKit.Image.ImageNamed(IconName);

         // When no image exists under the native icon name, both IconName and Icon switch to the
         // generic tools image.
         if(Icon == null) {
            IconName = "Tools_Stroke_Template";
            Icon = ViewKit.Image.ImageNamed(IconName);
         }

         // ColorIcon is loaded only for a non-empty name and otherwise keeps its default value.
         if(ColorIconName.Length > 0) {
            ColorIcon = ViewKit.Image.ImageNamed(ColorIconName);
         }

         // With title "Restart" and subtitle "Reboot device" the tooltip reads "Restart:", a line
         // break, then "Reboot device"; an empty subtitle leaves just the title.
         ToolTip = action.subtitle().Length == 0 ? action.title() : $"{action.title()}:\n{action.subtitle()}";
      }

      /// <summary>
      /// Finds the actions shared by all selected devices; null input, or no first list, yields an
      /// empty list. Each further list keeps only entries whose native action also appears, by ==,
      /// in the running result, so the result holds the last device's wrappers in its order.
      /// Example: [A,B,C], [B,C,D], [C,B] gives [B,C], then [C,B], and only those allowed on
      /// multiple devices remain.
      /// </summary>
      public static IList<DeviceAction> CommonActions(List<DeviceItem> items) {
         if(items == null) {
            return new List<DeviceAction>();
         }

         var allDeviceActions = items.Map(o => o.Actions);
         var available = allDeviceActions.FirstOrDefault();
         if(available == null) {
            return new List<DeviceAction>();
         }

         var actions = allDeviceActions.Skip(1);
         if(actions.Count() <= 0) {
            // A single selection returns its actions without the multi-device filter below.
            return available;
         }

         actions.ToList().ForEach(o =>
            available = o.ToList().CompactMap(a => {
               if(!available.Exists(b => b.Action == a.Action)) {
                  return null;
               }

               return a;
            })
         );
         return available.Filter(o => o.IsAllowedOnMultipleDevices);
      }

      public bool Matches(string text)
      {
         return Action.matches(text);
      }

      public void ExecuteASync(List<DeviceItem> items)
      {
         // Items whose device is not an iOSDevice are dropped before the native call.
         var devices = items.CompactMap(o => o.Device as iOSDevice);
         Action.executeASync(new iOSDevice_ObjectVector(devices));
      }

      /// <summary>
      /// Kept so actions can be compared across devices, run and matched against search text.
      /// </summary>
      private NORSANEX.DeviceAction Action { get; set; }

      /// <summary>
      /// Each accessor reads and writes the BetterDP store under a string equal to the property's
      /// name, so a rename must change both.
      /// </summary>
      [DP] public string Title { get => this.Get<string>("Title"); set => this.Set(value, "Title"); }
      [DP] public string Subtitle { get => this.Get<string>("Subtitle"); set => this.Set(value, "Subtitle"); }
      [DP] public bool IsQuickAction { get => this.Get<bool>("IsQuickAction"); set => this.Set(value, "IsQuickAction"); }
      [DP] public bool IsAllowedOnMultipleDevices { get => this.Get<bool>("IsAllowedOnMultipleDevices"); set => this.Set(value, "IsAllowedOnMultipleDevices"); }
      [DP] public bool IsSeparator { get => this.Get<bool>("IsSeparator"); set => this.Set(value, "IsSeparator"); }
      [DP] public bool IsDestructive { get => this.Get<bool>("IsDestructive"); set => this.Set(value, "IsDestructive"); }
      [DP] public bool NotInTools { get => this.Get<bool>("NotInTools"); set => this.Set(value, "NotInTools"); }
      [DP] public string IconName { get => this.Get<string>("IconName"); set => this.Set(value, "IconName"); }
      [DP] public string ColorIconName { get => this.Get<string>("ColorIconName"); set => this.Set(value, "ColorIconName"); }
      [DP] public ImageSource Icon { get => this.Get<ImageSource>("Icon"); set => this.Set(value, "Icon"); }
      [DP] public ImageSource ColorIcon { get => this.Get<ImageSource>("ColorIcon"); set => this.Set(value, "ColorIcon"); }
      [DP] public string ToolTip { get => this.Get<string>("ToolTip"); set => this.Set(value, "ToolTip"); }
      [DP] public bool HasBadge { get => this.Get<bool>("HasBadge"); set => this.Set(value, "HasBadge"); }
   }
}
