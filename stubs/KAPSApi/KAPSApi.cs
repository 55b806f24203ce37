// Stand-in for the Killer service's API (KAPSApi, ART), which can't be had: only what the Wi-Fi key
// prompt calls. There is one access point interface per interface index (0 and 1); ConnectAP records the
// network it is asked for and from then on reports it as the current network, with status "connected".
using ART;
using System;

namespace ART
{
    public class Art
    {
        private Art(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static Art Make(string value) => new Art(value);
    }
}

namespace KAPSApi
{
    public interface IKAPSApi
    {
        Art UpdateArt { get; set; }

        /// <summary>0 dark, 1 light, 2 as Windows.</summary>
        UInt64 UITheme { get; }

        AccessPointInterface[] APS { get; }
    }

    public class AccessPointInterface
    {
        public string CurrentConnectStatus { get; private set; } = "disconnected";
        public string CurrentNetworkSsid { get; private set; } = "";
        public string CurrentNetworkBssid { get; private set; } = "";
        public string CurrentNetworkMLDBssid => CurrentNetworkBssid;
        public bool WFCP_Cancel { get; set; }

        public bool ConnectAP(string ssid, string bssid, string profileXml, bool remember)
        {
            CurrentNetworkSsid = ssid;
            CurrentNetworkBssid = bssid;
            CurrentConnectStatus = "connected";
            return true;
        }
    }

    public static class KAPSApiFactory
    {
        public static IKAPSApi CreateKAPSApi(Art art, Art updateArt, Func<string, string> strobe) => new KillerApi { UpdateArt = updateArt };

        private class KillerApi : IKAPSApi
        {
            public Art UpdateArt { get; set; }
            public UInt64 UITheme => 2;
            public AccessPointInterface[] APS { get; } = { new AccessPointInterface(), new AccessPointInterface() };
        }
    }
}
