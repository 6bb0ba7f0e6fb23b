/*
 * Combines the per-adapter "<id>.SubnetValidationErrorStatus" LEDs into one read-only LED named
 * "NetworkIpSubnetClashStatus". Each adapter gets its own control; whenever one changes, its value
 * is stored and the combined LED is recomputed from the last value of every adapter.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkAdapterSetup
{
    public class NetworkIpSubnetClashStatus
    {
        /// <summary>
        /// Pairs each control with the last LED value it showed; the value is null until the first
        /// update.
        /// </summary>
        private class StatusControlInfo
        {
            public AutoEventAssignerControl Control;
            public LedValueEventArgs LastValue;
        }

        public NetworkIpSubnetClashStatus()
        {
            m_statusFunction = new ReadonlyLedAssignerFunction("NetworkIpSubnetClashStatus",
                AssignerRegularity.C, 0, 0, LedStatus.Off);
        }

        /// <summary>
        /// Nothing guards against repeats: calling this twice with the same ID adds a second
        /// control for that adapter.
        /// </summary>
        public void AssignPerAdapterStatusFunctions(IEnumerable<NetAdapterId> ids)
        {
            foreach (var id in ids)
            {
                var info = new StatusControlInfo
                {
                    Control = new AutoEventAssignerControl("Automatic", AssignerRegularity.R, 0, 0)
                };
                info.Control.DisplayChanged += ControlOnDisplayChanged;
                m_assignerControlInfos.Add(info);

                Assigner.TheAssigner.AssignByName(info.Control, id + ".SubnetValidationErrorStatus", AssignerRegularity.C, 0, 0,
                    NetAdapterIdUtils.GetAssignerFunctionLocation(id));
            }
        }

        private void ControlOnDisplayChanged(object sender, ValueEventArgs valueEventArgs)
        {
            // The sender identifies which adapter changed. A value that is not an LED value is
            // stored as null, which counts as no clash.
            var control = m_assignerControlInfos.FirstOrDefault(c => c.Control.Equals(sender as AutoEventAssignerControl));
            if (control != null)
            {
                control.LastValue = valueEventArgs as LedValueEventArgs;
            }

            UpdateStatusFunction();
        }

        private void UpdateStatusFunction()
        {
            // True when any adapter reports a clash; the combined LED starts off.
            var isClashing = false;
            foreach (var controlInfo in m_assignerControlInfos)
            {
                // For example, stored values Off, On and null give On; the LED is Off only when no
                // adapter reports On.
                isClashing = isClashing || Equals(controlInfo.LastValue, LedValueEventArgs.On);
            }

            m_statusFunction.SendToDisplays(isClashing ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private readonly ReadonlyLedAssignerFunction m_statusFunction;
        private readonly List<StatusControlInfo> m_assignerControlInfos = new List<StatusControlInfo>();
    }
}
