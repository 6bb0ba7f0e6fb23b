// Stand-in for the console platform's PRIRORA.NetworkUtils.Platform adapter hardware: the detected
// adapters in binding order, the adapter saved for each role and the LIVE OCP primary checks, all held
// in memory. The host finishes detection passes with the adapters it found.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.PriroraUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public class SavedAdapter
    {
        private readonly string m_adapterUniqueIdentifier;

        internal SavedAdapter(string adapterUniqueIdentifier)
        {
            m_adapterUniqueIdentifier = adapterUniqueIdentifier;
        }

        public string GetAdapterUniqueIdentifier() => m_adapterUniqueIdentifier;
    }

    public class AdapterUtils
    {
        private readonly Dictionary<NetAdapterId, SavedAdapter> m_savedAdapters = new Dictionary<NetAdapterId, SavedAdapter>();

        /// <summary>
        /// The detected adapters, first bound first.
        /// </summary>
        public IEnumerable<string> AvailableAdaptersUniqueIdentifiers => BindingOrder;

        internal List<string> BindingOrder { get; } = new List<string>();

        /// <summary>
        /// Null when nothing has been saved for the role.
        /// </summary>
        public SavedAdapter GetCurrentSavedAdapter(NetAdapterId id)
        {
            return m_savedAdapters.TryGetValue(id, out var savedAdapter) ? savedAdapter : null;
        }

        public void AssignCurrentAdapter(NetAdapterId id, string adapterUniqueIdentifier)
        {
            m_savedAdapters[id] = new SavedAdapter(adapterUniqueIdentifier);
        }
    }

    public class NetworkAdapters
    {
        private readonly List<AdapterConfig> m_adapters = new List<AdapterConfig>();
        private readonly AdapterUtils m_adapterUtils = new AdapterUtils();

        public event EventHandler DetectionFinished;

        public AdapterUtils SolsaAdapters =>
            ProcessUtil.HardwarePlatform == HardwarePlatform.Solsa ? m_adapterUtils : null;

        public AdapterUtils EmbeddedAdapters =>
            ProcessUtil.HardwarePlatform.IsEmbedded() ? m_adapterUtils : null;

        public AdapterConfig GetAdapterConfig(string uniqueIdentifier)
        {
            return m_adapters.FirstOrDefault(adapter =>
                string.Equals(adapter.UniqueIdentifier, uniqueIdentifier, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The adapter saved for the role, or null.
        /// </summary>
        public AdapterConfig GetAdapterConfig(NetAdapterId id)
        {
            return GetAdapterConfig(m_adapterUtils.GetCurrentSavedAdapter(id)?.GetAdapterUniqueIdentifier());
        }

        /// <summary>
        /// (host) One detection pass: the adapters found replace known ones of the same identifier and
        /// make up the binding order; known adapters not found or replaced are marked not detected and
        /// not available, then DetectionFinished is raised.
        /// </summary>
        public void FinishDetection(params AdapterConfig[] foundAdapters)
        {
            var foundIdentifiers = foundAdapters.Select(adapter => adapter.UniqueIdentifier).ToList();
            bool Found(string uniqueIdentifier) => foundIdentifiers.Contains(uniqueIdentifier, StringComparer.OrdinalIgnoreCase);
            var lostAdapters = m_adapters.Except(foundAdapters).ToList();
            m_adapters.RemoveAll(adapter => Found(adapter.UniqueIdentifier));
            m_adapters.AddRange(foundAdapters);
            m_adapterUtils.BindingOrder.RemoveAll(uniqueIdentifier => !Found(uniqueIdentifier));
            m_adapterUtils.BindingOrder.AddRange(foundIdentifiers.Where(uniqueIdentifier =>
                !m_adapterUtils.BindingOrder.Contains(uniqueIdentifier, StringComparer.OrdinalIgnoreCase)).ToList());
            foreach (var adapter in foundAdapters)
            {
                adapter.HardwareDetected = true;
                adapter.AvailableForUse = true;
            }
            foreach (var adapter in lostAdapters)
            {
                adapter.HardwareDetected = false;
                adapter.AvailableForUse = false;
            }
            DetectionFinished?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The LIVE console's rules for the adapter of the OCP primary role.
    /// </summary>
    public class OcpAdapterUtils
    {
        private readonly SeverityTraceSource m_trace;

        public OcpAdapterUtils(SeverityTraceSource trace)
        {
            m_trace = trace;
        }

        /// <summary>
        /// An adapter in DHCP is switched to a fixed address, keeping the one it has.
        /// </summary>
        public void CheckLiveOcpPrimaryFixedMode(AdapterConfig config)
        {
            if (!config.DhcpMode) return;

            m_trace.TraceEvent(TraceEventType.Information, "OCP primary adapter {0} set to the fixed address {1}",
                config.UniqueIdentifier, config.IpAddress);
            config.SetFixedMode(null, null, true);
        }

        /// <summary>
        /// The adapter is moved first in the binding order when it is not.
        /// </summary>
        public void CheckLiveOcpPrimaryAdapterBindingOrder(AdapterConfig config)
        {
            var bindingOrder = Singleton<NetworkAdapters>.Instance.EmbeddedAdapters.BindingOrder;
            if (bindingOrder.FirstOrDefault() == config.UniqueIdentifier) return;

            m_trace.TraceEvent(TraceEventType.Information, "OCP primary adapter {0} moved first in the binding order",
                config.UniqueIdentifier);
            bindingOrder.Remove(config.UniqueIdentifier);
            bindingOrder.Insert(0, config.UniqueIdentifier);
        }
    }
}
