// Stand-in for the console platform's PRIRORA.NetworkUtils.Platform adapter configuration: one
// network adapter, held in memory. Settings changes are applied here and raise the adapter's events;
// nothing touches this machine's network settings.
using System;
using PRIRORA.AssignerLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public class AdapterAvailabilityEventArgs : EventArgs
    {
    }

    public class IpSettingsChangeEventArgs : EventArgs
    {
    }

    public class IpAddressChangeEventArgs : EventArgs
    {
    }

    public class HwSettingsChangeEventArgs : EventArgs
    {
    }

    public class HwSettings
    {
        public bool BoolMediaConnectionStatus { get; internal set; }
    }

    public class AdapterConfig
    {
        private bool m_availableForUse;

        /// <summary>
        /// (host) An adapter with a fixed address and its link up; the detection pass marks it
        /// detected and available for use.
        /// </summary>
        public AdapterConfig(string uniqueIdentifier, string connectionName, string ipAddress, string subNetmask,
            string gateway, int adapterPcbOrder)
        {
            UniqueIdentifier = uniqueIdentifier;
            ConnectionName = connectionName;
            IpAddress = ipAddress;
            SubNetmask = subNetmask;
            Gateway = gateway;
            AdapterPcbOrder = adapterPcbOrder;
            CurrentHwSettings.BoolMediaConnectionStatus = true;
        }

        public event EventHandler<AdapterAvailabilityEventArgs> AvailabilityChanged;
        public event EventHandler<IpSettingsChangeEventArgs> IpSettingsChanged;
        public event EventHandler<IpAddressChangeEventArgs> IpAddressChanged;
        public event EventHandler<HwSettingsChangeEventArgs> HwSettingsChanged;
        public event EventHandler<string> UserSettingsError;
        public event EventHandler<string> AdapterSettingsError;
        public event EventHandler<TextValueEventArgs> IpSubnetIsClashingChange;

        public string UniqueIdentifier { get; }

        public string ConnectionName { get; }

        public int AdapterPcbOrder { get; }

        public bool HardwareDetected { get; internal set; }

        /// <summary>
        /// (host) Setting it raises AvailabilityChanged when it changes.
        /// </summary>
        public bool AvailableForUse
        {
            get => m_availableForUse;
            set
            {
                if (m_availableForUse == value) return;
                m_availableForUse = value;
                AvailabilityChanged?.Invoke(this, new AdapterAvailabilityEventArgs());
            }
        }

        public bool DhcpMode { get; private set; }

        public string IpAddress { get; private set; }

        public string SubNetmask { get; private set; }

        public string Gateway { get; private set; }

        public HwSettings CurrentHwSettings { get; } = new HwSettings();

        public bool HasCriticalSettingsError { get; private set; }

        public string LastOperatingSystemSettingsErrorStr { get; private set; }

        public bool IpSubnetIsClashing { get; private set; }

        public string IpSubnetClashErrorStr { get; private set; } = string.Empty;

        /// <summary>
        /// (host) The link going up or down.
        /// </summary>
        public void SetMediaConnectionStatus(bool connected)
        {
            CurrentHwSettings.BoolMediaConnectionStatus = connected;
            HwSettingsChanged?.Invoke(this, new HwSettingsChangeEventArgs());
        }

        public void SetDhcpMode()
        {
            ApplySettings(true, IpAddress, SubNetmask, Gateway);
        }

        /// <summary>
        /// A null address or mask keeps the current one.
        /// </summary>
        public void SetFixedMode(string ipAddress, string subNetmask, bool persist)
        {
            ApplySettings(false, ipAddress ?? IpAddress, subNetmask ?? SubNetmask, Gateway);
        }

        public void SetFixedGateway(string gateway, bool persist)
        {
            ApplySettings(DhcpMode, IpAddress, SubNetmask, gateway);
        }

        internal void SetIpSubnetClash(bool isClashing, string clashErrorStr)
        {
            IpSubnetIsClashing = isClashing;
            IpSubnetClashErrorStr = clashErrorStr;
            IpSubnetIsClashingChange?.Invoke(this, new TextValueEventArgs(UniqueIdentifier));
        }

        /// <summary>
        /// Refused as the operating system would refuse it when the adapter is not available for use,
        /// and as a user error when the mask is not ones followed by zeros.
        /// </summary>
        private void ApplySettings(bool dhcpMode, string ipAddress, string subNetmask, string gateway)
        {
            if (!AvailableForUse)
            {
                HasCriticalSettingsError = true;
                LastOperatingSystemSettingsErrorStr = "The " + ConnectionName + " adapter is not available: its IP settings could not be changed";
                AdapterSettingsError?.Invoke(this, LastOperatingSystemSettingsErrorStr);
                return;
            }

            uint inverseMask = ~IpAddressUtils.ToNumber(subNetmask);
            if ((inverseMask & (inverseMask + 1)) != 0)
            {
                UserSettingsError?.Invoke(this, subNetmask + " is not a valid subnet mask for the " + ConnectionName + " adapter");
                return;
            }

            bool ipAddressChanged = ipAddress != IpAddress;
            DhcpMode = dhcpMode;
            IpAddress = ipAddress;
            SubNetmask = subNetmask;
            Gateway = gateway;
            if (ipAddressChanged)
            {
                IpAddressChanged?.Invoke(this, new IpAddressChangeEventArgs());
            }
            IpSettingsChanged?.Invoke(this, new IpSettingsChangeEventArgs());
        }
    }
}
