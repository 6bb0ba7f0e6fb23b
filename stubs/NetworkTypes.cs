// Stand-in for the console platform's PRIRORA.NetworkTypes: the network roles and the values that
// carry adapter settings, link state and subnet clash state between functions and controls.
using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.AssignerLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The network roles; the module names A, C and D by their roles as well.
    /// </summary>
    public enum NetAdapterId
    {
        [Description("OCP Primary")]
        A,
        B,
        [Description("Dante Primary")]
        C,
        [Description("Dante Secondary")]
        D,
        F,
        G,
        OcpPrimary = A,
        OCP_Primary = A,
        DantePrimary = C,
        LAN2 = C,
        DanteSecondary = D,
        LAN3 = D
    }

    public enum AdapterAddressMode { Dhcp, Fixed }

    public class IpSettingsValueEventArgs : ValueEventArgs
    {
        public string UniqueAdapterIdentifier { get; set; }

        public string ConnectionName { get; set; }

        public AdapterAddressMode Mode { get; set; }

        public string IpAddress { get; set; }

        public string SubnetMask { get; set; }

        public string Gateway { get; set; }

        public string ConfigurationErrorString { get; set; }

        public int ExternalConnectionOrder { get; set; }

        public override string ToString()
        {
            return $"{UniqueAdapterIdentifier} ({ConnectionName}) {Mode} {IpAddress} mask {SubnetMask} gateway {Gateway}" +
                (string.IsNullOrEmpty(ConfigurationErrorString) ? string.Empty : ", error: " + ConfigurationErrorString);
        }
    }

    public class IpSettingsListValueEventArgs : ValueEventArgs
    {
        public List<IpSettingsValueEventArgs> AdapterSettingsData { get; set; } = new List<IpSettingsValueEventArgs>();
    }

    public class AdapterConnectionStatusLedValueEventArgs : ValueEventArgs
    {
        public LedValueEventArgs LedValue { get; private set; }

        public string AdapterIdentifier { get; private set; }

        public void SetLedValueEventArgs(LedValueEventArgs ledValue) => LedValue = ledValue;

        public void SetAdapterIdentifier(string adapterIdentifier) => AdapterIdentifier = adapterIdentifier;
    }

    public class AdaptersConnectionStatusListValueEventArgs : ValueEventArgs
    {
        public List<AdapterConnectionStatusLedValueEventArgs> AdapterConnectionStatusData { get; set; } =
            new List<AdapterConnectionStatusLedValueEventArgs>();
    }

    public class SubnetValidationValueEventArgs : ValueEventArgs
    {
        public bool SubnetIsClashing { get; set; }

        public string SubnetClashErrorStr { get; set; }
    }
}
