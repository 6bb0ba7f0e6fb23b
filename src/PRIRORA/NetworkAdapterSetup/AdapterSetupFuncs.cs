/*
 * Keeps one network adapter's selection in step with a text assigner function named "<id>
 * AdapterSelection", which starts from the adapter's saved unique identifier. The constructor
 * picks the platform's adapter utilities and creates that function. It then runs the same
 * follow-up steps a later change would: the Live OCP primary checks, then the IP settings file
 * replacement. Later changes come either from the assigner function's callback or from
 * UpdateAdapterSelection, and both go through AdapterSelectionChange. That method records the
 * choice, echoes it to displays and repeats the two follow-up steps in that order.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.PriroraUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
    public partial class AdapterSetupFuncs
    {
        public AdapterSetupFuncs(NetAdapterId id)
        {
            m_id = id;

            m_ocpUtils = new OcpAdapterUtils(s_trace);

            // Only Solsa and embedded platforms have adapter utilities; any other platform fails
            // construction here, before any function is created.
            if (ProcessUtil.HardwarePlatform == HardwarePlatform.Solsa)
            {
                m_adapterUtils = Singleton<NetworkAdapters>.Instance.SolsaAdapters;
            }
            else if(ProcessUtil.HardwarePlatform.IsEmbedded())
            {
                m_adapterUtils = Singleton<NetworkAdapters>.Instance.EmbeddedAdapters;
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format("Hardware platform ({0}) not supported",
                        ProcessUtil.HardwarePlatform));
            }
            // Sanity check
            if (m_adapterUtils == null)
            {
                throw new InvalidOperationException("Adapter utils has not been defined!");
            }

            // Null when no adapter has been saved for this ID. Unlike UpdateAdapterSelection, this
            // path does not replace null with an empty string.
            var currentSavedAdapter = m_adapterUtils.GetCurrentSavedAdapter(id)?.GetAdapterUniqueIdentifier();

            var initialValueEventArgs = new TextValueEventArgs(currentSavedAdapter);

            s_trace.TraceEvent(TraceEventType.Information,
                "Creating adapter name selection function \"" + m_id + " AdapterSelection\" with " +
                "initial argument \"" + initialValueEventArgs.TxtValue + "\"");
            // The function must exist before any selection change runs, because
            // AdapterSelectionChange sends its value through this field.
            m_adapterNameSelectionFunction = new TextAssignerFunction(m_id + " AdapterSelection",
                AssignerRegularity.C, 0, 0, initialValueEventArgs,
                AdapterSelectionChange);

            PerformPostSelectionAction();

            AdapterIpSettingsFileReplacement(currentSavedAdapter);
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("AdapterSetupFuncs", SourceLevels.Information);

        public void UpdateAdapterSelection()
        {
            var textValueEventArgs = new TextValueEventArgs(
                m_adapterUtils.GetCurrentSavedAdapter(m_id)?.GetAdapterUniqueIdentifier()
                 ?? string.Empty);

            // A null LastDisplayedValue means nothing has been shown yet, so the saved selection
            // is always applied the first time.
            if (m_adapterNameSelectionFunction.LastDisplayedValue != null &&
                textValueEventArgs.Equals(m_adapterNameSelectionFunction.LastDisplayedValue))
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                    "UpdateAdapterSelection: nothing to update for {0}", m_id);
            }
            else
            {
                // Goes through the same path as a selection made through the assigner function, so
                // the follow-up checks and file replacement also run.
                AdapterSelectionChange(textValueEventArgs.TxtValue);

                s_trace.TraceEvent(TraceEventType.Information,
                    "UpdateAdapterSelection: \"{0} AdapterSelection\" updated with {1}",
                    m_id, textValueEventArgs.TxtValue);

            }
        }

        private void AdapterSelectionChange(string selectedAdapterName)
        {
            // The new choice is stored before it is echoed to displays and before the
            // post-selection checks and file replacement run for it.
            m_adapterUtils.AssignCurrentAdapter(m_id, selectedAdapterName);

            m_adapterNameSelectionFunction.SendValue(selectedAdapterName);

            PerformPostSelectionAction();

            AdapterIpSettingsFileReplacement(selectedAdapterName);

        }

        private void PerformPostSelectionAction()
        {
            // Only adapter A on Live hardware in a Live family build gets the OCP primary checks;
            // every other combination returns without doing anything.
            if (ProcessUtil.HardwarePlatform != HardwarePlatform.Live ||
                !Options.Options.IsLiveFamily ||
                m_id != NetAdapterId.A) return;

            var adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(m_id);
            // Without a usable configuration the checks are skipped and only traced, so they wait
            // for the next selection change.
            if (adapterConfig == null || !adapterConfig.AvailableForUse)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "GetPostSelectionAction for Live OCP Primary adapter cannot be involed. " +
                    "Adapter configuration is currently null or not available for use");
                return;
            }
            
            // The fixed-mode check runs before the binding-order check.
            m_ocpUtils.CheckLiveOcpPrimaryFixedMode(adapterConfig);
            m_ocpUtils.CheckLiveOcpPrimaryAdapterBindingOrder(adapterConfig);
        }

        private readonly NetAdapterId m_id;

        private readonly AdapterUtils m_adapterUtils;

        /// <summary>
        /// A named OS mutex, not owned at creation, so every instance and process opening this name
        /// shares the same lock.
        /// </summary>
        private readonly Mutex m_adapterIpSettingsReplacementMutex = new Mutex(false, "AdapterSetupFuncsMutex");
        private readonly TextAssignerFunction m_adapterNameSelectionFunction;

        private readonly OcpAdapterUtils m_ocpUtils;
    }
}
