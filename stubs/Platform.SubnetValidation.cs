// Stand-in for the console platform's PRIRORA.NetworkUtils.Platform subnet validation: checks one
// role's adapter against the IP settings of the higher-priority roles' adapters.
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public class IpSettings
    {
        public IpSettings(string ipAddress)
        {
            IpAddress = ipAddress;
        }

        public string IpAddress { get; }

        public string NetMask { get; set; }

        public bool IpEnabled { get; set; }
    }

    public class AdapterSubnetValidation
    {
        private readonly Dictionary<NetAdapterId, (string UniqueIdentifier, IpSettings Settings)> m_priorityAdapters =
            new Dictionary<NetAdapterId, (string, IpSettings)>();
        private AdapterConfig m_adapterConfig;

        public AdapterSubnetValidation(NetAdapterId id)
        {
            Id = id;
        }

        /// <summary>
        /// Raised only when the clash state changes, with the adapter's unique identifier.
        /// </summary>
        public event EventHandler<TextValueEventArgs> IpSubnetIsClashingChange;

        public NetAdapterId Id { get; }

        public bool SubnetValidationState { get; private set; }

        public bool IpSubnetIsClashing => SubnetValidationState;

        public string SubnetValidationMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Binds the adapter and starts from its current clash state; false when it is unknown.
        /// </summary>
        public bool UpdateAdapterConfiguration(string adapterUniqueIdentifier)
        {
            m_adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterUniqueIdentifier);
            SubnetValidationState = m_adapterConfig?.IpSubnetIsClashing ?? false;
            SubnetValidationMessage = m_adapterConfig?.IpSubnetClashErrorStr ?? string.Empty;
            return m_adapterConfig != null;
        }

        /// <summary>
        /// Records a higher-priority role's settings and checks again: a clash when any recorded role
        /// held by another adapter with IP enabled is in one network with this adapter under the
        /// shorter of the two masks.
        /// </summary>
        public void PriorityAdapterIpSettingsChanged(string adapterUniqueIdentifier, NetAdapterId priorityId, IpSettings ipSettings)
        {
            m_priorityAdapters[priorityId] = (adapterUniqueIdentifier, ipSettings);
            if (m_adapterConfig == null) return;

            NetAdapterId? clashingId = m_priorityAdapters
                .Where(priority => priority.Value.Settings.IpEnabled &&
                    !string.Equals(priority.Value.UniqueIdentifier, m_adapterConfig.UniqueIdentifier, StringComparison.OrdinalIgnoreCase) &&
                    InOneNetwork(priority.Value.Settings))
                .Select(priority => (NetAdapterId?)priority.Key)
                .FirstOrDefault();
            if ((clashingId != null) == SubnetValidationState) return;

            SubnetValidationState = clashingId != null;
            SubnetValidationMessage = clashingId == null ? string.Empty :
                $"The {m_adapterConfig.ConnectionName} adapter ({m_adapterConfig.IpAddress} mask {m_adapterConfig.SubNetmask}) " +
                $"is in the same IP subnet as the {clashingId.Value.ToDescription()} adapter";
            m_adapterConfig.SetIpSubnetClash(SubnetValidationState, SubnetValidationMessage);
            IpSubnetIsClashingChange?.Invoke(this, new TextValueEventArgs(m_adapterConfig.UniqueIdentifier));
        }

        private bool InOneNetwork(IpSettings other)
        {
            uint mask = IpAddressUtils.ToNumber(m_adapterConfig.SubNetmask) & IpAddressUtils.ToNumber(other.NetMask);
            return (IpAddressUtils.ToNumber(m_adapterConfig.IpAddress) & mask) == (IpAddressUtils.ToNumber(other.IpAddress) & mask);
        }
    }
}
