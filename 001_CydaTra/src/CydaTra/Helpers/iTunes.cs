using System;
using NORSANEX;
using System.IO;
using AppleComponents;
using CydaTra.UICustom.DialogBox;

namespace CydaTra.Helpers
{
    /// <summary>
    /// Checks for the Apple components the device toolkit needs.
    /// </summary>
    public class iTunes
    {
        public static iTunes Instance { get; } = new iTunes();

        /// <summary>
        /// CoreFoundation ships with Apple's application support.
        /// </summary>
        public bool CanUseCoreFoundation() => Installation.Find(Component.ApplicationSupport) != null;

        /// <summary>
        /// Application support and mobile device support must both be installed. When one is
        /// missing and showAlert is set, the user is told which.
        /// </summary>
        public bool HasAllRequiredAppleComponentsInstalled(bool showAlert)
        {
            foreach (var component in new[] { Component.ApplicationSupport, Component.MobileDeviceSupport })
            {
                if (Installation.Find(component) != null)
                    continue;
                if (showAlert)
                    DialogBoxWindow.ShowDialogBoxWarning(L10N.Localize("AppleComponentsMissing_Title"), component.ToString());
                return false;
            }
            return true;
        }

        public bool IsInstalled() => Installation.Find(Component.iTunes) != null;

        public Version iTunesVersion() => Installation.Find(Component.iTunes)?.Version;

        public static bool IsIPodServiceInstalled() => Installation.Find(Component.iPodService) != null;

        public static string ConfigFile() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer", "iTunes", "iTunesPrefs.xml");
    }

    public static class MobileDeviceServices
    {
        /// <summary>
        /// Restarts Apple's mobile device service; a failure is shown over the owner window.
        /// </summary>
        public static void Restart(System.Windows.Window owner)
        {
            try
            {
                MobileDeviceService.Restart();
            }
            catch (Exception e)
            {
                DialogBoxWindow.ShowDialogBoxError(L10N.Localize("Error_Label"), e.Message, "", owner);
            }
        }
    }
}
