// Stand-in for the console platform's PRIRORA.NetworkUtils: IPv4 address strings and the assigner
// functions that show the adapters' settings and link state.
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkUtils
{
    public static class IpAddressUtils
    {
        /// <summary>
        /// Four dot-separated decimal numbers from 0 to 255.
        /// </summary>
        public static bool ValidIpv4String(string ipString)
        {
            var parts = ipString?.Split('.');
            return parts?.Length == 4 &&
                parts.All(part => part.Length >= 1 && part.Length <= 3 && part.All(char.IsAsciiDigit) && int.Parse(part) <= 255);
        }

        /// <summary>
        /// A valid address whose first number is 1 to 223 and not 127 (loopback).
        /// </summary>
        public static bool IsLegalAdapterIpv4Address(string ipString)
        {
            if (!ValidIpv4String(ipString)) return false;

            int first = int.Parse(ipString.Split('.')[0]);
            return first >= 1 && first <= 223 && first != 127;
        }

        /// <summary>
        /// The canonical dotted form; a string written as one 32-bit number is converted and the flag
        /// set. Anything else is returned as it is.
        /// </summary>
        public static string GetValidatedIpString(string ipString, out bool ipStringAsNumber)
        {
            ipStringAsNumber = false;
            if (ValidIpv4String(ipString)) return ToDotted(ToNumber(ipString));

            ipStringAsNumber = uint.TryParse(ipString, out uint number);
            return ipStringAsNumber ? ToDotted(number) : ipString;
        }

        internal static uint ToNumber(string ipString)
        {
            return ipString.Split('.').Aggregate(0u, (number, part) => number << 8 | uint.Parse(part));
        }

        private static string ToDotted(uint number)
        {
            return $"{number >> 24}.{number >> 16 & 255}.{number >> 8 & 255}.{number & 255}";
        }
    }

    /// <summary>
    /// Shows every adapter's IP settings; a control sends in one adapter's settings to request them.
    /// </summary>
    public class AdapterSettingsConfigurationListAssignerFunction : AssignerFunction
    {
        private readonly Action<IpSettingsValueEventArgs> m_onRequest;

        public AdapterSettingsConfigurationListAssignerFunction(string name, AssignerRegularity regularity, int group,
            int member, IpSettingsListValueEventArgs initialValue, object context, Action<IpSettingsValueEventArgs> onRequest)
            : base(name, regularity, group, member, DisplayAs.Text, initialValue, InputValidity.Ascii,
                OutputValidity.AsIs, DisplayUnits.Integer, LedColourType.Green, false)
        {
            m_onRequest = onRequest;
        }

        public void SendValue(List<IpSettingsValueEventArgs> adapterSettings)
        {
            SendToDisplays(new IpSettingsListValueEventArgs { AdapterSettingsData = adapterSettings });
        }

        protected override void Input(ValueEventArgs value)
        {
            if (value is IpSettingsValueEventArgs request)
            {
                m_onRequest(request);
            }
        }
    }

    public class ReadOnlyAdapterConnectionStatusListAssignerFunction : AssignerFunction
    {
        public ReadOnlyAdapterConnectionStatusListAssignerFunction(string name, AssignerRegularity regularity, int group,
            int member, AdaptersConnectionStatusListValueEventArgs initialValue, object context)
            : base(name, regularity, group, member, DisplayAs.Unsigned, initialValue, InputValidity.ReadOnly,
                OutputValidity.Normal, DisplayUnits.Integer, LedColourType.Green, false)
        {
        }

        public void SendValue(List<AdapterConnectionStatusLedValueEventArgs> connectionStatus)
        {
            SendToDisplays(new AdaptersConnectionStatusListValueEventArgs { AdapterConnectionStatusData = connectionStatus });
        }

        protected override void Input(ValueEventArgs value)
        {
        }
    }
}
