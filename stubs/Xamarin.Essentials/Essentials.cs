// Stand-in for Xamarin.Essentials' VersionTracking, Connectivity, Preferences and FileSystem,
// written for this app's calls; each reads or writes this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        /// <summary>
        /// The version of the running app: the assembly of Application.Current.
        /// </summary>
        public static string CurrentVersion => Xamarin.Forms.Application.Current?.GetType().Assembly.GetName().Version.ToString(3);
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public static class Connectivity
    {
        /// <summary>
        /// One profile per network interface that is up, loopback left out.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
                    : x.NetworkInterfaceType == NetworkInterfaceType.Ethernet || x.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ? ConnectionProfile.Ethernet
                    : ConnectionProfile.Unknown)
                .ToList();
    }

    public static class FileSystem
    {
        /// <summary>
        /// The app's private data folder: on this machine, the user's local application data.
        /// </summary>
        public static string AppDataDirectory =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
    }

    /// <summary>
    /// Values kept in one file in the app's data folder, so they survive a restart.
    /// </summary>
    public static class Preferences
    {
        static readonly object Lock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.xml");

        public static string Get(string key, string defaultValue)
        {
            lock (Lock)
            {
                return Load().Elements("entry").FirstOrDefault(x => (string)x.Attribute("key") == key)?.Attribute("value")?.Value ?? defaultValue;
            }
        }

        public static int Get(string key, int defaultValue) => int.TryParse(Get(key, null), out var value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            lock (Lock)
            {
                var root = Load();
                root.Elements("entry").Where(x => (string)x.Attribute("key") == key).Remove();
                root.Add(new XElement("entry", new XAttribute("key", key), new XAttribute("value", value ?? string.Empty)));
                root.Save(FilePath);
            }
        }

        public static void Set(string key, int value) => Set(key, value.ToString());

        static XElement Load() => File.Exists(FilePath) ? XElement.Load(FilePath) : new XElement("preferences");
    }
}
