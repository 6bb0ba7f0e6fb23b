/*
 * Builds one AdapterSetupFuncs per requested adapter id, then waits for the NetworkAdapters
 * singleton to raise DetectionFinished. On each raise, and only on consoles with embedded network
 * hardware, it refreshes every adapter setup and then posts status-bar messages for the adapters
 * that are missing, for the Dante pair and for the primary OCP adapter. An adapter counts as
 * working only when the singleton returns a configuration for it and that configuration is
 * available for use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkAdapterSetup
{
    /// <summary>
    /// Sets up the network adapters and reports their detection status once detection has finished.
    /// </summary>
    public class NetworkSetup
    {
        /// <summary>
        /// Holds one entry per id given to the constructor, in the same order; entries are never
        /// removed.
        /// </summary>
        readonly List<AdapterSetupFuncs> m_adapterSetupFunctions = new List<AdapterSetupFuncs>();

        public NetworkSetup(IEnumerable<NetAdapterId> adapterIdArray)
        {
            // The sequence is kept as given and enumerated again by every check, so a lazy
            // sequence is re-evaluated each time.
            NetAdapterIds = adapterIdArray;
            CreateAdapterSetupInstances(NetAdapterIds);

            Singleton<NetworkAdapters>.Instance.DetectionFinished += OnDetectionFinished;
        }

        public IEnumerable<NetAdapterId> NetAdapterIds { get; }

        void CreateAdapterSetupInstances(IEnumerable<NetAdapterId> adapterIdArray)
        {
            foreach (NetAdapterId adapterId in adapterIdArray)
            {
                m_adapterSetupFunctions.Add(new AdapterSetupFuncs(adapterId));
            }
        }

        private void OnDetectionFinished(object sender, EventArgs eventArgs)
        {
            // Without embedded hardware, detection results are ignored: no refresh and no
            // messages.
            if (!ProcessUtil.HasEmbeddedNetworkHardware) return;

            // Refreshing comes first so the later checks report on the updated adapter selection.
            UpdateAdapterSetupInstances();
            CheckForNonDetectedAdapters();
            CheckForNoDanteAdapters();
            CheckForNoPrimaryOcpAdapter();
        }

        private void UpdateAdapterSetupInstances()
        {
            // Adapter setup functions may need updating, such as IP address change
            m_adapterSetupFunctions.ForEach((adapterSetupFunc) =>
            {
                adapterSetupFunc.UpdateAdapterSelection();
            });
        }

        void CheckForNoDanteAdapters()
        {
            // Only fires when both LAN2 and LAN3 were requested and neither works; if either one
            // works, the message is suppressed.
            if (NetAdapterIds.Contains(NetAdapterId.LAN2) && NetAdapterIds.Contains(NetAdapterId.LAN3) && !CheckAdapterConfigurationAvailability(NetAdapterId.LAN2) && !CheckAdapterConfigurationAvailability(NetAdapterId.LAN3))
            {
                StatusBar.SendErrorMessage(new ErrorMsgEventArgs("No working Dante interfaces found: Dante audio routing will not be possible.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }

        #region Check For No Detected Adapter

        void CheckForNonDetectedAdapters()
        {
            // ToDictionary throws if the same id appears twice in NetAdapterIds.
            var detectionStatusList = NetAdapterIds
                .Select(x => new KeyValuePair<NetAdapterId, bool>(x, CheckAdapterConfigurationAvailability(x)))
                .ToDictionary(x => x.Key, x => x.Value);

            // For example, with three ids and two working, 2 ≠ 3, so one error is sent for the
            // failing adapter. With no ids, 0 == 0, so the success message is sent.
            if (detectionStatusList.Count(x => x.Value) == NetAdapterIds.Count())
            {
                StatusBar.SendMessage(new StatusMsgEventArgs("All network interfaces now detected and working.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
            else
            {
                detectionStatusList.ForEach((adapter) =>
                {
                    if (adapter.Value) return;
                    StatusBar.SendErrorMessage(new ErrorMsgEventArgs($"Failed to detect and configure the {adapter.Key.ToDescription()} network interface on this console.", MsgAssignerArgs.StatusMessageDuration.Long));
                });
            }
        }

        #endregion

        void CheckForNoPrimaryOcpAdapter()
        {
            if (NetAdapterIds.Contains(NetAdapterId.OCP_Primary) && !CheckAdapterConfigurationAvailability(NetAdapterId.OCP_Primary))
            {
                StatusBar.SendErrorMessage(new ErrorMsgEventArgs("No Primary OCP interface detected, DSP control will not be possible.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }

        /// <summary>
        /// Returns false when GetAdapterConfig returns no configuration for the id.
        /// </summary>
        bool CheckAdapterConfigurationAvailability(NetAdapterId adapterId)
        {
            var cfg = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);

            // Without a configuration the adapter is not available for use.
            if (cfg == null)
                return false;

            return cfg.AvailableForUse;
        }
    }
}
